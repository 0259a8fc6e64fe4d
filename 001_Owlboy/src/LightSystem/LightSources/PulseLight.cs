/*
 * Light whose base radius steps toward a target radius, with a small spring-like pulse added each
 * update; the sum becomes the drawn radius. With distinguishable set, AddRadius accumulates onto
 * the target, and once the target is reached the light decays back to zero. Otherwise AddRadius
 * sets the target outright.
 */
using GamedevUtility;

namespace Owlboy.LightSystem.LightSources
{
    public class PulseLight : LightSource
    {
        protected float currentRadius;
        protected float targetRadius;
        public bool distinguishable;
        protected float pulseValue;

        private int maxRadius = 128;
        private float radiusPerStep = 0.5f;

        protected float pulseSpeed = 0.3f;
        protected float pulsePerStep = 0.01f;

        public PulseLight(Level level, TextureSprite self, bool registerLightSource = false, float radius = 0) : base(level, self, registerLightSource, radius)
        {
            // The default step is 8 per update, and the cap used by AddRadius is half the sprite's
            // width.
            radiusPerStep = 0.5f * 16;
            maxRadius = self.Width / 2;
        }

        public PulseLight(Level level, TextureSprite self, string[] args) : this(level, self, false, 0)
        {
            // A first argument of false starts the light inactive, so UpdatePulse leaves its
            // radius alone.
            if (args.Length != 0)
                if (!Utility.IsNull(args[0]))
                    if (args[0] == "false")
                        active = false;
        }

        public int MaxRadius
        {
            get { return maxRadius; }
            set { maxRadius = value; }
        }

        public void SetRadiusPerStep(float newRadiusPerStep)
        {
            radiusPerStep = newRadiusPerStep;
        }

        public void SetRadiusIncludePulse(float value)
        {
            // Sets the base radius directly, skipping the stepping; the pulse is added on the next
            // UpdatePulse.
            currentRadius = value;
        }

        public void SetPulseSpeed(float newPulseSpeed, float newPulsePerStep = 0.01f)
        {
            pulseSpeed = newPulseSpeed;
            pulsePerStep = newPulsePerStep;
        }

        public float GetRadiusPure()
        {
            return currentRadius;
        }

        public void SetTargetRadius(float newTargetRadius)
        {
            targetRadius = newTargetRadius;
        }

        public float GetTargetRadius()
        {
            return targetRadius;
        }

        public override void Update(Sprite parent)
        {
            base.Update(parent);
            UpdatePulse();
            UpdateDestRect();
        }

        protected virtual void UpdatePulse()
        {
            if (active)
            {
                // Radii are compared after rounding, so a base radius within rounding distance of
                // the target counts as arrived and stops stepping.
                if (Utility.Round(currentRadius) != Utility.Round(targetRadius))
                {
                    currentRadius = Utility.StepTowards(currentRadius, radiusPerStep, targetRadius);
                }
                else if (distinguishable == true && currentRadius > 0)
                {
                    // Target and base decay together by 0.1 per update, so the rounded comparison
                    // keeps them matched until both reach zero.
                    targetRadius -= 0.1f;
                    currentRadius -= 0.1f;

                    if (currentRadius <= 0)
                    {
                        currentRadius = 0;
                        targetRadius = 0;
                    }
                }

                if (currentRadius > 0)
                {
                    // Speed is pulled down while the offset is positive and pushed up otherwise.
                    // From offset 0, speed 0.3 and 0.01 per step, the offset goes 0.31, 0.61, 0.90
                    // and keeps rising more slowly until the speed turns negative, then swings
                    // back through zero.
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
        }

        public void AddRadius(float value)
        {
            if (distinguishable)
            {
                targetRadius += value;
                if (targetRadius > maxRadius)
                    targetRadius = maxRadius;
            }
            else
            {
                // 999 means the largest radius, and any other value replaces the target with no
                // cap. Example with cap 64: a distinguishable light with target 60 given 10 ends
                // at 64.
                if (value == 999)
                    targetRadius = maxRadius;
                else targetRadius = value;
            }
        }
    }
}
