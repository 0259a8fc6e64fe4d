/*
 * Runs a flower that reacts to the hero and to hits. Overlapping it restarts its move animation.
 * When the hero stays inside while the hero's animator is on a particular animation, or a Geddy
 * bullet or slide hits it while idle, the flower is cut: it throws pooled petals and holds its
 * grow animation paused for a random cooldown. Update acts as a small state machine over the
 * current animation index and the inside flag. Once the cooldown runs out, the paused grow
 * animation resumes, and if the flower is on screen it throws two slower petals. Petals are pooled
 * particles that drift, spin and fade out.
 */
using System;
using GamedevUtility;
using Owlboy;
using Owlboy.GameMovements.BulletMovements;
using Owlboy.GameMovements.EnemyMovements;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;
using Microsoft.Xna.Framework;
using Owlboy.GameMovements.PlayerMovements;

namespace Owlboy.GameMovements.Movements {
    public class FlowerLilly : SpriteAnimator, IShootable
    {
        /// <summary>
        /// Remembers whether the hero overlapped on the previous update, so the move animation
        /// restarts once per entry and not on every frame of contact.
        /// </summary>
        private bool inside = false;
        /// <summary>
        /// Counts down update calls while the grow animation is held paused; set whenever the
        /// flower is cut.
        /// </summary>
        private int growCooldown = 0;

        private Pool<ReuseSprite> petalPool;
        /// <summary>
        /// Pooled petal particle. Reset gives it the fast burst used for a cut, and Regrow replaces
        /// that with a gentler drift for when the flower grows back.
        /// </summary>
        private class FlowerLillyPetal : ParticleMovement
        {
            private int fadeDelay;
            public FlowerLillyPetal(Level level, TextureSprite self) : base(level, self, true)
            {
                self.setOriginMiddle();
            }
            public override void Reset()
            {
                base.Reset();
                self.Alpha = 1;

                // Horizontal speed is 4 plus a random extra, and the sign is flipped whenever
                // Randomize(2) returns 0.
                hspeed = 4 + Utility.Randomize(1f);
                if (Utility.Randomize(2) == 0)
                {
                    hspeed = -hspeed;
                }
                vspeed = -(0.25f + Utility.Randomize(0.25f));
                rotateSpeed = Utility.Randomize(0.5f);
                bounceFromGround = false;
                grav.active = true;
                // Gravity pulls in very small steps, and the initial upward speed is handed to it
                // as its starting force.
                grav.PullDelay = grav.MaxPull = 0.01f;
                grav.MaxFallSpeed = 7;
                grav.force = vspeed;
                grav.FloatingPointPrecision = true;
                grav.Bounce = false;
                grav.RecalculateDetectors(self, 0);
                IgnoreObstacles = true;
                rotateSpeed = -10 + Utility.Randomize(20f);
                frictionX = 0.25f;
                PlaySound = false;
                // The petal stays fully opaque for 45 updates. After that, Update lowers alpha by
                // 0.05 per update, so starting from 1 it is destroyed about 20 updates later.
                fadeDelay = 45;
            }

            /// <summary>
            /// Called right after the pool places the petal, so it overrides Reset's values: slower
            /// sideways speed, weaker lift, MaxFallSpeed 0, and only 15 updates before fading
            /// starts.
            /// </summary>
            public void Regrow()
            {
                hspeed = 1 + Utility.Randomize(2f);
                if (Utility.Randomize(2) == 0)
                {
                    hspeed = -hspeed;
                }
                vspeed = -(0.15f + Utility.Randomize(0.15f));
                grav.force = vspeed;
                grav.MaxFallSpeed = 0;
                fadeDelay = 15;
            }

            public override void Update(Sprite parent)
            {
                --fadeDelay;
                if (fadeDelay <= 0)
                {
                    self.Alpha -= 0.05f;

                    if (self.Alpha <= 0)
                    {
                        self.destroy();
                    }
                }
                base.Update(parent);
            }
        }



        public bool IgnoreAim
        {
            get
            {
                return true;
            }
        }


        public FlowerLilly(Level level, TextureSprite self) : base(level, self)
        {
            // In that one level, once its progress flag reaches 15 the flower is destroyed at
            // creation and the rest of the setup is skipped.
            if (level.fileName == "Vellie" && level.Flags["VellieProgress"] >= 15)
            {
                self.destroy();
                return;
            }
            self.AddTextures(level, "Levels\\Vegetation\\_FlowerLilly\\", new string[] { "move_strip6", "grow_strip5" });
            // Three animations in definition order: 0 idle, 1 move, 2 grow. Update and both hit
            // handlers compare the current animation against these indexes.
            self.CreateAnimations(level, 3);
            self.DefineAnimation(4, -1, 0, 0.3f + Utility.Randomize(0.1f), -1, "idle");
            self.DefineAnimation(6, 0, 0, 0.08f + Utility.Randomize(0.08f), 0, "move");
            self.DefineAnimation(5, 0, 0, 0.1f + Utility.Randomize(0.02f), 0, "grow");

            // Starts on the move animation at a random frame, so neighbouring flowers do not
            // animate in step.
            self.Animator.setAnimation(1, true, Utility.Randomize(5));
            self.collisionRect = self.RealDestRect;

            if (Utility.IsNull(self.spriteID))
            {
                self.spriteID = "flowerLilly" + GameInfo.UniqueSpriteId;
            }

            self.AddToEnemyList(level);

            // Petals are requested from Pool.SharedSprites under a fixed key, with a size of 10
            // and 5x5 frames from the petal strip.
            petalPool = Pool.SharedSprites<FlowerLillyPetal>("FlowerLillyPetal", level, 10,
                "Levels\\Vegetation\\_FlowerLilly\\Petals\\petals_5x5_strip3", 5, 5);
        }

        public override void Update(Sprite parent)
        {
            if (active)
            {
                TextureSprite heroSprite = level.hero;
                // While on the grow animation the flower ignores the hero. The paused animation is
                // only resumed once the cooldown has reached zero.
                if (self.Animator.CurrentAnimation == 2)
                {
                    --growCooldown;
                    if (growCooldown <= 0 && !self.Animator.active)
                    {
                        self.Animator.active = true;

                        // The sounds and the two regrow petals happen only while the flower is in
                        // view; off screen it grows back silently.
                        if (self.IsInsideView(level))
                        {
                            AudioManager.PlaySound("FlowerLilyGrow", "seedDrop");
                            AudioManager.PlaySound("LillyPop", "pop2");

                            for (int i = 0; i < 2; i++)
                            {
                                var petalSprite = petalPool.PlaceParticle(self.Pos, self.Layer);

                                // PlaceParticle may return no sprite, in which case that petal is
                                // skipped and nothing else changes.
                                if (petalSprite.HasValue)
                                {
                                    FlowerLillyPetal petalAnim = petalSprite.Value.MustGetAnimator<FlowerLillyPetal>();
                                    petalAnim.Regrow();
                                }
                            }
                        }
                    }
                }
                else
                {
                    // Entering happens on the first update in which the hero's collision rectangle
                    // overlaps the flower. The move animation is restarted unless it is already
                    // playing.
                    if (!inside)
                    {
                        Rectangle heroRect = heroSprite.collisionRect;
                        if (heroRect.Intersects(self.DestinationRect))
                        {
                            inside = true;

                            if (self.Animator.CurrentAnimation != 1)
                            {
                                self.Animator.setAnimation(1);
                            }
                        }
                    }
                    else
                    {
                        Rectangle heroRect = heroSprite.collisionRect;
                        if (!heroRect.Intersects(self.DestinationRect))
                        {
                            inside = false;
                        }
                        else
                        {
                            PlatformMovement platformMove = level.heroMove;
                            // The hero can only cut the flower while still overlapping it and
                            // while the hero's animator is on animation 25.
                            if (platformMove.animator.CurrentAnimation == 25)
                            {
                                growCooldown = 180 + Utility.Randomize(120);
                                self.Animator.setAnimation("grow", false, 0);
                                self.Animator.active = false;
                                CutFlower();

                                AudioManager.PlaySound("FlowerLilyTouched", "throw");
                            }
                        }
                    }
                }
            }
            base.Update(parent);
        }

        /// <summary>
        /// Pauses the grow animation at frame 0 for 180 updates plus a random offset from
        /// Randomize(120). It then throws three petals with Reset's faster burst.
        /// </summary>
        private void CutFlower()
        {
            growCooldown = 180 + Utility.Randomize(120);
            self.Animator.setAnimation("grow", false, 0);
            self.Animator.active = false;
            petalPool.PlaceSeveral(self.X, self.Y, 3, self.Layer);

            AudioManager.PlaySound("FlowerLilyCut", "throw");

        }

        public BulletCollisionType bulletCollision { get; private set; }
        public void bulletDamage(BulletMovements.BulletMovement bullet, Sprite parent, int damage, bool isProjectile, LightweightBullet newBullet = null)
        {
            bulletCollision = BulletCollisionType.Nothing;
            // Only an idle flower (animation 0) reacts, and only to a direct Geddy bullet, not a
            // projectile. bulletCollision is set to Nothing on every call.
            if (self.Animator.CurrentAnimation == 0 && bullet != null && bullet.GetBulletType == BulletType.GeddyBullet && !isProjectile)
            {
                CutFlower();
            }
        }

        public bool HurtEnemy(int damage, string action = null, SpriteAnimator otherMovement = null)
        {
            // Returns true for any Geddy slide, even when the flower is not idle and nothing gets
            // cut. Every other action returns false.
            if (action == "geddySlide")
            {
                if (self.Animator.CurrentAnimation == 0)
                {
                    CutFlower();
                }

                return true;
            }

            return false;
        }
    }
}
