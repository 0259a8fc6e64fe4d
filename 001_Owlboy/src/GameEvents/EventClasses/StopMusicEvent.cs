/*
 * Stops the music through AudioManager, then signals finish and destroys itself in the same
 * createEvent call.
 */
using Owlboy.ScreenManagement;

namespace Owlboy.GameEvents.EventClasses
{
    public class StopMusicEvent : GameEvent
    {
        public override event EventFinishedHandler onFinish;

        public StopMusicEvent(EventQueue thisQueue) : base(thisQueue) { }

        public override void createEvent()
        {
            base.createEvent();
            AudioManager.StopMusic();
            this.onFinish(this, new EventFinishedArgs());
            this.destroy();
        }
    }
}
