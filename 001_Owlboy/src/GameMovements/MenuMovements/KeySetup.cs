/*
 * Holds the keyboard presets for the rebinding menu and builds the mapping the menu starts from.
 * Every preset lists the same sixteen actions in the same order, each pairing an action name with
 * a default key and, where a third key is given, the key that preset binds it to. SetLayout
 * matches entries by position, so order and length must stay aligned across all tables.
 * GetCurrentMapping starts every action on its default key and then applies the remaps that Input
 * reports, returning new KeyMappingInfo objects on each call that the menu rows can change without
 * touching the preset tables.
 */
using Microsoft.Xna.Framework.Input;

namespace Owlboy.GameMovements.MenuMovements
{
    internal static class KeySetup
    {
        public static KeyMappingInfo[] GetCurrentMapping()
        {
            // Only each entry's name and defaultKey are read from autocodeSetup; the current key
            // starts equal to the default and changes only through the remaps applied below.
            var defaults = autocodeSetup;// defaults map to current keys
            var ret = new KeyMappingInfo[defaults.Length];
            for (int i = 0; i < ret.Length; i++)
            {
                var keydef = defaults[i];
                var name = keydef.name;
                var defaultKey = keydef.defaultKey;
                ret[i] = new KeyMappingInfo(name, defaultKey, defaultKey);
            }

            // Each remap pairs a default key with the key now used for it. For a remap (W, Z) the
            // loop finds the entry whose default is W, "Move Up, Fly", and sets its current key to
            // Z. Only the first matching entry is changed, and a remap whose first key matches no
            // default is ignored.
            var remaps = Input.GetRemaps();

            foreach(var kvp in remaps)
            {
                var oldKey = kvp.Item1;
                var currentKey = kvp.Item2;

                foreach(var keyInfo in ret)
                {
                    if(keyInfo.defaultKey == oldKey)
                    {
                        // KeyMappingInfo must be a class, since a field is assigned through the
                        // foreach variable, so the change lands in the array element itself.
                        keyInfo.currentKey = currentKey;
                        break;
                    }
                }
            }

            return ret;
        }

        /// <summary>
        /// Built with the two-argument constructor, which names only the default key for each
        /// action.
        /// </summary>
        public static readonly KeyMappingInfo[] qwertySetup = new[]
        {
            new KeyMappingInfo("Move Up, Fly", Keys.W),
            new KeyMappingInfo("Move Left", Keys.A),
            new KeyMappingInfo("Move Down", Keys.S),
            new KeyMappingInfo("Move right", Keys.D),
            new KeyMappingInfo("Move Left (alternative)", Keys.Left),
            new KeyMappingInfo("Move Right (alternative)", Keys.Right),
            new KeyMappingInfo("Move Up, Fly (alternative)", Keys.Up),
            new KeyMappingInfo("Move Down (alternative)", Keys.Down),
            new KeyMappingInfo("Next Gunner", Keys.E),
            new KeyMappingInfo("Previous Gunner", Keys.Q),
            new KeyMappingInfo("Summon gunner", Keys.R),
            new KeyMappingInfo("1st Gunner", Keys.D1),
            new KeyMappingInfo("2nd Gunner", Keys.D2),
            new KeyMappingInfo("3rd Gunner", Keys.D3),
            new KeyMappingInfo("Skip dialogue/Roll", Keys.Space),
            new KeyMappingInfo("Skip cutscene", Keys.F)
        };

        /// <summary>
        /// In each entry the second key is the default the action is stored under and the third is
        /// the key this preset binds it to, so "Move Up, Fly" becomes Z, "Move Left" becomes Q and
        /// "Previous Gunner" becomes A, while the arrows and most other actions keep their
        /// defaults.
        /// </summary>
        public static readonly KeyMappingInfo[] azertySetup = new[]
        {
            new KeyMappingInfo("Move Up, Fly", Keys.W, Keys.Z),
            new KeyMappingInfo("Move Left", Keys.A, Keys.Q),
            new KeyMappingInfo("Move Down", Keys.S, Keys.S),
            new KeyMappingInfo("Move Right", Keys.D, Keys.D),
            new KeyMappingInfo("Move Left (alternative)", Keys.Left, Keys.Left),
            new KeyMappingInfo("Move Right (alternative)", Keys.Right, Keys.Right),
            new KeyMappingInfo("Move Up, Fly (alternative)", Keys.Up, Keys.Up),
            new KeyMappingInfo("Move Down (alternative)", Keys.Down, Keys.Down),
            new KeyMappingInfo("Next Gunner", Keys.E, Keys.E),
            new KeyMappingInfo("Previous Gunner", Keys.Q, Keys.A),
            new KeyMappingInfo("Summon gunner", Keys.R, Keys.R),
            new KeyMappingInfo("1st Gunner", Keys.D1, Keys.D1),
            new KeyMappingInfo("2nd Gunner", Keys.D2, Keys.D2),
            new KeyMappingInfo("3rd Gunner", Keys.D3, Keys.D3),
            new KeyMappingInfo("Skip dialogue/Roll", Keys.Space, Keys.Space),
            new KeyMappingInfo("Skip cutscene", Keys.F, Keys.F)
        };

        /// <summary>
        /// Moves the letter and digit bindings to other keys, for example W, A, S, D to U, H, J, K
        /// and 1, 2, 3 to 6, 7, 8; the arrow keys and Space keep their defaults.
        /// </summary>
        public static readonly KeyMappingInfo[] leftHanded = new[]
        {
            new KeyMappingInfo("Move Up, Fly", Keys.W, Keys.U),
            new KeyMappingInfo("Move Left", Keys.A, Keys.H),
            new KeyMappingInfo("Move Down", Keys.S, Keys.J),
            new KeyMappingInfo("Move Right", Keys.D, Keys.K),
            new KeyMappingInfo("Move Left (alternative)", Keys.Left, Keys.Left),
            new KeyMappingInfo("Move Right (alternative)", Keys.Right, Keys.Right),
            new KeyMappingInfo("Move Up, Fly (alternative)", Keys.Up, Keys.Up),
            new KeyMappingInfo("Move Down (alternative)", Keys.Down, Keys.Down),
            new KeyMappingInfo("Next Gunner", Keys.E, Keys.I),
            new KeyMappingInfo("Previous Gunner", Keys.Q, Keys.Y),
            new KeyMappingInfo("Summon gunner", Keys.R, Keys.T),
            new KeyMappingInfo("1st Gunner", Keys.D1, Keys.D6),
            new KeyMappingInfo("2nd Gunner", Keys.D2, Keys.D7),
            new KeyMappingInfo("3rd Gunner", Keys.D3, Keys.D8),
            new KeyMappingInfo("Skip dialogue/Roll", Keys.Space, Keys.Space),
            new KeyMappingInfo("Skip cutscene", Keys.F, Keys.G)
        };

        /// <summary>
        /// The third key of each entry is Keyboard.GetKeyFromScancodeEXT applied to the default
        /// key, evaluated once when the static table is initialized, so a later change of keyboard
        /// layout is not reflected in this table.
        /// </summary>
        public static readonly KeyMappingInfo[] autocodeSetup = new[]
        {
            new KeyMappingInfo("Move Up, Fly", Keys.W, Keyboard.GetKeyFromScancodeEXT(Keys.W)),
            new KeyMappingInfo("Move Left", Keys.A, Keyboard.GetKeyFromScancodeEXT(Keys.A)),
            new KeyMappingInfo("Move Down", Keys.S, Keyboard.GetKeyFromScancodeEXT(Keys.S)),
            new KeyMappingInfo("Move right", Keys.D, Keyboard.GetKeyFromScancodeEXT(Keys.D)),
            new KeyMappingInfo("Move Left (alternative)", Keys.Left, Keyboard.GetKeyFromScancodeEXT(Keys.Left)),
            new KeyMappingInfo("Move Right (alternative)", Keys.Right, Keyboard.GetKeyFromScancodeEXT(Keys.Right)),
            new KeyMappingInfo("Move Up, Fly (alternative)", Keys.Up, Keyboard.GetKeyFromScancodeEXT(Keys.Up)),
            new KeyMappingInfo("Move Down (alternative)", Keys.Down, Keyboard.GetKeyFromScancodeEXT(Keys.Down)),
            new KeyMappingInfo("Next Gunner", Keys.E, Keyboard.GetKeyFromScancodeEXT(Keys.E)),
            new KeyMappingInfo("Previous Gunner", Keys.Q, Keyboard.GetKeyFromScancodeEXT(Keys.Q)),
            new KeyMappingInfo("Summon gunner", Keys.R, Keyboard.GetKeyFromScancodeEXT(Keys.R)),
            new KeyMappingInfo("1st Gunner", Keys.D1, Keyboard.GetKeyFromScancodeEXT(Keys.D1)),
            new KeyMappingInfo("2nd Gunner", Keys.D2, Keyboard.GetKeyFromScancodeEXT(Keys.D2)),
            new KeyMappingInfo("3rd Gunner", Keys.D3, Keyboard.GetKeyFromScancodeEXT(Keys.D3)),
            new KeyMappingInfo("Skip dialogue/Roll", Keys.Space, Keyboard.GetKeyFromScancodeEXT(Keys.Space)),
            new KeyMappingInfo("Skip cutscene", Keys.F, Keyboard.GetKeyFromScancodeEXT(Keys.F))
        };

        /// <summary>
        /// Same targets as leftHanded, but each target key is passed through GetKeyFromScancodeEXT
        /// at initialization, as in autocodeSetup, instead of being used as written.
        /// </summary>
        public static readonly KeyMappingInfo[] autocodeLHSetup = new[]
        {
            new KeyMappingInfo("Move Up, Fly", Keys.W, Keyboard.GetKeyFromScancodeEXT(Keys.U)),
            new KeyMappingInfo("Move Left", Keys.A, Keyboard.GetKeyFromScancodeEXT(Keys.H)),
            new KeyMappingInfo("Move Down", Keys.S, Keyboard.GetKeyFromScancodeEXT(Keys.J)),
            new KeyMappingInfo("Move Right", Keys.D, Keyboard.GetKeyFromScancodeEXT(Keys.K)),
            new KeyMappingInfo("Move Left (alternative)", Keys.Left, Keyboard.GetKeyFromScancodeEXT(Keys.Left)),
            new KeyMappingInfo("Move Right (alternative)", Keys.Right, Keyboard.GetKeyFromScancodeEXT(Keys.Right)),
            new KeyMappingInfo("Move Up, Fly (alternative)", Keys.Up, Keyboard.GetKeyFromScancodeEXT(Keys.Up)),
            new KeyMappingInfo("Move Down (alternative)", Keys.Down, Keyboard.GetKeyFromScancodeEXT(Keys.Down)),
            new KeyMappingInfo("Next Gunner", Keys.E, Keyboard.GetKeyFromScancodeEXT(Keys.I)),
            new KeyMappingInfo("Previous Gunner", Keys.Q, Keyboard.GetKeyFromScancodeEXT(Keys.Y)),
            new KeyMappingInfo("Summon gunner", Keys.R, Keyboard.GetKeyFromScancodeEXT(Keys.T)),
            new KeyMappingInfo("1st Gunner", Keys.D1, Keyboard.GetKeyFromScancodeEXT(Keys.D6)),
            new KeyMappingInfo("2nd Gunner", Keys.D2, Keyboard.GetKeyFromScancodeEXT(Keys.D7)),
            new KeyMappingInfo("3rd Gunner", Keys.D3, Keyboard.GetKeyFromScancodeEXT(Keys.D8)),
            new KeyMappingInfo("Skip dialogue/Roll", Keys.Space, Keyboard.GetKeyFromScancodeEXT(Keys.Space)),
            new KeyMappingInfo("Skip cutscene", Keys.F, Keyboard.GetKeyFromScancodeEXT(Keys.G))
        };
    }
}
