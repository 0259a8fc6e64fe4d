/*
 * Contract with a settable HeroSpotted flag and a read-only TextureSprite Self.
 */
using GamedevUtility;

namespace Owlboy.GameMovements.EnemyMovements
{
  public interface IPirateStealthBreaker
  {
    bool HeroSpotted { get; set; }

    TextureSprite Self { get; }
  }
}
