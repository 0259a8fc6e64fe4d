/*
 * Runs a crashed pirate ship's turret. A gun post sprite is linked to the ship and kept at a fixed
 * offset from it. Once the "pirateintro_shootentrance" flag appears, the post fires a 30-shot
 * burst. While "boss_turret_active" is set, it aims at the hero and fires five-shot bursts. After
 * defeated is set from outside, it plays a timed chain of explosions. Update drives all of this
 * from per-update counters, and Shoot builds each bullet as a sprite that carries its own
 * movement, animation and contact-damage animators, registered in the shared enemy and bullet
 * lists.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;
using Owlboy.GameMovements.EnemyMovements;
using Owlboy.GameMovements.Movements;
using Owlboy.ScreenManagement.Renderers;
using Owlboy.GameMovements.ItemMovements;
using Owlboy.GameMovements;
using Microsoft.Xna.Framework.Media;
using Owlboy.GameMovements.MenuMovements;
using Owlboy.Screens;
using Owlboy.Shaders;

namespace Owlboy
{
    public class CrashedPirateShipMovement : SpriteAnimator
    {
        /// <summary>
        /// Updates to wait after a turret shot before the next five-shot burst is armed; it counts
        /// down only while hunting.
        /// </summary>
        private int turretCooldown = 90;
        /// <summary>
        /// Gap given to the next defeat explosion, shrinking by 10 after each use, so the gaps run
        /// 60, 50, 40, 30, 20, 10.
        /// </summary>
        private int defeatedStepsToTake = 60;
        /// <summary>
        /// Counts down to the next defeat explosion; its first value of 60 is the wait before the
        /// first one.
        /// </summary>
        private int defeatedCooldown = 60;

        public Sprite hero;
        public TextureSprite gunPost;
        private TextureSpriteAnimator postAnims;

        /// <summary>
        /// Angle in radians from the gun post to the hero's centre, recomputed each update while
        /// hunting.
        /// </summary>
        private float aimAngle;
        /// <summary>
        /// Tick count during bursts that is never reset, so the first shot of a burst comes on the
        /// next multiple of 10, within 10 updates.
        /// </summary>
        private float shotTimer;

        private SpriteList currentLayer;
        /// <summary>
        /// Updates until the next entrance shot; starting at 0, the first shot fires on the first
        /// update after activation.
        /// </summary>
        private int shootTimer;
        private int turretShots;

        /// <summary>
        /// Copies the "boss_turret_active" flag after the aiming block, so a flag change takes
        /// effect one update later.
        /// </summary>
        private bool startHunt;
        /// <summary>
        /// Set once the entrance flag is seen; it starts the 30-shot entrance burst.
        /// </summary>
        private bool activated;

        /// <summary>
        /// True once the entrance burst is over, or from construction when the flag already
        /// existed.
        /// </summary>
        private bool entranceBlocked;

        private SortedList<string, Sprite> enemList;
        private SortedList<string, Sprite> bulletList;
        private Tile[,] collisionMap;

        private int shotsLeft;
        /// <summary>
        /// Updates left in the hit flash; when it reaches 0, the renderer effects of the ship and
        /// the gun post are switched off.
        /// </summary>
        public int hitCooldown;

        /// <summary>
        /// Set from outside; Update then runs the explosion chain whatever the active state.
        /// </summary>
        public bool defeated;
        public bool defeatedEffetIsDone;
        /// <summary>
        /// Explosions played so far, 0 to 25; the 25th is the large final blast and ends the chain.
        /// </summary>
        private int numberOfDefeatExplosions;

        public CrashedPirateShipMovement(SpriteHandler spriteHandler, Sprite thisShip, SpriteList currentLayer, SpriteList upperLayer,
            Sprite hero, SortedList<string, Sprite> enemList, SortedList<string, Sprite> bulletList, Tile[,] collisionMap)
            : base (spriteHandler)
        {
            this.enemList = enemList;
            this.bulletList = bulletList;
            shotTimer = 0;
            this.currentLayer = currentLayer;

            this.hero = hero;
            this.collisionMap = collisionMap;
            // Registers the bullet texture up front so each bullet made in Shoot can load it.
            _spriteHandler.AddCustomTexture("mechanicBullet");

            gunPost = new TextureSprite("ship_search_light", 68, 16);
            gunPost.origin = new Vector2(26, 8);

            // The post's renderer gets a solid white color shader; Update toggles its effect
            // through SetUseEffect for the flashes.
            TextureSpriteRenderer tsRender = gunPost.SpriteRenderer as TextureSpriteRenderer;
            tsRender.shader = new FullColorShader("solidColor", Color.White);

            tsRender.loadTexture();
            currentLayer.AddSprite(gunPost);

            // Animation 0 is the idle post; animation 1 is the firing one that Shoot starts and
            // Update leaves once it has finished.
            postAnims = new TextureSpriteAnimator(spriteHandler, 2);
            postAnims.setAnimationDetails(0, 1, -1, 0, 0.15f);
            postAnims.setAnimationDetails(1, 3, 0, 0, 0.06f);
            postAnims.active = true;
            postAnims.Loop = true;
            gunPost.SpriteAnimators.Add(postAnims);

            thisShip.addLinkedSprite(gunPost);

            aimAngle = (float)Math.PI;
            gunPost.angle = aimAngle;

            // This later assignment wins: the post starts at 6 * 53 = 318 degrees, while aimAngle
            // keeps pi until hunting recomputes it.
            gunPost.angle = MathHelper.ToRadians(6 * 53);

            // If the entrance was shot at before, the flag exists at construction and the burst
            // never repeats.
            if (MainGameFrame.CurrentPlayerInfo.gameFlags.ContainsKey("pirateintro_shootentrance"))
            {
                entranceBlocked = true;
            }
        }

        public override void Update(Sprite parent)
        {
	        base.Update(parent);

            if (hitCooldown > 0)
            {
                hitCooldown--;
                if (hitCooldown <= 0)
                {
                    parent.SpriteRenderer.SetUseEffect(false);
                    gunPost.SpriteRenderer.SetUseEffect(false);
                }
            }

            if (defeated)
            {
                // Trace: after an initial wait of 60, explosions 1 to 6 are followed by gaps of
                // 60, 50, 40, 30, 20 and 10. Explosions 7 to 23 use the floor of 10, the 24th
                // waits 30, and the 25th is the big one.
                if (numberOfDefeatExplosions < 25)
                {
                    defeatedCooldown--;

                    if (defeatedCooldown <= 0)
                    {
                        numberOfDefeatExplosions++;
                        // The final blast plays the big sound, shakes the camera and throws 75
                        // smoke puffs within 150 pixels of a point 25 left of and 50 above the
                        // ship. The count stays at 25, so the chain stops.
                        if (numberOfDefeatExplosions == 25)
                        {
                            AudioManager.playSound("sndExplodeBig");
                            MainGameFrame.cameraMain.SetShakeAmount(12f, 0.5f);
                            CreateDustCloud(parent.X - 25, parent.Y - 50, 75, 150);
                        }
                        else
                        {
                            if (numberOfDefeatExplosions == 24)
                            {
                                defeatedCooldown = 30;
                            }
                            else
                            {
                                defeatedCooldown = defeatedStepsToTake;
                                defeatedStepsToTake -= 10;
                            }
                            // From the seventh explosion on, defeatedStepsToTake is 0 or below;
                            // this floor holds the gap at 10 updates.
                            if (defeatedCooldown < 10)
                            {
                                defeatedCooldown = 10;
                            }

                            // Next(200) yields 0 to 199, so explosions land from 100 left to 99
                            // right of the ship, and from 50 to 249 pixels above it.
                            int newX = (parent.X - 100) + MainGameFrame.random.Next(200);
                            int newY = (parent.Y - 50) - MainGameFrame.random.Next(200);
                            MovementCreator.CreateExplosionEffect(newX, newY, MainGameFrame.spriteLayer);

                            hitCooldown = 5;
                            parent.SpriteRenderer.SetUseEffect(true);
                            gunPost.SpriteRenderer.SetUseEffect(true);

                            // Stopping the sound first restarts it, so each rapid explosion gets
                            // an audible start.
                            if (AudioManager.isSoundPlaying("explode"))
                            {
                                AudioManager.stopSound("explode");
                            }
                            AudioManager.playSound("explode");
                        }
                    }
                }
            }

            // The post is pinned 52 right of and 150 above the ship before aiming, so the angle is
            // taken from this update's position.
            gunPost.X = parent.X + 52;
            gunPost.Y = parent.Y - 150;

            // The entrance burst runs whether or not the animator is active, and fires along the
            // post's current angle.
            if (!activated)
            {
                if (MainGameFrame.CurrentPlayerInfo.gameFlags.ContainsKey("pirateintro_shootentrance"))
                {
                    shotsLeft = 30;
                    activated = true;
                }
            }
            else
            {
                if (!entranceBlocked)
                {
                    // One shot every 5 updates: 30 shots over about 150 updates, after which the
                    // entrance counts as blocked.
                    shootTimer--;
                    if (shootTimer <= 0)
                    {
                        Shoot();
                        shootTimer = 5;
                        shotsLeft--;
                        if (shotsLeft <= 0)
                        {
                            entranceBlocked = true;
                        }
                    }
                }
            }

            if (active)
            {
                #region Aiming
                if (startHunt)
                {
                    // Vector from the post to the centre of the hero's collision rectangle; Atan2
                    // turns it into the angle used by both the post and its bullets.
                    float x = (hero.collisionRect.X + hero.collisionRect.Width / 2) - gunPost.X;
                    float y = (hero.collisionRect.Y + hero.collisionRect.Height / 2) - gunPost.Y;
                    aimAngle = (float)Math.Atan2(y, x) % MathHelper.TwoPi;
                    gunPost.angle = aimAngle;

                    if (turretCooldown > 0)
                    {
                        turretCooldown--;
                        if (turretCooldown <= 0)
                        {
                            turretShots = 5;
                        }
                    }

                    // One shot every 10 ticks. Each shot resets the wait to 90, so the wait cannot
                    // run out mid-burst, and the next burst is armed 90 updates after the last
                    // shot.
                    if (turretShots > 0)
                    {
                        shotTimer++;
                        if (shotTimer % 10 == 0)
                        {
                            turretShots--;
                            turretCooldown = 90;
                            Shoot();
                        }
                    }
                }
                #endregion

                if (MainGameFrame.CurrentPlayerInfo.gameFlags.ContainsKey("boss_turret_active"))
                {
                    startHunt = true;
                }
                else
                {
                    startHunt = false;
                }

                // Once the firing animation has played through, the post returns to idle.
                if (postAnims.CurrentAnimation == 1 && postAnims.AnimationFinished)
                {
                    postAnims.setAnimation(0, false);
                }

                // The post is put at the highest z order on every update.
                gunPost.zOrder = int.MaxValue;
            }
        }

        /// <summary>
        /// Fires one bullet from the post along its current angle and starts the firing animation;
        /// both the entrance burst and the turret bursts use it.
        /// </summary>
        public void Shoot()
        {
            postAnims.setAnimation(1, true);

            // All three shot sounds are stopped so only one plays; Next(3) gives 0 to 2, which
            // picks shot1, shot2 or shot3.
            for (int i = 1; i <= 3; i++)
            {
                AudioManager.stopSound("shot" + i);
            }
            int shotSound = ScreenManager.random.Next(3) + 1;
            AudioManager.playSound("shot" + shotSound);

            TextureSprite bullet = new TextureSprite("mechanicBullet", 13, 13);
            bullet.isTurretBullet = true;
            bullet.collisionDefinition = new Rectangle(-5, -5, 10, 10);

            TextureSpriteRenderer bulletRender = bullet.SpriteRenderer as TextureSpriteRenderer;
            bulletRender.loadTexture();
            bullet.setOriginMiddle();

            // Bullets start 25 pixels out along the aim: 25 right of the post at angle 0, and 25
            // below it at pi/2.
            bullet.X = gunPost.X + (int)(25 * Math.Cos(gunPost.angle));
            bullet.Y = gunPost.Y + (int)(25 * Math.Sin(gunPost.angle));

            TextureSpriteAnimator bulletAnims = new TextureSpriteAnimator(_spriteHandler, 1);
            bulletAnims.Loop = true;
            bulletAnims.active = true;
            bulletAnims.setAnimationDetails(0, 8, -1, 0, 0f);
            bullet.SpriteAnimators.Add(bulletAnims);

            bullet.angle = gunPost.angle;

            BulletMovement bulletMovement = new BulletMovement(_spriteHandler, enemList, 600, 2, 8f, gunPost.angle, bullet, collisionMap);
            bulletMovement.DoActualDestroy = true;
            bulletMovement.Hero = hero;
            bulletMovement.HurtHero = true;
            bullet.SpriteAnimators.Add(bulletMovement);

            MechanicBulletAnimation bulletAnimation = new MechanicBulletAnimation(_spriteHandler, currentLayer, bulletMovement);
            bullet.SpriteAnimators.Add(bulletAnimation);

            // Contact damage of 20 to the hero, with the "strike2" sound; the bullet can't be
            // punched and has bullet collision set to Nothing.
            BaseEnemyMovement enemyMovement = new BaseEnemyMovement(_spriteHandler);
            enemyMovement.EnemyDamage = 20;
            enemyMovement.AlwaysPush = false;
            enemyMovement.InvulnerableToPunch = true;
            enemyMovement.CollideWithGunner = false;
            enemyMovement.bulletCollision = BulletCollisionType.Nothing;
            enemyMovement.heroCollisionSoundEffect = "strike2";
            bullet.SpriteAnimators.Add(enemyMovement);

            // One ID keys the bullet in both lists. SortedList.Add throws on an existing key, so
            // the shared counter is advanced right after to keep the next key new.
            bullet.addListSubscription(enemList);
            bullet.addListSubscription(bulletList);
            enemList.Add(MainGameFrame.nextBulletID.ToString(), bullet);
            bulletList.Add(MainGameFrame.nextBulletID.ToString(), bullet);
            bullet.spriteID = MainGameFrame.nextBulletID.ToString();
            MainGameFrame.nextBulletID++;

            currentLayer.AddSprite(bullet);
        }

        /// <summary>
        /// Scatters amount smoke puffs around (x, y) on the main sprite layer, not this ship's
        /// layer; each one fades out and drifts on its own particle movement.
        /// </summary>
        private void CreateDustCloud(int x, int y, int amount, int maxRadius)
        {
            for (int i = 0; i < amount; i++)
            {
                TextureSprite smoke = new TextureSprite("sprSmoke_37x25", 37, 25);
                smoke.SpriteRenderer.loadTexture();
                smoke.setOriginBottom();
                MainGameFrame.spriteLayer.AddSprite(smoke);

                // Next(maxRadius * 2) is 0 to 2*maxRadius-1, so with 150 each puff lands from 149
                // before to 150 past the centre on each axis.
                smoke.X = x + maxRadius - MainGameFrame.random.Next(maxRadius * 2);
                smoke.Y = y + maxRadius - MainGameFrame.random.Next(maxRadius * 2);

                // A scale of 1 to 2 stretches the 37 by 25 frame up to 74 by 50.
                float scale = 1f + (float)MainGameFrame.random.NextDouble();
                float width = 37f * scale;
                float height = 25f * scale;
                smoke.DestinationRect.Width = (int)width;
                smoke.DestinationRect.Height = (int)height;

                TextureSpriteAnimator smokeAnims = new TextureSpriteAnimator(_spriteHandler, 1);
                smokeAnims.setAnimationDetails(0, 7, -1, 0, 0.12f);
                smokeAnims.active = true;
                smokeAnims.setAnimation(0, true);
                smokeAnims.CurrentFrame = MainGameFrame.random.Next(7);
                smoke.SpriteAnimators.Add(smokeAnims);

                // Fade speeds of 0.01 to 0.03 per update make the puffs vanish at different times.
                float fadeSpeed = 0.01f + (float)(0.02f * MainGameFrame.random.NextDouble());
                FadeOutAndDestroy fade = new FadeOutAndDestroy(_spriteHandler, fadeSpeed, smoke);
                smoke.SpriteAnimators.Add(fade);

                ParticleMovement particle = new ParticleMovement(_spriteHandler, smoke);
                particle.gravity = 0.005f;
                // Each puff rises at 1 to 2 pixels per update and drifts sideways at up to 2
                // either way, under light gravity and friction.
                particle.vspeed = -(float)(1 + MainGameFrame.random.NextDouble() * 1);
                particle.friction = 0.05f;
                particle.hspeed = (float)(2 - MainGameFrame.random.NextDouble() * 4);
                smoke.SpriteAnimators.Add(particle);
            }
        }
    }
}
