/*
 * Builds a pillar that falls under gravity, can be picked up and thrown through a ShootablePickup,
 * and breaks after enough hits. Bullet hits arrive in bulletDamage, which lowers health and
 * chooses between the hit effect and Destroy. HurtEnemy turns a few named actions from other
 * movements into a break. Update crushes the hero when a pillar falling on its own overlaps them,
 * and turns the obstacle back on once the pillar rests on ground. The gravity animator is built
 * first because the pickup is constructed around it, and both are read on every update.
 */
using System;
using System.Linq;
using GamedevUtility;
using Microsoft.Xna.Framework;
using Owlboy.GameMovements.BulletMovements;
using Owlboy.GameMovements.EnemyMovements;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;
using Owlboy.ScreenManagement.SpriteClasses;

namespace Owlboy.GameMovements.Movements
{
    public class BreakablePillar : ShootableObject, NPCMovements.IGravityCrusher
    {
        private Gravity grav;
        private ShootablePickup pickupMove;

        public BreakablePillar(Level level, TextureSprite self) : base(level, self)
        {
            // Spin attacks take one point each, so three spins break it; a single hit of 3 or more
            // damage breaks it at once.
            health = 3;

            int width = self.DestinationRect.Width;
            int height = self.DestinationRect.Height;

            // The collision box is 16 pixels narrower than the sprite, centred, and runs from 8
            // pixels above the top to 2 pixels above the bottom: a 32x64 sprite gets (8, -8, 16,
            // 70).
            self.SetCollisionDefinition(8, -8, width - 16, height + 6);

            // The solid obstacle area is the sprite rectangle shrunk by 4 on every side, so a
            // 32x64 sprite blocks (4, 4, 24, 56).
            Rectangle rect = new Rectangle(0, 0, width, height);
            rect.Inflate(-4, -4);
            self.ObstacleCollisionList = new Rectangle[1];
            self.ObstacleCollisionList[0] = rect;

            // grav is shared with the pickup below and is read in Update to tell falling from
            // resting.
            grav = MovementCreator.CreateGravityMovement(level, self, 0);
            self.AddAnimator(grav);

            PushesAway = true;
            InvulnerableToPunch = false;
            knockBackAmount = 0f;
            enemyDamage = 0;

            // The pickup receives the same grav, so carrying, dropping and throwing all act on
            // that one gravity animator.
            pickupMove = new ShootablePickup(level, self, grav, this, 0, -32, 14);
            pickupMove.SetAdjustOnPickup(true);
            self.AddAnimator(pickupMove);

            // Only this one pillar piece texture gets a different vertical offset while it is
            // carried.
            if (self.Texture.Contains(@"levels\dungeon1\_pillars\piece4"))
            {
                pickupMove.YOffsetOnPickup = 42;
            }
        }

        public override void bulletDamage(BulletMovements.BulletMovement bullet, Sprite parent, int damage, bool isProjectile, LightweightBullet newBullet = null)
        {
            BulletType bulletType = bullet.bulletType;

            // Spin attacks and shotgun blasts count as damaging even when damage is 0; any other
            // zero-damage hit leaves the pillar untouched.
            bool isDamagingAttack = damage > 0 || bulletType == BulletType.HeroSpinAttack || bulletType == BulletType.AlphonseShotgunBlast;

            if (health > 0 && isDamagingAttack)
            {
                bulletCollision = BulletCollisionType.Destroy;
                int damageAmount = damage;
                // A spin attack always removes exactly 1 health, whatever damage value it carries.
                if (bullet.bulletType == BulletType.HeroSpinAttack)
                {
                    damageAmount = 1;
                }

                health -= damageAmount;
                flashDelay = 7;

                // Destroy runs the full break; otherwise only the hit effect plays.
                if (health <= 0)
                {
                    Destroy(bullet.self);
                }
                else
                {
                    HitEffect(bullet.self);
                }

                // Any damaging hit knocks the pillar out of the hero's hands, including the hit
                // that breaks it.
                if (pickupMove.IsHeroPickedUp)
                {
                    pickupMove.Drop(0, false);
                }

                // The base call receives the original damage, not the spin-adjusted amount.
                base.bulletDamage(bullet, parent, damage, isProjectile);
            }
        }

        public override bool HurtEnemy(int damage, string action = null, SpriteAnimator otherMovement = null)
        {
            // These actions break the pillar outright with 20 rubble pieces and skip DropItem;
            // this is the only branch that returns true. Both read otherMovement.self, so callers
            // must pass otherMovement.
            if (action == "Guardian1" || action == "spectreRoll")
            {
                health = 0;
                LastHitEffect(otherMovement.self);
                CreateRubble(20, otherMovement.self);
                self.destroy();
                return true;
            }
            // An explosion goes through Destroy, so the item drops, yet HurtEnemy still returns
            // false.
            if (action == "explode" && otherMovement != null)
            {
                Destroy(otherMovement.self);
            }

            return false;
        }

        /// <summary>
        /// The parameterless DestroyEffect is the inherited one, and LastHitEffect then also runs
        /// this class's DestroyEffect(other), so both destruction effects play on a break.
        /// </summary>
        public override void Destroy(TextureSprite sprBullet)
        {
            DropItem(self);
            DestroyEffect();
            
            LastHitEffect(sprBullet);

            self.destroy();
        }

        public override void Update(Sprite parent)
        {
            if (active)
            {
                // A pillar that is falling on its own (gravity on, not thrown by the player, not
                // on ground per CheckBottom) and overlaps the hero hurts the hero for 15 and
                // breaks, throwing its rubble relative to the hero.
                if (grav.active && !pickupMove.PlayerThrown && !grav.CheckBottom(self) && level.hero.collisionRect.Intersects(self.collisionRect))
                {
                    level.heroMove.HurtPlayer(15, true, false, true, 30, self, 30, 0, 0, 0, false, "sndHit");
                    Destroy(level.hero);
                }

                // ObstacleEnabled doubles as a landed flag: it is re-enabled once the pillar rests
                // on ground and is not held, so this block runs once per landing.
                if (!self.ObstacleEnabled && !pickupMove.IsHeroPickedUp && grav.CheckBottom(self))
                {
                    self.ObstacleEnabled = true;

                    // Landing effects are skipped during the first 60 level ticks, so pillars that
                    // settle at level start do so silently.
                    if (level.ticks > 60)
                    {
                        SetShakeAmount(0f, 2f, true);
                        flashDelay = 7;
                        HitEffect(self);

                        if (self.IsInsideView(level))
                        {
                            AudioManager.PlaySound("breakablePillarCrack", "sndCrack");
                        }
                    }
                }
            }

            base.Update(parent);
        }

        protected override void HitEffect(TextureSprite other)
        {
            // Shake, steam, sound and 4 rubble pieces happen only while the pillar is on screen;
            // the base effect always runs.
            if (self.IsInsideView(level))
            {
                SetShakeAmount(3f, 0f, true);
                CreateHitSteamEffect(self.CenterX, self.CenterY, Geometry.Rad(Utility.Randomize(360f)), 180, 2, 8, null, 99999, -1);
                AudioManager.PlaySound("breakablePillarHit", "sndHit");
                CreateRubble(4, other);
            }
            base.HitEffect(other);
        }

        /// <summary>
        /// Used on the breaking hit: the normal hit effect followed by the destruction burst.
        /// </summary>
        protected override void LastHitEffect(TextureSprite other)
        {
            HitEffect(other);
            DestroyEffect(other);
        }

        /// <summary>
        /// The direct cast needs the renderer's shader to be a FullColorShader. Afterwards the
        /// pillar neither stops bullets nor blocks movement, and 10 rubble pieces fly out.
        /// </summary>
        protected virtual void DestroyEffect(TextureSprite other)
        {
            AudioManager.PlaySound("breakablePillarDestroy", "sndCrack");
            Shaders.FullColorShader shader = (Shaders.FullColorShader)self.SpriteRenderer.shader;
            shader.SetColor(Color.Red);
            bulletCollision = BulletCollisionType.Nothing;
            self.ObstacleEnabled = false;
            level.RemoveFromObstacleList(self);
            level.effects.CreateSmallExplosion(self.Center.AsVector2(), self.Layer);
            CreateRubble(10, other);
        }

        protected virtual void CreateRubble(int number, TextureSprite other = null)
        {
            for (int i = 0; i < number; i++)
            {
                CreateRubbleParticle(other);
            }
        }

        protected virtual void CreateRubbleParticle(TextureSprite other)
        {
            // Each piece starts at a random point inside the collision rectangle.
            int x = self.collisionRect.Left + Utility.Randomize(self.collisionRect.Width);
            int y = self.collisionRect.Top + Utility.Randomize(self.collisionRect.Height);
            TextureSprite sprone = TextureSprite.CreateSprite(level, @"Levels\Dungeon1\_Pillars\rubbleType2_19x19_strip2", 19, 19, x, y, self.Layer);
            sprone.setOriginMiddle();
            sprone.SetCollisionDefinition(-6, -6, 12, 12);

            // Half the pieces use the second 19-pixel frame of the two-frame strip.
            if (Utility.Randomize(1f) >= 0.5f)
            {
                sprone.SetSourceRect(19, 0, 19, 19);
            }
            // With no other sprite the direction is random over the full circle. With one, it
            // falls in 190-235 degrees, or in 305-350 when the other sprite's centre is left of
            // the pillar's; for example, Randomize(45) returning 20 gives 325 in that case.
            float angle = Geometry.Rad(Utility.Randomize(360));
            if (other != null)
            {
                angle = Utility.ToRadians(190 + Utility.Randomize(45));

                if (other.CenterX < self.CenterX)
                {
                    angle = Utility.ToRadians(305 + Utility.Randomize(45));
                }
            }
            // Launch speed is between 3 and 4.
            Vector2 vec = Geometry.ToVector(3f + Utility.Randomize(1f), angle);

            ParticleMovement particle = new ParticleMovement(level, sprone, true, vec.X, vec.Y, Utility.Randomize(0.5f));
            particle.bounceFromGround = true;
            particle.grav.active = true;
            // Gravity starts from the particle's initial vertical speed, so the arc continues from
            // the launch vector instead of restarting.
            particle.grav.PullDelay = (particle.grav.MaxPull = 0.3f);
            particle.grav.force = particle.vspeed;
            particle.grav.FloatingPointPrecision = true;
            particle.grav.Bounce = true;
            particle.grav.RecalculateDetectors(sprone, 0);
            particle.grav.DisableShadow = true;
            particle.IgnoreObstacles = true;
            particle.rotateSpeed = -10f + Utility.Randomize(20f);
            particle.frictionX = 0.02f;
            particle.PlaySound = false;

            sprone.AddAnimator(particle);

            // Pieces begin fading after 30 steps, losing 0.05 alpha per step.
            sprone.AddAnimator(new FadeOutAndDestroy(level, sprone, 0.05f, 0, false)
            {
                delaySteps = 30
            });
        }

        /// <summary>
        /// Crushing always deals a fixed 10 and, unlike BreakableRock, does not break the pillar.
        /// </summary>
        public int GetCrushDamage(SpriteAnimator sa)
        {
            return 10;
        }

        public bool PushesAway
        {
            get; 
            private set;
        }
    }
    /// <summary>
    /// A BreakableRock that sets PermanentDeath. Its constructor throws ArgumentException when the
    /// sprite's spriteID is null, empty or whitespace.
    /// </summary>
    public class PermanentlyBreakableRock : BreakableRock
    {
        public PermanentlyBreakableRock(Level level, TextureSprite self)
            : base(level, self)
        {
            if (string.IsNullOrWhiteSpace(self.spriteID))
            {
                throw new ArgumentException("Permanently breakable rocks need to have ");
            }
            PermanentDeath = true;
        }
    }
}
