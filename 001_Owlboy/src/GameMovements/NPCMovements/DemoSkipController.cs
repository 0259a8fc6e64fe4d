using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;

namespace Owlboy.GameMovements.NPCMovements
{
    /// <summary>
    /// This script waits for player input and escapes to the title screen if the player chooses to do so.
    /// </summary>
    public class DemoSkipController : SpriteAnimator
    {
        /// <summary>
        /// Freezes the hero while this controller waits for input.
        /// </summary>
        public DemoSkipController(Level level, TextureSprite self) : base(level, self)
        {
            level.heroMove.active = false;
        }

        public override void Update(Sprite parent)
        {
            base.Update(parent);
            var input = Input.State;
            // The player may press back or start to return to the title screen.
            if (input.BackPressed || input.StartPressed)
            {
                // Leaves for the title screen at once, with no fade.
                level.MainGameFrame.GoToTitleScreenInstant();
            }
        }
    }
}
