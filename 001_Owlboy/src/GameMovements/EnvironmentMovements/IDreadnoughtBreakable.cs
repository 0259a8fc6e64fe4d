/*
 * Contract for a breakable sprite: a collision test against a Sprite, Break given an angle, and a
 * bucket setter.
 */
namespace Owlboy.GameMovements.EnvironmentMovements
{
  public interface IDreadnoughtBreakable
  {
    bool CollidesWith(Sprite sprite);

    TextureSprite self { get; }

    void Break(float angle);

    void SetBucket(BreakableObjectBucket bucket);
  }
}
