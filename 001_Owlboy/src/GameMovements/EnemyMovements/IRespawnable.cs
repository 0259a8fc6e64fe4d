/*
 * Contract exposing one parameterless Respawn method with no return value.
 */
namespace Owlboy.GameMovements.EnemyMovements
{
  public interface IRespawnable
  {
    void Respawn();
  }
}
