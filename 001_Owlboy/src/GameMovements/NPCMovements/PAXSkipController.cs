using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;

namespace Owlboy.GameMovements.NPCMovements
{
    /// <summary>
    /// Handles logic for the PAX Prime version of the game.
    /// Shows the PAX logo combined with the level skip script.
    /// </summary>
    public class PAXSkipController : SpriteAnimator
    {
        private TextureSprite sprPAXLogo;

        public PAXSkipController(Level level, TextureSprite self) : base(level, self)
        {
            // The hero is frozen while the logo shows and skip input is awaited.
            level.heroMove.active = false;
            sprPAXLogo = TextureSprite.CreateSprite(level,
                "TitleScreen\\Disclaimer\\paxLogo",
                222, 132, 424, 150,
                level.spriteLayer, true);
            sprPAXLogo.setOriginMiddle();
        }

        public override void Update(Sprite parent)
        {
            base.Update(parent);
            var input = Input.State;
            // The player may press back or start to return to the title screen.
            if (input.BackPressed || input.StartPressed)
            {
                level.MainGameFrame.GoToTitleScreenInstant();
            }
        }
    }
}
