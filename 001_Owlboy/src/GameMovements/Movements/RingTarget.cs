/*
 * A ring that starts hidden and tilted to an angle given in degrees, and becomes collectible only
 * after Show. Once shown, it turns from that angle to upright with a pop-out tween and can be
 * gathered when upright. Hide turns it back with an ease-out tween and makes it invisible at the
 * end. Gathering pays out at once, recenters the origin, and hands over to RingBase's gather
 * effect.
 */
using GamedevUtility;
using Owlboy.ScreenManagement;
using Microsoft.Xna.Framework;
using Owlboy.ScreenManagement.Animators;

namespace Owlboy.GameMovements.Movements
{
    public class RingTarget : RingBase 
    {
        /// <summary>
        /// Tween progress, from 0 (hidden pose at initAngle) to 1 (upright).
        /// </summary>
        private float factor;
        private float initAngle;
        private bool show;

        public RingTarget(Level level, TextureSprite self, string[] args) : base(level, self) 
        {
            initAngle = Geometry.Rad(Parse.AsInt(args[0]));
            self.angle = initAngle;
        }

        public override void LoadAdditionalContent()
        {
            base.LoadAdditionalContent();

            if(!self.ShouldDelete()) 
            {
                // While hidden, the overlay shares the ring's origin, angle and layer; it moves to
                // the level's sprite layer only once the ring is fully shown.
                sprOverlay.SetOrigin(self.origin);
                sprOverlay.angle = self.angle;
                self.Visible = false;
                sprOverlay.Visible = false;
                sprOverlay.Layer = self.Layer;
            }
        }

        public override void Update(Sprite parent)
        {
            if(active) 
            {
                if(status == Status.None) 
                {
                    if(show) 
                    {
                        // Showing steps factor by 0.015 per update, about 67 updates to upright;
                        // only after that is CheckGather polled.
                        if(factor < 1) 
                        {
                            self.angle = Tween.ByFunction(initAngle, 0, factor, Tween.PopOut);
                            factor = Utility.StepTowards(factor, 0.015f, 1);
                            if(factor >= 1) 
                            {
                                self.angle = 0;
                                sprOverlay.Layer = level.spriteLayer;
                            }
                            sprOverlay.angle = self.angle;
                        } 
                        else 
                        {
                            CheckGather();                            
                        }
                    } 
                    else 
                    {
                        // Hiding steps factor by 0.04 per update, 25 updates from upright, and
                        // leaves the ring invisible at its starting angle.
                        if(factor > 0) 
                        {                            
                            self.angle = Tween.ByFunction(initAngle, 0, factor, Tween.EaseOutSine);
                            factor = Utility.StepTowards(factor, 0.04f, 0);
                            if(factor <= 0) 
                            {
                                self.angle = initAngle;
                                self.Visible = false;
                                sprOverlay.Visible = false;
                            }
                            sprOverlay.angle = self.angle;
                        }
                    }                
                } 

                // This is a separate check rather than an else branch, so a gather started by
                // CheckGather above begins its effect in the same update.
                if(status == Status.Gathered) 
                {
                    UpdateGatherEffect();
                }
            }
            base.Update(parent);            
        }

        public void Show()
        {
            if(!self.ShouldDelete()) 
            {
                if(self.IsInsideView(level))
                    AudioManager.PlaySound("RingTargetShow", "crush2");

                show = true;
                self.Visible = true;
                sprOverlay.Visible = true;   
            }
        }

        public void Hide()
        {
            if(!self.ShouldDelete()) 
            {
                if(self.IsInsideView(level))
                    AudioManager.PlaySound("RingTargetHide", "ring_miss");

                show = false;
                // The ring stays visible until the hide tween ends in Update; only the overlay's
                // layer changes right away.
                sprOverlay.Layer = self.Layer;
            }            
        }

        private void CheckGather()
        {
            var heroRect = level.hero.collisionRect;
            var selfRect = self.DestinationRect;
            // The hit test uses the drawn rectangle moved back by the origin, not the shrunken
            // colRect.
            var colRect = new Rectangle(selfRect.X-(int)self.origin.X, selfRect.Y-(int)self.origin.Y, selfRect.Width, selfRect.Height);
            
            if(heroRect.Intersects(colRect)) 
            {
                AudioManager.PlaySound("RingTargetGathered", "ring_get");
                level.CoinMaker.GetCoin(3);
                level.CoinMaker.SaveCoinValue(3);
                level.CurrentPlayerInfo.currentRings.Add(self.spriteID);
                status = Status.Gathered;
                currentEffectFrame = 0;
                shader.Active = true;

                // Moving to a middle origin would shift the drawn sprite, so X and Y shift by the
                // change in origin. For example, an origin change from (0,0) to (32,16) adds 32
                // and 16.
                Vector2 offset = self.origin;
                
                self.setOriginMiddle();
                
                self.X += (int)(self.origin.X - offset.X);
                self.Y += (int)(self.origin.Y - offset.Y);
                
                // The overlay takes the new origin and position so that the gather effect scales
                // both about the same point.
                sprOverlay.SetOrigin(self.origin);
                sprOverlay.SetPosition(self.Pos);
            }
        }
    }
}
