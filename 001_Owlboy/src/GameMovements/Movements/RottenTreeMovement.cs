/*
 * Drives a breakable tree enemy whose damage is shown by its animation frame. Hits add to the
 * frame, some attacks break the tree at once, and frame 3 means broken. Breaking plays effects,
 * sets the shader colour to red, turns off obstacle and collision handling, removes the sprite
 * from lists and watchers, and throws debris and twigs. A solid-colour shader flashes for a few
 * updates after a hit, counted down in Update.
 */
using GamedevUtility;
using Microsoft.Xna.Framework;
using Owlboy.GameMovements.BulletMovements;
using Owlboy.GameMovements.EnemyMovements;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;
using Owlboy.Shaders;

namespace Owlboy.GameMovements.Movements
{
    public class RottenTreeMovement : BaseEnemyMovement
    {
        readonly TextureSpriteAnimator anims;
        public int flashDelay;
        int deathTimer;
        float bulletAngle;

        public RottenTreeMovement(Level level, TextureSprite self) : base(level, self)
        {
            // The solid-colour shader is loaded up front so Update can switch it on and off for
            // the hit flash.
            self.SpriteRenderer.shader = new FullColorShader(_spriteHandler, "solidColor", Color.White);
            self.SpriteRenderer.shader.LoadEffect();
            self.ObstacleCollisionList = new []{ self.collisionDefinition };
            self.collisionDefinition.Inflate(8, 8);
            self.SetCollisionDefinition(self.collisionDefinition);
            // The animator is left inactive, so the frame changes only through the damage code and
            // Destroy.
            anims = new TextureSpriteAnimator(_spriteHandler, 1);
            anims.setAnimationDetails(0, 4, 0, 0, 0, -1);
            anims.setAnimation(0);
            anims.active = false;
            self.AddAnimator(anims);
            health = 1;
        }
            
        /// <summary>
        /// Only a tree still below frame 3 reacts to bullets; a broken tree sets Nothing so bullets
        /// pass through.
        /// </summary>
        public override void bulletDamage(BulletMovements.BulletMovement bullet, Sprite parent, int damage, bool isProjectile, LightweightBullet newBullet = null)
        {
            if (anims.CurrentFrame < 3)
            {
                // A shotgun blast breaks the tree whatever the damage, and debris flies right when
                // the bullet is left of the tree. The branch returns after calling the base, so
                // the base call at the end does not run a second time.
                if (bullet.bulletType == BulletType.AlphonseShotgunBlast)
                {
                    CreateDebris(bullet.self.X < self.X);
                    Destroy();
                    if (newBullet != null)
                    {
                        bulletAngle = newBullet.self.angle;
                    }
                    base.bulletDamage(bullet, parent, damage, isProjectile);
                    return;
                }
                // A spin attack never changes the frame. With no damage it sends steam away from
                // the hero, shakes the tree and plays a ricochet sound.
                if (bullet.bulletType == BulletType.HeroSpinAttack)
                {
                    if (damage <= 0)
                    {
                        float bounceAngle = Geometry.PointDirection(self.Pos, level.hero.Pos);
                        CreateHitSteamEffect(self.X, level.hero.Center.Y, bounceAngle + Geometry.Rad(180), 40f, 3, 3, self.Layer);
                        SetShakeAmount(2 + Utility.Randomize(1), 0f);
                        AudioManager.PlaySound("RottenTreeRicochet", "sndBarrelBreak");
                    }
                }
                else if (!isProjectile || bullet.bulletType == BulletType.AlphonseLighter)
                {
                    // Non-projectile hits and the lighter flash for 7 updates, destroy the bullet
                    // and add their damage to the frame; the lighter always counts as 1. For
                    // example, frame 1 hit for 2 reaches 3 and breaks.
                    flashDelay = 7;
                    bulletCollision = BulletCollisionType.Destroy;
                    if (bullet.bulletType == BulletType.AlphonseLighter)
                    {
                        damage = 1;
                    }
                    anims.CurrentFrame += damage;
                    if (anims.CurrentFrame >= 3)
                    {
                        CreateDebris(bullet.self.X < self.X);
                        Destroy();
                        if (newBullet != null)
                        {
                            bulletAngle = newBullet.self.angle;
                        }
                    }
                    else
                    {
                        // Below frame 3 the tree only shakes, plays a hit sound and steams.
                        SetShakeAmount(3, 0);
                        AudioManager.PlaySound("RottenTreeHit", "sndHit");
                        CreateHitSteamEffect(self.CenterX, self.CenterY, 0, 180, 2, 8);
                    }
                }
            }
            else
            {
                bulletCollision = BulletCollisionType.Nothing;
            }
            base.bulletDamage(bullet, parent, damage, isProjectile);
        }

        /// <summary>
        /// A spectreRoll breaks the tree outright and returns true; any other action goes to the
        /// base.
        /// </summary>
        public override bool HurtEnemy(int damage, string action, SpriteAnimator otherMovement)
        {
            if (action == "spectreRoll")
            {
                CreateDebris(otherMovement.self.X < self.X);
                Destroy();
                return true;
            }
            return base.HurtEnemy(damage, action, otherMovement);
        }

        /// <summary>
        /// Turns off obstacle and collision handling and removes the sprite from lists and
        /// watchers, so the broken trunk no longer interacts before the twigs spawn.
        /// </summary>
        void Destroy()
        {
            anims.CurrentFrame = 3;
            AudioManager.PlaySound("RottenTreeCrack", "sndCrack");
            CreateWhiteCircleEffect(self.CenterX, self.CenterY, 1f);
            CreateHitSteamEffect(self.CenterX, self.CenterY, 0, 180, 5, 8);
            ((FullColorShader) self.SpriteRenderer.shader).SetColor(Color.Red);
            self.ObstacleEnabled = false;
            IgnoreCollision = true;
            self.RemoveFromLists();
            self.RemoveAllWatchers();
            CreateTwigsAlongTrunk();
            health = 0;
        }

        /// <summary>
        /// Spawns five wood twigs at fixed points along the trunk, each with its own starting
        /// rotation.
        /// </summary>
        void CreateTwigsAlongTrunk()
        {
            Point[] twigSpawns =
            {
                new Point(15, 31),
                new Point(11, 44),
                new Point(14, 60),
                new Point(18, 85),
                new Point(28, 92)
            };
            float[] twigAngles =
            {
                Geometry.Rad(30),
                Geometry.Rad(12),
                0, 0,
                Geometry.Rad(12)
            };
            for (int i = 0; i < twigSpawns.Length; i++)
            {
                // Spawn points are offsets from the sprite's top-left corner, which is its
                // position minus its origin.
                Point spawn = Utility.AsPoint(Utility.AsVector2(twigSpawns[i]) + self.Pos - self.origin);
                float twigRotation = twigAngles[i];
                TextureSprite newTwig = TextureSprite.CreateSprite(level,
                    "Destructables\\Debris\\wood_11x14",
                    11, 14, spawn.X, spawn.Y, self.Layer);
                newTwig.angle = twigRotation;
                newTwig.SetCollisionDefinition(-3, -3, 6, 6);
                // A bulletAngle between 90 and 270 degrees means the bullet was travelling left,
                // so twigs use the 155 to 205 degree range instead of -25 to 25.
                bool wasHitFromRight = bulletAngle > MathHelper.PiOver2 && bulletAngle < MathHelper.Pi + MathHelper.PiOver2;
                float lowerAngle = wasHitFromRight ? Geometry.Rad(155) : -Geometry.Rad(25);
                float upperAngle = wasHitFromRight ? Geometry.Rad(205) : Geometry.Rad(25);
                int twigsLeft = twigSpawns.Length - i;
                int div = twigsLeft / twigSpawns.Length;
                float twigAngle = lowerAngle + (upperAngle - lowerAngle) * div;
                Vector2 dir = Geometry.ToVector(1f + Utility.Randomize(3f), twigAngle);
                // Each twig falls under gravity with no obstacle list, bounces off the ground,
                // spins at a random speed offset by -10, and gets a fade-out animator.
                ParticleMovement pm = new ParticleMovement(level, newTwig, true,
                    dir.X, dir.Y, Utility.Randomize(0.5f), 0.12f);
                pm.bounceFromGround = true;
                pm.grav.active = true;
                pm.grav.ObstacleList = null;
                pm.grav.PullDelay = pm.grav.MaxPull = 0.16f;
                pm.grav.force = pm.vspeed;
                pm.grav.FloatingPointPrecision = true;
                pm.grav.Bounce = true;
                pm.grav.RecalculateDetectors(newTwig);
                pm.rotateSpeed = -10 + Utility.Randomize(20f);
                pm.frictionX = 0.01f;
                pm.PlaySound = false;
                newTwig.AddAnimator(pm);
                newTwig.AddAnimator(new FadeOutAndDestroy(level, newTwig, 0.02f, 90));
            }
        }

        public override void Update(Sprite parent)
        {
            if (active) 
            {
                // Counts down only while active; the shader effect stays on while the count is
                // above zero and is switched off on the update it reaches zero.
                if (flashDelay > 0)
                {
                    flashDelay--;
                    self.SpriteRenderer.SetUseEffect(flashDelay > 0);
                }
            }
            base.Update(parent);
        }

        void CreateDebris(bool right)
        {
            // Ten pieces taken from a three-frame strip, scattered within 16 by 32 pixels around
            // the tree's centre.
            for (int i = 0; i < 10; i++)
            {
                TextureSprite debris = new TextureSprite(_spriteHandler, 15, 16,
                    new[] {"Levels\\DungeonVellie\\sprRottenTreeParts_15x16_strip3"});
                debris.SpriteRenderer.loadTexture();
                debris.SetSourceRect(15 * Utility.Randomize(3), 0, 15, 16);
                debris.X = self.CenterX - 8 + Utility.Randomize(16);
                debris.Y = self.CenterY - 16 + Utility.Randomize(32);
                ParticleMovement mover = new ParticleMovement(level, debris, false, 0, 0, 0, 0.12f)
                {
                    PlaySound = false
                };
                FadeOutAndDestroy fadeOut = new FadeOutAndDestroy(_spriteHandler, 0.075f, debris);
                debris.AddAnimator(fadeOut);
                // right is true when the hit came from the left of the tree, so speed and spin are
                // positive; otherwise both are negated.
                if (right)
                {
                    mover.hspeed = 2 + Utility.Random(4f);
                    mover.rotateSpeed = (float)(2 + 3 * GameInfo.random.NextDouble());
                }
                else
                {
                    mover.hspeed = -(2 + Utility.Random(4f));
                    mover.rotateSpeed = -(float)(2 + 3 * GameInfo.random.NextDouble());
                }
                mover.gravity = 0.1f;
                mover.frictionX = 0.1f;
                debris.AddAnimator(mover);
                debris.AddToLayer(level.spriteLayer);
            }
        }
    }
}
