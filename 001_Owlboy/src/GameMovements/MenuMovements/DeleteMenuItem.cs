/*
 * Keeps the erase button's label in step with the save menu. While active and attached to a
 * SpeechBubbleSprite, each update shows "Cancel Erase" in delete mode and "Erase Saved Game"
 * otherwise.
 */
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;
using Owlboy.SavedGames;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System.Xml.Serialization;

namespace Owlboy.GameMovements.MenuMovements
{
    public class DeleteMenuItem : SpriteAnimator
    {
        private SaveMenuControl menuControl;

        public DeleteMenuItem(SpriteHandler spriteHandler, SaveMenuControl menuControl) : base(spriteHandler)
        {
            this.menuControl = menuControl;
            // Starts active, so the label is correct from the first update.
            this.active = true;
        }

        public override void Update(Sprite parent)
        {
            base.Update(parent);
            // Parents that aren't speech bubbles are left untouched.
            var speechBubble = parent as SpeechBubbleSprite;
            if (speechBubble != null && active)
            {
                if (menuControl.IsDeleteMode)
                {
                    speechBubble.displayText = "Cancel Erase";
                }
                else
                {
                    speechBubble.displayText = "Erase Saved Game";
                }
            }
        }
    }
}
