namespace Owlboy.GameMovements.Movements
{
    /// <summary>
    /// A wire component that an electric spark touching its sprite shocks (see WireSpark and
    /// Level.wireComponentList).
    /// </summary>
    public interface IShockable
    {
        Sprite Self { get; }
        void GiveShock();
    }
}
