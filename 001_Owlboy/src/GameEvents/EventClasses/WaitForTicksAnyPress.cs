/*
 * Waits a fixed number of updates, counted from createEvent, and ends early on any update where
 * the A, B, X or Y input is reported.
 */
namespace Owlboy.GameEvents.EventClasses
{
    using GameEvents.EventClasses;
    using GameMovements;
    using GamedevUtility;
    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Input;

    public class WaitForTicksAnyPress : GameEvent
    {
        public override event EventFinishedHandler onFinish;

        [EventDebuggerDisplay]
        readonly int ticksToWait;

        int counter;

        int screenBlackAlpha;

        public WaitForTicksAnyPress(EventQueue thisQueue, int ticksToWait) : base(thisQueue)
        {
            this.ticksToWait = ticksToWait;
        }

        public override void createEvent()
        {
            base.createEvent();
            counter = 0;
        }

        public override void update(GameTime gameTime)
        {
            Input input = Input.State;
            bool skip = input.A || input.B || input.X || input.Y;

            counter++;
            
            // counter is incremented before the test, so ticksToWait 60 ends on the 61st update,
            // and 0 ends on the first.
            if (counter > ticksToWait || skip)
            {
                onFinish(this, new EventFinishedArgs());
                this.destroy();
            }
        }
    }
}
