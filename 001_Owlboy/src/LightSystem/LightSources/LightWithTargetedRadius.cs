/*
 * Moves its base radius toward a target at its own speed and adds the same pulse oscillation as
 * PulseLight. Its Update replaces PulseLight's whole update, so neither the base animator update
 * nor PulseLight's step field is used.
 */
using GamedevUtility;
using Owlboy.ScreenManagement.Renderers;

namespace Owlboy.LightSystem.LightSources
{
    /// <summary>
    /// Light source that can pulse and move towards a target radius at a set speed, as opposed to 
    /// simply pulsing and following the sprite (PulseLight)
    /// </summary>
    public class LightWithTargetedRadius : PulseLight
    {
        /// <summary>
        /// This is separate from PulseLight's private step field; the two-argument SetTargetRadius
        /// sets both the target and this speed.
        /// </summary>
        private float radiusPerStep;
        public LightWithTargetedRadius(Level level, TextureSprite self, bool registerLight = false, float targetRadius = 0, float radiusPerStep = 0.1f) : base(level, self, registerLight, targetRadius)
        {
            this.radiusPerStep = radiusPerStep;
            currentRadius = targetRadius;
        }

        public void SetTargetRadius(float newTargetRadius, float newRadiusPerStep)
        {
            targetRadius = newTargetRadius;
            radiusPerStep = newRadiusPerStep;
        }

        public override void Update(Sprite parent)
        {
            if (active)
            {
                if (currentRadius < targetRadius)
                {
                    currentRadius += radiusPerStep;

                    // Growing stops exactly at the target, but shrinking is only clamped at zero:
                    // current 10, target 9 and step 3 give 7, then 10, which is clamped back to 9.
                    if (currentRadius >= targetRadius)
                    {
                        currentRadius = targetRadius;
                    }
                }
                else if (currentRadius > targetRadius)
                {
                    currentRadius -= radiusPerStep;

                    if (currentRadius <= 0)
                    {
                        currentRadius = 0;
                    }
                }

                if (currentRadius > 0)
                {
                    if (pulseValue > 0)
                        pulseSpeed -= pulsePerStep;
                    else
                        pulseSpeed += pulsePerStep;

                    pulseValue += pulseSpeed;
                    radius = currentRadius + pulseValue;

                    if (radius < 0)
                        radius = 0;
                }
                else
                {
                    radius = currentRadius;
                }
            }
            // Runs even when inactive, so the rectangle still reflects the current radius and
            // active flag.
            UpdateDestRect();
        }
    }
}
