/*
 * Shows a right-side tooltip pairing an action with a button. While active, every update passes
 * both to the GuiUpdater's SetTooltipRight, along with an empty string and three false flags.
 */
namespace Owlboy.GameMovements.Movements
{
    public class ShowTooltip : Owlboy.ScreenManagement.Animators.SpriteAnimator
    {
        private string button;
        private string action;
        private GuiUpdater updater;

        public ShowTooltip(SpriteHandler sprites, string button, string action, GuiUpdater updater) : base(sprites)
        {
            this.updater = updater;
            this.button = button;
            this.action = action;
            // Starts inactive, so nothing shows until other code sets active.
            active = false;
            this.movementType = "ShowTooltip";
        }

        public override void Update(Sprite parent)
        {
            base.Update(parent);

            if(active == true)
                updater.SetTooltipRight(action, button, "", false, false, false);
        }
    }
}
