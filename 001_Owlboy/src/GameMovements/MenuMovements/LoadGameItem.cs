/*
 * Labels one entry of the load menu with the state of a saved game. The save is fetched by slot or
 * by file name when the item is built. Update shows "New Game" for an empty save, "Last
 * Checkpoint" for slot 0 and the map's common name otherwise. deleteGame deletes the slot and
 * fetches it again so the label follows the change.
 */
using Owlboy.SavedGames;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Owlboy.GameMovements.MenuMovements
{
    public class LoadGameItem : SpriteAnimator
    {
        private readonly SaveGameManager saveGameManager;
        private SaveGameStructure saveGame;
        /// <summary>
        /// Stays -1 when the item is built from a file name, and deleteGame then passes -1 to the
        /// manager.
        /// </summary>
        private int slot = -1;

        public LoadGameItem(SpriteHandler spriteHandler, SaveGameManager saveGameManager, int slot) : base(spriteHandler)
        {
            this.saveGameManager = saveGameManager;
            this.slot = slot;
            saveGame = saveGameManager.GetSavedGame(slot);
        }

        public LoadGameItem(SpriteHandler spriteHandler, SaveGameManager saveGameManager, string fileName) : base(spriteHandler)
        {
            this.saveGameManager = saveGameManager;
            saveGame = saveGameManager.GetSavedGame(fileName);
        }

        public SaveGameStructure getLoadedGame()
        {
            return saveGame;
        }
        public void deleteGame()
        {
            saveGameManager.DeleteGame(slot);
            // Fetching again means the next Update labels whatever the manager now holds for this
            // slot.
            saveGame = saveGameManager.GetSavedGame(slot);
        }

        public override void Update(Sprite parent)
        {
            base.Update(parent);
            var speechBubble = parent as SpeechBubbleSprite;
            if (speechBubble != null)
            {
                // Checked before the slot test, so an empty slot 0 reads "New Game".
                if (saveGame == null)
                {
                    speechBubble.displayText = "New Game";
                    return;
                }
                //special case checkpoint displayname
                if (slot == 0)
                {
                    speechBubble.displayText = "Last Checkpoint";
                    return;
                }
                speechBubble.displayText = saveGame.mapCommonName;
            }
        }
    }
}
