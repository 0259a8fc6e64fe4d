/*
 * Tracks the current and previous keyboard snapshots along with a two-way key remapping. Callers
 * can ask about keys by their default identity while the player presses whatever physical key it
 * was remapped to. Queries by default key go through defaultToActual before reading the snapshot.
 * The pressed-key list goes the other way, through actualToDefault. SetState is meant to run once
 * per frame so that lastState holds the previous frame.
 */
using System;
using System.Collections.Generic;
using GamedevUtility;
using Microsoft.Xna.Framework.Input;

namespace Owlboy.GameMovements
{
    public partial class Input
    {
        class RemappedKeyState
        {
            /// <summary>
            /// Remap writes both tables together and RevertAll clears both together; a key with no
            /// entry stands for itself.
            /// </summary>
            private readonly Dictionary<Keys, Keys> defaultToActual;
            private readonly Dictionary<Keys, Keys> actualToDefault;
            private KeyboardState state;
            private KeyboardState lastState;

            public RemappedKeyState()
            {
                defaultToActual = new Dictionary<Keys, Keys>();
                actualToDefault = new Dictionary<Keys, Keys>();
            }

            public void SetState(KeyboardState newState)
            {
                // Moving the current snapshot into lastState before overwriting it gives one frame
                // of history, which LastKeyState exposes for press and release edges.
                lastState = state;
                state = newState;
            }

            public KeyboardState LastKeyState => lastState;

            /// <summary>
            /// Each pressed key found in the actual-to-default table is replaced by its default key.
            /// Keys not in the table pass through unchanged.
            /// </summary>
            public Keys[] GetPressedKeys()
            {
                var pressed = state.GetPressedKeys();
                var fakedTo = new List<Keys>();
                foreach (var key in pressed)
                {
                    var maybeMappedTo = Option.GetMaybe(actualToDefault, key);
                    var actualKey = maybeMappedTo.OrElse(key);
                    fakedTo.Add(actualKey);
                }

                return fakedTo.ToArray();
            }

            public Keys[] GetRawKeys()
            {
                return state.GetPressedKeys();
            }

            public void RevertAll()
            {
                defaultToActual.Clear();
                actualToDefault.Clear();
            }

            /// <summary>
            /// Each call builds a fresh list of (default, actual) pairs, so callers can change it
            /// without touching the tables.
            /// </summary>
            public List<Tuple<Keys, Keys>> GetAllRemaps()
            {
                var result = new List<Tuple<Keys, Keys>>();
                foreach (var kvp in defaultToActual)
                {
                    var tuple = new Tuple<Keys, Keys>(kvp.Key, kvp.Value);
                    result.Add(tuple);
                }

                return result;
            }
            /// <summary>
            /// Example: Remap(W, Up) stores defaultToActual[W]=Up and actualToDefault[Up]=W, so
            /// IsKeyDown(W) reads the Up key and a held Up is reported as W.
            /// </summary>
            public void Remap(Keys @default, Keys actual)
            {
                defaultToActual[@default] = actual;
                actualToDefault[actual] = @default;
            }

            public bool IsKeyDown(Keys key)
            {
                // With no remap the lookup falls back to the key itself, so unmapped keys read
                // directly.
                var maybeMappedTo = Option.GetMaybe(defaultToActual, key);
                var actualKey = maybeMappedTo.OrElse(key);
                return state.IsKeyDown(actualKey);
            }

            public bool IsKeyUp(Keys key)
            {
                var maybeMappedTo = Option.GetMaybe(defaultToActual, key);
                var actualKey = maybeMappedTo.OrElse(key);
                return state.IsKeyUp(actualKey);
            }
        }
    }
}
