/*
 * Contract exposing a sprite, copper, silver and blue coin counts, and a string FlagId.
 */
using GamedevUtility;

namespace Owlboy.GameMovements.ItemMovements
{
  public interface ICoinSpawner
  {
    TextureSprite self { get; }

    int NumCopper { get; }

    int NumSilver { get; }

    int NumBlue { get; }

    string FlagId { get; }
  }
}
