/*
 * Waits a fixed number of updates, counted from createEvent, then finishes and destroys itself.
 */
namespace Owlboy.GameEvents.EventClasses
{
    using GameMovements;
    using GamedevUtility;
    using Microsoft.Xna.Framework;

    public class WaitForTicksEvent : GameEvent
    {
        public override event EventFinishedHandler onFinish;

        [EventDebuggerDisplay]
        readonly int ticksToWait;

        int counter;

        int screenBlackAlpha;

        public WaitForTicksEvent(EventQueue thisQueue, int ticksToWait, bool canSkip) : base(thisQueue)
        {
            this.ticksToWait = ticksToWait;
        }

        public override void createEvent()
        {
            base.createEvent();
            // Resetting the counter here restarts the count whenever createEvent runs.
            counter = 0;
        }

        public override void update(GameTime gameTime)
        {
            Input input = Input.State;
            bool skip = input.SkipCutscene;

            counter++;

            // The increment comes before the test, so ticksToWait 30 ends on the 31st update; zero
            // or a negative value ends on the first.
            if (counter > ticksToWait)
            {
                onFinish(this, new EventFinishedArgs());
                this.destroy();
            }
        }
    }
}
