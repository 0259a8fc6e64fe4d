/*
 * Scrolls a sprite right by half a pixel per frame. Once the sprite has moved more than its own
 * width from where it started, it jumps back to the start.
 */
using GamedevUtility;
using Microsoft.Xna.Framework;
using Owlboy.GameMovements.Movements;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;

namespace Owlboy.GameMovements.EnemyMovements
{
    public class ScrollingShipSky : SpriteAnimator
    {
        private float posX;
        private float origX;
        public ScrollingShipSky(Level level, TextureSprite self) : base(level, self)
        {
            self.UpdateOffscreen = true;
            origX = self.X;
            posX = self.X;
        }

        public override void LoadAdditionalContent()
        {
            base.LoadAdditionalContent();
        }

        public override void Update(Sprite parent)
        {
            // posX keeps the fraction while X is its truncation, so the sprite moves one pixel
            // every two frames.
            posX += 0.5f;
            self.X = (int)posX;

            // Example: with a start of 100 and a width of 320, the sprite resets to 100 when X
            // reaches 421.
            if (self.X > origX + self.Width)
            {
                self.X = (int)origX;
                posX = self.X;
            }
        }
    }
}
