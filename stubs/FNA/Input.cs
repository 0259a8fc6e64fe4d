// Stand-in for FNA's Microsoft.Xna.Framework.Input (FNA is served by no registry here). The
// keyboard takes the names of keys from standard input, one line a press, held for one update;
// no gamepad is connected; the mouse stays where it was last put.
using System;
using System.Collections.Generic;
using System.Threading;

namespace Microsoft.Xna.Framework.Input
{
    public enum ButtonState { Released, Pressed }

    // The values are the usual virtual-key codes.
    public enum Keys
    {
        None = 0, Back = 8, Tab = 9, Enter = 13, Escape = 27, Space = 32, PageUp = 33, PageDown = 34,
        Home = 36, Left = 37, Up = 38, Right = 39, Down = 40, Select = 41, Insert = 45, Delete = 46,
        D0 = 48, D1, D2, D3, D4, D5, D6, D7, D8, D9,
        A = 65, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        NumPad0 = 96, NumPad1, NumPad2, NumPad3, NumPad4, NumPad5, NumPad6, NumPad7, NumPad8, NumPad9,
        Add = 107, Subtract = 109,
        F1 = 112, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12,
        LeftShift = 160, RightShift, LeftControl, RightControl, LeftAlt, RightAlt,
        OemPlus = 187, OemComma, OemMinus, OemPeriod, OemPipe = 220, Oem5 = OemPipe, OemQuotes = 222
    }

    [Flags]
    public enum Buttons
    {
        DPadUp = 1, DPadDown = 2, DPadLeft = 4, DPadRight = 8, Start = 16, Back = 32, LeftStick = 64,
        RightStick = 128, LeftShoulder = 256, RightShoulder = 512, A = 4096, B = 8192, X = 16384, Y = 32768,
        LeftTrigger = 8388608, RightTrigger = 4194304
    }

    public struct KeyboardState
    {
        private readonly Keys[] pressed;

        public KeyboardState(params Keys[] keys) { pressed = keys; }

        public bool IsKeyDown(Keys key) { return pressed != null && Array.IndexOf(pressed, key) >= 0; }

        public bool IsKeyUp(Keys key) { return !IsKeyDown(key); }

        public Keys[] GetPressedKeys() { return pressed == null ? new Keys[0] : (Keys[])pressed.Clone(); }
    }

    public static class Keyboard
    {
        private static readonly Queue<Keys> typed = new Queue<Keys>();
        private static Thread reader;
        private static KeyboardState current = new KeyboardState();

        // Called by Game once per update: the next key typed on standard input is held for it.
        internal static void NextUpdate()
        {
            if (reader == null)
            {
                reader = new Thread(ReadStandardInput) { IsBackground = true };
                reader.Start();
            }
            lock (typed)
                current = typed.Count > 0 ? new KeyboardState(typed.Dequeue()) : new KeyboardState();
        }

        private static void ReadStandardInput()
        {
            string line;
            while ((line = Console.In.ReadLine()) != null)
            {
                Keys key;
                if (Enum.TryParse(line.Trim(), true, out key))
                    lock (typed)
                        typed.Enqueue(key);
            }
        }

        public static KeyboardState GetState() { return current; }

        public static bool IsKeyDown(Keys key) { return current.IsKeyDown(key); }

        // The keyboard layout is taken as the one the key names were given in.
        public static Keys GetKeyFromScancodeEXT(Keys scancode) { return scancode; }
    }

    public struct MouseState
    {
        public int X { get; private set; }
        public int Y { get; private set; }
        public Point Position { get { return new Point(X, Y); } }
        public int ScrollWheelValue { get; private set; }
        public ButtonState LeftButton { get; private set; }
        public ButtonState RightButton { get; private set; }
        public ButtonState MiddleButton { get; private set; }

        public MouseState(int x, int y) : this()
        {
            X = x;
            Y = y;
        }
    }

    public static class Mouse
    {
        private static int x;
        private static int y;

        public static MouseState GetState() { return new MouseState(x, y); }

        public static void SetPosition(int x, int y)
        {
            Mouse.x = x;
            Mouse.y = y;
        }
    }

    public struct GamePadThumbSticks
    {
        public Vector2 Left { get; private set; }
        public Vector2 Right { get; private set; }
    }

    public struct GamePadTriggers
    {
        public float Left { get; private set; }
        public float Right { get; private set; }
    }

    public struct GamePadDPad
    {
        public ButtonState Up { get; private set; }
        public ButtonState Down { get; private set; }
        public ButtonState Left { get; private set; }
        public ButtonState Right { get; private set; }
    }

    public struct GamePadButtons
    {
        private readonly Buttons buttons;

        public GamePadButtons(Buttons buttons) { this.buttons = buttons; }

        private ButtonState Of(Buttons button) { return (buttons & button) != 0 ? ButtonState.Pressed : ButtonState.Released; }

        public ButtonState A { get { return Of(Buttons.A); } }
        public ButtonState B { get { return Of(Buttons.B); } }
        public ButtonState X { get { return Of(Buttons.X); } }
        public ButtonState Y { get { return Of(Buttons.Y); } }
        public ButtonState Back { get { return Of(Buttons.Back); } }
        public ButtonState Start { get { return Of(Buttons.Start); } }
        public ButtonState LeftShoulder { get { return Of(Buttons.LeftShoulder); } }
        public ButtonState RightShoulder { get { return Of(Buttons.RightShoulder); } }
        public ButtonState LeftStick { get { return Of(Buttons.LeftStick); } }
        public ButtonState RightStick { get { return Of(Buttons.RightStick); } }
    }

    public struct GamePadState
    {
        public bool IsConnected { get; private set; }
        public GamePadButtons Buttons { get; private set; }
        public GamePadThumbSticks ThumbSticks { get; private set; }
        public GamePadTriggers Triggers { get; private set; }
        public GamePadDPad DPad { get; private set; }

        public bool IsButtonDown(Buttons button) { return false; }

        public bool IsButtonUp(Buttons button) { return true; }
    }

    public static class GamePad
    {
        // No gamepad is connected.
        public static GamePadState GetState(PlayerIndex playerIndex) { return new GamePadState(); }

        public static string GetGUIDEXT(PlayerIndex playerIndex) { return ""; }
    }
}
