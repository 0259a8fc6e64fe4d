namespace Owlboy.GameMovements.Movements
{
    /// <summary>
    /// The colour of a seed an enemy drops (see DroppedSeed).
    /// </summary>
    public enum SeedType
    {
        Red,
        Blue,
        Yellow
    }
}
