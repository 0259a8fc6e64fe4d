/*
 * An enemy vent snake driven by a four-state machine on top of VentSnakeJumper. It waits in Hiding
 * until the hero touches any of its defined rectangles. In Borrowing it steers toward the hero
 * with capped speed. When its own collision box enters one of those rectangles it switches to
 * Soaring and moves under a fixed pull, then drops back to Borrowing once it is inside none of
 * them. Escaping, set by Escape or by the hero reaching the optional escape rectangle, flies away
 * from the hero and destroys the snake and its tail once far outside the camera view.
 */
using GamedevUtility;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Owlboy.GameMovements.Movements;
using Owlboy.GameMovements.PlayerMovements;
using Owlboy.LightMovements;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;
using System;
using ParticleMovement = Owlboy.GameMovements.Movements.ParticleMovement;

namespace Owlboy.GameMovements.EnemyMovements
{
    public class VentSnakeWallBorrower : VentSnakeJumper
    {
        /// <summary>
        /// Position is kept as floats and pushed to the sprite with SetPosition each step, so
        /// sub-pixel motion accumulates.
        /// </summary>
        private Vector2 pos,velocity;
        /// <summary>
        /// Angle in radians of the acceleration added each step; in Borrowing it tracks the hero
        /// unless turnTimer holds it fixed.
        /// </summary>
        private float gravityDirection;
        private Status status;
        private SpriteList particleLayer;
        /// <summary>
        /// Where and at what angle the last exit or entry happened, and how many more steps burrow
        /// particles are spawned there.
        /// </summary>
        private Vector2 borrowOutPos, borrowInPos;
        private int borrowInTimer, borrowOutTimer;
        private float borrowInAngle, borrowOutAngle;
        private float angleOffset;
        /// <summary>
        /// The defined rectangle the snake is inside while Soaring; Rectangle.Empty after a search
        /// means it is inside none.
        /// </summary>
        private Rectangle currentRect;
        /// <summary>
        /// While positive, the current gravityDirection is kept instead of being recomputed.
        /// </summary>
        private int turnTimer;
        /// <summary>
        /// Cap on velocity length for the current state; it and accel are re-rolled at each state
        /// change.
        /// </summary>
        private float speed;
        private float accel;
        /// <summary>
        /// Zero-based index into definedRectangles, or -1 for none.
        /// </summary>
        private int escapeRect=-1;
        private int moveEffectTimer;
        /// <summary>
        /// Toggles with each dust puff, so successive puffs sit on alternate sides of the path.
        /// </summary>
        private bool flipEffect;
        private enum Status
        {
            Hiding, Borrowing, Soaring, Escaping
        }

        /// <summary>
        /// Passes an empty args array to the base. speed and accel get random offsets so several
        /// snakes in one room don't move in step. Particles go to the level's "behind" layer.
        /// </summary>
        public VentSnakeWallBorrower(Level level, TextureSprite self) : base(level, self, new string[0])
        {
            active = false;
            status = Status.Hiding;
            KnockOutHero = true;
            particleLayer = level.layerDictionary["behind"];
            InvulnerableToPunch = true;
            enemyDamage = 15;
            self.Visible = true;
            foreach (var piece in tailList)
            {
                piece.Visible = true;
            }

            pos = self.Pos;
            self.SetPosition(pos);
            accel = 0.1f + Utility.Randomize(0.1f);
            speed = 4 + Utility.Randomize(2);
        }

        public VentSnakeWallBorrower(Level level, TextureSprite self, string[] args) : this(level, self)
        {
            if (args.Length >= 1 && !Utility.IsNull(args[0]))
            {
                // args[0] is one-based, so "1" selects definedRectangles[0].
                escapeRect = Parse.AsInt(args[0])-1;
            }
        }

        public void Escape()
        {
            status = Status.Escaping;
        }

        public override void Update(Sprite parent)
        {
            if (active)
            {
                var hero = level.hero;
                // Checked before the switch, so the escape takes effect in the same step; once the
                // snake is Escaping, it is not re-triggered.
                if (status != Status.Escaping && escapeRect != -1 && hero.collisionRect.Intersects(self.definedRectangles[escapeRect]))
                {
                    Escape();
                }

                switch (status)
                {
                    case Status.Hiding:
                        // Any rectangle triggers the chase; break only leaves the foreach.
                        foreach (var rect in self.definedRectangles)
                        {
                            if (hero.collisionRect.Intersects(rect))
                            {
                                status = Status.Borrowing;
                                break;
                            }
                        }

                        break;
                    case Status.Escaping:
                        // The pull points directly away from the hero: the direction to the hero
                        // plus 180°.
                        gravityDirection = Geometry.PointDirection(pos, hero.Pos) + Utility.ToRadians(180);
                        velocity += Geometry.ToVector(accel, gravityDirection);
                        // Adds the pull, then rescales velocity to min(length, speed) while
                        // keeping its direction. Example: a length of 6.2 with speed 5 becomes 5
                        // along the same angle, while a length of 3 stays 3.
                        var newVelocity = Math.Min(velocity.Length(), speed);
                        var newDirection = Geometry.GetAngle(velocity);
                        velocity = Geometry.ToVector(newVelocity, newDirection);
                        pos += velocity;
                        self.SetPosition(pos);

                        //Check if outside of room
                        var view = level.cam.GetViewRect();

                        // Destroys the snake and every tail piece once it is more than 200 pixels
                        // beyond any edge of the camera view.
                        if (pos.X < view.Left - 200 || pos.X > view.Right + 200 || pos.Y < view.Top - 200 ||
                            pos.Y > view.Bottom + 200)
                        {
                            foreach (var piece in tailList)
                            {
                                piece.destroy();
                            }

                            self.destroy();
                        }

                        break;
                    case Status.Borrowing:
                        // After the snake re-enters Borrowing, turnTimer keeps the jittered
                        // heading for its remaining steps. When it runs out, speed is re-rolled,
                        // and from then on the pull follows the hero every step.
                        if (turnTimer > 0)
                        {
                            turnTimer--;
                            if (turnTimer <= 0)
                            {
                                speed = 5 + Utility.Randomize(1);
                            }
                        }
                        else
                        {
                            gravityDirection = Geometry.PointDirection(pos, hero.Pos);
                        }
                        velocity += Geometry.ToVector(accel, gravityDirection);
                        newVelocity = Math.Min(velocity.Length(), speed);
                        newDirection = Geometry.GetAngle(velocity);
                        velocity = Geometry.ToVector(newVelocity, newDirection);
                        pos += velocity;
                        self.SetPosition(pos);

                        // Entering any defined rectangle makes the snake Soar. turnTimer 1 makes
                        // the first Soaring step pick the vertical pull, the current direction is
                        // kept at the new speed, and 20 steps of exit particles start at this
                        // spot.
                        foreach (var rect in self.definedRectangles)
                        {
                            if (self.collisionRect.Intersects(rect))
                            {
                                currentRect = rect;
                                jumpTimer = 60 + Utility.Randomize(60);
                                turnTimer = 1;
                                status = Status.Soaring;
                                accel = 0.1f;
                                speed = 6f + Utility.Randomize(1f);
                                velocity = Geometry.ToVector(speed,
                                    Geometry.GetAngle(velocity));
                                var effect = level.effects.CreateLandingDust((int) pos.X, (int) pos.Y, particleLayer);
                                if (effect != null)
                                {
                                    effect.angle = gravityDirection + Utility.ToRadians(270);
                                }

                                borrowOutTimer = 20;
                                borrowOutAngle = Geometry.GetAngle(velocity);
                                borrowOutPos = pos;
                                moving = true;
                                self.Animator.setAnimation(1);
                                animCooldown = origAnimCooldown;
                                effectTimer = 5;
                                AudioManager.PlaySound("VentWallSnakeBorrowerLaunch", "crush");
                                // Leaves only the foreach; the particle and sound code below still
                                // runs in this step.
                                break;
                            }
                        }

                        // Effects run only while on screen: a dust puff every 8 steps during the
                        // fixed-heading phase and more often otherwise, plus a digging sound on
                        // every eighth level tick.
                        if (self.IsInsideView(level))
                        {
                            moveEffectTimer--;
                            if (moveEffectTimer <= 0)
                            {
                                CreateMoveParticle(pos, Geometry.GetAngle(velocity) + Utility.ToRadians(180));
                                if (turnTimer > 0)
                                {
                                    moveEffectTimer = 8;
                                }
                                else
                                {
                                    moveEffectTimer = 3 + Utility.Randomize(2);
                                }
                            }
                            if (level.ticks % 8 == 0)
                            {
                                AudioManager.PlaySound("VentSnakeWallBorrowerDig", "crushSmall");
                            }
                        }

                        break;
                    case Status.Soaring:
                        // turnTimer is 1 on entry, so the first Soaring step picks the pull from
                        // the current heading: 90° when the heading is strictly between 0° and
                        // 180°, otherwise 270°. After that the pull stays fixed for the rest of
                        // the Soaring phase.
                        if (turnTimer > 0)
                        {
                            turnTimer--;
                            if (turnTimer <= 0)
                            {
                                var vDir = Geometry.ToDegrees(Geometry.GetAngle(velocity));

                                if (vDir < 180 && vDir > 0)
                                {
                                    gravityDirection = Utility.ToRadians(90);
                                }
                                else
                                {
                                    gravityDirection = Utility.ToRadians(270);
                                }
                            }
                            else
                            {
                                gravityDirection = Geometry.PointDirection(pos, hero.Pos);
                            }
                        }

                        // The same rescale as in the other states, but with a fixed pull of 0.1
                        // and a cap of 8.
                        velocity += Geometry.ToVector(0.1f, gravityDirection);
                        newVelocity = Math.Min(velocity.Length(), 8);
                        newDirection = Geometry.GetAngle(velocity);
                        velocity = Geometry.ToVector(newVelocity, newDirection);

                        pos += velocity;
                        self.SetPosition(pos);

                        // On leaving the current rectangle, it first searches for another one it
                        // overlaps, so adjacent rectangles are crossed without returning to
                        // Borrowing.
                        if (!self.collisionRect.Intersects(currentRect))
                        {
                            currentRect = Rectangle.Empty;
                            foreach (var rect in self.definedRectangles)
                            {
                                if (self.collisionRect.Intersects(rect))
                                {
                                    currentRect = rect;
                                    break;
                                }
                            }

                            // Inside none, so back to Borrowing. The pull is turned by (25 -
                            // Randomize(50)) degrees, accel and speed drop, entry particles start,
                            // and the heading is held for 30 steps plus a random amount.
                            if (currentRect == Rectangle.Empty)
                            {
                                status = Status.Borrowing;
                                

                                self.Animator.setAnimation(0);
                                gravityDirection += Utility.ToRadians(25-Utility.Randomize(50));
                                // Entry particles spawn 8 pixels from the entry point along the
                                // reverse of the pull.
                                borrowInAngle = gravityDirection + Utility.ToRadians(180);
                                borrowInTimer = 20;
                                borrowInPos = pos;
                                accel = 0.05f + Utility.Randomize(0.05f);
                                speed = 3f + Utility.Randomize(1f);
                                AudioManager.PlaySound("VentSnakeWallBorrowerBurrow", "crush");
                                turnTimer = 30 + Utility.Randomize(60);
                            }
                        }


                        break;
                }

                // Both particle timers run whatever the status and spawn on every second tick
                // while visible, so 20 steps give up to 10 particles.
                if (borrowOutTimer > 0)
                {
                    borrowOutTimer--;
                    if (self.IsInsideView(level) && level.ticks % 2 == 0)
                    {
                        CreateBurrowParticle(borrowOutPos.X, borrowOutPos.Y, borrowOutAngle);
                    }
                }

                if (borrowInTimer > 0)
                {
                    borrowInTimer--;
                    if (self.IsInsideView(level) && level.ticks % 2 == 0)
                    {
                        var p = borrowInPos + Geometry.ToVector(8, borrowInAngle);
                        CreateBurrowParticle(p.X, p.Y, borrowInAngle);
                    }
                }
            }

            // base.Update runs even when the snake is inactive.
            base.Update(parent);
        }



        void CreateDigParticle(int x, int y, float angle)
        {
            int rnd = 1+Utility.Randomize(4);
            var part = TextureSprite.CreateSprite(level, "Effects\\LavaWallPiece\\" + rnd.ToString(), 8, 7, x, y, particleLayer, true);
            part.setOriginMiddle();
            part.SetCollisionDefinition(-3, -3, 6, 6);

            //Explosion-Direction based on gravity
            float particleAngle;
            var angleVariation = Geometry.Rad(90);
            var minDirection = angle + Geometry.Rad(45);
            minDirection += Utility.Randomize(angleVariation);

            var dir = Geometry.ToVector(64, minDirection);

            float maxDirectional = 4;
            float minDirectional = 1;

            //-Horizontal
            float xProp = (float)Math.Cos(angle);
            float xX = Utility.Abs(xProp);
            var xScale = minDirectional + ((maxDirectional - minDirectional) * xX);
            //-Vertical
            float yProp = Utility.Abs((float)Math.Sin(angle));
            float yX = Utility.Abs(yProp);
            var yScale = minDirectional + ((maxDirectional - minDirectional) * yX);

            dir.X /= xScale;
            dir.Y /= yScale;
            part.X += Utility.Floor(dir.X);
            part.Y += Utility.Floor(dir.Y);

            //Calculate-Momentum based on enemy direction
            minDirection -= angle;
            minDirection %= 6.2831855f;
            particleAngle = (Geometry.Rad(180) - minDirection + Geometry.Rad(360))%Geometry.Rad(360);
            particleAngle += angle;
            var momentum = Geometry.ToVector(5f + Utility.Randomize(5f), particleAngle);
            momentum.X /= yScale;
            momentum.Y /= xScale;

            var move = new ParticleMovement(level, part, true, momentum.X, momentum.Y, Utility.Randomize(.5f), 0.12f);
            move.bounceFromGround = true;
            move.grav.active = true;
            move.grav.PullDelay = move.grav.MaxPull = 0.5f;
            move.grav.force = move.vspeed;
            move.grav.FloatingPointPrecision = true;
            move.grav.Bounce = true;
            move.grav.RecalculateDetectors(part);
            move.rotateSpeed = -10 + Utility.Randomize(20f);
            move.frictionX = 0.02f;

            part.AddAnimator(move);

            var fade = new FadeOutAndDestroy(level, part, .05f, 0, false);
            fade.delaySteps = 15;
            part.AddAnimator(fade);
        }

        /// <summary>
        /// Spawns a boulder fragment 24 pixels out along angle turned by (30 - Randomize(60))
        /// degrees. It is launched the same way at speed 3 plus a random amount, with gravity and
        /// bouncing, and gets a FadeOutAndDestroy with a 60-step delay.
        /// </summary>
        void CreateBurrowParticle(float x, float y, float angle)
        {
            var part = TextureSprite.CreateSprite(level, "Levels\\Dungeon2\\sprBoulderParticle_19x19_strip1", 19, 19, Utility.Floor(x), Utility.Floor(y), particleLayer, true);
            part.setOriginMiddle();
            part.SetCollisionDefinition(-5, -5, 10, 10);

            //Explosion-Direction based on gravity

            var minDirection = angle + Utility.ToRadians(30-Utility.Randomize(60));

            var dir = Geometry.ToVector(24, minDirection);

            part.X += Utility.Floor(dir.X);
            part.Y += Utility.Floor(dir.Y);


            
            dir = Geometry.ToVector(3f + Utility.Randomize(2f), minDirection);
            var move = new ParticleMovement(level, part, true, dir.X, dir.Y, Utility.Randomize(.5f), 0.12f);
            move.bounceFromGround = true;
            move.grav.active = true;
            move.grav.PullDelay = move.grav.MaxPull = 0.5f;
            move.grav.force = move.vspeed;
            move.grav.FloatingPointPrecision = true;
            move.grav.Bounce = true;
            move.grav.RecalculateDetectors(part);
            move.PlaySound = false;
            move.rotateSpeed = -10 + Utility.Randomize(20f);
            move.frictionX = 0.02f;

            part.AddAnimator(move);

            var fade = new FadeOutAndDestroy(level, part, .02f, 0, false);
            fade.delaySteps = 60;
            part.AddAnimator(fade);
        }

        /// <summary>
        /// Places a dust puff at pos, rotated to angle. Origin (0,10) anchors it on its left edge,
        /// and every other puff is flipped vertically and moved 8 pixels to the other side of the
        /// path.
        /// </summary>
        private void CreateMoveParticle(Vector2 pos, float angle)
        {
            int rnd = 1+Utility.Randomize(2);
            var ef = TextureSprite.CreateSprite(level, "Effects\\directDust" + rnd.ToString() + "_40x26_strip6", 40, 26, pos, level.spriteLayer);
            ef.angle = angle;
            if (flipEffect)
            {
                flipEffect = false;
                ef.flipped = SpriteEffects.FlipVertically;
                ef.SetPosition(pos + Geometry.ToVector(8, ef.angle + Utility.ToRadians(90)));
            }
            else
            {
                flipEffect = true;
                ef.SetPosition(pos + Geometry.ToVector(8, ef.angle - Utility.ToRadians(90)));
            }
            ef.SetOriginX(0);
            ef.SetOriginY(10);
            ef.AddAnimator(new LightweightAnimator(level, ef, 6, 0.08f + Utility.Randomize(.04f), false));
            ef.AddAnimator(new FadeOutAndDestroy(level, ef, 0.05f + Utility.Randomize(.05f), 15+Utility.Randomize(30)));
        }
    }
}
