using System;
using Microsoft.Xna.Framework;
using GamedevUtility;
using Owlboy.Screens;

namespace Owlboy.GameEvents.EventClasses
{
    /// <summary>
    /// GameEvent that is triggered when music passes a certain point in time
    /// </summary>
    public class WaitForMusicTiming : GameEvent
    {
        public override event EventFinishedHandler onFinish;
        /// <summary>
        /// Target music position in ticks; reaching or passing it finishes the event.
        /// </summary>
        private readonly int targetTicks;
        /// <summary>
        /// Keeps onFinish from firing twice if the target is already met in createEvent and update
        /// still runs.
        /// </summary>
        private bool done;
        private int currentTicks;

        public WaitForMusicTiming(EventQueue thisQueue, int targetTicks)
            : base(thisQueue)
        {
            this.targetTicks = targetTicks;
        }

        public override void createEvent()
        {
            base.createEvent();
            // With no play position available, this counts as position 0.
            this.currentTicks = MainGameFrame.MusicPlayer.PlayPositionInTicks.OrElse(0);
            if (!done && this.targetTicks <= this.currentTicks)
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
            // Between samples the count moves forward by one tick per frame; the real play
            // position is only read every 60 level ticks.
            int time = currentTicks + 1;
            if (level.ticks % 60 == 0)
            {
                time = MainGameFrame.MusicPlayer.PlayPositionInTicks.OrElse(time);
            }
            // Math.Max keeps the count from going backwards when a sampled position is behind the
            // estimate.
            currentTicks = Math.Max(time, currentTicks);
            if (!done && this.targetTicks <= currentTicks)
            {
                // We have passed the target.  Move on!
                onFinish(this, new EventFinishedArgs());
                destroy();
                done = true;
            }
        }
    }
}
