/*
 * Bullet collision effects; None is last, so the zero default is Firebolt.
 */
namespace Owlboy.GameMovements.BulletMovements
{
  public enum BulletCollisionEffect
  {
    Firebolt,
    Web,
    None,
  }
}
