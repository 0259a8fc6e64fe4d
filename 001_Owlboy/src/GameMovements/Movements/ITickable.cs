namespace Owlboy.GameMovements.Movements
{
    /// <summary>
    /// Something its owner advances by hand, one step a call, instead of through the sprite's own
    /// update.
    /// </summary>
    public interface ITickable
    {
        void Tick();
    }
}
