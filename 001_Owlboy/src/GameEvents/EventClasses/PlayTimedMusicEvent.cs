using Owlboy.ScreenManagement;

namespace Owlboy.GameEvents.EventClasses
{
    /// <summary>
    /// More general version of PlayMusic, that plays a specific song.
    /// </summary>
    public class PlayTimedMusicEvent : GameEvent
    {
        public override event EventFinishedHandler onFinish;
        private readonly string soundName;
        private readonly float volume;
        private readonly bool interrupt;

        public PlayTimedMusicEvent(EventQueue thisQueue, string soundName, float volume, bool interrupt = true)
            : base(thisQueue)
        {
            this.soundName = soundName;
            this.volume = volume;
            this.interrupt = interrupt;

            // The song is preloaded when the event is built so playback at trigger time does not
            // need to load it.
            AudioManager.PreloadSong(thisQueue.GetSpriteHandler().GameScreen.LoadHandle, soundName);
        }

        public override void createEvent()
        {
            base.createEvent();
            // The last argument is the opposite of interrupt.
            AudioManager.PlaySong(thisQueue.GetSpriteHandler().GameScreen.LoadHandle, soundName, volume, false, !interrupt);
            // This is a one time instant effect, inform the queue this event is done, and remove itself from the queue.
            onFinish(this, new EventFinishedArgs());
            destroy();
        }
    }
}
