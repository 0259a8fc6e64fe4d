/*
 * Single callback HitByDagger, passed a TextureSprite parameter named knife.
 */
namespace Owlboy.GameMovements.EnemyMovements
{
  public interface IRastaDaggerHitable
  {
    void HitByDagger(TextureSprite knife);
  }
}
