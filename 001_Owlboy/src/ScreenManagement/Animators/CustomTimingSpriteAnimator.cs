using Microsoft.Xna.Framework;
using System.Collections.Generic;

namespace Owlboy.ScreenManagement.Animators
{
    /// <summary>
    /// Lets single frames of an animation hold for their own delay, and shifts the sprite by a
    /// per-animation offset on entering that animation.
    /// </summary>
    public class CustomTimingSpriteAnimator : TextureSpriteAnimator
    {
        readonly Dictionary<System.Tuple<int, int>, float> customTimings;
        readonly Dictionary<int, Point> offsets;

        public CustomTimingSpriteAnimator(SpriteHandler spriteHandler, TextureSprite self, int maxAnims)
            : base(spriteHandler, maxAnims)
        {
            this.self = self;
            customTimings = new Dictionary<System.Tuple<int, int>, float>();
            offsets = new Dictionary<int, Point>();
        }

        public CustomTimingSpriteAnimator(Level level, TextureSprite self, int maxAnims) 
            : base(level, self, maxAnims)
        {
            customTimings = new Dictionary<System.Tuple<int, int>, float>();
            offsets = new Dictionary<int, Point>();
        }

        /// <summary>
        /// Sets an individual sprite frame delay with an arbitrary int for the frame identifier.
        /// </summary>
        public void SetFrameDelay(string animation, int frame, float newTiming)
        {
            // Throws if the animation name was never stored.
            int animEnum = storedAnims[animation];
            this.SetFrameDelay(animEnum, frame, newTiming);
        }

        /// <summary>
        /// Sets an individual sprite frame delay with an arbitrary int for the frame identifier.
        /// </summary>
        public void SetFrameDelay(int animation, int frame, float newTiming)
        {
            // Setting the same animation and frame again replaces the earlier timing.
            var tuple = new System.Tuple<int, int>(animation, frame);
            customTimings[tuple] = newTiming;
        }

        /// <summary>
        /// Sets the specified animation frame range to have the specified new timing.
        /// </summary>
        /// <param name="minFrame">Minimum frame to target (inclusive)</param>
        /// <param name="maxFrame">Maximum frame to target (inclusive)</param>
        public void SetFrameDelay(string animation, int minFrame, int maxFrame, float newTiming)
        {
            int animEnum = storedAnims[animation];
            // Both ends are included, so minFrame 2 and maxFrame 4 set frames 2, 3 and 4. If
            // maxFrame is below minFrame, nothing changes.
            for (int i = minFrame; i < maxFrame + 1; i++)
            {
                this.SetFrameDelay(animEnum, i, newTiming);
            }
        }

        /// <summary>
        /// Applies an offset when transitioning to the provided animations.
        /// </summary>
        /// <param name="animations">Animations that, when transitioned to, will trigger the offset to be applied.</param>
        public void SetAnimationOffset(int xOffset, int yOffset, params int[] animations)
        {
            foreach(var anim in animations)
            {
                // An animation listed in an earlier call is overwritten by the latest offset.
                offsets[anim] = new Point(xOffset, yOffset);
            }
        }

        protected override void OnFrameChange()
        {
            if (customTimings.Count > 0)
            {
                // Tuple keys compare by value, so a fresh tuple finds the stored timing.
                var key = new System.Tuple<int, int>(CurrentAnimation, currentFrame);
                var maybeTiming = GamedevUtility.Option.GetMaybe(customTimings, key);
                if (maybeTiming.HasValue)
                {
                    setCustomSpeed(maybeTiming.Value);
                    adjustedTiming = true;
                }
                else if (adjustedTiming)
                {
                    restoreAnimationSpeed();
                }
            }
        }

        bool adjustedTiming;
        protected override void OnAnimationChange()
        {
            if(offsets.Count > 0)
            {
                var maybeOffset = GamedevUtility.Option.GetMaybe(offsets, currentAnim);
                // Once any offset exists, animations without one reset the offset to zero instead
                // of keeping the previous one.
                if(maybeOffset.HasValue)
                {
                    Point offset = maybeOffset.Value;
                    self.offsetX = offset.X;
                    self.offsetY = offset.Y;
                }
                else
                {
                    self.offsetX = 0;
                    self.offsetY = 0;
                }
            }

            // Clears the flag so that a new animation does not restore speed on its first frame
            // without a custom timing.
            adjustedTiming = false;
        }
    }
}
