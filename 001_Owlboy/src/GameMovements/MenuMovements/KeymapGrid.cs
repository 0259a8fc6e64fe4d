/*
 * Builds and runs the scrolling list of keyboard rebinding rows. PopulateScrollingLayer creates
 * one label and one KeymapInput per entry of KeySetup.GetCurrentMapping, 20 pixels apart, and
 * keeps both lists so Update can reposition them each frame by the language's label offset. The
 * rows call back into the grid: IsKeyAvailable checks a pressed key against the reserved list and
 * every row's current key, and SignalClicked scrolls to the clicked row and makes it the only
 * selected one. SetLayout and RevertToDefaultKeySetup change the global remaps in Input and the
 * rows together.
 */
using GamedevUtility;
using Owlboy.Localization;
using Owlboy.Screens;
using System.Collections.Generic;
using System.Linq;
using Owlboy.GameMovements;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework;

namespace Owlboy.GameMovements.MenuMovements
{
    public class KeymapGrid : InputGrid<KeymapInput>
    {
        public enum KeyAvailability { Reserved, InUse, Available };

        private List<Label> labels;
        private List<KeymapInput> inputs;
        private int labelOffset;

        private readonly Keys[] reservedKeys = new Keys[]{ Keys.F1, Keys.F2, Keys.F3, Keys.F4, Keys.F5, Keys.F6, Keys.F7, Keys.F8, Keys.F9, Keys.F10, Keys.F11, Keys.F12, Keys.Insert, Keys.Home, Keys.Tab, Keys.LeftAlt, Keys.Escape, Keys.OemPipe, Keys.LeftControl, Keys.Enter};

        public KeymapGrid(MenuScreen screen, TextureSprite self, Arguments args) : 
            base(screen, self, args)
        {
            UnlockX = true;
        }

        protected override int MinScroll()
        {
            return 0;
        }

        protected override int MaxScroll()
        {
            // Integer division counts two layer entries per row at 20 pixels each; 32 entries give
            // 16 * 20 - 50 = 270.
            return ((layer.Count / 2) * 20) - 50;
        }

        protected override void PopulateScrollingLayer()
        {
            var keymaps = KeySetup.GetCurrentMapping();

            // The offset moves labels left and buttons right by the same amount, widening the gap
            // between them by twice the offset.
            labelOffset = Localizer.Lang.langConfig.KeyMenuOffset;

            int orgX = self.X + 60 - labelOffset;
            int orgY = self.Y + 13;
            int i = 0;
            labels = new List<Label>();
            inputs = new List<KeymapInput>();

            foreach (var keymap in keymaps)
            {
                var labelSprite = new TextureSprite(_spriteHandler);
                labelSprite.spriteID = keymap.name;
                labelSprite.SetPosition(orgX, orgY);
                labelSprite.Layer = layer;
                // Sprites are registered under the action name, so a second row with the same name
                // would replace the first in MenuSprites.
                screen.MenuSprites[keymap.name] = labelSprite;

                var label = new PaddedLabel(screen, labelSprite);
                labelSprite.AddAnimator(label);
                labels.Add(label);

                var inputSelf = TextureSprite.CreateSprite(_spriteHandler, "Menus\\_Options\\oblongBeigeBtn_66x21", 66, 21, layer);
                inputSelf.SetPosition(self.X + 60 + 150 + labelOffset, orgY - 1);
                inputSelf.Layer = layer;
                inputSelf.spriteID = "keyInput" + i;
                screen.MenuSprites[inputSelf.spriteID] = inputSelf;

                // Aggregate without a seed throws on an empty group; for groups a and b it yields
                // "a;b".
                var baseResult = group.Aggregate((a, b) => a + ";" + b);

                var inputArgs = $"group:{baseResult},index:{selectIndex + i}";

                // The first row's up target and the last row's down target are set to that row's
                // own index.
                if (i == 0)
                {
                    inputArgs += ",up:" + (selectIndex + i);
                }

                if(i == keymaps.Length - 1)
                {
                    inputArgs += ",down:" + (selectIndex + i);
                }

                var input = new KeymapInput(screen, inputSelf, new Arguments(inputArgs), this, keymap);
                inputSelf.AddAnimator(input);
                inputs.Add(input);
                buttons.Add(input);

                orgY = orgY + 20;
                i++;
            }
        }

        public KeyAvailability IsKeyAvailable(Keys key)
        {
            // Reserved keys are checked before bindings, so a reserved key reports Reserved even
            // when a row uses it.
            foreach (var reservedKey in reservedKeys)
            {
                if (reservedKey == key)
                {
                    return KeyAvailability.Reserved;
                }
            }

            foreach(var input in inputs)
            {
                // Every row counts, including the one being rebound, so pressing its current key
                // again gives InUse.
                if(input.keyMappingInfo.currentKey == key)
                {
                    return KeyAvailability.InUse;
                }
            }

            return KeyAvailability.Available;
        }

        public void SetLayout(KeyMappingInfo[] keys)
        {
            var defaults = KeySetup.autocodeSetup;

            // Entries are matched by position: keys[i], inputs[i] and autocodeSetup[i] must
            // describe the same action, and keys must not be longer than inputs or autocodeSetup.
            for(int i=0;i<keys.Length;i++)
            {
                var key = keys[i];
                var input = inputs[i];

                // The remap is keyed on the default key, the same key GetCurrentMapping matches
                // remaps against.
                Input.RemapKey(defaults[i].defaultKey, key.currentKey, true);

                // The row gets a copy of the preset entry, so later rebinds leave the static preset
                // table as it is.
                input.SetKeyInput(new KeyMappingInfo(key.name, key.defaultKey, key.currentKey));
            }
        }

        public void RevertToDefaultKeySetup()
        {
            // Global remaps are cleared first, then each row resets its own key and text.
            Input.RevertToDefaultKeyMaps();

            foreach (var input in inputs)
            {
                input.RevertToDefault();
            }
        }

        public void SignalClicked(MenuInput clicked)
        {
            int index = 0;
            foreach (var input in inputs)
            {
                if (input == clicked)
                {
                    // 13 plus 20 per row matches the layout in PopulateScrollingLayer; the third
                    // row gives 2 * 20 + 13 = 53.
                    targetOffset = index * 20 + 13;
                    break;
                }
                index++;
            }

            // If clicked is not one of the rows the scroll target stays as it was, yet it is still
            // marked as the only selected entry.
            foreach (var input in inputs)
            {
                input.selected = false;
            }

            clicked.selected = true;
        }

        public override void Update(Sprite parent)
        {
            base.Update(parent);

            // Read again every frame so a language change shifts labels and buttons horizontally
            // without rebuilding the list.
            labelOffset = Localizer.Lang.langConfig.KeyMenuOffset;

            foreach (var label in labels)
            {
                label.self.X = self.X + 60 - labelOffset;
            }

            foreach(var input in inputs)
            {
                input.self.X = self.X + 60 + 150 + labelOffset;
            }
        }
    }
}
