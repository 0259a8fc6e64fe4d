/*
 * Item destroy effect kinds, None first as default, then three named effects.
 */
namespace Owlboy.GameMovements.ItemMovements
{
  public enum DestroyEffectType
  {
    None,
    Rock,
    Crumble,
    TortoiseMask,
  }
}
