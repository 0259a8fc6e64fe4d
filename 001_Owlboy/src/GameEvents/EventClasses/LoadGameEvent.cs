/*
 * Loads the game from the slot stored in the current player info, then signals finish and destroys
 * itself within the same createEvent call.
 */
namespace Owlboy.GameEvents.EventClasses
{
    public class LoadGameEvent : GameEvent
    {
        public override event EventFinishedHandler onFinish;

        public LoadGameEvent(EventQueue thisQueue) : base(thisQueue) { }

        public override void createEvent()
        {
            base.createEvent();
            level.LoadGame(level.CurrentPlayerInfo.saveSlot);
            this.onFinish(this, new EventFinishedArgs());
            this.destroy();
        }
    }
}
