/*
 * Turns a textbox into a numeric field: it polls the keyboard, acts only on keys that went down
 * since the last poll, and builds a new edit string from digits, sign, separators, Backspace and
 * arrow steps. The text is read back as an int or float through parsing. Up and Down step the
 * value and raise the Enter event after the text is set; Enter raises it at once. The keyboard
 * state is stored at the end of each poll for the next comparison.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework.Input;

namespace Owlboy.ScreenManagement.SpriteClasses {
    public class NumericTextbox : Textbox {

        public NumericTextbox( LoadHandle handle, Widget parent ) : base( handle, parent ) { }
        /// <summary>
        /// Only this constructor seeds the text with "0", so the parsed values and arrow steps
        /// start from zero.
        /// </summary>
        public NumericTextbox( LoadHandle handle, Widget parent, int width, int height ) : base( handle, parent, width, height ) {

            SetText( "0" );
        }

        public bool AllowDecimals { get; set; }
        /// <summary>
        /// TryParse leaves val at 0 on failure, so text such as "", "-" or "1.5" reads as 0.
        /// </summary>
        public int IntegerValue {

            get {

                int val;
                int.TryParse( Text, out val );

                return val;
            }
        }

        /// <summary>
        /// Parsed with the current culture's number format; unparseable text reads as 0.
        /// </summary>
        public float DecimalValue {
            get {

                float val;
                float.TryParse( Text, out val );

                return val;
            }
        }

        protected override void CheckKeyboardInput() {

            KeyboardState kbState = Keyboard.GetState();
            Keys[] pressedKeys = kbState.GetPressedKeys();
            string editString = editText;
            bool enterPress = false;

            // A key counts only if it was up in the stored state, so holding a key adds its
            // character once, not once per poll.
            foreach( Keys key in pressedKeys ) {
                // Check, if the key was released already
                if( LastPressedKeys.IsKeyUp( key ) ) {

                    switch( key ) {

                        case Keys.Back:

                            // Empty text is left as it is.
                            if( Text.Length > 0 )
                                editString = Text.Remove( Text.Length - 1, 1 );
                            break;

                        case Keys.Enter:

                            OnEnterPressed( this, new EventArgs() );

                            break;
                        case Keys.Up:

                            // Steps from the parsed value, so text that fails to parse counts as
                            // 0: "abc" becomes "1", and "2" becomes "3".
                            if( this.AllowDecimals ) {
                                float val = DecimalValue;
                                val += 0.1f;
                                editString = val.ToString();
                            } else {

                                int val = IntegerValue;
                                val += 1;
                                editString = val.ToString();
                            }

                            // Deferred so the Enter event fires only after the stepped text has
                            // been applied.
                            enterPress = true;
                            break;

                        case Keys.Down:

                            if( this.AllowDecimals ) {
                                float val = DecimalValue;
                                val -= 0.1f;
                                editString = val.ToString();
                            } else {
                                int val = IntegerValue;
                                val -= 1;
                                editString = val.ToString();
                            }

                            enterPress = true;
                            break;

                        case Keys.D0:
                        case Keys.D1:
                        case Keys.D2:
                        case Keys.D3:
                        case Keys.D4:
                        case Keys.D5:
                        case Keys.D6:
                        case Keys.D7:
                        case Keys.D8:
                        case Keys.D9:
                        case Keys.NumPad0:
                        case Keys.NumPad1:
                        case Keys.NumPad2:
                        case Keys.NumPad3:
                        case Keys.NumPad4:
                        case Keys.NumPad5:
                        case Keys.NumPad6:
                        case Keys.NumPad7:
                        case Keys.NumPad8:
                        case Keys.NumPad9:

                            // Number-row key values equal the character codes of their digits, so
                            // they cast straight to a char; numpad keys are shifted instead, e.g.
                            // NumPad7 - NumPad0 + '0' gives '7'.
                            editString += ( key >= Keys.NumPad0 ? (char)( key - Keys.NumPad0 + '0' ) : (char)key ).ToString();
                            break;

                        // Separators and the minus sign are appended wherever the cursor ends,
                        // whatever AllowDecimals says; parsing decides later whether the text is a
                        // number.
                        case Keys.OemPeriod:
                            editString += ".";
                            break;

                        case Keys.OemComma:

                            editString += ",";
                            break;

                        case Keys.OemMinus:

                            editString += "-";
                            break;
                    }
                }
            }

            // Text is set, and Editing turned on, only when a key changed the string.
            if( editString != editText ) {

                Editing = true;
                if( this.AllowDecimals ) {
                    SetText( editString );
                } else {
                    SetText( editString );
                }
            }

            // Raised after SetText so handlers read the new value; the keyboard state is then
            // saved for the next poll.
            if( enterPress ) {

                OnEnterPressed( this, new EventArgs() );

            }
            // Save current pressed keys
            LastPressedKeys = kbState;
        }
    }
}
