namespace Owlboy.GameMovements.Movements
{
    /// <summary>
    /// An animator that is told when the terrain near it changes (a piece of island is blown
    /// away).
    /// </summary>
    public interface IReactToTerrain
    {
        void SignalTerrainChange();
    }
}
