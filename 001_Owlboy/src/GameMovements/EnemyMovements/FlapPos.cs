/*
 * Value type holding a Vector2 position plus two booleans, flap and flip.
 */
using Microsoft.Xna.Framework;

namespace Owlboy.GameMovements.EnemyMovements
{
  public struct FlapPos
  {
    public Vector2 pos;
    public bool flap;
    public bool flip;
  }
}
