/*
 * A search light whose min and max angle arguments default to zero, and whose idle angle is zero.
 * Each search turns it a further 90 degrees. It first fades the light to white at 0.6 alpha, then
 * eases the angle over about 50 frames while the caster shakes and, when visible, a rising sound
 * plays. Reaching the angle moves the light to ReachedTarget. If the hero overlaps its rectangles
 * and is confirmed found, it switches to Targeting.
 */
using System.Linq;
using Microsoft.Xna.Framework;
using GamedevUtility;
using static GamedevUtility.Parse;
using static GamedevUtility.Geometry;
using static GamedevUtility.Option;
using static GamedevUtility.Utility;
using Owlboy;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;
using Owlboy.GameMovements.BulletMovements;
using Owlboy.GameMovements.Movements;

namespace Owlboy.GameMovements.EnemyMovements
{
    public class CircleSearchLight : SearchLight
    {
        private float cogRatio;
        private float target;
        private float previous;

        public CircleSearchLight(Level level, TextureSprite self, Arguments args) : base(level, self, new Arguments(new string[]
            {
                "minAngle:0",
                "maxAngle:0"
            }).Combine(args))
        {
            ReachedTargetBounceTime = 20;
        }

        protected override void StartSearching()
        {
            cogRatio = 0;
            previous = light.angle;
            // Each search starts from wherever the light points now, so repeated searches keep
            // turning in quarter turns.
            target = light.angle + Geometry.Rad(90);
        }

        protected override void UpdateSearching()
        {
            light.Tint = light.Tint.StepTowards(5, Color.White);
            light.Alpha = light.Alpha.StepTowards(0.02f, 0.6f);

            // No rotation or hero check happens until the fade has reached 0.6.
            if (light.Alpha.IsCloseTo(0.6f))
            {
                float a = light.angle;
                bool done = MoveTowardsAngle(ref a, ref target, ref previous);
                SetAngle(a.AsRad());
                currentAngle = a.AsRad();

                if (done)
                {
                    CurrentState = State.ReachedTarget;
                }

                var lines = self.definedRectangles.ToArray();
                if (level.hero.CollidesWith(lines))
                {
                    if (CheckFoundHero())
                    {
                        CurrentState = State.Targeting;
                    }
                }
            }
        }

        protected override Rad IdleAngle()
        {
            return new Rad(0);
        }

        private bool MoveTowardsAngle(ref float angle, ref float target, ref float previousAngle)
        {
            // Adding 0.02 per call gives roughly 50 frames per quarter turn; the same ratio sets
            // the sound's pitch.
            cogRatio += 0.02f;

            // Ease-in-sine starts slowly and speeds up toward the target.
            var newRad = new Rad(Tween.ByFunction(previousAngle, target, cogRatio, Tween.EaseInSine));
            angle = newRad;

            shakeLightCaster.self.Offset = Geometry.ToVector(1, Utility.Randomize(Geometry.Rad(360)));
            bool inside = self.IsInsideView(level);
            if (inside && level.ticks % 7 == 0) AudioManager.PlaySoundPitched("CircleSearchLightMove", "crushSmall", cogRatio, 3, true);

            // Finishes when within 0.001 of the target or once the ratio reaches 1, then snaps
            // exactly to the target.
            bool reachedTarget = newRad.CloseTo(target.AsRad(), 0.001f) || cogRatio >= 1;
            if (reachedTarget)
            {
                if (inside)
                {
                    shakeLightCaster.SetShakeAmount(2, 2, true);
                    AudioManager.PlaySound("CircleSearchLightReachedTarget", "crush", 3);
                }
                angle = target;
            }
            return reachedTarget;
        }
    }
}
