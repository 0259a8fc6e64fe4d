/*
 * Item collision effect kinds; None is the zero default, then Heavy and Metal.
 */
namespace Owlboy.GameMovements.ItemMovements
{
  public enum CollisionEffectType
  {
    None,
    Heavy,
    Metal,
  }
}
