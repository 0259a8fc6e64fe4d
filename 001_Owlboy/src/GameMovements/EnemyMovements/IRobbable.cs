/*
 * Contract with a boolean check, a Vector2 grapple point, and TwigSteal returning a PickUpItem.
 */
using Microsoft.Xna.Framework;
using Owlboy.GameMovements.ItemMovements;

namespace Owlboy.GameMovements.EnemyMovements
{
  public interface IRobbable
  {
    bool CheckRobbable();

    Vector2 GetGrapplePoint();

    PickUpItem TwigSteal();
  }
}
