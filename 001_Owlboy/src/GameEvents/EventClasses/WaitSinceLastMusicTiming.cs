using Microsoft.Xna.Framework;
using GamedevUtility;
using Owlboy.Screens;

namespace Owlboy.GameEvents.EventClasses
{
    /// <summary>
    /// GameEvent that waits until X ticks have passed since the last music timing
    /// </summary>
    public class WaitSinceLastMusicTiming : GameEvent
    {
        public override event EventFinishedHandler onFinish;
        private readonly int additionalTicks;
        private int lastTicks;
        private bool done;

        public WaitSinceLastMusicTiming(EventQueue thisQueue, int additionalTicks)
            : base(thisQueue)
        {
            this.additionalTicks = additionalTicks;
        }

        public override void createEvent()
        {
            base.createEvent();
            // Needs "lastMusicTiming" already in thisQueue.Variables, set by a WaitForMusicTiming,
            // ForceMusicTimingEvent or an earlier wait.
            this.lastTicks = (int)thisQueue.Variables["lastMusicTiming"];
            Option<int> musicTiming = MainGameFrame.MusicPlayer.PlayPositionInTicks;
            int currentTicks = musicTiming.OrElse(0);
    
            // For example, a last timing of 1200 and 300 extra ticks gives a target of 1500.
            int targetTicks = lastTicks + additionalTicks;
            if (!done && targetTicks <= currentTicks)
            {
                // We have passed the target.  Move on!
                onFinish(this, new EventFinishedArgs());
                destroy();
                done = true;
            }

            // Make this the new value to be compared to
            thisQueue.Variables["lastMusicTiming"] = targetTicks;
        }

        public override void update(GameTime gameTime)
        {
            base.update(gameTime);
            Option<int> musicTiming = MainGameFrame.MusicPlayer.PlayPositionInTicks;
            // With no play position, lastTicks + 1 is used, so the wait finishes only when
            // additionalTicks is 1 or less.
            int currentTicks = musicTiming.OrElse(lastTicks + 1);
            int targetTicks = lastTicks + additionalTicks;
            if (!done && targetTicks <= currentTicks)
            {
                // We have passed the target.  Move on!
                onFinish(this, new EventFinishedArgs());
                destroy();
                done = true;
            }
        }
    }
}
