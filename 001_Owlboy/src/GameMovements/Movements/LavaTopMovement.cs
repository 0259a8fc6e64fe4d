/*
 * Makes one surface tile bob around the Y it had when the animator was created. Its velocity is
 * pushed back toward that rest Y on each active update.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;
using static GamedevUtility.Geometry;
using static GamedevUtility.Utility;

namespace Owlboy.GameMovements.Movements
{
    public class LavaTopMovement : SpriteAnimator
    {
        private readonly TextureSprite sprSisterLeft;
        private readonly TextureSprite sprSisterRight;

        private readonly int originalY;

        private float offsetY;
        private float velocityY;

        public LavaTopMovement(Level level, TextureSprite self, TextureSprite sprSisterLeft, TextureSprite sprSisterRight)
            : base(level, self)
        {
            this.sprSisterLeft = sprSisterLeft;
            this.sprSisterRight = sprSisterRight;

            originalY = self.Y;

            // Each tile starts displaced by 2 minus a rounded random value, so neighbouring tiles
            // start at different heights.
            offsetY = 2 - 4.Randomize().Round();

            self.Y = self.Y + (int) offsetY;

            // The starting velocity shrinks as the start moves away from rest; a tile that starts
            // at its rest Y gets 0.1.
            velocityY = 0.1f - Distance(self.Y, originalY) / 20f;
        }

        public override void Update(Sprite parent)
        {
            if (active)
            {
                // Below rest (larger Y), velocity loses 0.005 per update; otherwise it gains
                // 0.005, so the tile swings back and forth across originalY. offsetY stays a float
                // and only the sprite Y is truncated. Clearing active freezes the tile where it
                // is.
                if (self.Y > originalY)
                {
                    velocityY -= 0.005f;
                }
                else
                {
                    velocityY += 0.005f;
                }

                offsetY += velocityY;

                self.Y = (int) (originalY + offsetY);
            }

            base.Update(parent);
        }
    }
}
