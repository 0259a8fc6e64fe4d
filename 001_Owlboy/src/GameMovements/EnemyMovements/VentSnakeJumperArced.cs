/*
 * Launches the snake again and again along an arc from origPos, using numbers from args. The args
 * are: 0 the first delay, 1 frames between launches, 2 frames the mouth stays closed, 3 launch
 * speed, 4 launch angle in degrees, 5 frames of flight per jump, and an optional 6, the gravity
 * direction in degrees, which defaults to 90. While the countdown is in its last 60 frames, steam
 * puffs from the second defined rectangle. At zero every sprite snaps back to origPos and the head
 * gets launchVelocity. The head then gains 0.12 per frame along gravityDirection until the flight
 * frames run out.
 */
using GamedevUtility;
using Microsoft.Xna.Framework;

namespace Owlboy.GameMovements.EnemyMovements
{
    public class VentSnakeJumperArced : VentSnakeJumper
    {
        private Vector2 pos;
        private Vector2 velocity;
        private Vector2 launchVelocity;
        private int stopJumpTimer;
        private int stopJumpTimerOrig;
        private float gravityDirection;

        public VentSnakeJumperArced(Level level, TextureSprite self, string[] args) : base(level, self, args)
        {
            // Parsing needs at least six args; more than seven are ignored.
            jumpTimer = int.Parse(args[0]);
            frequencyTimer = int.Parse(args[1]);
            animCooldown = int.Parse(args[2]);
            origAnimCooldown = animCooldown;
            var velocityFactor = Parse.AsFloat(args[3]);
            var velocityDirection = Utility.ToRadians(int.Parse(args[4]));
            stopJumpTimer = int.Parse(args[5]);
            stopJumpTimerOrig = stopJumpTimer;
            launchVelocity = Geometry.ToVector(velocityFactor, velocityDirection);
            pos = GamedevUtility.Utility.AsVector2(self.Position);
            origPos = pos;
            if (args.Length > 6)
            {
                gravityDirection = Utility.ToRadians(int.Parse(args[6]));
            }
            else
            {
                gravityDirection = Utility.ToRadians(90);
            }
            KnockOutHero = true;
        }

        public override void Update(Sprite parent)
        {
            if(active)
            {
                if (jumpTimer <= 60)
                {
                    // The check runs before the decrement, and the timer resets on reaching 0, so
                    // puffs fire at 56, 48, …, 8. They face against the launch direction, and
                    // definedRectangles must have a second entry.
                    if (jumpTimer % 8 == 0)
                    {
                        var hitBox = self.definedRectangles[1];
                        var dustX = hitBox.X + Utility.Randomize(hitBox.Width);
                        var dustY = hitBox.Y + Utility.Randomize(hitBox.Height);
                        var dustDirection = Geometry.GetAngle(launchVelocity) + Geometry.Rad(180);
                        CreateHitSteamEffect(dustX, dustY, dustDirection, 15, 1, 8);
                    }
                }
                jumpTimer--;
                if(jumpTimer <= 0)
                {
                    pos = origPos;
                    self.SetPosition(pos);
                    jumpTimer = frequencyTimer;
                    moving = true;
                    self.Animator.setAnimation(0);
                    animCooldown = origAnimCooldown;
                    effectTimer = 5;
                    // Includes the head, so the whole chain starts stacked at the launch point.
                    foreach (var sprite in tailList)
                    {
                        sprite.SetPosition(origPos);
                    }
                    velocity = launchVelocity;
                }

                if(moving)
                {
                    velocity += Geometry.ToVector(0.12f, gravityDirection);
                    pos += velocity;
                    self.SetPosition(pos);
                    stopJumpTimer--;
                    // The mouth closes again, the timer is re-armed, and moving turns off, which
                    // stops the base chain and tail updates.
                    if (stopJumpTimer <= 0)
                    {
                        self.Animator.setAnimation(0);
                        stopJumpTimer = stopJumpTimerOrig;
                        moving = false;
                    }
                }
            }
            base.Update(parent);
        }
    }
}
