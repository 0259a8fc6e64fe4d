using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Owlboy;
using Owlboy.GameMovements.MenuMovements;
using Owlboy.SavedGames;
using Owlboy.ScreenManagement;
using Owlboy.Screens;
using Xunit;

namespace Tests
{
    public class OptionScreenTests
    {
        // The options screen once the screen manager has it; until then the title menu, once the
        // loading screen has gone, is asked for it on each update, as its Options bubble asks,
        // until the menu lets it through.
        static MenuScreen Options(bool open = true)
        {
            var menus = Game1.screenManager.GetScreens().OfType<MenuScreen>().ToList();
            MenuScreen options = menus.FirstOrDefault(menu => menu.fileName == "Menus\\optionScreen");
            if (options == null && open && !Game1.screenManager.GetScreens().OfType<LoadingScreen>().Any())
                foreach (MenuScreen menu in menus)
                    (menu.Controller as TitleScreenMenuController)?.GoToOptions(null);
            return options;
        }

        static MenuScreen Menu(string fileName)
        {
            return Game1.screenManager.GetScreens().OfType<MenuScreen>().FirstOrDefault(menu => menu.fileName == fileName);
        }

        [Fact]
        public void OptionsOpenFromTheTitleAndAnAimArcChangedThereIsReadByTheNextStart()
        {
            int updates = 0;
            bool changed = false;
            // Once the options have panned in, the pad takes the aim arc's right arrow ("Only when
            // throwing" to "Never"); Escape then goes back, which removes the options screen.
            GameRun.Start(() =>
            {
                MenuScreen options = Options(!changed);
                if (options == null)
                    return changed;
                if (++updates == 120)
                    GameRun.Type("Pad DPadDown", "Pad A");
                if (!changed && !GameInfo.Options.AimArcEnabled)
                {
                    changed = true;
                    GameRun.Type("Escape");
                }
                return false;
            });
            Assert.True(changed);

            GameRun.Start(() => true, again: true);
            Assert.False(GameInfo.Options.AimArcEnabled);
        }

        [Fact]
        public void FullscreenRevertedInItsConfirmationKeepsTheNextStartWindowed()
        {
            int updates = 0;
            MenuScreen confirm = null;
            // The video tab's first box is fullscreen; its confirmation selects Revert first.
            GameRun.Start(() =>
            {
                if (Options() != null && ++updates == 120)
                    GameRun.Type("Pad RightShoulder", "Pad A");
                MenuScreen popup = Menu("Menus/confirmFullscreen");
                if (popup != null && confirm == null)
                {
                    confirm = popup;
                    GameRun.Type("Pad A");
                }
                return confirm != null && popup == null && !Game1.screenManager.IsFullScreen;
            });
            Assert.NotNull(confirm);

            GameRun.Start(() => true, again: true);
            Assert.False(GameInfo.Options.StartInFullscreen);
            Assert.False(Game1.screenManager.IsFullScreen);
        }

        [Fact]
        public void AResolutionSavedInTheConfigIsPickedByANextStartThatDoesNotTakeTheDesktops()
        {
            GameRun.Start(() =>
            {
                GameInfo.Options.UseDesktopResolution = false;
                GameInfo.Options.Save();
                Config.Resolution = new Vector2(1366, 768);
                Config.Save();
                return true;
            });
            Config.Resolution = Vector2.Zero;

            GameRun.Start(() => true, again: true);
            Assert.Equal(new Vector2(1366, 768), Config.Resolution);
        }

        [Fact]
        public void AKeyReboundAfterAPresetLeavesThePresetsKeyForItsNextUse()
        {
            int updates = 0, step = 0, after = 0;
            Keys key = Keys.None;
            // Controls, Keyboard, AZERTY puts "Move Up, Fly" on Z; the pad then enters the key grid,
            // rebinds that row to K, leaves the grid and takes AZERTY again.
            string[][] steps =
            {
                new[] { "Pad A" },
                new[] { "Pad DPadDown", "Pad A" },
                new[] { "Pad DPadDown", "Pad DPadDown", "Pad DPadDown", "Pad DPadDown", "Pad A", "Pad DPadDown", "Pad A", "K" },
                new[] { "Pad B", "Pad DPadUp", "Pad DPadUp", "Pad DPadUp", "Pad DPadUp", "Pad A" },
            };
            try
            {
                GameRun.Start(() =>
                {
                    MenuScreen options = Options();
                    if (options == null)
                        return false;
                    string group = options.Controller.currentMenuGroup;
                    key = options.MenuSprites["keyInput0"].MustGetAnimator<KeymapInput>().keyMappingInfo.currentKey;
                    if (++updates == 120)
                        GameRun.Type("Pad RightShoulder", "Pad RightShoulder", "Pad RightShoulder");
                    bool ready = step == 0 ? group == "controls" : step == 1 ? group == "keyboardcontrols"
                        : step == 2 ? key == Keys.Z : step == 3 && key == Keys.K;
                    if (ready)
                        GameRun.Type(steps[step++]);
                    return step == 4 && ++after == 120;
                });
                Assert.Equal(4, step);
                Assert.Equal(Keys.Z, key);
            }
            finally
            {
                // The preset stays in the keyboard's remaps, which outlive the run.
                Owlboy.GameMovements.Input.RevertToDefaultKeyMaps();
            }
        }
    }
}
