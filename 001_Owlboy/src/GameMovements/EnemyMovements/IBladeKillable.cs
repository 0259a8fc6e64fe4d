/*
 * Contract for objects exposing one parameterless Kill method with no result.
 */
namespace Owlboy.GameMovements.EnemyMovements
{
  public interface IBladeKillable
  {
    void Kill();
  }
}
