/*
 * Flags enum of powers of two, so kinds combine, e.g. Obstacle | Ladder = 5.
 */
namespace Owlboy
{
  [System.Flags]
  public enum CollisionType
  {
    None = 0,
    Obstacle = 1,
    Platform = 2,
    Ladder = 4,
  }
}
