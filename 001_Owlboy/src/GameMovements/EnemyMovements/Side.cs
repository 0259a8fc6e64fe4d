/*
 * Explicit values 0 to 2; Both is its own value, not Below combined with Above.
 */
namespace Owlboy.GameMovements.EnemyMovements
{
  public enum Side
  {
    Below = 0,
    Above = 1,
    Both = 2,
  }
}
