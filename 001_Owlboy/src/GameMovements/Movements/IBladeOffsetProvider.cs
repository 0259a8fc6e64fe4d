namespace Owlboy.GameMovements.Movements
{
    /// <summary>
    /// Gives conga blades the offset along their path that they add to their own.
    /// </summary>
    public interface IBladeOffsetProvider
    {
        float Offset { get; }
    }
}
