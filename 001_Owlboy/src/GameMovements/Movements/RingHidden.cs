/*
 * An invisible ring that pays three coins the instant the hero touches its hit box, with no gather
 * effect.
 */
using GamedevUtility;
using Owlboy.ScreenManagement;
using Microsoft.Xna.Framework;
using Owlboy.ScreenManagement.Animators;

namespace Owlboy.GameMovements.Movements
{
    public class RingHidden : Ring
    {
        public RingHidden(Level level, TextureSprite self) : base(level, self) 
        {
            // The overlay may not exist yet, because RingBase creates it in LoadAdditionalContent;
            // hiding is repeated there once it does.
            self.Visible = false;
            self.Alpha = 0;

            if(sprOverlay != null) 
            {
                sprOverlay.Visible = false;
                sprOverlay.Alpha = 0;
            }
        }

        public override void LoadAdditionalContent()
        {
            // The base runs first so that the overlay it creates is hidden too.
            base.LoadAdditionalContent();
            
            self.Visible = false;
            self.Alpha = 0;
            
            if(sprOverlay != null) 
            {
                sprOverlay.Visible = false;
                sprOverlay.Alpha = 0;
            }
        }

        /// <summary>
        /// On contact it pays out, records the id as collected, and destroys the ring and overlay
        /// in one step.
        /// </summary>
        protected override void CheckGather()
        {
            var heroRect = level.hero.collisionRect;
            
            if(heroRect.Intersects(colRect)) 
            {   
                AudioManager.PlaySound("RingHiddenGathered", "ring_get");
                level.CoinMaker.GetCoin(3);
                level.CoinMaker.SaveCoinValue(3);
                level.CurrentPlayerInfo.currentRings.Add(self.spriteID);
                self.destroy();
                sprOverlay.destroy();
            }     
        }
    }
}
