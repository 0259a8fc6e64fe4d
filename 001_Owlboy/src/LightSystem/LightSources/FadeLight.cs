/*
 * Shrinks a light's radius by a fixed amount each update after an optional countdown, and destroys
 * the light's sprite once the radius reaches zero.
 */
using Owlboy.ScreenManagement.Renderers;

namespace Owlboy.LightSystem.LightSources
{
    public class FadeLight : LightSource
    {
        protected bool fade;
        protected int fadeTimer;
        protected float radiusFadePerStep;

        public FadeLight(Level level, TextureSprite self, bool registerLight = false, float targetRadius = 32, float radiusFadePerStep = 0.1f) : base(level, self, registerLight, targetRadius)
        {
            this.radiusFadePerStep = radiusFadePerStep;
            radius = targetRadius;
        }

        public override void Update(Sprite parent)
        {
            // While the countdown runs, the radius is left alone and the early return also skips
            // UpdateDestRect, so the drawn size stays as it was.
            if (fadeTimer > 0)
            {
                fadeTimer -= 1;
                return;
            }
            else
            {
                // Example: radius 32 with the default 0.1 per step reaches zero after about 320
                // updates; the clamp to zero keeps the size from going negative before destroy.
                if (radius > 0)
                {
                    radius -= radiusFadePerStep;
                    if (radius <= 0)
                    {
                        radius = 0;
                        self.destroy();
                    }
                }
            }

            UpdateDestRect();
        }

        public void StartFade()
        {
            fade = true;
        }

        public void SetFadeTimer(int steps)
        {
            fadeTimer = steps;
        }

        public void SetRadiusPerStep(float newRadiusPerStep)
        {
            radiusFadePerStep = newRadiusPerStep;
        }
    }
}
