namespace Owlboy.GameMovements.Movements
{
    /// <summary>
    /// A door on a sprite linked to another door; it opens when that door plays its open
    /// animation.
    /// </summary>
    public interface IDoor
    {
        void OpenDoor();
    }
}
