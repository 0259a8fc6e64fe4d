/*
 * Drives a patrolling gunner enemy that walks between the edges of its first defined rectangle,
 * spots the hero through its other rectangles, then chases, aims and fires bullets from a separate
 * arm sprite. Update runs once per frame: it checks for lightning bullet hits, fires on arm frame
 * 2, chooses between chase and patrol, runs the hit flash, mirrors the arm when facing changes,
 * then moves the body through a float position and re-anchors the arm. Lethal bullet damage, an
 * "explode" HurtEnemy action or a lightning hit all call Kill, which sets a 60-frame timer that
 * Update counts down to an explosion. The arm is its own sprite in the level layer, so OnDestroy
 * and the death path remove it along with the body.
 */
using GamedevUtility;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Owlboy.GameMovements.BulletMovements;
using Owlboy.GameMovements.Movements;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;
using Owlboy.Shaders;
using System.Collections.Generic;

namespace Owlboy.GameMovements.EnemyMovements
{
    public class PirateMinionBlueMovement : BaseEnemyMovement, IPirateStealthBreaker
    {
        /// <summary>
        /// Frames the minion must stay on camera before it can spot the hero; Update lowers it only
        /// while the body is in view and resets it to 120 whenever the body leaves view.
        /// </summary>
        private int spotCooldown = 120;

        private TextureSpriteAnimator anims;

        private TextureSprite sprArm;

        /// <summary>
        /// Frames left of the hit flash; bulletDamage sets it to 7 and Update switches the shader
        /// effect off on the frame it reaches zero.
        /// </summary>
        private int flashingDelay;

        /// <summary>
        /// Horizontal speed in pixels per frame; only X is used. Patrol clamps it to plus or minus
        /// 1, the chase run to plus or minus 2, and SlowDown brakes it by 0.1 a frame.
        /// </summary>
        private Vector2 velocity;

        /// <summary>
        /// Float copy of the body position so sub-pixel speeds add up; parent.X is the truncated
        /// pos.X, so at speed 0.5 the body moves one pixel every two frames.
        /// </summary>
        private Vector2 pos;

        /// <summary>
        /// Chase fire countdown: 0 means idle, a positive value counts down to the next aim, and it
        /// reloads to 30 after each shot.
        /// </summary>
        private int shootTimer;

        /// <summary>
        /// Latch so a bullet is made once per pass over arm frame 2, not on every frame that frame
        /// stays shown.
        /// </summary>
        private bool bulletHasBeenShot;

        /// <summary>
        /// Set to 60 by Kill; the death branch of Update counts it down and explodes on the frame
        /// it equals 0.
        /// </summary>
        private int deathTimer;

        /// <summary>
        /// Pause in frames at a patrol edge, set to 140 on arrival.
        /// </summary>
        private int idleTimer;

        /// <summary>
        /// Patrol destination X, or -1 when none is chosen; a new one is picked on the next frame
        /// after the idle pause ends.
        /// </summary>
        private float targetX = -1f;

        /// <summary>
        /// While above zero the chase brakes and clears the fire countdown instead of running and
        /// shooting.
        /// </summary>
        private int chaseCooldown;

        /// <summary>
        /// Latch so the footstep sound plays once per step frame rather than on every frame the
        /// animation rests there.
        /// </summary>
        private bool stepSoundPlayed;

        /// <summary>
        /// Once true the minion chases for good; this class never sets it back to false. Being hit
        /// sets it, and the public setter lets other code start the chase too.
        /// </summary>
        public bool HeroSpotted { get; set; }

        public TextureSprite Self { get; set; }

        public PirateMinionBlueMovement(Level level, TextureSprite self) : base(level, self)
        {
            self.SetCollisionDefinition(-25, -85, 50, 60);
            // Gravity is left to move the body vertically; Update only writes X.
            Gravity movement = MovementCreator.CreateGravityMovement(level, self, 0);
            self.AddAnimator(movement);
            health = 10;
            bulletCollision = BulletCollisionType.Destroy;
            enemyDamage = 20;
            itemName = "GREEN_ISH";
            dropChance = 30;
            // Strip order sets the animation indexes; Update switches between 1 walk, 2 run, 8
            // brake and 9 idle.
            self.SetNewTexture("Enemies\\PirateMinionGunner\\", 100, 100, new string[] {
                "spr_PirateMinionGunner_100x100",
                "sprWalk_strip8",
                "sprRun_strip8",
                "sprStop_strip5",
                "sprJumpUp_strip2",
                "sprJumpDown_strip3",
                "sprAimUp",
                "sprClimb_strip8",
                "sprBrake_strip4",
                "sprIdle_strip16"
            });
            self.LoadTexture();
            // Solid white shader used as the hit flash and switched by SetUseEffect in Update;
            // Kill recolours it red.
            self.SpriteRenderer.shader = new FullColorShader(_spriteHandler, "solidColor", Color.White);
            self.SpriteRenderer.shader.LoadEffect();
            anims = new TextureSpriteAnimator(_spriteHandler, 10);
            // The second argument of each call matches the frame count in the strip name at the
            // same index.
            anims.setAnimationDetails(0, 1, 0, 0, 0f);
            anims.setAnimationDetails(1, 8, -1, 0, 0.12f);
            anims.setAnimationDetails(2, 8, -1, 0, 0.12f);
            anims.setAnimationDetails(3, 5, 0, 0, 0.06f);
            anims.setAnimationDetails(4, 2, -1, 0, 0.12f);
            anims.setAnimationDetails(5, 3, -1, 1, 0.12f);
            anims.setAnimationDetails(6, 1, 0, 0, 0f);
            anims.setAnimationDetails(7, 8, -1, 0, 0.12f);
            anims.setAnimationDetails(8, 4, 0, 0, 0.1f);
            anims.setAnimationDetails(9, 16, -1, 0, 0.12f);
            anims.active = true;
            self.AddAnimator(anims);
            // The gun arm is a separate sprite with a 6-frame strip; Update spawns a bullet on
            // frame 2, and the origin is the pivot it turns about.
            sprArm = new TextureSprite(_spriteHandler, "Enemies\\PirateMinionGunner\\spr_PirateMinionGunnerGun_61x40_strip6", 61, 40);
            sprArm.origin = new Vector2(58f, 25f);
            sprArm.LoadTexture();
            sprArm.CreateAnimations(level, 1, false);
            sprArm.DefineAnimation(6, 0, 0, 0.12f);
            // Both branches below negate the angle, so the unflipped and horizontally flipped
            // facings start at plus 30 degrees, while other SpriteEffects values keep minus 30.
            sprArm.angle = -Geometry.Rad(30);
            if (self.flipped == SpriteEffects.FlipHorizontally)
            {
                sprArm.angle = -sprArm.angle;
            }
            else if (self.flipped == SpriteEffects.None)
            {
                sprArm.angle = -sprArm.angle;
            }
            // The arm sits 12 pixels ahead of the body in the facing direction (left of X when
            // unflipped, right when flipped) and 58 up; Update repeats this each frame.
            int facingSign = 1;
            if (self.flipped == SpriteEffects.FlipHorizontally)
            {
                facingSign = -1;
            }
            sprArm.flipped = self.flipped;
            sprArm.X = self.X - 12 * facingSign;
            sprArm.Y = self.Y - 58;
            sprArm.zOrder = self.zOrder - 1;
            level.spriteLayer.AddSprite(sprArm);
            pos = new Vector2(self.X, self.Y);
            Self = self;
        }

        /// <summary>
        /// Starts dying rather than removing the sprite: enemyDamage 0 makes the body harmless, the
        /// shader turns red, and deathTimer 60 feeds the countdown in Update. Health is not changed
        /// here; the lightning check sets it to 0 itself.
        /// </summary>
        public void Kill()
        {
            AudioManager.PlaySound("PirateMinionBlueKill", "sndEnemyDeath");
            SetShakeAmount(6f, 0f);
            CreateWhiteCircleEffect(self.CenterX, self.CenterY);
            CreateHitSteamEffect(self.CenterX, self.CenterY, Utility.ToRadians(360), 180f, 5, 8);
            (self.SpriteRenderer.shader as FullColorShader)?.SetColor(Color.Red);
            enemyDamage = 0;
            deathTimer = 60;
        }

        /// <summary>
        /// Only a living minion reacts: it is spotted at once, loses the damage, flashes for 7
        /// frames and sprays particles back along the shot (bullet angle plus 180 degrees). Damage
        /// that takes health to 0 or below calls Kill, otherwise a smaller hit effect plays. Once
        /// dead, bullets are set to pass through. The base call runs in every case.
        /// </summary>
        public override void bulletDamage(BulletMovements.BulletMovement bullet, Sprite parent, int damage, bool isProjectile, LightweightBullet newBullet = null)
        {
            if (health > 0)
            {
                HeroSpotted = true;
                health -= damage;
                flashingDelay = 7;
                if (bullet == null)
                {
                    CreatePixelParticle(self.X, self.Y - 32, Utility.Randomize(Utility.ToRadians(360)), 35f, 8, 8, new List<Color>
                    {
                        new Color(255, 255, 255)
                    });
                }
                else
                {
                    CreatePixelParticle(self.X, self.Y - 32, bullet.Angle + Utility.ToRadians(180), 35f, 8, 8, bullet.pixelColorList);
                }
                // The hit branch uses a random angle when there is no bullet object.
                if (health <= 0)
                {
                    Kill();
                }
                else
                {
                    AudioManager.PlaySound("PirateMinionBlueHit", "sndHit");
                    SetShakeAmount(3f, 0f);
                    CreateHitSteamEffect(self.CenterX, self.CenterY, (bullet == null) ? Utility.Randomize(Utility.ToRadians(360)) : bullet.Angle, 180f, 2, 8);
                }
            }
            else
            {
                bulletCollision = BulletCollisionType.Nothing;
            }
            base.bulletDamage(bullet, parent, damage, isProjectile, null);
        }

        /// <summary>
        /// The arm lives in the sprite layer on its own, so it is destroyed here with the body.
        /// </summary>
        public override void OnDestroy(Sprite parent)
        {
            base.OnDestroy(parent);
            sprArm.destroy();
        }

        /// <summary>
        /// Spawns one bullet at the arm pivot along the arm angle, adding 180 degrees when the body
        /// is unflipped because the arm is drawn mirrored then. It is pushed 38 pixels along that
        /// angle to the muzzle and gets a unique spriteID; Update ignores the returned movement.
        /// </summary>
        public EnemyBulletMovement CreateBullet()
        {
            TextureSprite textureSprite = new TextureSprite(_spriteHandler, "Bullets\\sprBulletPirateMinion_10x5", 10, 5);
            textureSprite.LoadTexture();
            textureSprite.X = sprArm.X;
            textureSprite.Y = sprArm.Y;
            float bulletAngle = sprArm.angle;
            if (self.flipped == SpriteEffects.None)
            {
                bulletAngle = sprArm.angle + Utility.ToRadians(180);
            }
            // Jitter of 5 minus Randomize(10) degrees: a roll of 0 gives plus 5, a roll of 10
            // gives minus 5.
            bulletAngle += Utility.ToRadians(5 - Utility.Randomize(10));
            textureSprite.angle = bulletAngle;
            Vector2 newPos = new Vector2(textureSprite.X, textureSprite.Y);
            Geometry.MoveInDirection(ref newPos, 38f, bulletAngle);
            textureSprite.SetPosition(newPos);
            textureSprite.spriteID = "BulletPirateMinion" + GameInfo.UniqueSpriteId;
            EnemyBulletMovement enemyBulletMovement = new EnemyBulletMovement(level, textureSprite, 14f, bulletAngle, 75, new List<Color>
            {
                Color.Black,
                Color.DarkGray
            });
            enemyBulletMovement.leaveTrail = true;
            enemyBulletMovement.IgnoreWallCollisions = true;
            textureSprite.AddAnimator(enemyBulletMovement);
            textureSprite.AddToLayer(level.spriteLayer);
            return enemyBulletMovement;
        }

        /// <summary>
        /// An active, living minion runs the AI; otherwise only the death countdown advances.
        /// base.Update runs either way.
        /// </summary>
        public override void Update(Sprite parent)
        {
            if (active && health > 0)
            {
                // Any enemy-list sprite whose ID starts with LightningBullet and overlaps the body
                // kills it. Health is forced to 0 so the next frame takes the death branch, but
                // the rest of this frame still runs.
                foreach (Sprite value in level.enemyList.Values)
                {
                    if (value.spriteID.StartsWith("LightningBullet") && self.collisionRect.Intersects(value.collisionRect))
                    {
                        Kill();
                        health = 0;
                    }
                }
                TextureSprite hero = level.hero;
                // Positive when the hero is to the left; only its size is used, against 320 for
                // shooting and 128 for braking.
                int heroDistanceX = self.X - hero.X;
                // Facing at frame start, compared at the end to mirror the arm when chase or
                // patrol turns the body.
                SpriteEffects facingBefore = self.flipped;
                if (sprArm.Animator.CurrentFrame == 2)
                {
                    if (!bulletHasBeenShot)
                    {
                        AudioManager.PlaySound("PirateMinionBlueCreateBullet", "shot3");
                        bulletHasBeenShot = true;
                        CreateBullet();
                    }
                }
                else
                {
                    bulletHasBeenShot = false;
                }
                bool heroInSightZone = false;
                bool newlySpotted = false;
                // Rectangle 0 is the patrol range, so sight zones start at index 1; overlap with
                // any of them counts.
                for (int i = 1; i < self.definedRectangles.Count; i++)
                {
                    if (hero.collisionRect.Intersects(self.definedRectangles[i]))
                    {
                        heroInSightZone = true;
                        break;
                    }
                }
                if (level.cam.IsInCurrentView(self.collisionRect))
                {
                    spotCooldown--;
                }
                else
                {
                    spotCooldown = 120;
                }
                // Spotting needs all three: hero in a sight zone, hero on the side the body faces
                // (unflipped looks left, flipped looks right), and 120 frames on camera.
                if (heroInSightZone && ((self.flipped == SpriteEffects.None && hero.X < self.X) || (self.flipped == SpriteEffects.FlipHorizontally && hero.X > self.X)) && spotCooldown <= 0)
                {
                    newlySpotted = true;
                }
                if (newlySpotted || HeroSpotted)
                {
                    sprArm.Visible = true;
                    HeroSpotted = true;
                    idleTimer = 0;
                    targetX = -1f;
                    // Turns to the hero: unflipped when the hero is to the left.
                    self.flipped = ((hero.X < self.X) ? SpriteEffects.None : SpriteEffects.FlipHorizontally);
                    if (chaseCooldown <= 0)
                    {
                        if (Utility.Abs(heroDistanceX) <= 320)
                        {
                            // The first chase frame in range loads 30; the timer then drops one
                            // per frame and at 0 aims, starts the arm animation and reloads 30. If
                            // the camera check fails at 0, the timer stays 0 and the else branch
                            // reloads it next frame, so the shot waits another 30 frames.
                            if (shootTimer > 0)
                            {
                                shootTimer--;
                                if (shootTimer <= 0 && level.cam.IsCloseWithinView(self.X, self.Y))
                                {
                                    shootTimer = 30;
                                    // The arm is drawn the other way round when unflipped, so the
                                    // direction to the hero's centre gets 180 degrees added there.
                                    if (parent.flipped == SpriteEffects.FlipHorizontally)
                                    {
                                        sprArm.angle = Geometry.PointDirection(sprArm.X, sprArm.Y, hero.X, hero.CenterY);
                                    }
                                    else
                                    {
                                        sprArm.angle = Geometry.PointDirection(sprArm.X, sprArm.Y, hero.X, hero.CenterY) + Utility.ToRadians(180);
                                    }
                                    sprArm.Animator.active = true;
                                    sprArm.Animator.setAnimation(0, true, 0);
                                }
                            }
                            else
                            {
                                shootTimer = 30;
                            }
                        }
                        else
                        {
                            // Out of range: stop the countdown and level the arm.
                            shootTimer = 0;
                            sprArm.angle = 0f;
                        }
                        // Brakes within 128 pixels of the hero, or once past the patrol range edge
                        // in the facing direction, so running stops at the edges of rectangle 0;
                        // shooting still goes on.
                        if (Utility.Abs(heroDistanceX) <= 128 || (self.flipped == SpriteEffects.FlipHorizontally && self.X > self.definedRectangles[0].Right) || (self.flipped == SpriteEffects.None && self.X < self.definedRectangles[0].Left))
                        {
                            anims.setAnimation(8, false);
                            SlowDown();
                        }
                        else
                        {
                            // Otherwise runs toward the facing side, gaining 0.1 per frame up to
                            // 2, so 20 frames from rest to full speed.
                            if (self.flipped == SpriteEffects.None)
                            {
                                velocity.X -= 0.1f;
                            }
                            else
                            {
                                velocity.X += 0.1f;
                            }
                            anims.setAnimation(2, false);
                            velocity.X = Utility.Clamp(velocity.X, -2f, 2f);
                            if (level.cam.IsInCurrentView(self.collisionRect))
                            {
                                // Run steps land on frames 0 and 5; the latch plays one sound per
                                // step, only while on camera.
                                if (anims.CurrentFrame == 0 || anims.CurrentFrame == 5)
                                {
                                    if (!stepSoundPlayed)
                                    {
                                        stepSoundPlayed = true;
                                        AudioManager.PlaySound("PirateMinionBlueStep", "pirateStep");
                                    }
                                }
                                else
                                {
                                    stepSoundPlayed = false;
                                }
                            }
                        }
                    }
                    else
                    {
                        shootTimer = 0;
                        anims.setAnimation(8, false);
                        SlowDown();
                    }
                }
                else
                {
                    // Patrol: wait out idleTimer, then pick an edge of rectangle 0 and walk to it.
                    if (idleTimer > 0)
                    {
                        idleTimer--;
                    }
                    if (idleTimer <= 0)
                    {
                        // Picking a target takes a whole frame with no movement. From beyond
                        // either edge the minion heads for the opposite edge; from inside it heads
                        // for the edge it faces.
                        if (targetX == -1f)
                        {
                            if (self.X <= self.definedRectangles[0].Left)
                            {
                                targetX = self.definedRectangles[0].Right;
                            }
                            else if (self.X >= self.definedRectangles[0].Right)
                            {
                                targetX = self.definedRectangles[0].Left;
                            }
                            else
                            {
                                targetX = ((self.flipped != SpriteEffects.None) ? self.definedRectangles[0].Right : self.definedRectangles[0].Left);
                            }
                        }
                        else
                        {
                            anims.setAnimation(1, false);
                            sprArm.Visible = false;
                            if (level.cam.IsInCurrentView(self.collisionRect))
                            {
                                // Walk steps land on frames 0 and 4.
                                if (anims.CurrentFrame == 0 || anims.CurrentFrame == 4)
                                {
                                    if (!stepSoundPlayed)
                                    {
                                        stepSoundPlayed = true;
                                        AudioManager.PlaySound("PirateMinionBlueStep", "pirateStep");
                                    }
                                }
                                else
                                {
                                    stepSoundPlayed = false;
                                }
                            }
                            // Speeds up 0.05 per frame toward the target. When the next step would
                            // reach or pass it, the minion snaps to it, syncs pos, clears the
                            // target and idles 140 frames. For example, at X 97 moving at minus 1
                            // toward 96, 97 minus 1 reaches 96 and snaps.
                            if (self.X > targetX)
                            {
                                velocity.X -= 0.05f;
                                self.flipped = SpriteEffects.None;
                                if (self.X + velocity.X <= targetX)
                                {
                                    self.X = (int)targetX;
                                    pos.X = self.X;
                                    targetX = -1f;
                                    anims.setAnimation(9, false);
                                    idleTimer = 140;
                                    velocity.X = 0f;
                                }
                            }
                            else if (self.X < targetX)
                            {
                                self.flipped = SpriteEffects.FlipHorizontally;
                                velocity.X += 0.05f;
                                if (self.X + velocity.X >= targetX)
                                {
                                    self.X = (int)targetX;
                                    pos.X = self.X;
                                    targetX = -1f;
                                    anims.setAnimation(9, false);
                                    idleTimer = 140;
                                    velocity.X = 0f;
                                }
                            }
                            // Walking tops out at half the chase speed.
                            velocity.X = Utility.Clamp(velocity.X, -1f, 1f);
                        }
                    }
                }
                // The flash shader stays on while the delay is above zero and switches off on the
                // frame it reaches zero.
                if (flashingDelay > 0)
                {
                    flashingDelay--;
                    self.SpriteRenderer.SetUseEffect(flashingDelay > 0);
                }
                // A turn between unflipped and flipped this frame mirrors the arm angle, so the
                // arm keeps its aim relative to the body.
                if (facingBefore == SpriteEffects.None)
                {
                    if (self.flipped == SpriteEffects.FlipHorizontally)
                    {
                        sprArm.angle = -sprArm.angle;
                    }
                }
                else if (self.flipped == SpriteEffects.None)
                {
                    sprArm.angle = -sprArm.angle;
                }
                // pos keeps the fractional part; only X is written back, and Y is left to the
                // gravity movement.
                pos.X += velocity.X;
                parent.X = (int)pos.X;
                int facingSign = 1;
                if (parent.flipped == SpriteEffects.FlipHorizontally)
                {
                    facingSign = -1;
                }
                // Re-anchors the arm after the body moved, so it follows this frame's position and
                // facing.
                sprArm.flipped = self.flipped;
                sprArm.X = self.X - 12 * facingSign;
                sprArm.Y = self.Y - 58;
                sprArm.zOrder = self.zOrder - 1;
            }
            else
            {
                // Drops on every inactive or dead frame; the explosion and the removal of body and
                // arm happen only on the frame it equals 0.
                deathTimer--;
                if (deathTimer == 0)
                {
                    AudioManager.PlaySound("PirateMinionBlueExplode", "sndExplosionSmall2");
                    level.effects.CreateExplosionEffect(self.CenterX, self.CenterY, level.spriteLayer);
                    sprArm.destroy();
                    self.destroy();
                }
            }
            base.Update(parent);
        }

        /// <summary>
        /// An explode action kills outright, whatever the damage; the base call still runs.
        /// </summary>
        public override bool HurtEnemy(int damage, string action, SpriteAnimator otherMovement)
        {
            if (action == "explode")
            {
                Kill();
            }
            return base.HurtEnemy(damage, action, otherMovement);
        }

        /// <summary>
        /// Brakes 0.1 per frame toward zero and stops at zero instead of reversing, so 0.15 becomes
        /// 0.05 and then 0. At most one branch changes the value, since the first one stops at 0.
        /// </summary>
        private void SlowDown()
        {
            if (velocity.X > 0f)
            {
                velocity.X -= 0.1f;
                if (velocity.X <= 0f)
                {
                    velocity.X = 0f;
                }
            }
            if (velocity.X < 0f)
            {
                velocity.X += 0.1f;
                if (velocity.X >= 0f)
                {
                    velocity.X = 0f;
                }
            }
        }
    }
}
