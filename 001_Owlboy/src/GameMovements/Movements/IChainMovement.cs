namespace Owlboy.GameMovements.Movements
{
    /// <summary>
    /// A chain of linked sprites that its owner advances one step a tick, keeping each link
    /// within MaxDistance of the next.
    /// </summary>
    public interface IChainMovement
    {
        float MaxDistance { get; set; }
        void Tick();
    }
}
