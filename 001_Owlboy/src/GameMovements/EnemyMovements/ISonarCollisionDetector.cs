/*
 * Contract returning as a bool whether two TextureSprites, self and other, collided.
 */
namespace Owlboy.GameMovements.EnemyMovements
{
  public interface ISonarCollisionDetector
  {
    bool Collided(TextureSprite self, TextureSprite other);
  }
}
