using Microsoft.Xna.Framework;
using GamedevUtility;
using Owlboy.ScreenManagement;
using Owlboy.Screens;

namespace Owlboy.GameEvents.EventClasses
{
    /// <summary>
    /// More general version of StopMusic. Stops the current song without waiting for a timing event.
    /// </summary>
    public class StopTimedMusic : GameEvent
    {
        public override event EventFinishedHandler onFinish;

        public StopTimedMusic(EventQueue thisQueue)
            : base(thisQueue)
        { }

        public override void createEvent()
        {
            base.createEvent();
            // Stops the song straight away, with no fade.
            MainGameFrame.MusicPlayer.StopSong();

            // This is a one time instant effect, inform the queue this event is done, and remove itself from the queue.
            onFinish(this, new EventFinishedArgs());
            destroy();
        }
    }
}
