/*
 * Acts as a bullet-reflecting part that pushes the gunner clear. Each frame, if the level's
 * current gunner overlaps this part, TeleportOutOfDanger is called before the base enemy update
 * runs. Bullet damage is passed straight on to the base handling.
 */
using GamedevUtility;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Owlboy.GameMovements.BulletMovements;
using Owlboy.GameMovements.Movements;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;
using BulletMovement = Owlboy.GameMovements.BulletMovements.BulletMovement;

namespace Owlboy.GameMovements.EnemyMovements
{
    public class GuardianPart : BaseEnemyMovement
    {
        private Guardian3Movement guardian;

        public GuardianPart(Level level, TextureSprite self, Guardian3Movement guardian) : base(level, self)
        {
            this.guardian = guardian;
            this.bulletCollision = BulletCollisionType.Reflect;
        }

        public override void bulletDamage(BulletMovement bullet, Sprite parent, int damage, bool isProjectile,
            LightweightBullet newBullet = null)
        {
            base.bulletDamage(bullet, parent, damage, isProjectile, newBullet);
        }

        public override void Update(Sprite parent)
        {
            AnimationController gunnerMovement = level.CurrentGunnerMovement;
            // The null check skips the overlap test whenever the level has no current gunner
            // movement.
            if (gunnerMovement != null && self.collisionRect.Intersects(gunnerMovement.self.collisionRect))
            {
                gunnerMovement.TeleportOutOfDanger();
            }

            base.Update(parent);
        }
    }
}
