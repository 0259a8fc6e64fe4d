/*
 * Contract exposing one parameterless Reset method with no return value.
 */
namespace Owlboy.GameMovements.EnemyMovements
{
  public interface IResettable
  {
    void Reset();
  }
}
