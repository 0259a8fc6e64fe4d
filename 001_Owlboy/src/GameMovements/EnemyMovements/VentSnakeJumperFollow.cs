/*
 * A vent snake that homes in on the hero once the hero enters its first defined rectangle. Until
 * then it stays inactive. On trigger it resets to origPos, pulls its tail pieces there and
 * launches at speed 6 toward the hero. While moving it accelerates toward the hero; after enough
 * time outside that rectangle it stops advancing, counts back down and relaunches. base.Update
 * runs every frame in both states.
 */
using GamedevUtility;
using Microsoft.Xna.Framework;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;

namespace Owlboy.GameMovements.EnemyMovements
{
    public class VentSnakeJumperFollow : VentSnakeJumper
    {
        private Vector2 pos, velocity;
        private int turnCooldown;
        private bool turning;
        private int wallCrashCooldown;

        public VentSnakeJumperFollow(Level level, TextureSprite self) : base(level, self, null)
        {
            pos = origPos;
            active = false;
        }

        public override void Update(Sprite parent)
        {
            var hero = level.hero;
            if (active)
            {
                if (moving)
                {
                    var look = Geometry.PointDirection(self.X, self.Y, hero.X, hero.CenterY);
                    // Adds 0.16 per frame toward the hero, with each axis clamped to ±8, so the
                    // snake curves and overshoots rather than turning sharply.
                    velocity += Geometry.ToVector(0.16f, look);
                    velocity.X = Utility.Clamp(velocity.X, -8, 8);
                    velocity.Y = Utility.Clamp(velocity.Y, -8, 8);
                    
                    if (!turning)
                    {
                        pos = pos + velocity;
                        self.SetPosition(pos);
                        if (!self.collisionRect.Intersects(self.definedRectangles[0]))
                        {
                            // The counter is not reset while the snake is inside the rectangle, so
                            // 120 frames outside in total, not in a row, trigger a turn.
                            turnCooldown++;
                            if(turnCooldown >= 120)
                            {
                                turning = true;
                            }
                        }

                    }
                    else
                    {
                        // Counts down from the value reached (120), so the position is not
                        // advanced here for about as many frames before the relaunch at speed 6.
                        turnCooldown--;
                        if (turnCooldown <= 0)
                        {
                            var aim = Geometry.PointDirection(self.X, self.Y, hero.X, hero.CenterY);
                            velocity = Geometry.ToVector(6, aim);
                            turning = false;
                        }
                    }
                }
            }
            else
            {
                if (level.hero.collisionRect.Intersects(self.definedRectangles[0]))
                {
                    active = true;
                    pos = origPos;
                    self.SetPosition(pos);
                    jumpTimer = frequencyTimer;
                    moving = true;
                    self.Animator.setAnimation(0);
                    animCooldown = origAnimCooldown;
                    effectTimer = 5;
                    foreach (TextureSprite piece in tailList)
                    {
                        piece.SetPosition(origPos);
                    }

                    {
                        var aim = Geometry.PointDirection(self.X, self.Y, hero.X, hero.CenterY);
                        velocity = Geometry.ToVector(6, aim);
                    }
                }
            }


            base.Update(parent);
        }
    }
}
