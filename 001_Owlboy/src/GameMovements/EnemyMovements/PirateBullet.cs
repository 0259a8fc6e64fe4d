/*
 * Moves a pirate bullet that damages any BaseEnemyMovement enemy it touches. Update moves it
 * forward in unit steps, force + 1 per update, and tests contacts at every step. While bounces
 * remain, it turns off walls at fixed 45 degree angles and shrinks; otherwise any wall contact
 * destroys it. It is also destroyed once it is more than 100 px outside the camera view. OnDestroy
 * leaves a puff of pixel particles pointing back along its path.
 */
using System.Collections.Generic;
using GamedevUtility;
using Microsoft.Xna.Framework;
using Owlboy.GameMovements.BulletMovements;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.SpriteClasses;

namespace Owlboy.GameMovements.EnemyMovements
{
    public class PirateBullet : EnemyBulletMovement
    {
        /// <summary>
        /// Walls the bullet can still turn off. Reset sets it to 0, and Bounce counts it down.
        /// </summary>
        private int bounces;
        public PirateBullet(Level level, TextureSprite self)
            : base(level, self, 14, 0, 75,
            new List<Color>() { Color.Black, Color.DarkGray }) 
        {
            self.UpdateOffscreen = true;
            self.spriteID = "BulletPirateMinion" + GameInfo.UniqueSpriteId;
            IgnoreWallCollisions = true;
            EnemyDamage = 20;
            self.setOriginMiddle();
            grav.detectorBottom.Y += 2;
            Reset();
        }

        public override void Reset()
        {
            base.Reset();
            // Update starts its stepping from pos.
            pos = self.Pos;
            bounces = 0;
            self.SetScale(1.0f);
            // Adds the bullet to the level's enemy list again on each reset.
            level.AddToEnemyList(self);
            self.UpdateOffscreen = true;
        }

        public override void Update(Sprite parent)
        {
            if (!active) {
                return;
            }

            // The angle is rewritten only when it has drifted from the velocity's direction.
            if (!Utility.IsCloseTo(self.angle, velocity.GetAngle())) {
                self.angle = velocity.GetAngle();
            }

            // Example: velocity (3, 4) gives force 5, unit (0.6, 0.8) and six steps this update.
            var force = velocity.Length();
            var bouncePos = pos;
            var unit = Geometry.ToVector(1, velocity.GetAngle());

            var stepsTaken = 0;
            // The enemy search covers the area swept by this update's motion, so one lookup serves
            // every step.
            var boundingRect = GetBoundingRect(self.collisionRect, velocity);
            var closeSprites = level.enemySearcher.GetCloseSprites(boundingRect);
            if (bounces > 0)
            {
                while (stepsTaken < force + 1)
                {
                    stepsTaken++;
                    bouncePos += unit;
                    self.SetPosition(bouncePos);

                    // Check for enemy collisions
                    for (int j = 0; j < closeSprites.Count; j++) {
                        var closeSprite = closeSprites[j];
                        if (closeSprite.CollidesWith(self)) {
                            var enemyMovement = closeSprite.TryGetAnimator<BaseEnemyMovement>();
                            if (enemyMovement.HasValue) {
                                enemyMovement.Value.HurtEnemy(20, "PirateBullet", this);
                                // At most one enemy is hurt per step; the same enemy can be hit
                                // again on later steps while it still overlaps.
                                break;
                            }
                        }
                    }

                    // Each wall check turns the velocity to a fixed diagonal away from that wall.
                    // For example, hitting a left wall while rising gives -45 degrees, which is up
                    // and right with Y downward.
                    if (unit.X < 0 && grav.CheckLeft())
                    {
                        if (unit.Y < 0) {
                            velocity = Geometry.ToVector(force, -Rad.PiOverFour);
                        }
                        else
                        {
                            velocity = Geometry.ToVector(force, +Rad.PiOverFour);
                        }
                        // The break ends this update's movement right after the bounce.
                        bounces = Bounce(ref bouncePos, unit);
                        break;
                    }
                    if (unit.X > 0 && grav.CheckRight())
                    {
                        if (unit.Y < 0) {
                            velocity = Geometry.ToVector(force, Rad.Pi + Rad.PiOverFour);
                        }
                        else
                        {
                            velocity = Geometry.ToVector(force, Rad.Pi - Rad.PiOverFour);
                        }
                        bounces = Bounce(ref bouncePos, unit);
                        break;
                    }
                    if (unit.Y < 0 && grav.CheckTop())
                    {
                        if (unit.X < 0) {
                            velocity = Geometry.ToVector(force, Rad.PiOverTwo + Rad.PiOverFour);
                        }
                        else {
                            velocity = Geometry.ToVector(force, Rad.PiOverFour);
                        }
                        bounces = Bounce(ref bouncePos, unit);
                        break;
                    }
                    if (unit.Y > 0 && grav.CheckBottom())
                    {
                        if (unit.X < 0) {
                            velocity = Geometry.ToVector(force, Rad.Pi + Rad.PiOverFour);
                        }
                        else {
                            velocity = Geometry.ToVector(force, -Rad.PiOverFour);
                        }
                        bounces = Bounce(ref bouncePos, unit);
                        break;
                    }
                }
            }
            else
            {
                // With no bounces left, the bullet steps forward and is destroyed on any wall
                // contact; the loop still runs to the end after destroy.
                while (stepsTaken < force + 1) {
                    stepsTaken++;
                    bouncePos += unit;
                    self.SetPosition(bouncePos);
                    if (grav.CheckAll()) {
                        self.destroy();
                    }
                }
            }

            // Destroyed once it no longer overlaps the camera view inflated by 100 px.
            var detectedArea = level.cam.ViewRect.WithInflate(100, 100);
            if (!self.CollidesWith(detectedArea)) {
                self.destroy();
            }

            base.Update(parent);
        }

        public override void OnDestroy(Sprite parent)
        {
            base.OnDestroy(parent);
            self.UpdateOffscreen = false; //when it dies, don't let it stay in the collection stuff
            // Particles spread backward along the reverse of the velocity (angle + pi).
            level.effects.CreatePixelParticleEffect(self.X, self.Y, 10, velocity.GetAngle() + (float)Rad.Pi, 60f, 10, Color.White, 4f, 6f, 0.2f, 0.025f, 0.05f, 0);
        }

        /// <summary>
        /// Stretches the rectangle, a struct copy, toward the direction of motion. For velocity
        /// (-3.4, 2), Ceil gives -3, so X drops by 3 and Width grows by 3, while Height grows by 2.
        /// </summary>
        private Rectangle GetBoundingRect(Rectangle collisionRect, Vector2 velocity)
        {
            if (velocity.X < 0)
            {
                collisionRect.X += Utility.Ceil(velocity.X);
                collisionRect.Width -= Utility.Ceil(velocity.X);
            }
            if (velocity.X > 0)
            {
                collisionRect.Width += Utility.Ceil(velocity.X);
            }
            if (velocity.Y < 0)
            {
                collisionRect.Y += Utility.Ceil(velocity.Y);
                collisionRect.Height -= Utility.Ceil(velocity.Y);
            }
            if (velocity.Y > 0)
            {
                collisionRect.Height += Utility.Ceil(velocity.Y);
            }
            return collisionRect;
        }

        /// <summary>
        /// Moves the sprite to the contact point and backs the local step position off by one unit.
        /// It then shrinks the scale by 20 percent and returns the remaining bounce count.
        /// </summary>
        private int Bounce(ref Vector2 bouncePos, Vector2 unit)
        {
            self.angle = velocity.GetAngle();
            self.SetPosition(bouncePos);
            bouncePos -= unit;
            var scale = self.GetScale();
            self.SetScale(scale * 0.8f);

            return --bounces;
        }

        /// <summary>
        /// Returns true as soon as an overlapping enemy's HurtEnemy reports true; otherwise it uses
        /// the base check.
        /// </summary>
        protected override bool CheckForInteractions() {
            var closeSprites = level.enemySearcher.GetCloseSprites(self);
            for (int i = 0; i < closeSprites.Count; i++) {
                var sp = closeSprites[i];
                if (sp.CollidesWith(self)) {
                    var enemyMovement = sp.TryGetAnimator<BaseEnemyMovement>();
                    if (enemyMovement.HasValue)
                    {
                        var enemy = enemyMovement.Value;
                        var enemyKilled = enemy.HurtEnemy(20, "PirateBullet", this);   
                        if (enemyKilled) {
                            return true;
                        } 
                    }
                }
            }

            return base.CheckForInteractions();
        }
    }
}
