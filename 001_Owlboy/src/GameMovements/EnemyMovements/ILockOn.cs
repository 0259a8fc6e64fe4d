/*
 * Internal contract, visible only inside this assembly, returning one Vector2 point.
 */
using Microsoft.Xna.Framework;

namespace Owlboy.GameMovements.EnemyMovements
{
  internal interface ILockOn
  {
    Vector2 GetLockOnPoint();
  }
}
