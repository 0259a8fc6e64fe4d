/*
 * Exposes what a background arm's base provides: a position, an angle offset, a radius and a
 * frame-rate provider.
 */
using GamedevUtility;
using Microsoft.Xna.Framework;
using Owlboy.GameMovements.Movements;

namespace Owlboy.GameMovements.EnvironmentMovements {
  public interface IBackgroundArmBase {
    Vector2 Pos { get; }
    Rad AngleOffset { get; }
    float Radius { get; }
    IFPSProvider FpsProvider { get; }
  }
}
