/*
 * Runs the load-game menu. The last item switches delete mode on or off; any other item either
 * picks a save to load or, in delete mode, deletes that save. Each update also hides all items
 * unless showMenuButtons is set, and tints the chosen item red while delete mode is on.
 */
namespace Owlboy.GameMovements.MenuMovements
{
    using GamedevUtility;
    using Owlboy.SavedGames;
    using Owlboy.ScreenManagement;
    using Owlboy.ScreenManagement.Animators;
    using System.Collections.Generic;

    public class SaveMenuControl : MenuControl
    {
        private List<LoadGameItem> loadedGames;
        private SaveGameStructure selectedGame;

        public bool IsDeleteMode;
        public bool showMenuButtons;

        public SaveMenuControl(SpriteHandler spriteHandler) : base(spriteHandler, true)
        {
            this.loadedGames = new List<LoadGameItem>();
            this.Stationary = false;
        }

        public List<LoadGameItem> LoadedGames
        {
            get { return this.loadedGames; }
            set { this.loadedGames = value; }
        }

        public SaveGameStructure SelectedGame => this.selectedGame;

        public override void Update(Sprite parent)
        {
            base.Update(parent);
            var maxItemCount = this.MenuItems.Count - 1;

            // In normal mode, choosing a save stores it once; after selectedGame is set, later
            // choices among the saves do nothing.
            if (this.selected && this.selectedItem < maxItemCount && !this.IsDeleteMode
                && this.selectedGame == null)
            {
                this.selectedGame = this.loadedGames[this.selectedItem].getLoadedGame();
            }
            else if (this.selected && this.selectedItem == maxItemCount)
            {
                // The last item toggles delete mode, clears the selection and moves the cursor to
                // item 1.
                this.selected = false;
                this.IsDeleteMode = !this.IsDeleteMode;
                this.selectedItem = 1;
            }
            else if (this.selected && this.IsDeleteMode &&
                this.selectedItem < maxItemCount)
            {
                // destroy selected menu
                var img = this.MenuItems[this.selectedItem].self;
                var anim = img.TryGetAnimator<LoadGameItem>();
                if (anim.HasValue) anim.Value.deleteGame();
                this.IsDeleteMode = false;
                this.selected = false;
            }

            foreach (var menu in this.MenuItems)
            {
                menu.Self.Tint = new Microsoft.Xna.Framework.Color(255, 255, 255);

                if (!this.showMenuButtons)
                {
                    menu.Self.Alpha = 0f;
                }
            }

            // Item 0 and the toggle item are never tinted, because the range starts above 0 and
            // stops before maxItemCount.
            if (this.selectedItem > 0
                && this.selectedItem < maxItemCount
                && this.IsDeleteMode)
            {
                this.MenuItems[this.selectedItem].Self.Tint = new Microsoft.Xna.Framework.Color(255, 92, 103);
            }
        }
    }
}
