/*
 * Blocks the queue until the C key goes from up to down, comparing each update's keyboard state
 * with the one saved on the previous update.
 */
using GamedevUtility;
using Microsoft.Xna.Framework.Input;

namespace Owlboy.GameEvents.EventClasses
{
    using Microsoft.Xna.Framework;

    public class WaitForInputEvent : GameEvent
    {
        public override event EventFinishedHandler onFinish;
        protected KeyboardState lastState;

        bool runOnce;

        public WaitForInputEvent(EventQueue thisQueue) : base(thisQueue)
        {
            lastState = Keyboard.GetState();
            runOnce = false;
        }

        public override void createEvent()
        {
            base.createEvent();
            lastState = Keyboard.GetState();
        }

        public override void update(GameTime gameTime)
        {
            KeyboardState currentState = Keyboard.GetState();

            // runOnce ignores the first update, so a key already held when the wait begins cannot
            // end it; only a fresh press on a later update counts.
            if (runOnce && currentState.IsKeyDown(Keys.C) && lastState.IsKeyUp(Keys.C))
            {
                onFinish(this, new EventFinishedArgs());
                this.destroy();
            }

            runOnce = true;
            this.lastState = currentState;

            base.update(gameTime);
        }
    }
}
