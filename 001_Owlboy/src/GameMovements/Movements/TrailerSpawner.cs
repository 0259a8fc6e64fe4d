/*
 * Starts a trailer once the hero touches this sprite's first defined rectangle. It deactivates the
 * stored relic's movement if there is one, blacks out the screen, blocks hero input and adds a
 * trailer menu screen. The started flag keeps it from firing twice, and without a defined
 * rectangle it never fires.
 */
using GamedevUtility;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;
using Owlboy.Screens;

namespace Owlboy.GameMovements.Movements
{
    public class TrailerSpawner : SpriteAnimator
    {
        private bool started;

        public TrailerSpawner(Level level, TextureSprite self) : base(level, self)
        {
        }

        public override void Update(Sprite parent)
        {
            base.Update(parent);
            if (started) return;
            var optional = self.definedRectangles.GetMaybe(0);
            if (optional.HasValue)
            {
                var definedRect = optional.Value;
                if (level.hero.CollidesWith(definedRect))
                {
                    StartTrailer();
                    started = true;
                }
            }
        }

        /// <summary>
        /// Hides the cutscene bars and makes the money text fully transparent.
        /// </summary>
        public void HideCutsceneBars()
        {
            level.guiRender.ShowCutsceneBars = false;
            level.guiRender.MoneyTextSprite.Alpha = 0;
        }

        public void StartTrailer()
        {
            var optional = level.storedSprites.GetMaybe("Relic");
            var optionalRelic = optional.Map(r => r.GetAnimator<RelicMovement>());
            if (optionalRelic.HasValue)
            {
                optionalRelic.Value.active = false;
            }

            level.MainGameFrame.BackBufferColor = Microsoft.Xna.Framework.Color.Black;
            // A full fade over a black back buffer leaves the game frame black behind the trailer
            // screen.
            level.MainGameFrame.ScreenFade = 255;
            level.heroMove.InputDisabled.AddRequest("trailer");

            MenuScreen trailerScreen = new MenuScreen("Menus//trailerScreen", level.MainGameFrame.LoadHandle);
            GameInfo.ScreenManager.AddScreen(trailerScreen, -1);
        }
    }
}
