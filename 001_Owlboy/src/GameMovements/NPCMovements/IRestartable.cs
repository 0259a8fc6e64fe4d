namespace Owlboy.GameMovements.NPCMovements
{
    /// <summary>
    /// Reset by FloatyPlatform when the hero respawns (AddToRestartList).
    /// </summary>
    public interface IRestartable
    {
        void Restart();
    }
}
