namespace Owlboy.GameMovements.Movements
{
    /// <summary>
    /// The side to which Collisions pushes characters out of a block of collisions that appears
    /// under them; Horizontal and Vertical pick the nearer side. Doors that close pick by their
    /// angle: 0 (VERTICALDOWN) pushes characters down, 1 (HORIZONTALFROMWALLTOWALL) from wall to
    /// wall.
    /// </summary>
    public enum Shift
    {
        Down,
        Horizontal,
        Vertical,
        Left,
        Right,
        Up,
        VERTICALDOWN = Down,
        HORIZONTALFROMWALLTOWALL = Horizontal
    }
}
