/*
 * Turns hits on the rain cloud pickup into pushes of the owning RainCloudPickup, without the cloud
 * taking or dealing damage; the base enemy damage handling still runs afterwards.
 */
using GamedevUtility;
using Owlboy.GameMovements.BulletMovements;
using Owlboy.GameMovements.EnemyMovements;
using Owlboy.ScreenManagement;

namespace Owlboy.GameMovements.Movements
{
    public class PickupCloudEnemy : BaseEnemyMovement {

        RainCloudPickup pickup;

        /// <summary>
        /// Enemy damage is zeroed so that touching the cloud hurts nothing. The pickup is the
        /// object that actually moves when hit.
        /// </summary>
        public PickupCloudEnemy(Level level, TextureSprite self, RainCloudPickup pickup) : base(level, self) {
            enemyDamage = 0;
            this.pickup = pickup;
        }

        /// <summary>
        /// A null bullet goes straight to the base handler. Geddy bullets push the cloud at speed 3
        /// along the direction from the hero to the cloud. Spin attacks push it at speed 4 away
        /// from the attacking sprite.
        /// </summary>
        public override void bulletDamage(BulletMovements.BulletMovement bullet, Sprite parent, int damage, bool isProjectile, LightweightBullet newBullet = null) {
            if(bullet != null) {
                switch (bullet.GetBulletType) {
                    case BulletType.GeddyBullet:
                        int speed = 3;
                        float geddyAngle = Geometry.PointDirection(level.hero.CenterPos, self.Pos);
                        pickup.SetMovement(speed, geddyAngle);
                        break;
                    case BulletType.HeroSpinAttack:
                        int heroSpeed = 4;
                        float heroAngle = Geometry.PointDirection(bullet.self.CenterPos, self.Pos);
                        pickup.SetMovement(heroSpeed, heroAngle);
                        break;
                    default:
                        // Any other bullet with a sprite shakes the cloud and puffs 10 particles.
                        // It only pushes the cloud (speed 3, away from the bullet) while the hero
                        // is not carrying it.
                        if (bullet.self != null) {
                            if (!pickup.IsHeroPickedUp) {
                                int defaultSpeed = 3;
                                float defaulAngle = Geometry.PointDirection(bullet.self.Pos, self.Pos);
                                pickup.SetMovement(defaultSpeed, defaulAngle);
                            }
                            SetShakeAmount(0, 3, true);
                            pickup.CreatePoofEffect(10);
                        }
                        break;
                }
            }
            base.bulletDamage(bullet, parent, damage, isProjectile, newBullet);
        }
    }
}
