/*
 * Speed-line effect sprite that slides sideways every Update, fades in for its first updates, then
 * fades out and destroys itself.
 */
using Microsoft.Xna.Framework;
using GamedevUtility;
using Owlboy.ScreenManagement.Animators;


namespace Owlboy.GameMovements.Movements
{
    public class HorizontalSpeedlineMovement : SpriteAnimator
    {
        public float velocityX;
        public float alphaCoeff;
        readonly float speedCoeff;
        int delay;

        public HorizontalSpeedlineMovement(Level level, TextureSprite self, float speedCoeff)
            : base(level, self)
        {
            this.speedCoeff = speedCoeff;
            self.UpdateOffscreen = true;
            self.Alpha = 0f;
            delay = 40;
        }

        public override void Update(Sprite parent)
        {
            base.Update(parent);
            // The step is truncated to whole pixels. For example, velocityX 0.4 with speedCoeff 2
            // gives 0.8, which does not move the sprite.
            self.X += (int)(this.velocityX * speedCoeff);
            self.SetScale(this.speedCoeff);
            // delay is decremented before the test, so the fade-in lasts 39 Updates. With
            // speedCoeff 2 and alphaCoeff 1 the target alpha is 0.1, reached after 5 steps of
            // 0.02.
            delay--;

            if (delay > 0) {
                var val = 0.2f / speedCoeff; var alphaVal = val * alphaCoeff;
                self.Alpha = Utility.StepTowards(self.Alpha, 0.02f, alphaVal);
            }
            else {
                self.Alpha -= 0.02f;
                if(self.Alpha <= 0f) {
                    self.destroy();
                }
            }
        }
    }
}
