/*
 * Light takes a float strength; self repeats IInteractive's property without inheriting it.
 */
namespace Owlboy.GameMovements.EnemyMovements
{
  public interface ILitByTotem
  {
    void Light(float strength);

    TextureSprite self { get; }
  }
}
