/*
 * Three states, Side, Bottom and Top, with Side as the zero default.
 */
namespace Owlboy.GameMovements.EnemyMovements
{
  public enum TurnState
  {
    Side,
    Bottom,
    Top,
  }
}
