/*
 * Drives a flying enemy that hovers near its spawn point, chases a target sprite that comes close,
 * and flaps upward in timed bursts against gravity. Each Update runs its behaviour only while
 * active and past the base delay. It first resolves the death and hit-flash states. Then, if the
 * enemy overlaps the camera's bounding box, it picks a point to steer toward, eases horizontal
 * speed one unit at a time, moves pixel by pixel with wall checks, and applies an upward force on
 * a countdown. bulletDamage and StealFromEnemy both start animation 2 and pause gravity, and
 * Update restores flight, or explodes and destroys the sprite, once that animation or the flash
 * countdown ends.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;
using GamedevUtility;
using Owlboy.ScreenManagement.SpriteClasses;
using Owlboy.GameMovements.ItemMovements;
using Owlboy.GameMovements.PlayerMovements;
using Owlboy.Shaders;
using Owlboy.GameMovements.NPCMovements;
using Owlboy.GameMovements.EnemyMovements;
using Owlboy.GameMovements.BulletMovements;
using Owlboy.GameMovements.Movements;

namespace Owlboy
{
    namespace GameMovements.EnemyMovements
    {
        public class FlyingEnemyMovement1 : BaseEnemyMovement
        {
            /// <summary>
            /// The spawn point anchors every wander target and the 400-pixel leash used in the
            /// chase test. searchRadius, 256 by default, is the chase range near home; half of it,
            /// 128, triggers a chase from anywhere.
            /// </summary>
            public int originalX, originalY, searchRadius = 256;
            /// <summary>
            /// Frames left of the hit flash. While it is positive and the enemy is alive, gravity
            /// stays off and the movement block is skipped. A bullet hit sets it to 7 and a stolen
            /// mask sets it to 17.
            /// </summary>
            private int flashingDelay;
            /// <summary>
            /// Frames between flaps, chosen each frame from the vertical offset to the target
            /// point: 37 when level, 45 when the target is below, 35 when it is above, and -2 on
            /// ground contact.
            /// </summary>
            private int currentDelay;
            /// <summary>
            /// Set to +maxSpeed or -maxSpeed depending on which side of the enemy the target point
            /// lies. currentSpeed then steps one unit toward it each time currentSpeedDelay reaches
            /// zero.
            /// </summary>
            public int targetSpeed;
            public int maxSpeed;
            public int currentSpeed;
            /// <summary>
            /// Countdown to the next flap. It is reloaded from currentDelay when a flap fires.
            /// </summary>
            public int flyDelay;
            /// <summary>
            /// Reload value for currentSpeedDelay, so the speed changes once every speedDelay + 1
            /// frames.
            /// </summary>
            public int speedDelay;
            public int currentSpeedDelay;
            /// <summary>
            /// Holds the collision flags that the level.col checks fill in, and the force this
            /// class sets to flap. The active flag is switched off during hits, death and stun.
            /// </summary>
            public Gravity gravity;
            private CameraMovement camera;
            private Sprite target;
            /// <summary>
            /// Taken from level.heroMove in the constructor. Its isCarrying flag cuts activateDelay
            /// short.
            /// </summary>
            private PlatformMovement playerMovement;
            private TextureSpriteAnimator animations;
            /// <summary>
            /// Must be zero, together with activateDelay, for the enemy to choose chase or wander
            /// targets. Otherwise it keeps to its spawn point.
            /// </summary>
            private int backOffDelay;
            /// <summary>
            /// Set to 240 whenever Update sees the enemy inactive while the level reports it
            /// enabled. While it is nonzero and the enemy is on camera, it drops by one per frame
            /// and the enemy stays near home instead of chasing.
            /// </summary>
            private int activateDelay;
            /// <summary>
            /// Point the enemy steers toward. It starts at the spawn point and is replaced by the
            /// target's position, a random point near home, or home itself.
            /// </summary>
            private int targetX;
            private int targetY;
            private Random random;

            private NormalExplosionCreator explosions;

            /// <summary>
            /// When true, the random wander branch never runs, so after a chase the steering point
            /// stays on the last seen target position.
            /// </summary>
            private bool alwaysChase;

            public bool immuneToKnockback;

            /// <summary>
            /// While set, bullets are reflected and flapping uses animation 3 instead of 1.
            /// StealFromEnemy clears it.
            /// </summary>
            private bool wearingMask;

            /// <summary>
            /// Starts the enemy active with health 2, contact damage 25 and a 25 drop chance. The
            /// first flap interval is 37 frames and the speed step delay is 8. currentSpeed starts
            /// at 0, so the enemy accelerates from rest toward ±speed.
            /// </summary>
            public FlyingEnemyMovement1(SpriteHandler spriteHandler, Gravity g, TextureSpriteAnimator anims, Sprite target, CameraMovement cam, TextureSprite thisEnemy, SortedList<string, Sprite> enemList, SpriteList spriteLayer, NormalExplosionCreator explosions, int speed) : base(spriteHandler.level, thisEnemy)
            {
                this.active = true;
                this.gravity = g;
                this.animations = anims;
                this.flyDelay = 0;
                this.target = target;
                this.currentDelay = 37;
                this.speedDelay = 8;
                this.camera = cam;
                this.originalX = thisEnemy.X;
                this.originalY = thisEnemy.Y;
                this.health = 2;
                this.flashingDelay = 0;
                this.enemyDamage = 25;
                this.heroCollisionSoundEffect = "strike2";
                backOffDelay = 0;
                random = new Random();
                activateDelay = 0;
                targetX = originalX;
                targetY = originalY;
                this.explosions = explosions;
                this.maxSpeed = speed;
                dropChance = 25;
                itemName = "GREEN_ISH";
                playerMovement = level.heroMove;

            }

            /// <summary>
            /// Runs the main constructor first, then stores alwaysChase.
            /// </summary>
            public FlyingEnemyMovement1(SpriteHandler spriteHandler, Gravity g, TextureSpriteAnimator anims, Sprite target, CameraMovement cam, TextureSprite thisEnemy, SortedList<string, Sprite> enemList, SpriteList spriteLayer, NormalExplosionCreator explosions, int speed, bool alwaysChase) : this(spriteHandler, g, anims, target, cam, thisEnemy, enemList, spriteLayer, explosions, speed)
            {
                this.alwaysChase = alwaysChase;
            }

            /// <summary>
            /// Alive and unmasked: the bullet is destroyed, damage is subtracted, a 7-frame flash
            /// starts, animation 2 plays once, and particles spray opposite the bullet's angle. For
            /// example, with health 2 and damage 1 the first hit leaves 1 and takes the hit branch,
            /// and a second hit reaches 0 and takes the death branch. A mask reflects bullets, and
            /// an already dead enemy lets them pass.
            /// </summary>
            public override void bulletDamage(BulletMovements.BulletMovement bullet, Sprite parent, int damage, bool isProjectile, LightweightBullet newBullet = null)
            {
                if (health > 0)
                {
                    if (!wearingMask)
                    {
                        bulletCollision = BulletCollisionType.Destroy;
                        health -= damage;
                        flashingDelay = 7;
                        animations.setAnimationDetails(2, 3, 2, 0, 0.12f, -1, "", 0, null);
                        animations.setAnimation(2, false);
                        // Particles spawn 32 pixels above the sprite's position, aimed at the
                        // bullet angle plus 180 degrees, so they fly back toward the shooter.
                        CreatePixelParticle(self.X, self.Y - 32, bullet.Angle + Utility.ToRadians(180), 35f, 8, 8, bullet.pixelColorList);
                        if (health <= 0)
                        {
                            SetShakeAmount(6, 0, true);
                            AudioManager.PlaySound("FlyingEnemyDeath", "sndEnemyDeath");
                            CreateWhiteCircleEffect(self.X, self.Y - 32, 1);
                            CreateHitSteamEffect(self.X, self.Y - 32, bullet.Angle, 180f, 12);
                            // Gravity is switched off so the corpse hangs in place while animation
                            // 2 plays. It is tinted red, and enemyDamage drops to 0 so touching it
                            // no longer hurts.
                            gravity.active = false;
                            var shader = self.SpriteRenderer.shader as FullColorShader;
                            shader.SetColor(Color.Red);
                            enemyDamage = 0;
                        }
                        else
                        {
                            SetShakeAmount(3, 0, true);
                            AudioManager.PlaySound("FlyingEnemyHit", "sndHit");
                            CreateHitSteamEffect(self.X, self.Y - 32, bullet.Angle, 180f, 3);
                        }
                    }
                    else
                    {
                        bulletCollision = BulletCollisionType.Reflect;
                    }
                }
                else
                {
                    bulletCollision = BulletCollisionType.Nothing;
                }

                base.bulletDamage(bullet, parent, damage, isProjectile);
            }

            /// <summary>
            /// Works only while masked. It spawns a mask sprite at the enemy's position and layer
            /// with the same facing and an id of "Mask" plus the enemy's spriteID. It attaches a
            /// GawkMask movement and hands both back through the ref parameters. The enemy then
            /// plays animation 2 and flashes for 17 frames with gravity off, and Update resumes
            /// flight afterward. Without a mask, it returns false and leaves the refs untouched.
            /// </summary>
            public override bool StealFromEnemy(ref TextureSprite sprItemLatchedOnto, ref PickUpItem movementItemLatched)
            {
                bool stolenFrom = false;
                if (wearingMask)
                {
                    animations.setAnimationDetails(2, 3, 2, 0, 0.12f, -1, "", 0, null);
                    animations.setAnimation(2, false);
                    wearingMask = false;
                    sprItemLatchedOnto = TextureSprite.CreateSprite(level, "sprMaskGawk_32x32", 32, 32, self.Pos, self.Layer);
                    sprItemLatchedOnto.setOriginMiddle();
                    sprItemLatchedOnto.flipped = self.flipped;
                    sprItemLatchedOnto.spriteID = "Mask" + self.spriteID;
                    movementItemLatched = new GawkMask(level, sprItemLatchedOnto);
                    sprItemLatchedOnto.AddAnimator(movementItemLatched);
                    stolenFrom = true;
                    flashingDelay = 17;
                    gravity.active = false;
                }
                return stolenFrom;
            }

            public override void Update(Sprite parent)
            {
                TextureSprite tParent = parent as TextureSprite;
                base.Update(parent);

                // This sets only the delay, not active. The 240-frame countdown later holds the
                // enemy near home before it may chase.
                if (!active && level.CheckEnemyEnabled(parent))
                {
                    activateDelay = 240;
                }

                // Touching the gunner sprite moves the gunner away at once, every frame the
                // overlap lasts.
                if (level.sprGunner != null && parent.collisionRect.Intersects(level.sprGunner.collisionRect))
                {
                    level.CurrentGunnerMovement.TeleportOutOfDanger();
                }

                if (active)
                {
                    double time = _spriteHandler.CurrentElapsedTime - StartSeconds;
                    if (time >= DelaySeconds)
                    {
                        // A dead enemy that is not yet in animation 2 starts it, stops colliding
                        // and cancels the flash, so the death sequence runs even without a bullet.
                        if (health <= 0 && animations.CurrentAnimation != 2)
                        {
                            IgnoreCollision = true;
                            animations.setAnimation(2, false);
                            gravity.active = false;
                            flashingDelay = 0;
                        }

                        // When animation 2 finishes, a dead enemy plays the explosion sound, drops
                        // its item, spawns an explosion at its collision centre and is destroyed.
                        // A living one resets animation 2's details, returns to animation 1 and
                        // turns gravity back on.
                        if (animations.CurrentAnimation == 2 && animations.AnimationFinished)
                        {
                            if (health <= 0)
                            {
                                AudioManager.PlaySound("FlyingEnemyExplode", "sndExplosionSmall2");
                                DropItem(parent);
                                //create some explosion effect
                                explosions.CreateNewParticle(parent.collisionRect.Center.X, parent.collisionRect.Center.Y, 0);
                                parent.destroy();
                            }
                            else
                            {
                                animations.setAnimationDetails(2, 3, 0, 0, 0.12f, -1, "", 0, null);
                                animations.setAnimation(1, false);
                                gravity.active = true;
                            }
                        }

                        // The shader effect stays on while the counter is still positive after
                        // decrementing. From 7 it shows for six frames and turns off on the
                        // seventh, and that frame also puts a living enemy back in animation 1
                        // with gravity restored.
                        if (flashingDelay > 0)
                        {
                            flashingDelay--;
                            parent.SpriteRenderer.SetUseEffect(flashingDelay > 0);
                            if (health > 0)
                            {
                                if (flashingDelay <= 0)
                                {
                                    animations.setAnimation(1, false);
                                    gravity.active = true;
                                }
                                else
                                {
                                    gravity.active = false;
                                }
                            }
                        }

                        // All steering and movement happen only while the enemy overlaps the
                        // camera's bounding box. Off-screen it keeps its state.
                        if (camera.GetOverallBoundingBox().Intersects(parent.collisionRect))
                        {
                            if (backOffDelay == 0 && activateDelay == 0)
                            {
                                // Straight-line distances in pixels, truncated to whole numbers.
                                int distToTarget = (int)Math.Sqrt(Math.Pow(parent.X - target.X, 2) + Math.Pow(parent.Y - target.Y, 2));
                                int distToOriginal = (int)Math.Sqrt(Math.Pow(parent.X - originalX, 2) + Math.Pow(parent.Y - originalY, 2));
                                // It chases when within 400 of home and 256 of the target, or when
                                // within 128 of the target from anywhere. For example, 500 from
                                // home with the target 200 away matches neither, so it falls
                                // through to wandering. Wandering picks a point up to 99 pixels
                                // either way around home when the current point sits on the target
                                // or on a 10% roll.
                                if (distToOriginal < 400 && distToTarget < searchRadius)
                                {
                                    targetX = target.X;
                                    targetY = target.Y;
                                }
                                else if (distToTarget < searchRadius/2)
                                {
                                    targetX = target.X;
                                    targetY = target.Y;
                                }
                                else if (((targetX == target.X && targetY == target.Y) || random.Next(100) < 10) && !alwaysChase)
                                {
                                    targetX = originalX + random.Next(100) - random.Next(100);
                                    targetY = originalY + random.Next(100) - random.Next(100);
                                }
                            }
                            else
                            {
                                // While the player is carrying something, activateDelay is zeroed
                                // so the enemy resumes on the next frame. Otherwise the countdown
                                // ticks down each frame.
                                if (playerMovement != null && playerMovement.isCarrying)
                                {
                                    activateDelay = 0;
                                }
                                else
                                {
                                    activateDelay--;
                                }
                                // While delayed, a steering point left on the target is sent back
                                // home. Otherwise a 10% roll jitters it by up to 4 pixels around
                                // home.
                                if (targetX == target.X && targetY == target.Y)
                                {
                                    targetX = originalX;
                                    targetY = originalY;
                                }
                                else if ((targetX == target.X && targetY == target.Y) || random.Next(100) < 10)
                                {
                                    targetX = originalX + random.Next(5) - random.Next(5);
                                    targetY = originalY + random.Next(5) - random.Next(5);
                                }
                            }
                            // Movement runs only when the enemy is alive, not flashing and not in
                            // animation 2.
                            if (health > 0 && flashingDelay <= 0 && animations.CurrentAnimation != 2)
                            {
                                // Upward flap force. It changes to -4, a stronger push, when the
                                // target point is more than 15 pixels above.
                                int fForce = -2;
                                int dirY = targetY - parent.Y;
                                if (targetX > parent.X)
                                {
                                    tParent.flipped = SpriteEffects.None;
                                    targetSpeed = maxSpeed;
                                }
                                else
                                {
                                    tParent.flipped = SpriteEffects.FlipHorizontally;
                                    targetSpeed = -maxSpeed;
                                }

                                // The speed changes by one unit every nine frames with speedDelay
                                // 8. From rest, a maxSpeed of 3 is reached on the third step, 18
                                // frames after the first.
                                if (currentSpeedDelay == 0)
                                {
                                    currentSpeedDelay = speedDelay;
                                    if (currentSpeed < targetSpeed)
                                    {
                                        currentSpeed++;
                                    }
                                    else if (currentSpeed > targetSpeed)
                                    {
                                        currentSpeed--;
                                    }
                                }
                                else
                                {
                                    currentSpeedDelay--;
                                }

                                // Refreshes all four collision flags in gravity before this
                                // frame's move and flap decisions read them.
                                level.col.CheckLeft(tParent, gravity);
                                level.col.CheckRight(tParent, gravity);
                                level.col.CheckBottom(parent, gravity);
                                level.col.CheckTop(tParent, gravity);

                                // Moves one pixel at a time and rechecks the wall before each
                                // step, stopping at contact, so fast speeds cannot pass through
                                // walls. While stunned, the position is not moved but speed still
                                // eases.
                                int i = currentSpeed;
                                if (!stunned)
                                {
                                    if (i > 0)
                                    {
                                        while (i > 0)
                                        {
                                            i--;
                                            level.col.CheckRight(tParent, gravity);
                                            if (gravity.collision[Gravity.RIGHT])
                                            {
                                                break;
                                            }
                                            else tParent.X++;
                                        }
                                    }
                                    else while (i < 0)
                                        {
                                            i++;
                                            level.col.CheckLeft(tParent, gravity);
                                            if (gravity.collision[Gravity.LEFT])
                                            {
                                                break;
                                            }
                                            else tParent.X--;
                                        }
                                }

                                // An offset of exactly 15 or -15 matches none of these branches,
                                // so currentDelay keeps its previous value.
                                if (Math.Abs(dirY) < 15)
                                {
                                    currentDelay = 37;
                                }
                                else if (dirY > 15)
                                {
                                    currentDelay = 45;
                                }
                                else if (dirY < -15)
                                {
                                    currentDelay = 35;
                                    fForce = -4;
                                }
                                // collision[DOWN] is the side CheckBottom sets; on ground contact the
                                // enemy flaps immediately to take off.
                                if (gravity.collision[Gravity.DOWN])
                                {
                                    currentDelay = -2;
                                    flyDelay = 0;
                                }
                                if (flyDelay <= 0)
                                {
                                    // Each flap sets the force and plays the flapping animation, 3
                                    // when masked and 1 otherwise.
                                    gravity.force = fForce;
                                    if (wearingMask)
                                    {
                                        animations.setAnimation(3, true);
                                    }
                                    else
                                    {
                                        animations.setAnimation(1, true);
                                    }
                                    // After a grounded flap this is -2, so the next frame flaps
                                    // again until the enemy leaves the ground.
                                    flyDelay = currentDelay;
                                }
                                else
                                {
                                    flyDelay--;
                                }
                            }                            
                        }
                    }
                    // Checked last in the frame, so a stun overrides any gravity that was switched
                    // back on earlier in the same Update.
                    if (stunned)
                    {
                        gravity.active = false;
                    }
                }
            }
        }
    }
}
