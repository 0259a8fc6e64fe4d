/*
 * Shows or hides the GUI and finishes at once. Every sprite from GetGuiSprites gets the same
 * Visible value. The level's GUI updater is then told too: the flame bar's Hide is set to the
 * opposite value and the gunner HUD is shown or hidden. The updater step is skipped when the level
 * or its updater is null, and the flame bar is skipped when it is null.
 */
using System.Collections.Generic;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.SpriteClasses;


namespace Owlboy.GameEvents.EventClasses {
    public class GuiVisibility : GameEvent {

        private bool isVisible;
        public override event EventFinishedHandler onFinish;

        public GuiVisibility(EventQueue thisQueue, bool isVisible) : base(thisQueue) {

            this.isVisible = isVisible;

        }

        public override void createEvent() {
            base.createEvent();

            List<Sprite> guiSprites = this.thisQueue.GetGuiSprites();

            foreach (Sprite spr in guiSprites) {

                spr.Visible = isVisible;

            }

            // Update the updater functions to check for visibility
            if (thisQueue.level != null && thisQueue.level.guiUpdater != null) {
                if (thisQueue.level.guiUpdater.FlameBar != null)
                    thisQueue.level.guiUpdater.FlameBar.Hide = !isVisible;
                thisQueue.level.guiUpdater.ShowGunnerHud(isVisible);
            }

            onFinish(this, new EventFinishedArgs());
            destroy();

        }

    }
}
