using System;
using System.IO;
using System.Linq;
using Owlboy;
using Owlboy.GameMovements.MenuMovements;
using Owlboy.SavedGames;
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

        // Slot 1 holds a save with coins in two areas. The title's Continue (Pad A) opens the load
        // screen, where Pad DPadDown and Pad A continue slot 1; in the level Pad Back pauses on the
        // item tab and Pad LeftShoulder goes to the coin tab, which must list both areas with their
        // counts and totals, and the pause screen the save's money.
        [Fact]
        public void TheCoinTabListsTheAreasOfASaveWithCoins()
        {
            MenuScreen coins = null, pause = null;
            int title = 0, load = 0, inLevel = 0, paused = 0;
            bool written = false;
            try
            {
                GameRun.Start(() =>
                {
                    if (!written)
                    {
                        written = true;
                        var save = new SaveGameStructure { saveSlot = 1, money = 187, mapfileName = "dreamScene2", mapCommonName = "dreamScene2", savedX = 700, savedY = 600 };
                        save.gameFlags["CoinsIn_Vellie"] = 120;
                        save.gameFlags["CoinsIn_mesosVillage"] = 67;
                        using (Stream file = File.Create(new SaveGameManager(null).GetSavePath(1)))
                            save.WriteSaveFile(file);
                    }
                    MenuScreen[] menus = Game1.screenManager.GetScreens().OfType<MenuScreen>().ToArray();
                    pause = menus.FirstOrDefault(menu => menu.Controller is PauseScreenController) ?? pause;
                    coins = menus.FirstOrDefault(menu => menu.fileName == "Menus\\coinScreen" && menu.ContentLoaded);
                    if (pause != null)
                    {
                        if (++paused == 60)
                            GameRun.Type("Pad LeftShoulder");
                        return coins != null && paused > 120;
                    }
                    if (Game1.screenManager.GetScreens().OfType<MainGameFrame>().Any())
                    {
                        if (++inLevel == 60)
                            GameRun.Type("Pad Back");
                    }
                    else if (menus.Any(menu => menu.fileName == "Menus/loadScreen"))
                    {
                        if (++load == 90)
                            GameRun.Type("Pad DPadDown");
                        else if (load == 100)
                            GameRun.Type("Pad A");
                    }
                    else if (menus.Any(menu => menu.fileName == "Menus/titleScreen"))
                    {
                        if (++title == 1)
                            GameRun.Type("Z");
                        else if (title == 120)
                            GameRun.Type("Pad A");
                    }
                    return false;
                });
            }
            finally
            {
                SaveGameManager.CurrentSlot = 0;
            }

            Assert.NotNull(coins);
            string rows = string.Join(" ", coins.MenuSprites["CoinOverview"].Layer
                .Select(sprite => sprite.TryGetAnimator<PaddedLabel>())
                .Where(label => label.HasValue && label.Value.self.Visible)
                .Select(label => label.Value.Text));
            Assert.Contains("Vellie 120 / 300", rows);
            Assert.Contains("Mesos 67 / 100", rows);
            Assert.DoesNotContain("No coins found", rows);
            Assert.Equal("187", pause.MenuSprites["MoneyText"].MustGetAnimator<BitmapFontLabel>().Text);
            Assert.Empty(GameInfo.Log.FindAll(line => line.StartsWith("Crash")));
        }

        // In one pause: options tab, coin tab, options tab again (Pad LeftShoulder, LeftShoulder,
        // RightShoulder, LeftShoulder), then the system tab (LeftShoulder) and its "Return to
        // title screen" (Pad DPadDown four times from the tab bar, Pad A). The options screen,
        // removed when it pans away, must come back loaded, and the title must be reached.
        [Fact]
        public void OptionsOpenedTwiceInOnePauseWorkAndReturnToTitleThenReachesTheTitle()
        {
            int inPause = 0, optionsShown = 0;
            bool optionsUp = false, titleBack = false;
            InALevel("Pad Back", (menu, updates) =>
            {
                if (menu.Controller is PauseScreenController)
                {
                    switch (++inPause)
                    {
                        case 60: case 120: case 240: case 300: GameRun.Type("Pad LeftShoulder"); break;
                        case 180: GameRun.Type("Pad RightShoulder"); break;
                        case 360: case 370: case 380: case 390: GameRun.Type("Pad DPadDown"); break;
                        case 400: GameRun.Type("Pad A"); break;
                    }
                    bool up = Game1.screenManager.GetScreens().OfType<MenuScreen>().Any(screen => screen.fileName == "Menus\\optionScreen" && screen.ContentLoaded);
                    if (up && !optionsUp)
                        optionsShown++;
                    optionsUp = up;
                }
                return titleBack |= menu.fileName == "Menus/titleScreen";
            });

            Assert.Equal(2, optionsShown);
            Assert.True(titleBack);
        }
    }
}
