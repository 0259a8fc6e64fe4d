/*
 * Contract exposing a Vector2 Origin, an array of XNA Texture2D and an array of BackdropTile.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Owlboy.GameMovements.EnemyMovements
{
  public interface ITileCombiner
  {
    Vector2 Origin { get; }

    Texture2D[] Textures { get; }

    BackdropTile[] Tiles { get; }
  }
}
