/*
 * Contract pairing Grab, given a parent Sprite, with Throw, given a Vector2 move.
 */
using Microsoft.Xna.Framework;

namespace Owlboy.GameMovements.EnemyMovements
{
  public interface IMolstromGrabbable
  {
    void Grab(Sprite parent);

    void Throw(Vector2 move);
  }
}
