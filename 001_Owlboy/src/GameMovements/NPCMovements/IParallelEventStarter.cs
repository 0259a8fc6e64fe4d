namespace Owlboy.GameMovements.NPCMovements
{
    /// <summary>
    /// Marks an event source whose event plays alongside the others (PlayingEvent.IsParallel).
    /// </summary>
    public interface IParallelEventStarter
    {
    }
}
