/*
 * Three relic colors, Red, Green and Blue, numbered 0 to 2.
 */
namespace Owlboy.GameMovements.EnemyMovements
{
  public enum RelicColor
  {
    Red,
    Green,
    Blue,
  }
}
