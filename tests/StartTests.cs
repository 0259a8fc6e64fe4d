using System;
using Owlboy;
using Owlboy.GameMovements.MenuMovements;
using Owlboy.ScreenManagement;
using Owlboy.Screens;
using Xunit;

// The game reads its data relative to the working directory, which other tests change for a while.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    public class StartTests
    {
        [Fact]
        public void StartShowsTheTitleScreenAndQuitsFromItsMenu()
        {
            MenuScreen title = null;
            // Once the title screen's menu is up, it takes its quit choice on every update until
            // the menu lets it through.
            GameRun.Start(() =>
            {
                foreach (GameScreen screen in Game1.screenManager.GetScreens())
                    if (screen is MenuScreen menu && menu.fileName == "Menus/titleScreen" && menu.Controller is TitleScreenMenuController controller)
                    {
                        title = menu;
                        controller.ExitGame(null);
                    }
                return false;
            });

            Assert.NotNull(title);
            Assert.True(title.MenuSprites.ContainsKey("Exit game"));
            Assert.True(Game1.screenManager.GameClosed);
        }

        [Fact]
        public void StartWithAMapArgumentStartsInThatMap()
        {
            MainGameFrame level = null;
            int updates = 0;
            // Ends the run after two seconds' updates in a level.
            GameRun.Start(() =>
            {
                foreach (GameScreen screen in Game1.screenManager.GetScreens())
                    if (screen is MainGameFrame frame)
                        level = frame;
                return level != null && ++updates > 120;
            }, map: "dreamScene2");

            Assert.NotNull(level);
            Assert.Equal("dreamScene2", GameInfo.levelName);
            Assert.Empty(GameInfo.Log.FindAll(line => line.StartsWith("Crash")));
        }
    }
}
