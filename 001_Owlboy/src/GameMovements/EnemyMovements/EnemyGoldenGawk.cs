/*
 * Controls a flying enemy that, while it overlaps the camera, first homes back to its start point
 * for 240 frames and then chases a target sprite. Horizontally it eases currentSpeed toward plus
 * or minus maxSpeed and moves one pixel at a time against level collision. Vertically it flaps by
 * writing an upward force into its Gravity movement on a rhythm chosen from the height difference
 * to the target. Bullet hits cost health with a 12-frame grace window that also drives the hit
 * flash. At zero health it stops animating, ignores collision, switches gravity off and sets
 * bossDefeated on the battle spawner.
 */
using GamedevUtility;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Owlboy.GameMovements.BulletMovements;
using Owlboy.GameMovements.Movements;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;
using Owlboy.ScreenManagement.SpriteClasses;
using Owlboy.Shaders;
using System;
using System.Collections.Generic;
using BulletMovement = Owlboy.GameMovements.BulletMovements.BulletMovement;

namespace Owlboy.GameMovements.EnemyMovements
{
    public class EnemyGoldenGawk : BaseEnemyMovement
    {
        /// <summary>
        /// Start position, used as the homing target while activateDelay is still running.
        /// </summary>
        public int originalX, originalY;
        public int searchRadius = 150;
        public int flashingDelay;
        int currentDelay, targetSpeed;
        int maxSpeed;
        /// <summary>
        /// Horizontal speed in pixels per frame; only its integer part moves the sprite each frame.
        /// </summary>
        float currentSpeed = .25f;
        int flyDelay;
        /// <summary>
        /// currentSpeed changes once every speedDelay + 1 frames: the counter is reset to 8 and
        /// then counted down to 0.
        /// </summary>
        int speedDelay, currentSpeedDelay;
        Gravity gravity;
        CameraMovement camera;
        Sprite target;
        /// <summary>
        /// Frames before the enemy starts chasing the target; set to 240 in the constructor.
        /// </summary>
        int activateDelay;
        int targetX, targetY;
        NormalExplosionCreator explosions;
        private TextureSpriteAnimator anims;
        private SpawnerEnemyBattle battleSpawner;
        bool defeated;
        
        public EnemyGoldenGawk(SpriteHandler spriteHandler, Gravity g, TextureSpriteAnimator anims, Sprite target, CameraMovement cam, Sprite thisEnemy, SortedList<string, Sprite> enemList, SpriteList spriteLayer, NormalExplosionCreator explosions, int speed, SpawnerEnemyBattle battleSpawner)
            : base(spriteHandler)
        {
            this.anims = anims;
            this.battleSpawner = battleSpawner;

            active = true;
            gravity = g;
            flyDelay = 0;
            this.target = target;
            currentDelay = 37;
            speedDelay = 8;
            camera = cam;
            originalX = thisEnemy.X;
            originalY = thisEnemy.Y;
            health = 2;
            flashingDelay = 0;
            enemyDamage = 23;
            heroCollisionSoundEffect = "strike2";
            activateDelay = 240;
            targetX = originalX;
            targetY = originalY;
            this.explosions = explosions;
            maxSpeed = speed;
        }

        public override void bulletDamage(BulletMovement bullet, Sprite parent, int damage, bool isProjectile, LightweightBullet newBullet = null)
        {
            // Damage only counts when no flash is running, so further hits within 12 frames of a
            // counted hit leave health unchanged. The base handling still runs for every hit.
            if (flashingDelay == 0)
            {
                health = (health - damage);
                flashingDelay = 12;
            }
            base.bulletDamage(bullet, parent, damage, isProjectile, newBullet: null);
        }

        public override void Update(Sprite parent)
        {
            TextureSprite spr = parent as TextureSprite;
            if (health > 0)
            {
                // Gravity follows active only while alive; the death block below keeps it off
                // afterwards.
                gravity.active = active;
            }
            if (spr != null && active)
            {
                // self is filled in lazily from the first TextureSprite parent passed to Update.
                if (self == null)
                {
                    self = spr;
                }
                // Overlapping the gunner sprite calls TeleportOutOfDanger on the current gunner
                // movement.
                if (level.sprGunner != null && parent.collisionRect.Intersects(level.sprGunner.collisionRect))
                {
                    level.CurrentGunnerMovement.TeleportOutOfDanger();
                }
                // Runs every frame once health is at or below zero, keeping animation, collision
                // and gravity off and the spawner flagged.
                if (health <= 0)
                {
                    anims.active = false;
                    battleSpawner.bossDefeated = true;
                    IgnoreCollision = true;
                    gravity.active = false;
                    flashingDelay = 0;
                }
                if (!defeated)
                {
                    // The sprite renders with its effect while flashingDelay counts down from a
                    // counted hit, and without it once the delay reaches 0.
                    if (flashingDelay > 0)
                    {
                        flashingDelay--;
                        parent.SpriteRenderer.SetUseEffect(true);
                    }
                    else
                    {
                        parent.SpriteRenderer.SetUseEffect(false);
                    }
                    // activateDelay counts down even when the enemy is off camera.
                    if (activateDelay > 0)
                    {
                        activateDelay--;
                    }
                    // Steering and flight run only while the enemy overlaps the camera's bounding
                    // box; otherwise speed and flap timers stay as they are.
                    if (camera.GetOverallBoundingBox().Intersects(parent.collisionRect))
                    {
                        if (activateDelay <= 0)
                        {
                            targetX = target.X;
                            targetY = target.Y;

                        }
                        else
                        {
                            targetX = originalX;
                            targetY = originalY;
                        }

                        if (health > 0)
                        {
                            int strength = -2;
                            // Positive yDif means the target is lower than the enemy (Y grows
                            // downward); strength -2 is the normal flap force.
                            int yDif = targetY - parent.Y;

                            // After activation the enemy faces and accelerates toward the target's
                            // side; before it, it holds still horizontally facing unflipped.
                            if (activateDelay <= 0)
                            {
                                if (targetX > parent.X)
                                {
                                    spr.flipped = SpriteEffects.None;
                                    targetSpeed = maxSpeed;
                                }
                                else
                                {
                                    spr.flipped = SpriteEffects.FlipHorizontally;
                                    targetSpeed = -maxSpeed;
                                }
                            }
                            else
                            {
                                targetSpeed = 0;
                                spr.flipped = SpriteEffects.None;
                            }

                            // Example with maxSpeed 3: from 0.25 the speed goes 1.0, 1.75, 2.5,
                            // 3.25 at 9-frame intervals. It then alternates between 2.5 and 3.25,
                            // because 0.75 steps cannot land exactly on 3.
                            if (currentSpeedDelay == 0)
                            {
                                currentSpeedDelay = speedDelay;
                                if (currentSpeed < targetSpeed)
                                {
                                    currentSpeed += 0.75f;

                                }
                                else if (currentSpeed > targetSpeed)
                                {
                                    currentSpeed -= .75f;
                                }
                            }
                            else
                            {
                                currentSpeedDelay--;
                            }

                            // Refreshes all four collision flags on gravity before the sideways
                            // steps read them.
                            level.col.CheckLeft(spr, gravity, null);
                            level.col.CheckRight(spr, gravity, null);
                            level.col.CheckBottom(spr, gravity, null);
                            level.col.CheckTop(spr, gravity, null);

                            // The cast truncates toward zero, so 2.5 moves two pixels and -1.75
                            // moves one. Speeds between -1 and 1 move nothing.
                            int c = (int)currentSpeed;
                            if (c > 0)
                            {
                                while (c > 0)
                                {

                                    c--;
                                    level.col.CheckRight(spr, gravity, null);
                                    // Index 0 is read after CheckRight; stepping stops at the
                                    // first blocked pixel, so the enemy never enters a wall.
                                    if (gravity.collision[0])
                                    {
                                        break;
                                    }
                                    spr.X++;
                                }
                            }
                            else if (c < 0)
                            {
                                while (c < 0)
                                {
                                    c++;
                                    level.col.CheckLeft(spr, gravity, null);
                                    // Index 2 is read after CheckLeft, mirroring the rightward
                                    // case.
                                    if (gravity.collision[2])
                                    {
                                        break;
                                    }
                                    spr.X--;
                                }
                            }

                            // Level with the target flaps every 37 frames, well above it every 45,
                            // and well below it every 35 with force -4. A yDif of exactly 15 or
                            // -15 matches none of the branches and keeps the previous delay.
                            if (Math.Abs(yDif) < 15)
                            {
                                currentDelay = 37;
                            }
                            else if (yDif > 15)
                            {
                                currentDelay = 45;
                            }
                            else if (yDif < -15)
                            {
                                currentDelay = 35;
                                strength = -4;
                            }
                            // When collision flag 3 is set, flyDelay is zeroed so a flap fires
                            // this frame. Because currentDelay becomes -2, flyDelay stays at or
                            // below 0 and the next frame flaps again.
                            if (gravity.collision[3])
                            {
                                currentDelay = -2;
                                flyDelay = 0;
                            }

                            // A flap writes strength into gravity.force and restarts the countdown
                            // from the chosen delay.
                            if (flyDelay <= 0)
                            {
                                gravity.force = strength;
                                flyDelay = currentDelay;
                                
                            }
                            else
                            {
                                flyDelay--;
                            }
                        }
                    }
                }
            }
        }
    }
}
