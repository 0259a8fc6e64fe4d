/*
 * Shows a random frame of a sprite strip as flickering static, and destroys the sprite after
 * numFrames frame changes.
 */
using Microsoft.Xna.Framework;
using Owlboy.ScreenManagement.Animators;
using Owlboy.ScreenManagement.Renderers;
using GamedevUtility;

namespace Owlboy.GameMovements.ParticleMovements
{
    public class StaticMovement : SpriteAnimator
    {
        int currentFrame = 0, framesShown = 0;
        int numFrames, maxFrame;

        public StaticMovement(Level level, TextureSprite self, int numFrames, int maxFrame)
            : base(level, self)
        {
            this.numFrames = numFrames;
            this.maxFrame = maxFrame;
            Speed = .12f;
        }

        public float Speed { get; set; }

        public override void Update(Sprite parent)
        {
            base.Update(parent);
            if (!active) {
                return;
            }
            // Speed is copied into DelaySeconds on every tick, so changing Speed at any time
            // changes the delay.
            DelaySeconds = Speed;

            // Elapsed time is divided by the frame length over 17 ms: 34 ms frames halve it, and
            // 17 ms frames leave it unchanged.
            float overtimemult = GameInfo.FPS.Milliseconds / 17f;
            double relativeElapsed = (_spriteHandler.CurrentElapsedTime - StartSeconds) / overtimemult;

            if (relativeElapsed >= DelaySeconds) {
                currentFrame = Utility.Randomize(maxFrame);
                framesShown += 1;
            }
            TextureSpriteRenderer renderer = self.TexRenderer;
            // Frame n is read from source x = n * Width, so the strip's frames sit side by side.
            renderer.SetSourceRectX(currentFrame * self.Width);

            if (framesShown >= numFrames) {
                self.destroy();
            }
        }
    }
}
