/*
 * Moves and fades a sprite linearly from StartRect and StartAlpha to EndRect and EndAlpha over
 * AnimateSeconds, starting DelaySeconds after StartSeconds. Each update sets DestinationRect and
 * Alpha from the elapsed fraction. The final update snaps both to their end values and sets done,
 * after which updates do nothing.
 */
using System;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;

namespace Owlboy.ScreenManagement.Animators
{
    public class FlyInSpriteAnimator : SpriteAnimator
    {
        public Rectangle StartRect;
        public Rectangle EndRect;

        public float StartAlpha = 1.0f;
        public float EndAlpha = 1.0f;

        /// <summary>
        /// Set once the end values have been applied; all later updates return early.
        /// </summary>
        private bool done;

        public FlyInSpriteAnimator(SpriteHandler spriteHandler, Rectangle startRect, Rectangle endRect)
            : base(spriteHandler)
        {
            StartRect = startRect;
            EndRect = endRect;
            done = false;
        }

        public override void Update(Sprite parent)
        {
            Sprite thisParent = parent;

            if (thisParent == null)
            {
                Exception e = new Exception("The parent of a FlyInSpriteAnimator needs to be of type Sprite");
                throw e;
            }

            double currentAnimProgress = _spriteHandler.CurrentElapsedTime - StartSeconds;

            if (currentAnimProgress < DelaySeconds)
            {
                return;
            }

            double normalProgress = (currentAnimProgress - DelaySeconds) / AnimateSeconds;

            if (Loop)
            {
                // With Loop set, the fraction wraps into the 0 to 1 range, so it never reaches 1
                // and the animation never finishes.
                normalProgress = normalProgress % 1.0;
            }

            if (done) return;
            if (normalProgress >= 1.0)
            {
                thisParent.DestinationRect = EndRect;
                thisParent.Alpha = EndAlpha;
                done = true;
                return;
            }

            // Each delta is truncated to int. An X change of 100 gives 25 at progress 0.25 and 33
            // at 0.333.
            int xs = (int)((EndRect.X - StartRect.X) * normalProgress);
            int ys = (int)((EndRect.Y - StartRect.Y) * normalProgress);
            int widths = (int)((EndRect.Width - StartRect.Width) * normalProgress);
            int heights = (int)((EndRect.Height - StartRect.Height) * normalProgress);
            float alphas = (float)((EndAlpha - StartAlpha) * normalProgress);

            thisParent.DestinationRect = new Rectangle(StartRect.X + xs, StartRect.Y + ys, StartRect.Width + widths, StartRect.Height + heights);
            thisParent.Alpha = StartAlpha + alphas;
        }
    }
}
