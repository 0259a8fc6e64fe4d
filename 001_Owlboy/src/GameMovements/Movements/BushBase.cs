/*
 * Scenery animators for branches and bushes that join the enemy list as shootable sprites but let
 * bullets pass and never take damage. A GeddyBullet or spin-attack hit only shakes them and plays
 * a rustle, and a bush also scatters leaves from a pool shared across the level. Each constructor
 * attaches a ShakerMovement, gives the sprite a unique spriteID when it has none, and sets a
 * collision box over the drawn rectangle.
 */
using GamedevUtility;
using Microsoft.Xna.Framework;
using Owlboy.GameMovements.BulletMovements;
using Owlboy.GameMovements.EnemyMovements;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;

namespace Owlboy.GameMovements.Movements
{
    public class BranchBase : SpriteAnimator, IShootable
    {
        /// <summary>
        /// Shakes the sprite on hits; its current shake amount also throttles further hits.
        /// </summary>
        protected ShakerMovement shakeMove;
        protected Pool<ReuseSprite> leafParticles;

        public bool IgnoreAim
        {
            get
            {
                return true;
            }
        }

        public BranchBase(Level level, TextureSprite self)
            : base(level, self)
        {
            shakeMove = new ShakerMovement(level, self);
            shakeMove.AddTo(self);

            // A missing spriteID is filled in with a unique one before the sprite joins the enemy
            // list.
            if (self.spriteID.IsNull())
            {
                self.spriteID = "branch" + GameInfo.UniqueSpriteId;
            }
            self.AddToEnemyList(level);
            bulletCollision = BulletCollisionType.Nothing;

            // A flipped branch's collision box extends left of the origin by the sprite width
            // instead of to the right.
            if (self.IsFlipped)
            {
                self.SetCollisionDefinition(-self.RealDestRect.Width, 0, self.RealDestRect.Width, self.RealDestRect.Height);
            }
            else
            {
                self.SetCollisionDefinition(0, 0, self.RealDestRect.Width, self.RealDestRect.Height);
            }
        }

        public BulletCollisionType bulletCollision
        {
            get;
            private set;
        }

        public void bulletDamage(BulletMovements.BulletMovement bullet, Sprite parent, int damage, bool isProjectile, LightweightBullet newBullet = null)
        {
            // Further hits are ignored while ShakeX() is 1.5 or more, so a branch that is still
            // shaking hard is not restarted.
            if (bullet != null && shakeMove.ShakeX() < 1.5f)
            {
                BulletType type = bullet.bulletType;

                // Only GeddyBullet and spin-attack hits get a reaction; other bullets do nothing.
                if (type == BulletType.GeddyBullet || type == BulletType.HeroSpinAttack)
                {
                    shakeMove.SetShakeAmount(2f, 2f);
                    AudioManager.PlaySound("branchbase", "bushes");
                }
            }
        }

        public bool HurtEnemy(int damage, string action = null, SpriteAnimator otherMovement = null)
        {
            return false;
        }
    }

    public class BushBase : SpriteAnimator, IShootable
    {
        protected ShakerMovement shakeMove;
        protected Pool<ReuseSprite> leafParticles;

        public bool IgnoreAim
        {
            get
            {
                return true;
            }
        }

        public BushBase(Level level, TextureSprite self)
            : base(level, self)
        {
            shakeMove = new ShakerMovement(level, self);
            shakeMove.AddTo(self);

            // All bushes draw leaves from one level pool under the bushLeaves key, which Get is
            // given a size of 75 and PremakeBushLeaf for.
            leafParticles = level.sharedPools.Get<ReuseSprite>("bushLeaves", 75, level.effects.PremakeBushLeaf);

            if (self.spriteID.IsNull())
            {
                self.spriteID = "bush" + GameInfo.UniqueSpriteId;
            }
            self.AddToEnemyList(level);
            bulletCollision = BulletCollisionType.Nothing;

            self.SetCollisionDefinition(0, 0, self.RealDestRect.Width, self.RealDestRect.Height);
        }

        public BulletCollisionType bulletCollision
        {
            get;
            private set;
        }

        public void bulletDamage(BulletMovements.BulletMovement bullet, Sprite parent, int damage, bool isProjectile, LightweightBullet newBullet = null)
        {
            // A bush reacts only when it is not already shaking, so rapid hits do not stack more
            // leaves.
            if (bullet != null && !shakeMove.Shaking)
            {
                BulletType type = bullet.bulletType;

                if (type == BulletType.GeddyBullet || type == BulletType.HeroSpinAttack)
                {
                    shakeMove.SetShakeAmount(3f, 0f);
                    AudioManager.PlaySound("bushbase", "bushes");

                    // Leaves start from the bottom centre of the sprite.
                    int px = self.X + self.Width / 2;
                    int py = self.Y + self.Height;

                    Vector2 pos = new Vector2(px, py);

                    for (int i = 0; i < 8; i++)
                    {
                        // 360 - 270 is 90, so leaf angles fall in 225-315 degrees, and each leaf
                        // is placed up to 32 pixels out along its angle.
                        float leafAngle = Utility.ToRadians(225 + Utility.Randomize(360 - 270));

                        Vector2 vec = pos + Geometry.ToVector(Utility.Randomize(32f), leafAngle);

                        var option = leafParticles.PlaceParticle(vec, self.Layer);

                        // A leaf is skipped when the pool yields no sprite; each placed leaf
                        // receives the same angle through SetAngle on its BirdyFeather animator.
                        if (option.HasValue)
                        {
                            BirdyFeather bf = option.Value.MustGetAnimator<BirdyFeather>();

                            bf.SetAngle(leafAngle);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Bushes and branches never report being hurt.
        /// </summary>
        public bool HurtEnemy(int damage, string action = null, SpriteAnimator otherMovement = null)
        {
            return false;
        }
    }
}
