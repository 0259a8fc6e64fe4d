/*
 * A crate the hero and gunners can hide in: while they overlap its collision box, it reports them
 * to CrateAreaManager the way CrateArea does, but with one box. Crates built with arguments name
 * other crates by spriteID. Those links are resolved at load, and destroying one crate destroys
 * every crate linked to it, directly or through others.
 */
using GamedevUtility;
using Microsoft.Xna.Framework;
using Owlboy.GameMovements.BulletMovements;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;
using System.Collections.Generic;

namespace Owlboy.GameMovements.EnemyMovements
{
    public class HideCrate : SpriteAnimator
    {
        private CrateAreaManager manager;
        private Pool<ReuseSprite> woodDebris;

        private readonly List<string> connectedCratesIds;
        private readonly List<HideCrate> connectedCrates;

        private bool isDestroyed;

        public HideCrate(Level level, TextureSprite self) : base(level, self)
        {
            // The box covers the sprite's drawn size and extends left of the origin when flipped.
            if (self.IsFlipped)
            {
                self.SetCollisionDefinition(-self.RealDestRect.Width, 0, self.RealDestRect.Width, self.RealDestRect.Height);
            }
            else
            {
                self.SetCollisionDefinition(0, 0, self.RealDestRect.Width, self.RealDestRect.Height);
            }

            // Being an interactor lets the manager find the crate. Being on the enemy list makes
            // it reachable by spriteID from other crates' lookups, which is why an ID is generated
            // when none is set.
            level.AddToInteractors(this);

            if (self.spriteID.IsNull())
            {
                self.spriteID = "HideCrate" + GameInfo.UniqueSpriteId;
            }

            bulletCollision = BulletCollisionType.Nothing;
            level.AddToEnemyList(self);
        }

        /// <summary>
        /// The plain constructor leaves connectedCrates null, and the later null checks treat that
        /// as having no links.
        /// </summary>
        public HideCrate(Level level, TextureSprite self, Arguments args) : this(level, self)
        {
            connectedCrates = new List<HideCrate>();
            connectedCratesIds = new List<string>();

            foreach (string connectedCratesId in args)
            {
                connectedCratesIds.Add(connectedCratesId);
            }
        }

        public override void LoadAdditionalContent()
        {
            if (connectedCrates != null)
            {
                foreach (string connectedCratesId in connectedCratesIds)
                {
                    // Every listed ID must be on the enemy list by load time and carry a
                    // HideCrate.
                    HideCrate connectedCrate = level.enemyList[connectedCratesId].MustGetAnimator<HideCrate>();
                    connectedCrates.Add(connectedCrate);
                }
            }

            base.LoadAdditionalContent();
        }

        public void SetManager(CrateAreaManager manager)
        {
            this.manager = manager;
        }

        public override void Update(Sprite parent)
        {
            base.Update(parent);

            if (!active)
            {
                return;
            }

            foreach (Sprite gunner in level.gunnerList)
            {
                SignalIfHidden(gunner);
            }

            SignalIfHidden(level.hero);
        }

        private void SignalIfHidden(Sprite sprite)
        {
            if (sprite.CollidesWith(self.collisionRect))
            {
                manager.SignalHidden(sprite);

                if (sprite != level.hero) return;

                Sprite carryingSprite = level.heroMove.CarryingSprite;
                if (carryingSprite != null)
                {
                    manager.SignalHidden(carryingSprite);
                }
            }
        }

        #region Bullet collision

        public BulletCollisionType bulletCollision { get; private set; }
        /// <summary>
        /// Bullets have no effect: collision is Nothing and the damage handler is empty.
        /// </summary>
        public void bulletDamage(BulletMovement bullet, Sprite parent, int damage, bool isProjectile, LightweightBullet newBullet = null) { }

        #endregion

        public void Destroy()
        {
            // The flag is set before the cascade, so crates that link back to each other stop
            // instead of recursing forever.
            if (!isDestroyed)
            {
                isDestroyed = true;

                if (connectedCrates != null)
                {
                    foreach (HideCrate connectedCrate in connectedCrates)
                    {
                        connectedCrate.Destroy();
                    }
                }

                level.effects.CreateWoodDebris(self.CenterX, self.CenterY, self.Layer, 0f, 10, 8f, 0f, 3f, 2f);
                self.destroy();
            }
        }
    }
}
