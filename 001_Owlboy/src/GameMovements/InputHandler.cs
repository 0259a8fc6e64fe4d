/*
 * Builds a snapshot of input for each frame by merging keyboard, mouse and two gamepads into a
 * GameButtons set per player, plus cursor and stick vectors. Initialize must run first to store
 * the sprite batch and create defaultButtons, and camera plus the scale and offsets from
 * updateMouseDefaults must be set before getState reads them. getState checks pad one on every
 * call to choose between mouse aiming and pad aiming; in pad mode it builds a cursor around the
 * gunner sprite from the right stick. The static press helpers compare the current state with the
 * previous one, or with the shared lastInput, so that only the moment of a press is reported.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Owlboy.GameMovements.Movements;
using Owlboy.Screens;

namespace Owlboy.GameMovements
{
    public struct InputHandler
    {
        /// <summary>
        /// Used by getState to convert between screen and world coordinates; it must be assigned
        /// before the first getState.
        /// </summary>
        public static CameraMovement camera;

        public GameButtons Buttons;
        public GameButtons ButtonsP2;

        /// <summary>
        /// Cursor in game-screen units after the window offset and scale are removed; in pad mode
        /// it is built from the stick.
        /// </summary>
        public Vector2 Mouse;
        /// <summary>
        /// Mouse mapped to world coordinates through the layer scale and the camera's top-left.
        /// </summary>
        public Vector2 AdjustedMouse;
        public Vector2 LeftThumbstick;
        public Vector2 RightThumbstick;
        public Vector2 LeftThumbstickP2;
        public Vector2 RightThumbstickP2;

        /// <summary>
        /// Last cursor; pad mode starts from it, so the cursor stays put when there is no gunner
        /// sprite.
        /// </summary>
        private static Vector2 oldMouse;
        /// <summary>
        /// Last right-stick angle in radians, kept so that the aim does not jump when the stick
        /// returns to centre.
        /// </summary>
        private static float oldMouseAngle = 0;
        /// <summary>
        /// getState divides by this value, so updateMouseDefaults needs to have set it to a nonzero
        /// value.
        /// </summary>
        private static float _scale;
        private static int _xOffset;
        private static int _yOffset;

        private static ScaledSpriteBatch spriteBatch;

        public static bool mouseControl = true;
        public static bool P2active = false;

        /// <summary>
        /// Labels for actions, switched between the mouse set and the pad set by Initialize and
        /// again on every getState.
        /// </summary>
        public static Dictionary<string, string> defaultButtons;

        public static void Initialize(ScaledSpriteBatch spriteBatchIn)
        {
            // A connected pad one selects pad control and its label set; otherwise the mouse and
            // keyboard are used.
            if (!GamePad.GetState(PlayerIndex.One).IsConnected)
            {
                mouseControl = true;
            }
            else
            {
                mouseControl = false;
            }
            
            spriteBatch = spriteBatchIn;

            defaultButtons = new Dictionary<string, string>();

            if (mouseControl)
            {
                defaultButtons.Add("action", "Click");
                defaultButtons.Add("jump", "W");
            }
            else
            {
                defaultButtons.Add("action", "RT");
                defaultButtons.Add("jump", "LT");
            }
        }

        public InputHandler(ButtonState A, ButtonState B, ButtonState X, ButtonState Y, ButtonState LT, ButtonState RT, ButtonState left, ButtonState right, ButtonState up, ButtonState down, Vector2 mouse, Vector2 leftStick, Vector2 rightStick, ButtonState RB, ButtonState LB,
            Vector2 adjustedMouse, ButtonState start, ButtonState back,
        ButtonState RTP2, Vector2 leftStickP2, Vector2 rightStickP2, ButtonState AP2, ButtonState LTP2, ButtonState BP2, ButtonState YP2)
        {
            // Player two receives only A, B, Y, LT and RT from the arguments, and every other
            // player-two button is fixed at Released.
            Buttons.LB = LB;
            Buttons.A = A;
            Buttons.B = B;
            Buttons.X = X;
            Buttons.Y = Y;
            Buttons.LT = LT;
            Buttons.RT = RT;
            Buttons.RB = RB;

            Buttons.left = left;
            Buttons.right = right;
            Buttons.up = up;
            Buttons.down = down;
            Buttons.start = start;
            Buttons.back = back;
            Mouse = mouse;
            AdjustedMouse = adjustedMouse;
            LeftThumbstick = leftStick;
            RightThumbstick = rightStick;

            ButtonsP2.LB = ButtonState.Released;
            ButtonsP2.A = AP2;
            ButtonsP2.B = BP2;
            ButtonsP2.X = ButtonState.Released;
            ButtonsP2.Y = YP2;
            ButtonsP2.LT = LTP2;
            ButtonsP2.RT = RTP2;
            ButtonsP2.RB = ButtonState.Released;

            ButtonsP2.left = ButtonState.Released;
            ButtonsP2.right = ButtonState.Released;
            ButtonsP2.up = ButtonState.Released;
            ButtonsP2.down = ButtonState.Released;
            ButtonsP2.start = ButtonState.Released;
            ButtonsP2.back = ButtonState.Released;
            LeftThumbstickP2 = leftStickP2;
            RightThumbstickP2 = rightStickP2;
        }

        /// <summary>
        /// Example: scale 2 with xOffset 40 maps a raw mouse X of 680 to (680 - 40) / 2 = 320.
        /// </summary>
        public static void updateMouseDefaults(float scale, int xOffset, int yOffset)
        {
            _scale = scale;
            _xOffset = xOffset;
            _yOffset = yOffset;
        }

        public static InputHandler getState()
        {
            // The code below only ever sets fields to Pressed, so any button not matched keeps the
            // initial value of GameButtons.
            GameButtons Buttons = new GameButtons();
            GameButtons ButtonsP2 = new GameButtons();

            Vector2 Mouse = new Vector2();
            Vector2 adjustedMouse = new Vector2();
            Vector2 leftStick = new Vector2();
            Vector2 rightStick = new Vector2();
            Vector2 leftStickP2 = new Vector2();
            Vector2 rightStickP2 = new Vector2();

            bool click = false;
            bool rightClick = false;

            KeyboardState key = Keyboard.GetState();
            GamePadState controlO = GamePad.GetState(PlayerIndex.One);
            GamePadState controlT = GamePad.GetState(PlayerIndex.Two);


            // Because this check runs on every call, connecting or removing pad one switches
            // control mode mid-game. The indexer writes need the dictionary already built by
            // Initialize.
            if (!GamePad.GetState(PlayerIndex.One).IsConnected)
            {
                mouseControl = true;
                defaultButtons["action"] = "Click";
                defaultButtons["jump"] = "W";
            }
            else
            {
                mouseControl = false;
                defaultButtons["action"] = "RT";
                defaultButtons["jump"] = "LT";
            }
            if (GamePad.GetState(PlayerIndex.Two).IsConnected)
            {
                P2active = false;
            }
            else
            {
                P2active = false;
            }

            GamePadState controlActive;

            if (mouseControl)
            {
                MouseState mouseState = Microsoft.Xna.Framework.Input.Mouse.GetState();
                Mouse = new Vector2((mouseState.X - _xOffset) / _scale, (mouseState.Y - _yOffset) / _scale);
                // 1 / layerScale undoes the layer scale of the sprite batch; e.g. a layerScale of
                // 0.5 turns each screen unit into two world units before the camera's left and top
                // are added.
                float layerScale = 1.0f * (1 / spriteBatch.layerScale);
                adjustedMouse = new Vector2((Mouse.X * layerScale) + camera.getLeftScreenX(), (Mouse.Y * layerScale) + camera.getTopScreenY());

                // click and rightClick are set only here, so mouse buttons count only in mouse
                // mode.
                click = mouseState.LeftButton == ButtonState.Pressed;
                rightClick = mouseState.RightButton == ButtonState.Pressed;

                oldMouse = Mouse;
            }
            else
            {
                // Starting from the last cursor leaves it unchanged when no gunner sprite exists.
                Mouse = oldMouse;
                if (P2active)
                {
                    controlActive = controlT;
                    if (Input.ActiveLevel.sprGunner != null)
                    {
                        Sprite gunner = Input.ActiveLevel.sprGunner;
                        float angle;

                        if (controlActive.ThumbSticks.Right.X == 0 && controlActive.ThumbSticks.Right.Y == 0)
                        {
                            angle = oldMouseAngle;
                        }
                        else
                        {
                            // Uses the same aiming as the player-one branch below, but reads pad
                            // two.
                            angle = (float)System.Math.Atan2(-1f * controlActive.ThumbSticks.Right.Y, controlActive.ThumbSticks.Right.X);
                            oldMouseAngle = angle;
                        }


                        double xPos = (gunner.X - camera.getLeftScreenX()) * camera.LayerScale;
                        double yPos = ((gunner.Y - 32) - camera.getTopScreenY()) * camera.LayerScale;

                        Mouse.X = (float)(xPos + (System.Math.Cos(angle) * 64));
                        Mouse.Y = (float)(yPos + (System.Math.Sin(angle) * 64));
                    }
                }
                else
                {
                    controlActive = controlO;
                    if (Input.ActiveLevel.sprGunner != null)
                    {
                        Sprite gunner = Input.ActiveLevel.sprGunner;
                        float angle;

                        if (controlActive.ThumbSticks.Right.X == 0 && controlActive.ThumbSticks.Right.Y == 0)
                        {
                            angle = oldMouseAngle;
                        }
                        else
                        {
                            // Stick Y is negated because stick-up is positive while screen Y grows
                            // downward. E.g. stick (0, 1) gives atan2(-1, 0) = -π/2, which places
                            // the cursor 64 units straight above.
                            angle = (float)System.Math.Atan2(-1f * controlActive.ThumbSticks.Right.Y, controlActive.ThumbSticks.Right.X);
                            oldMouseAngle = angle;
                        }


                        // The gunner's position, taken 32 units above its Y, is converted to
                        // screen space by subtracting the camera's top-left and multiplying by
                        // LayerScale; the cursor then sits 64 units from that point along the
                        // angle.
                        double xPos = (gunner.X - camera.getLeftScreenX()) * camera.LayerScale;
                        double yPos = ((gunner.Y - 32) - camera.getTopScreenY()) * camera.LayerScale;

                        Mouse.X = (float)(xPos + (System.Math.Cos(angle) * 64));
                        Mouse.Y = (float)(yPos + (System.Math.Sin(angle) * 64));
                    }
                }

                // Uses the same conversion as mouse mode, so consumers get one world-space aim
                // point in either mode.
                float layerScale = 1.0f * (1 / spriteBatch.layerScale);
                adjustedMouse = new Vector2((Mouse.X * layerScale) + camera.getLeftScreenX(), (Mouse.Y * layerScale) + camera.getTopScreenY());
                oldMouse = Mouse;
            }

            // A logical button is Pressed when any of its keys or pad inputs is down; nothing
            // clears it again within this call.
            if (key.IsKeyDown(Keys.A) || key.IsKeyDown(Keys.Left) || controlO.DPad.Left == ButtonState.Pressed)
                Buttons.left = ButtonState.Pressed;

            if (key.IsKeyDown(Keys.D) || key.IsKeyDown(Keys.Right) || controlO.DPad.Right == ButtonState.Pressed)
                Buttons.right = ButtonState.Pressed;

            // Up and down also accept the left stick past half deflection, while left and right
            // accept only keys and the D-pad.
            if (key.IsKeyDown(Keys.W) || key.IsKeyDown(Keys.Up) || controlO.DPad.Up == ButtonState.Pressed || controlO.ThumbSticks.Left.Y > 0.5f)
                Buttons.up = ButtonState.Pressed;

            if (key.IsKeyDown(Keys.S) || key.IsKeyDown(Keys.Down) || controlO.DPad.Down == ButtonState.Pressed || controlO.ThumbSticks.Left.Y < -0.5f)
                Buttons.down = ButtonState.Pressed;

            // A trigger counts as a press beyond half of its travel.
            if (controlO.Triggers.Right > 0.5f)
                Buttons.LT = ButtonState.Pressed;

            if (controlO.Triggers.Left > 0.5f)
                Buttons.RT = ButtonState.Pressed;

            if (click || key.IsKeyDown(Keys.Space) || controlO.Buttons.X == ButtonState.Pressed)
                Buttons.X = ButtonState.Pressed;

            if (controlO.Buttons.A == ButtonState.Pressed)
                Buttons.A = ButtonState.Pressed;

            if (key.IsKeyDown(Keys.R) || controlO.Buttons.Y == ButtonState.Pressed)
                Buttons.Y = ButtonState.Pressed;

            if (rightClick || controlO.Buttons.B == ButtonState.Pressed)
                Buttons.B = ButtonState.Pressed;

            if (key.IsKeyDown(Keys.E) || controlO.Buttons.RightShoulder == ButtonState.Pressed)
                Buttons.RB = ButtonState.Pressed;

            if (key.IsKeyDown(Keys.Q) || controlO.Buttons.LeftShoulder == ButtonState.Pressed)
                Buttons.LB = ButtonState.Pressed;

            if (key.IsKeyDown(Keys.I) || key.IsKeyDown(Keys.T) || key.IsKeyDown(Keys.Enter) || controlO.Buttons.Start == ButtonState.Pressed)
                Buttons.start = ButtonState.Pressed;

            if (key.IsKeyDown(Keys.Escape) || controlO.Buttons.Back == ButtonState.Pressed)
                Buttons.back = ButtonState.Pressed;

            // The raw sticks are passed through unfiltered for analogue use.
            leftStick = controlO.ThumbSticks.Left;
            rightStick = controlO.ThumbSticks.Right;

            // Player two contributes only triggers, A, B, Y and its sticks.
            GamePadState controlTwo = controlT;

            if (controlTwo.Triggers.Right > 0.5f)
                ButtonsP2.RT = ButtonState.Pressed;

            if (controlTwo.Triggers.Left > 0.5f)
                ButtonsP2.LT = ButtonState.Pressed;

            if (controlTwo.Buttons.A == ButtonState.Pressed)
                ButtonsP2.A = ButtonState.Pressed;

            if (controlTwo.Buttons.B == ButtonState.Pressed)
                ButtonsP2.B = ButtonState.Pressed;

            if (controlTwo.Buttons.Y == ButtonState.Pressed)
                ButtonsP2.Y = ButtonState.Pressed;

            leftStickP2 = controlTwo.ThumbSticks.Left;
            rightStickP2 = controlTwo.ThumbSticks.Right;

            // The argument order follows the constructor's parameter list, not the order of the
            // fields; a misplaced argument would silently swap buttons.
            return new InputHandler(Buttons.A, Buttons.B, Buttons.X, Buttons.Y, Buttons.LT, Buttons.RT, Buttons.left, Buttons.right, Buttons.up, Buttons.down, Mouse, leftStick, rightStick, Buttons.RB, Buttons.LB,
                adjustedMouse, Buttons.start, Buttons.back,
                ButtonsP2.RT, leftStickP2,rightStickP2, ButtonsP2.A, ButtonsP2.LT, ButtonsP2.B, ButtonsP2.Y);
        }

        /// <summary>
        /// Shared by every ButtonPressed call, whatever buttons are passed in.
        /// </summary>
        private static ButtonState lastInput = ButtonState.Released;
        private static float lastThumbstick = 0;
        /// <summary>
        /// Edge test between Input.padState and Input.lastPadState: true only on the update where X
        /// first reaches -0.5 or below, so holding the stick reports a single press. Input must
        /// refresh both states each frame.
        /// </summary>
        public static bool JoystickPressLeft()
        {
            bool output = false;
            Vector2 current = Input.padState.ThumbSticks.Left, last = Input.lastPadState.ThumbSticks.Left;

            if (current.X <= -0.5 && last.X > -0.5)
                output = true;

            return output;
        }

        /// <summary>
        /// True only on the update where Y rises to 0.5 or more from below.
        /// </summary>
        public static bool JoystickPressDown()
        {
            bool output = false;
            Vector2 current = Input.padState.ThumbSticks.Left, last = Input.lastPadState.ThumbSticks.Left;

            if (current.Y >= 0.5 && last.Y < 0.5)
                output = true;

            return output;
        }

        /// <summary>
        /// True only on the update where Y falls to -0.5 or below from above.
        /// </summary>
        public static bool JoystickPressUp()
        {
            bool output = false;
            Vector2 current = Input.padState.ThumbSticks.Left, last = Input.lastPadState.ThumbSticks.Left;

            if (current.Y <= -0.5 && last.Y > -0.5)
                output = true;

            return output;
        }

        /// <summary>
        /// True only on the update where X rises to 0.5 or more from below.
        /// </summary>
        public static bool JoystickPressRight()
        {
            bool output = false;
            Vector2 current = Input.padState.ThumbSticks.Left, last = Input.lastPadState.ThumbSticks.Left;

            if (current.X >= 0.5 && last.X < 0.5)
                output = true;

            return output;
        }

        /// <summary>
        /// Returns true for the first pressed state while lastInput is Released; lastInput then
        /// stays Pressed until a call in which no state is pressed.
        /// </summary>
        public static bool ButtonPressed(params ButtonState[] current)
        {
            bool output = false;
            foreach (ButtonState state in current)
            {
                if (state == ButtonState.Pressed && lastInput == ButtonState.Released)
                {
                    output = true;
                    lastInput = state;
                    break;
                }
            }
            // The reset needs every passed state to be released. Example: Pressed gives true,
            // Pressed again gives false, Released resets, and the next Pressed gives true. Since
            // lastInput is a single static, a press held for one caller blocks all callers until
            // some call sees nothing pressed.
            if (System.Array.IndexOf(current, ButtonState.Pressed) < 0)
                lastInput = ButtonState.Released;
            return output;
        }
    }
}
