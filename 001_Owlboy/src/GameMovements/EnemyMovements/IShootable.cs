/*
 * Contract for bullet targets: a collision outcome, an aim-ignore flag, a damage callback whose
 * LightweightBullet argument defaults to null and may be omitted, and HurtEnemy taking an action
 * string and returning a bool.
 */
using Microsoft.Xna.Framework;
using Owlboy.GameMovements.BulletMovements;
using Owlboy.ScreenManagement.Animators;

namespace Owlboy.GameMovements.EnemyMovements
{
  public interface IShootable
  {
    BulletCollisionType bulletCollision { get; }

    bool IgnoreAim { get; }

    void bulletDamage(BulletMovement bullet, Sprite parent, int damage, bool isProjectile, LightweightBullet newBullet = null);

    bool HurtEnemy(int damage, string action, SpriteAnimator otherMovement);
  }
}
