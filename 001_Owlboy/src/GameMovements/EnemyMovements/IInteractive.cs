/*
 * Contract exposing a TextureSprite through a read-only property named self.
 */
namespace Owlboy.GameMovements.EnemyMovements
{
  public interface IInteractive
  {
    TextureSprite self { get; }
  }
}
