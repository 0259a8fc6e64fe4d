using Microsoft.Xna.Framework;

namespace Owlboy.GameEvents.EventClasses
{
    /// <summary>
    /// Instant event that ducks the music through AudioManager and then finishes.
    /// </summary>
    public class DuckMusicEvent : GameEvent
    {
        public override event EventFinishedHandler onFinish;

        public DuckMusicEvent(EventQueue thisQueue)
            : base(thisQueue)
        { }

        public override void createEvent()
        {
            base.createEvent();
            Owlboy.ScreenManagement.AudioManager.DuckMusic();

            // This is a one time instant effect, inform the queue this event is done, and remove itself from the queue.
            onFinish(this, new EventFinishedArgs());
            destroy();
        }
    }
}
