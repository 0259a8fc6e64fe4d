/*
 * Runs one keyboard rebinding row: it shows the bound key's name on a beige button and, once
 * clicked, waits for a key to be released and asks the grid whether that key may be used. OnClick
 * selects the row, has the grid scroll to it and switches the screen controller off.
 * ListenForInput compares the keys held now with those held on its previous call, and a released
 * key is either remapped through Input or refused with a message, after which the controller is
 * turned back on. The shown text follows the current language: Update rebuilds it when the
 * language changes, and Draw skips frames until that has happened.
 */
using GamedevUtility;
using Owlboy.Localization;
using Owlboy.Screens;
using System.Linq;
using Owlboy.GameMovements.Movements;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Owlboy.ScreenManagement.Renderers;

namespace Owlboy.GameMovements.MenuMovements
{
    public class KeymapInput : MenuInput
    {
        private readonly KeymapGrid manager;

        /// <summary>
        /// Replaced by SetKeyInput; the grid reads currentKey from it when checking whether a key
        /// is in use.
        /// </summary>
        public KeyMappingInfo keyMappingInfo;

        private string text;
        /// <summary>
        /// Language the text was built for; a mismatch with the localizer's current language
        /// triggers a rebuild in Update.
        /// </summary>
        private string locale;

        /// <summary>
        /// Keys held on the previous ListenForInput call; null before the first call, so nothing
        /// counts as released then.
        /// </summary>
        private Keys[] lastKeys;

        private Rectangle selectRect;

        public override Option<Rectangle> SelectRectangle => selectRect;

        public KeymapInput(MenuScreen screen, TextureSprite self, Arguments args, KeymapGrid manager, KeyMappingInfo keyMappingInfo) :
            base(screen, self, args, self.DestinationRect.Width, 0)
        {
            this.manager = manager;
            this.keyMappingInfo = keyMappingInfo;

            var localizer = Localizer.Lang;
            locale = localizer.Language;

            text = keyMappingInfo.currentKey.ToString();
            // Only the arrow keys and Space go through the localizer; any other key shows its enum
            // name as it is.
            if (text.Is("Up", "Left", "Down", "Right", "Space"))
            {
                text = localizer.GetString(text);
            }

            self.SpriteRenderer = new GenericRenderer(self, Draw);

            selectRect = self.RealDestRect;
        }

        public void RevertToDefault()
        {
            // Unlike the constructor, the default key's name is used without localization.
            text = keyMappingInfo.defaultKey.ToString();
            keyMappingInfo.currentKey = keyMappingInfo.defaultKey;
        }

        public void SetKeyInput(KeyMappingInfo newMappingInfo)
        {
            // The row now refers to the new object, so a later RevertToDefault resets to that
            // object's default key.
            keyMappingInfo = newMappingInfo;
            text = newMappingInfo.currentKey.ToString();
        }

        public override void Update(Sprite parent)
        {
            base.Update(parent);

            var localizer = Localizer.Lang;
            if (localizer.Language != locale)
            {
                text = keyMappingInfo.currentKey.ToString();
                if (text.Is("Up", "Left", "Down", "Right", "Space"))
                {
                    text = localizer.GetString(text);
                }
                locale = localizer.Language;
            }

            if (Input.mouseControl)
            {
                // With the mouse, the row is selectable only while its rect lies wholly inside the
                // grid's rect; otherwise only after the grid has been entered.
                notSelectable = !manager.self.RealDestRect.Contains(self.RealDestRect);
            }
            else
            {
                notSelectable = !manager.enteredMenu;
            }
            selectRect = self.RealDestRect;
            self.SetCollisionDefinition(self.RealDestRect.WithOffset(-self.Pos));
        }

        protected override void ListenForInput()
        {
            var state = Input.State;
            var currentKeys = state.RawKeys;

            var shouldMenuListenForInput = false;
            // If the screen's current menu group is none of this row's groups, listening stops:
            // the row is deselected and the controller is turned back on through Delay.
            foreach(var g in group)
            {
                if(screen.Controller.currentMenuGroup == g)
                {
                    shouldMenuListenForInput = true;
                }
            }

            if(!shouldMenuListenForInput)
            {
                selected = false;
                Delay(1, () =>
                {
                    screen.Controller.active = true;
                });
            }

            if(lastKeys != null)
            {
                foreach(var key in lastKeys)
                {
                    // A key held on the previous call but not now has just been released, so
                    // bindings change on release. For example, holding Z after the click leaves Z
                    // in lastKeys; on the next call Z is gone and is checked.
                    if(!currentKeys.Contains(key))
                    {
                        var thisKey = key;

                        // Every outcome deselects the row and turns back on the controller that
                        // OnClick switched off.
                        switch (manager.IsKeyAvailable(thisKey))
                        {
                            case KeymapGrid.KeyAvailability.Available:
                                // The remap is made from the default key, and currentKey is
                                // updated so IsKeyAvailable treats the new key as in use by this
                                // row.
                                Input.RemapKey(keyMappingInfo.defaultKey, thisKey, true);

                                manager.SendInstantMessage("Successfully remapped key.");
                                selected = false;
                                text = key.ToString();
                                keyMappingInfo.currentKey = thisKey;
                                Delay(1, () =>
                                {
                                    screen.Controller.active = true;
                                });
                                break;
                            case KeymapGrid.KeyAvailability.InUse:
                                manager.SendInstantMessage("That key is already in use.");
                                selected = false;
                                Delay(1, () =>
                                {
                                    screen.Controller.active = true;
                                });
                                break;
                            case KeymapGrid.KeyAvailability.Reserved:
                                manager.SendInstantMessage("That key is reserved by the game.");
                                selected = false;
                                Delay(1, () =>
                                {
                                    screen.Controller.active = true;
                                });
                                break;
                        }
                    }
                }
            }

                // Stored on every call, so the next call compares against this call's keys.
                lastKeys = currentKeys;
        }

        protected override string GetString()
        {
            return text;
        }

        protected override void OnClick()
        {
            selected = true;
            manager.SignalClicked(this);
            manager.SendInstantMessage("Press a key to use.");

            // The controller stays off until ListenForInput sees a released key or the menu group
            // changes.
            screen.Controller.active = false;
        }

        private void Draw(ScaledSpriteBatch sb, Sprite parent, TextureSpriteRenderer render)
        {
            var localizer = Localizer.Lang;
            // After a language change nothing is drawn until Update has rebuilt the text and
            // stored the new language.
            if (localizer.Language != locale)
            {
                return;
            }

            var oldTint = self.Tint;
            // Rows that are not highlighted are drawn with a light grey tint, and the previous
            // tint is restored after drawing.
            if (!highlighted)
            {
                self.Tint = Color.FromNonPremultiplied(230, 230, 230, 255);
            }
            render.DrawSpriteAtPosition(sb, parent, self.X, self.Y);
            if (!highlighted)
            {
                self.Tint = oldTint;
            }

            var textSpacing = ne.Measure(text);
            var rect = self.DestinationRect;
            // Centers the text by subtracting half its measured size from the button's center.
            var location = rect.Center.AsVector2() - (textSpacing / 2);
            ne.DrawOnMap(sb, text, location, Color.Black);
        }
    }
}
