/*
 * Contract exposing one parameterless Destroy method with no return value.
 */
namespace Owlboy.GameMovements.EnemyMovements
{
  public interface IDestructible
  {
    void Destroy();
  }
}
