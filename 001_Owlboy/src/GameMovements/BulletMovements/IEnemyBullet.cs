/*
 * Single-method contract exposing Reflect with no arguments and no result.
 */
namespace Owlboy.GameMovements.BulletMovements
{
  public interface IEnemyBullet
  {
    void Reflect();
  }
}
