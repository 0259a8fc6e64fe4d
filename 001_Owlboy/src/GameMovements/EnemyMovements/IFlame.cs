namespace Owlboy.GameMovements.EnemyMovements
{
    /// <summary>
    /// Marks a movement that burns (EnemyFuseMovement); it adds no members.
    /// </summary>
    public interface IFlame
    {
    }
}
