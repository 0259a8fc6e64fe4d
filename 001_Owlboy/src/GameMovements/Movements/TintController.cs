/*
 * Fades a sprite's tint back to a resting color. SetTint jumps to a new color right away, and each
 * active frame then moves the red, green and blue channels toward the resting color by a fixed
 * amount on a 0–255 scale. Alpha is not changed.
 */
using GamedevUtility;
using Microsoft.Xna.Framework;
using Owlboy.ScreenManagement.Animators;
using Owlboy.Screens;

namespace Owlboy.GameMovements.Movements
{
    public class TintController : SpriteAnimator
    {
        float tintPerStep;
        Color normalTint;
        Color currentTint;
        public TintController(Level level, TextureSprite self, Color normalTint, float tintPerStep = 1)
            : base(level, self)
        {
            this.normalTint = normalTint;
            this.tintPerStep = tintPerStep;
            this.currentTint = normalTint;
        }

        /// <summary>
        /// The step set here also becomes the fade speed for later fades, until it is changed
        /// again.
        /// </summary>
        public void SetTint(Color tint, float tintEveryStep = 1)
        {
            currentTint = tint;
            self.Tint = tint;
            this.tintPerStep = tintEveryStep;
        }
        
        public override void Update(Sprite parent)
        {
            if (active && currentTint != normalTint)
            {
                // Working in 0–255 units makes tintPerStep a per-frame byte amount. For example, a
                // red of 100 with a resting red of 255 and a step of 1 takes 155 frames to
                // recover.
                Vector3 current = currentTint.ToVector3() * 255;
                Vector3 target = normalTint.ToVector3() * 255;
                current.X = current.X.StepTowards(tintPerStep, target.X);
                current.Y = current.Y.StepTowards(tintPerStep, target.Y);
                current.Z = current.Z.StepTowards(tintPerStep, target.Z);
                currentTint.R = (byte)current.X;
                currentTint.G = (byte)current.Y;
                currentTint.B = (byte)current.Z;

                self.Tint = currentTint;
            }
            base.Update(parent);
        }
    }
}
