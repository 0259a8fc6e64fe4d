/*
 * Contract returning an optional string array for a given Gunner value.
 */
namespace Owlboy.GameMovements.EnemyMovements
{
  public interface IGunnerDescribable
  {
    GamedevUtility.Option<string[]> GetDescription(Gunner gunner);
  }
}
