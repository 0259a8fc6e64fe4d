/*
 * A gawk that moves toward the hero in bursts. Each flap sets a speed of 4 plus a random part,
 * along the angle to the hero with up to 10 degrees of error, and the speed then drops by 0.1 per
 * update.
 */
using Owlboy.ScreenManagement;
using Microsoft.Xna.Framework;
using GamedevUtility;

namespace Owlboy.GameMovements.EnemyMovements
{
    public class GawkGray : EnemyGawkMovement
    {
        private float flySpeed;
        private float flyAngle;

        public GawkGray(Level level, TextureSprite self) : base(level, self)
        {
            SetStats(7, 4, 6, false);
        }

        protected override void PerformMovement()
        {
            TextureSprite heroSprite = level.hero;

            if (self.Animator.CurrentAnimation == 0)
            {
                flySpeed = Utility.StepTowards(flySpeed, .1f, 0);

                velocity = new Vector2(flySpeed * Geometry.Cos(flyAngle), flySpeed * Geometry.Sin(flyAngle));

                flapTimer--;
                // A new flap needs both the timer (60 plus up to 30 updates) to run out and the
                // last flap animation to finish. For example, a speed of 6 dies out after 60
                // updates.
                if (flapTimer <= 0 && self.Animator.AnimationFinished)
                {
                    self.Animator.setAnimation(0, true);
                    flapTimer = 60 + Utility.Randomize(30);

                    if (self.IsInsideView(level))
                        AudioManager.PlaySound("GawkGrayFlap", "gawkFlap");

                    flySpeed = 4 + Utility.Randomize(4);
                    flyAngle = Geometry.PointDirection(self.X, self.Y, heroSprite.X, heroSprite.Y) + Geometry.Rad(10 - Utility.Randomize(20));
                }

                pos += velocity;
                self.SetPosition(pos);
                CheckFlipped();
            }
        }
    }
}
