/*
 * Contract whose Requeue receives an IRecycler, the ItemMovements interface imported above.
 */
using Owlboy.GameMovements.ItemMovements;

namespace Owlboy.GameMovements.EnemyMovements
{
  public interface IParticleCreator
  {
    void Requeue(IRecycler recycler);
  }
}
