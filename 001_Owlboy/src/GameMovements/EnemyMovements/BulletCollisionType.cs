/*
 * Bullet hit outcomes; Destroy is the zero default and Nothing is last.
 */
namespace Owlboy.GameMovements.EnemyMovements
{
  public enum BulletCollisionType
  {
    Destroy,
    DestroyWithEffect,
    Reflect,
    Nothing,
  }
}
