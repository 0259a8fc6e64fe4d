/*
 * Parameterless void delegate; files importing both System and this namespace must qualify Action.
 */
namespace Owlboy.GameMovements.EnemyMovements
{
  public delegate void Action();
}
