/*
 * Contract supplying three Point locations plus an optional ReuseSprite, wrapped in
 * GamedevUtility's Option type.
 */
using GamedevUtility;
using Microsoft.Xna.Framework;

namespace Owlboy.GameMovements.EnemyMovements
{
  public interface ICargoStore
  {
    Point GetHoverPoint();

    Point GetPickupPoint();

    Point GetCarryOffset();

    Option<ReuseSprite> GetPickupSprite();
  }
}
