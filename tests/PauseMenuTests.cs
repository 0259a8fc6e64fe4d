using System;
using Owlboy;
using Owlboy.GameMovements.MenuMovements;
using Owlboy.ScreenManagement;
using Owlboy.Screens;
using Xunit;

namespace Tests
{
    public class PauseMenuTests
    {
        // Runs dreamScene2, types the pad's key a second into the level, then hands each menu screen
        // up to the check, with the number of updates it has been up, until the check is done.
        static void InALevel(string key, Func<MenuScreen, int, bool> done)
        {
            int inLevel = 0, updates = 0;
            GameRun.Start(() =>
            {
                bool finished = false;
                foreach (GameScreen screen in Game1.screenManager.GetScreens())
                {
                    if (screen is MainGameFrame && ++inLevel == 60)
                        GameRun.Type(key);
                    if (screen is MenuScreen menu)
                        finished |= done(menu, ++updates);
                }
                return finished;
            }, map: "dreamScene2");
            Assert.Empty(GameInfo.Log.FindAll(line => line.StartsWith("Crash")));
        }

        [Fact]
        public void InALevelThePauseScreenOpensAndItsReturnToTitleChoiceBringsTheTitleMenuBack()
        {
            bool paused = false, titleBack = false;
            int inQuitMenu = 0;
            // Start opens the pause screen on its quit menu. With no autosave and no cutscene,
            // "Load from earlier checkpoint" and "Skip cutscene" are hidden, so three steps down
            // from "Return to game" reach "Return to title screen".
            InALevel("Pad Start", (menu, updates) =>
            {
                paused |= menu.Controller is PauseScreenController;
                if (menu.fileName == "Menus\\quitMenu")
                    switch (++inQuitMenu)
                    {
                        case 60: case 70: case 80: GameRun.Type("Pad DPadDown"); break;
                        case 90: GameRun.Type("Pad A"); break;
                    }
                return titleBack |= paused && menu.fileName == "Menus/titleScreen";
            });

            Assert.True(paused);
            Assert.True(titleBack);
        }

        [Fact]
        public void TheItemMenuKeyOpensThePauseScreenOnItsItemTab()
        {
            PauseScreenController pause = null;
            bool quitMenuShown = false;
            InALevel("Pad Back", (menu, updates) =>
            {
                pause = pause ?? menu.Controller as PauseScreenController;
                quitMenuShown |= menu.fileName == "Menus\\quitMenu";
                return updates > 120;
            });

            Assert.Equal("pause", pause.currentMenuGroup);
            Assert.False(quitMenuShown);
        }
    }
}
