/*
 * Four animatable properties, Alpha, Scale, Pos and Angle, numbered 0 to 3.
 */
namespace Owlboy.GameMovements.EnemyMovements
{
  public enum AnimProperty
  {
    Alpha,
    Scale,
    Pos,
    Angle,
  }
}
