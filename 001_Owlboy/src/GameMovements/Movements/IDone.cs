namespace Owlboy.GameMovements.Movements
{
    /// <summary>
    /// A movement that reports when it has finished, so that a sequence of movements can go on to
    /// the next one (see SeveralMovements).
    /// </summary>
    public interface IDone
    {
        bool Done { get; }
    }
}
