/*
 * Extends ICanGrab with a pickup test on a carrier Rectangle, a bool-returning PickUp, and Throw
 * taking a Rad angle.
 */
using GamedevUtility;
using Microsoft.Xna.Framework;

namespace Owlboy.GameMovements.ItemMovements
{
  public interface ICarryItem : ICanGrab
  {
    bool CanPickUp(Rectangle carrierColRect);

    bool PickUp(Sprite carrySprite);

    void Throw(Rad angle);
  }
}
