/*
 * Moves one lava pixel launched by LavaDropSpawner, applying drag and gravity each update, and
 * destroys it once it fades out or passes the bottom of its spawn rectangle.
 */
using GamedevUtility;
using Microsoft.Xna.Framework;
using Owlboy.ScreenManagement.Animators;

namespace Owlboy.GameMovements.Movements
{
    public class LavaDropPixel : SpriteAnimator
    {
        public LavaDropPixel(Level level, TextureSprite self, float speed, float angle, int bottomY) : base(level,
            self)
        {
            pos = self.Pos;
            velocity = Geometry.ToVector(speed, angle);
            this.bottomY = bottomY;
        }

        public override void Update(Sprite parent)
        {
            if (active)
            {
                velocity.X = Utility.StepTowards(velocity.X, 0.05f);
                // Gravity adds 0.1 per update and is capped at 6, so from rest the cap is reached
                // after 60 updates.
                velocity.Y += 0.1f;
                if (velocity.Y > 6f)
                {
                    velocity.Y = 6f;
                }

                pos += velocity;
                self.SetPosition(pos);
                self.Alpha -= 0.01f;
                // Alpha falls by 0.01 per update, so a drop that starts at alpha 1 lasts at most
                // 100 updates if it stays above bottomY.
                if (self.Alpha <= 0f || self.Y > bottomY)
                {
                    self.destroy();
                }
            }

            base.Update(parent);
        }

        private Vector2 pos;

        private Vector2 velocity;

        private int bottomY;
    }
}
