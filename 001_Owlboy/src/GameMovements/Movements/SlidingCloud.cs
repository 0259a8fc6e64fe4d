/*
 * Scrolls its sprite horizontally by speed pixels per update and jumps back to the starting X
 * after it has travelled one sprite width.
 */
using GamedevUtility;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;

namespace Owlboy.GameMovements.Movements
{
    internal class SlidingCloud : SpriteAnimator
    {
        private float speed;
        /// <summary>
        /// A float position lets fractional speeds such as 0.3 accumulate. Only the truncated value
        /// is written to parent.X.
        /// </summary>
        private float x;
        private int origX;
        private int width;

        public SlidingCloud(Level level, TextureSprite self, string[] args)
            : base(level, self)
        {
            speed = 1f;
            x = self.X;
            origX = self.X;
            width = self.Width;
            active = true;
            self.UpdateOffscreen = true;

            // args[0] sets the speed (default 1) and args[1] the alpha. A negative speed moves
            // left and wraps at origX - width.
            if (args.Length != 0)
            {
                speed = Parse.AsFloat(args[0]);
            }

            if (args.Length > 1)
            {
                self.Alpha = Parse.AsFloat(args[1]);
            }
        }

        public override void Update(Sprite parent)
        {
            if (active)
            {
                x += speed;

                // For example, with origX 100, width 50 and speed 2, x runs 102, 104 … until it
                // reaches 150, then resets to 100. A speed of 0 never wraps.
                if (speed > 0f)
                {
                    if (x >= origX + width)
                    {
                        x = origX;
                    }
                }
                else if (x <= origX - width)
                {
                    x = origX;
                }

                // The parent's X is overwritten on every active update, so other code moving the
                // sprite horizontally has no lasting effect.
                parent.X = (int)x;
            }
        }
    }
}
