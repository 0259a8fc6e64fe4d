/*
 * Three events that hold the queue until a button press: one waits for Y, one for any of LT, X or
 * A, and one for a single face button named by a letter. Each reads Input.State on every update,
 * and on the first update that sees the press it raises onFinish and destroys itself.
 */
using Microsoft.Xna.Framework.Input;
using Owlboy.GameMovements;

namespace Owlboy.GameEvents.EventClasses {
    public class WaitForTeleportButtonEvent : GameEvent {

        public override event EventFinishedHandler onFinish;

        public WaitForTeleportButtonEvent(EventQueue thisQueue) : base(thisQueue) {

        }

        public override void update(Microsoft.Xna.Framework.GameTime gameTime) {
            base.update(gameTime);

            var input = Input.State;
            if (input.YPressed) {
                this.onFinish(this, new EventFinishedArgs());
                destroy();
            }
        }
    }

    public class WaitForSkipButtonEvent : GameEvent {
        public override event EventFinishedHandler onFinish;

        public WaitForSkipButtonEvent(EventQueue thisQueue) : base(thisQueue) {

        }

        public override void update(Microsoft.Xna.Framework.GameTime gameTime) {
            base.update(gameTime);

            var input = Input.State;
            // Any one of the three presses is enough to finish.
            bool input_keyA = input.LTPressed || input.XPressed || input.APressed;
            if (input_keyA) {
                this.onFinish(this, new EventFinishedArgs());
                this.destroy();
            }
        }
    }

    public class WaitForKeyPressEvent : GameEvent {
        public override event EventFinishedHandler onFinish;

        Buttons button;

        /// <summary>
        /// The letter is matched case-insensitively, so "A" and "a" both mean Buttons.A; any letter
        /// other than a, b, x or y leaves button at default(Buttons).
        /// </summary>
        public WaitForKeyPressEvent(EventQueue thisQueue, string buttonTxt = "a") : base(thisQueue) {
            switch (buttonTxt.ToLowerInvariant()) {
                case "a":
                    button = Buttons.A;
                    break;
                case "b":
                    button = Buttons.B;
                    break;
                case "x":
                    button = Buttons.X;
                    break;
                case "y":
                    button = Buttons.Y;
                    break;
            }
        }

        public override void update(Microsoft.Xna.Framework.GameTime gameTime) {
            base.update(gameTime);

            var input = Input.State;

            // Only player one's pad is checked.
            if (input.CheckButtonPressedP1(button)) {
                this.onFinish(this, new EventFinishedArgs());
                destroy();
            }
        }
    }
}
