using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Owlboy.GameMovements.BulletMovements;
using Owlboy.GameMovements.Movements;
using Owlboy.ScreenManagement.Animators;
using System.Collections.Generic;
using GamedevUtility;

namespace Owlboy.GameMovements.EnemyMovements {
    /// <summary>
    /// Kept only under the Obsolete attribute; the constructor still registers an arm sprite on the
    /// level's sprite layer, so building one has visible side effects.
    /// </summary>
    [Obsolete]
    public class PirateMinionBlueMovement2 : BaseEnemyMovement {
        /// <summary>
        /// Animation slots, in the order of the textures set in the constructor.
        /// </summary>
        private enum Movement { Idle, Walking, Running, Stopping, JumpingUp, JumpingDown, Clamoring, Climbing, Braking }

        private TextureSpriteAnimator anims;
        
        // A pirateminion needs to have a reference to his gravity.
        private Gravity gravity;
        
        private TextureSprite sprArm;
        
        // How long the enemy will flash after having taken damage.
        private int flashingDelay = 0;
        
        // Upon having discovered Otus', the pirateminion takes a second to react.
        private bool spottedOtus = false;
        
        // If Otus is within range, the pirateminion shoots
        private bool otusIsWithinAttackRadius = false;

        private Vector2 velocity;
        
        private Vector2 pos;
        
        // How long the pirateminion will wait until he takes his next course of action.
        // When not otusIsWithinAttackRadius, pirateminion waits to do one of the next:
        // 1. Walking [Unaware of Otus' present]
        // 2. Deciding his next course of action [Otus is within discovery range]
        private int waitTimer = 0;
        
        // What angle the arm will be: upwards, forwards, or some downwards angle.
        private float targetAimAngle;
        
        // How long until the next shot can be fired.
        // A shot can always be fired, and is reset to 30 only if Otus has at any point been outside the attack radius.
        private int shootTimer = 0;
        
        /// <summary>
        /// Health 6 with a 12-tick flash window means the damage received per window, not the hit
        /// count, decides how long he survives.
        /// </summary>
        public PirateMinionBlueMovement2(Level level, TextureSprite self, Gravity gravity) : base(level, self) {
            this.gravity = gravity;
            // The collision box sits from 85 to 25 pixels above the origin, so the sprite's origin
            // is below the body rather than at its centre.
            self.SetCollisionDefinition(-25, -85, 50, 60);
            health = 6;
            bulletCollision = BulletCollisionType.Destroy;
            enemyDamage = 20;
            
            itemName = "GREEN_ISH";
            dropChance = 30;
            
            List<string> textureNames = new List<string>();
            textureNames.Add("Enemies\\PirateMinionGunner\\spr_PirateMinionGunner_100x100");
            string baseString = "Enemies\\PirateMinionGunner\\sprPirateMinionGunner";
            textureNames.Add(baseString + "Walk_strip8");
            textureNames.Add(baseString + "Run_strip8");
            textureNames.Add(baseString + "Stop_strip5");
            textureNames.Add(baseString + "JumpUp_strip2");;
            textureNames.Add(baseString + "JumpDown_strip3");
            textureNames.Add(baseString + "AimUp");
            textureNames.Add(baseString + "Climb_strip8");
            textureNames.Add(baseString + "Brake_strip4");
            // The order of these names must match the animation indices set on the body animator
            // below, or the wrong strip plays for a movement.
            self.SetNewTexture(100, 100, textureNames);

            // The pirateminion actually makes use of two animators!
            // The first animator handles animations for his body.
            // The second animator handles animations for his gun arm.

            // Animator for body.
            self.SpriteRenderer.loadTexture();
            // The count 9 must cover every Movement value passed to setAnimationDetails; a larger
            // enum value here would fall outside the animator.
            anims = new TextureSpriteAnimator(_spriteHandler, 9); // Number of animations
            anims.setAnimationDetails((int) Movement.Idle, 1, 0, 0, 0f, -1); // Idle
            anims.setAnimationDetails((int) Movement.Walking, 8, -1, 0, 0.12f, -1); // Walking
            anims.setAnimationDetails((int) Movement.Running, 8, -1, 0, 0.12f, -1); // Running
            anims.setAnimationDetails((int) Movement.Stopping, 5, 0, 0, 0.06f, -1); // Stopping -- Not specified in extras
            anims.setAnimationDetails((int) Movement.JumpingUp, 2, -1, 0, 0.12f, -1); // Jumping Up
            anims.setAnimationDetails((int) Movement.JumpingDown, 3, -1, 1, 0.12f, -1); // Jumping Down
            anims.setAnimationDetails((int) Movement.Clamoring, 1, 0, 0, 0f, -1); // Clamoring Idle Animation?
            anims.setAnimationDetails((int) Movement.Climbing, 8, -1, 0, 0.12f, -1); // Climbing
            anims.setAnimationDetails((int) Movement.Braking, 4, 0, 0, 0.1f, -1); // Braking -- Not specified in extras
            
            anims.active = true;
            self.AddAnimator(anims);
            
            // The arm is a separate sprite on the level's layer, so it is positioned and ordered
            // by hand at the end of every Update.
            sprArm = new TextureSprite(_spriteHandler, "Enemies\\PirateMinionGunner\\sprPirateMinionGunnerGun_61x40_strip6", 61, 40);
            // The origin sits near the arm's right edge, at the shoulder, so rotating the arm
            // swings the barrel around the body.
            sprArm.origin = new Vector2(58, 25);
            sprArm.LoadTexture();
            sprArm.CreateAnimations(level, 1, false, null);
            sprArm.DefineAnimation(6, 0, 0, 0.12f, -1);
            sprArm.X = self.X;
            sprArm.Y = self.Y;
            level.spriteLayer.AddSprite(sprArm);

            pos = new Vector2(self.X, self.Y);
        }

        public override void bulletDamage(BulletMovements.BulletMovement bullet, Sprite parent, int damage, bool isProjectile, LightweightBullet newBullet = null) {
            // Hits landing while flashingDelay is positive are ignored entirely, giving 12 ticks
            // of invulnerability after each hit.
            if (flashingDelay <= 0) {
                health -= damage;
                flashingDelay = 12;
                if (health <= 0) {
                    // The explosion is placed half the sprite height above self.Y, which is the
                    // body centre for a bottom-anchored sprite.
                    level.effects.CreateExplosionEffect(self.X, self.Y - self.Height / 2 , level.spriteLayer);
                    self.destroy();
                    sprArm.destroy();
                }
            }
        }

        public override void Update(Sprite parent) {
            // If the PirateMinionGunner is dead, or, if he has no texture to show, he should not update.
            if (active) {
                TextureSprite player = level.hero;
                // Signed: positive when the hero is to the left. Only its absolute value is
                // compared against the 128-pixel attack radius.
                int distanceBetweenMeAndOtus = self.X - player.X;
                      
                // Pirate Minion Gunners will wait for a given amount of ticks before starting to look for Otus Central.
                if (waitTimer > 0) {
                    waitTimer--;
                    
                    /*
                     * If Otus is within range, the PirateMinionGunner will slow to a start and shoot at him.
                     * However, if a shot has been fired, the PirateMinionGunner must first remeasure the distance
                     *  to Otus. If the distance has changed, the PirateMinionGunner will despawn his weapon and
                     *  constantly measure the distance.
                     * 
                     * If the distance is however the same after the shot-arm has been spawned, the PirateMinionGunner
                     *  will execute the following:
                     * 1. Direct his weapon at Otus
                     * 2. Stabilize the shot arm.
                     * 
                     * After a specified amount of ticks, flip towards Otus' current position and aim towards him 0
                     */
                    if (otusIsWithinAttackRadius) {
                        anims.setAnimation((int) Movement.Braking, false);
                        SlowDown();
                        // Otus should be outside of the attack radius. Player must escape the vicinity of the pirateminion
                        // before he shoots again.
                        if (shootTimer > 0) { // Add wait
                            // Keeping waitTimer at 1 re-enters this branch next tick, so the
                            // countdown runs one step per tick until shootTimer reaches zero.
                            waitTimer = 1;

                            shootTimer--;
                            // Look at player
                            if (self.flipped == SpriteEffects.None) {
                                if (self.X < player.X) {
                                    self.flipped = SpriteEffects.FlipHorizontally;
                                    // Mirroring the sprite also mirrors the arm's rotation, so the
                                    // angle is negated to keep the barrel pointing the same way on
                                    // screen.
                                    sprArm.angle = -sprArm.angle;
                                }
                            } else {
                                if (self.X > player.X) {
                                    self.flipped = SpriteEffects.None;
                                    sprArm.angle = -sprArm.angle;
                                }
                            }
                            
                            if (shootTimer <= 0) { // When the waiting time is up, Otus will only then check the x-distance.
                                if (distanceBetweenMeAndOtus.Abs() < 128) {
                                    // Re-arms the countdown only while the hero stays inside 128
                                    // pixels; if he left, shootTimer stays at zero and the else
                                    // branch runs next.
                                    shootTimer = 60;
                                }
                                
                                // Otus will slowly flip his gun arm towards Otus. As such, Otus will give Player a fair chance to escape towards the left in a jump.
                                if (parent.flipped == SpriteEffects.FlipHorizontally) { // Facing left
                                    sprArm.angle = Geometry.PointDirection(sprArm.X, sprArm.Y, player.X, player.CenterY);
                                } else { // Looking right
                                    // Facing right mirrors the arm, so 180 degrees is added to the
                                    // direction to the hero's centre to point the barrel at him.
                                    sprArm.angle = Geometry.PointDirection(sprArm.X, sprArm.Y, player.X, player.CenterY) + Utility.ToRadians(180);
                                }
                                
                                // Actually ready and shoot.
                                // Please note, until you ready the weapon once more, the pirateminion will not shoot. So your player only has to dodge three enemy shots once, not thrice.
                                sprArm.Animator.active = true;
                                // Restarting animation 0 plays the gun's six-frame firing strip.
                                sprArm.Animator.setAnimation(0, true);
                            }
                        } else {
                            // Leaving the 128-pixel radius lowers the arm to angle 0 and clears
                            // the timer, so the pirate goes back to chasing.
                            if (distanceBetweenMeAndOtus.Abs() >= 128) { // Outside Attack Range
                                otusIsWithinAttackRadius = false;
                                sprArm.angle = 0;
                                shootTimer = 0;
                            } else {
                                // Otus is still within range. Otus has to make some distance in order to make us lower our weapon again. No more shooting for this player.
                                if (shootTimer <= 0) {
                                    // First re-entry after a lapse waits 30 ticks, half a second
                                    // at 60 ticks per second, before aiming again.
                                    shootTimer = 30;
                                }
                                if (self.X < player.X) { // Otus is on the pirate's right side.
                                    self.flipped = SpriteEffects.FlipHorizontally;
                                } else {
                                    self.flipped = SpriteEffects.None;
                                }
                            }
                        }
                    } else {
                        anims.setAnimation((int) Movement.Braking, false);
                        SlowDown();
                    }
                }
                
                // Spotting uses full 2D distance and is never cleared, so once the hero comes
                // within 240 pixels the pirate keeps reacting for good.
                if (Geometry.PointDistance(player.X, player.Y, self.X, self.Y) < 240) { spottedOtus = true; }
                
                if (flashingDelay > 0) { flashingDelay--; }
                
                if (spottedOtus) {
                    if (waitTimer <= 0) {
                        if (player.X < self.X) {
                            // Reversing is not immediate: moving right while the hero is left, he
                            // waits 60 ticks while the braking branch above slows him.
                            if (velocity.X > 0) { // If were going the other way, slow down first before being able to initiate a new maneuvre.
                                waitTimer = 60; // 1 second
                            } else {
                                self.flipped = SpriteEffects.None;
                                // Accelerates 0.1 per tick up to 2 pixels per tick, so reaching
                                // top speed from rest takes 20 ticks.
                                velocity.X -= 0.1f;
                                if (velocity.X <= -2) { velocity.X = -2; }
                                anims.setAnimation((int) Movement.Running, false);
                            }
                        } else { // Look to the right
                            if (velocity.X < 0) 
                            {
                                waitTimer = 60;
                            }
                            else
                            {
                                self.flipped = SpriteEffects.FlipHorizontally;
                                velocity.X += 0.1f;
                                if (velocity.X >= 2) { velocity.X = 2; }
                                anims.setAnimation((int)Movement.Running, false);
                            }
                        }
                        
                        /*
                         * Otus is within attack radius if he's horizontally not away from me. We don't measure on the y-axis, because of the map lke shown below:
                         * +-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+
                         * +                           |||
                         *          [PIRATE]            |||
                         * +-+-+        ssssss         |||
                         *    |       ssssssssss       |||
                         * +-+        ssssssssss       |||
                         *    |        ssssss           +
                         * +-+                           |
                         *                               + 
                         * +-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+
                         * |||                           +
                         * |||                            
                         * |||                           +
                         * |||                            
                         * |||                    ||| +   
                         * |||                    ||| PlatformFallDownNode
                         * |||                    |||    FirstBridgeNode
                         * +-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+
                         */
                        distanceBetweenMeAndOtus = self.X - player.X;
                        // Only the horizontal gap counts, so the hero can be on a different floor
                        // and still be inside the attack radius.
                        if (distanceBetweenMeAndOtus.Abs() < 128) {
                            otusIsWithinAttackRadius = true;
                            // The 60 ticks of waiting start the brake-and-aim sequence in the
                            // branch at the top of Update.
                            waitTimer = 60;
                        }
                    }
                } else {
                    // The player hasn't been discovered. Pirateminion is still patrolling. Slow down.
                    SlowDown();
                }
                
                // Update position
                pos.X += velocity.X;
                
                // Update position for all
                parent.X = (int) this.pos.X;
                
                int direction = 1; // To Self Right
                if (parent.flipped == SpriteEffects.FlipHorizontally) {
                    direction = -1; // To Self Left
                }
                
                sprArm.flipped = self.flipped;
                // The arm shifts 12 pixels toward the facing side and sits 58 pixels above the
                // origin; -1 means facing left.
                sprArm.X = self.X - 12 * (direction);
                sprArm.Y = self.Y - 58;
                // One below the body's zOrder; the code only fixes this relative order, not which
                // of the two draws in front.
                sprArm.zOrder = this.self.zOrder - 1;
            }
        }

        /// <summary>
        /// Brakes by 0.1 per tick toward zero and clamps so the velocity never overshoots into the
        /// opposite sign.
        /// </summary>
        private void SlowDown() {
            if (velocity.X > 0) {
                velocity.X -= 0.1f;
                if (velocity.X <= 0) {
                    velocity.X = 0;
                }
            }
            if (velocity.X < 0) {
                velocity.X += 0.1f;
                if (velocity.X >= 0) {
                    velocity.X = 0;
                }
            }
        }
    }
}
