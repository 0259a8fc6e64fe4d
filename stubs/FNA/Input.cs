// Stand-in for FNA's Microsoft.Xna.Framework.Input (FNA is served by no registry here). The
// keyboard takes the names of keys from standard input, one line a press, held for one update
// and released for the next, so that lines typed at once stay presses of their own; keys pressed
// together stand on one line joined by '+' (C+H+E), and a number at the end holds them for that
// many updates (Right 90). A line "Pad <button>" (Pad A, Pad DPadDown 90, ...) presses a button
// of the first gamepad the same way; that pad counts as connected from its first press on, and
// none is before. The mouse stays where it was last put: by the game, or by a line
// "Mouse <x> <y>" in window pixels, which with "Left" after it (Mouse 760 454 Left) also holds
// the left button for that update.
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
        // What standard input typed, in order: Keys[] for the keyboard, Buttons for the gamepad,
        // MouseState for the mouse.
        private static readonly Queue<object> typed = new Queue<object>();
        private static Thread reader;
        private static KeyboardState current = new KeyboardState();
        private static object held;

        // Called by Game once per update: the next key or button typed on standard input is held
        // for it, unless the last update held another one.
        internal static void NextUpdate()
        {
            if (reader == null)
            {
                reader = new Thread(ReadStandardInput) { IsBackground = true };
                reader.Start();
            }
            object next = null;
            lock (typed)
                if (typed.Count > 0 && (held == null || typed.Peek() == held))
                    next = typed.Dequeue();
            held = next;
            current = next is Keys[] ? new KeyboardState((Keys[])next) : new KeyboardState();
            GamePad.Hold(next is Buttons ? (Buttons)next : 0, next is Buttons);
            Mouse.Hold(next as MouseState?);
        }

        private static void ReadStandardInput()
        {
            string line;
            while ((line = Console.In.ReadLine()) != null)
            {
                string[] words = line.Trim().Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                Buttons button;
                int x, y, updates;
                // A line held for a number of updates is queued once for each of them.
                if (words.Length > 1 && !words[0].Equals("Mouse", StringComparison.OrdinalIgnoreCase) && int.TryParse(words[words.Length - 1], out updates))
                    Array.Resize(ref words, words.Length - 1);
                else
                    updates = 1;
                if (words.Length >= 3 && words.Length <= 4 && words[0].Equals("Mouse", StringComparison.OrdinalIgnoreCase) && int.TryParse(words[1], out x) && int.TryParse(words[2], out y))
                {
                    bool left = words.Length == 4 && words[3].Equals("Left", StringComparison.OrdinalIgnoreCase);
                    if (words.Length == 3 || left)
                        lock (typed)
                            typed.Enqueue(new MouseState(x, y, left ? ButtonState.Pressed : ButtonState.Released));
                }
                else if (words.Length == 2 && words[0].Equals("Pad", StringComparison.OrdinalIgnoreCase) && Enum.TryParse(words[1], true, out button))
                    Type(button, updates);
                else if (words.Length == 1)
                {
                    string[] names = words[0].Split('+');
                    var keys = new Keys[names.Length];
                    int parsed = 0;
                    while (parsed < names.Length && Enum.TryParse(names[parsed], true, out keys[parsed]))
                        parsed++;
                    if (parsed == names.Length)
                        Type(keys, updates);
                }
            }
        }

        private static void Type(object line, int updates)
        {
            lock (typed)
                for (int i = 0; i < updates; i++)
                    typed.Enqueue(line);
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

        public MouseState(int x, int y, ButtonState leftButton = ButtonState.Released) : this()
        {
            X = x;
            Y = y;
            LeftButton = leftButton;
        }
    }

    public static class Mouse
    {
        private static int x;
        private static int y;
        private static ButtonState left;

        // A mouse line typed on standard input moves the mouse, and holds its button for one update.
        internal static void Hold(MouseState? typed)
        {
            if (typed.HasValue)
                SetPosition(typed.Value.X, typed.Value.Y);
            left = typed.HasValue ? typed.Value.LeftButton : ButtonState.Released;
        }

        public static MouseState GetState() { return new MouseState(x, y, left); }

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
        // A typed trigger button pulls its trigger all the way.
        public GamePadTriggers(Buttons buttons) : this()
        {
            Left = (buttons & Buttons.LeftTrigger) != 0 ? 1f : 0f;
            Right = (buttons & Buttons.RightTrigger) != 0 ? 1f : 0f;
        }

        public float Left { get; private set; }
        public float Right { get; private set; }
    }

    public struct GamePadDPad
    {
        private readonly Buttons buttons;

        public GamePadDPad(Buttons buttons) { this.buttons = buttons; }

        public ButtonState Up { get { return (buttons & Buttons.DPadUp) != 0 ? ButtonState.Pressed : ButtonState.Released; } }
        public ButtonState Down { get { return (buttons & Buttons.DPadDown) != 0 ? ButtonState.Pressed : ButtonState.Released; } }
        public ButtonState Left { get { return (buttons & Buttons.DPadLeft) != 0 ? ButtonState.Pressed : ButtonState.Released; } }
        public ButtonState Right { get { return (buttons & Buttons.DPadRight) != 0 ? ButtonState.Pressed : ButtonState.Released; } }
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
        private readonly Buttons held;

        public GamePadState(bool isConnected, Buttons held) : this()
        {
            IsConnected = isConnected;
            this.held = held;
        }

        public bool IsConnected { get; private set; }
        public GamePadButtons Buttons { get { return new GamePadButtons(held); } }
        public GamePadThumbSticks ThumbSticks { get; private set; }
        public GamePadTriggers Triggers { get { return new GamePadTriggers(held); } }
        public GamePadDPad DPad { get { return new GamePadDPad(held); } }

        public bool IsButtonDown(Buttons button) { return (held & button) == button; }

        public bool IsButtonUp(Buttons button) { return !IsButtonDown(button); }
    }

    public static class GamePad
    {
        private static bool connected;
        private static Buttons held;

        // A game that starts has no pad until its first typed button.
        internal static void Unplug() { connected = false; }

        // The first pad plugs in with its first typed button, and holds each one for an update.
        internal static void Hold(Buttons buttons, bool pressed)
        {
            connected |= pressed;
            held = buttons;
        }

        public static GamePadState GetState(PlayerIndex playerIndex)
        {
            return playerIndex == PlayerIndex.One ? new GamePadState(connected, held) : new GamePadState();
        }

        public static string GetGUIDEXT(PlayerIndex playerIndex) { return ""; }
    }
}
