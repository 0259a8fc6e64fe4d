/*
 * Jumps the current song to a fixed tick position and finishes at once, within createEvent.
 */
using Microsoft.Xna.Framework;
using Owlboy.Screens;

namespace Owlboy.GameEvents.EventClasses
{ 
    public class ForceMusicTimingEvent : GameEvent
    {
        public override event EventFinishedHandler onFinish;
        private readonly int ticks;

        public ForceMusicTimingEvent(EventQueue thisQueue, int ticks)
            : base(thisQueue)
        {
            this.ticks = ticks;
        }

        public override void createEvent()
        {
            base.createEvent();
            // The tick is stored under lastMusicTiming first, so WaitSinceLastMusicTiming counts
            // its extra ticks from this position.
            thisQueue.Variables["lastMusicTiming"] = ticks;
            MainGameFrame.MusicPlayer.ForcePlayPosition(ticks);

            onFinish(this, new EventFinishedArgs());
            destroy();
        }
    }
}
