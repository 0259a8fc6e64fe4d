/*
 * Extends IInteractive with a submerged flag and three bool-returning water methods.
 */
namespace Owlboy.GameMovements.EnemyMovements
{
  public interface ISubmergable : IInteractive
  {
    bool IsSubmerged { get; }

    bool Submerge();

    bool Emerge();

    bool TouchWater();
  }
}
