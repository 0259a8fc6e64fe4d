/*
 * Turns the A, B, X and Y buttons on player one's gamepad into one-shot events. Each Update, while
 * mouse control is off, it reads the pad and asks Pressed whether each button went from released
 * to pressed since the previous read. It raises the matching event, then keeps the read for the
 * next frame.
 */
using System;
using Owlboy.ScreenManagement.SpriteClasses;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Owlboy.ScreenManagement;
using Owlboy.GameMovements;
using Microsoft.Xna.Framework.Input;

namespace Owlboy.Screens
{
    public class ControllerButtonWidget : Widget
    {
        public ControllerButtonWidget(LoadHandle handle, Widget parent) : base(handle, parent)
        {
           
        }
        public event EventHandler OnBPressed;
        public event EventHandler OnYPressed;
        public event EventHandler OnAPressed;
        public event EventHandler OnXPressed;

        /// <summary>
        /// Current and previous reads of player one's pad. Pressed compares the two, so Update must
        /// set pad before asking it.
        /// </summary>
        private GamePadState pad;
        private GamePadState lastpad;

        public override void Update(double elapsedSeconds)
        {
            base.Update(elapsedSeconds);
            if(!Input.mouseControl)
            {
                pad = GamePad.GetState(PlayerIndex.One);
                if(Pressed('B'))
                {
                    OnBPressed?.Invoke(this, new EventArgs());
                }

                if (Pressed('Y'))
                {
                    OnYPressed?.Invoke(this, new EventArgs());
                }

                if (Pressed('A'))
                {
                    OnAPressed?.Invoke(this, new EventArgs());
                }

                if (Pressed('X'))
                {
                    OnXPressed?.Invoke(this, new EventArgs());
                }


                // This must come after all four checks; saving earlier would make the current and
                // previous reads equal, and no press would ever register. While mouse control is
                // on this is skipped, so lastpad keeps the read from the last gamepad frame.
                lastpad = pad;
            }
        }

        /// <summary>
        /// Edge test for one button letter: true only if the button is down now and was up at the
        /// last read. Holding B for three frames gives true, false, false. Letters other than A, B,
        /// X and Y return false.
        /// </summary>
        private bool Pressed(char letter)
        {
            switch (letter)
            {
                case 'B':
                    if (pad.Buttons.B == ButtonState.Pressed)
                    {
                        if (lastpad.Buttons.B == ButtonState.Released)
                        {
                            return true;
                        }
                    }
                    return false;
                case 'Y':
                    if (pad.Buttons.Y == ButtonState.Pressed)
                    {
                        if (lastpad.Buttons.Y == ButtonState.Released)
                        {
                            return true;
                        }
                    }
                    return false;
                case 'A':
                    if (pad.Buttons.A == ButtonState.Pressed)
                    {
                        if (lastpad.Buttons.A == ButtonState.Released)
                        {
                            return true;
                        }
                    }
                    return false;
                case 'X':
                    if (pad.Buttons.X == ButtonState.Pressed)
                    {
                        if (lastpad.Buttons.X == ButtonState.Released)
                        {
                            return true;
                        }
                    }
                    return false;
                default:
                    return false;

            }
        }
    }
}
