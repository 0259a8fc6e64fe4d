/*
 * Callback contract with two notifications: a named event queue entered, and a GameEvent added.
 */
namespace Owlboy.GameEvents
{
  public interface IGameEventListener
  {
    void NewEventQueueEntered(string name);

    void SignalEventAdded(GameEvent ge);
  }
}
