/*
 * Lets the hero open the map screen from a sign. When the hero overlaps the sign, the hero's
 * gravity collision flag at index 3 is set and X is pressed, it sets the reveal-all flag and
 * pushes a MapScreen.
 */
using GamedevUtility;
using Microsoft.Xna.Framework;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;
using Owlboy.Screens;

namespace Owlboy.GameMovements.Movements
{
    public class SignMap : SpriteAnimator
    {
        public SignMap(Level level, TextureSprite self) : base(level, self)
        {
        }
    
        public override void Update(Sprite parent)
        {
            base.Update(parent);
            var sprHero = level.hero;
            var hMove = level.heroMove;
            if(sprHero.collisionRect.Intersects(self.collisionRect) && hMove.gravity.collision[3])
            {
                // Input is read only on ticks when both conditions hold, so pressing X elsewhere
                // does nothing here.
                Input keyState = Input.State;
                if(keyState.XPressed){
                    GameInfo.revealAllOnMapOpen = true;
                    level.heroMove.screenManager.AddScreen(new MapScreen(level), -1);
                }
            }
        }
    }
}
