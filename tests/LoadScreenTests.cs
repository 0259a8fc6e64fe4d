using System.IO;
using System.Linq;
using Owlboy;
using Owlboy.SavedGames;
using Owlboy.ScreenManagement;
using Owlboy.Screens;
using Xunit;

namespace Tests
{
    public class LoadScreenTests
    {
        static MenuScreen Menu(string fileName)
        {
            return Game1.screenManager.GetScreens().OfType<MenuScreen>().FirstOrDefault(menu => menu.fileName == fileName);
        }

        static bool Loading()
        {
            return Game1.screenManager.GetScreens().OfType<LoadingScreen>().Any();
        }

        // Drives the title menu with keys as a player does: Z skips the intro, Pad A takes "Start
        // new game" (or "Continue"); on the load screen Pad DPadDown goes from Back to the first
        // slot and Pad A starts a new game there. backFirst goes back once (Pad B) before that.
        // Counts the updates the load screen was up; the run ends a second into a level.
        static MainGameFrame StartFromTheTitle(bool backFirst = false)
        {
            MainGameFrame level = null;
            int title = 0, load = 0, inLevel = 0;
            bool wentBack = false;
            GameRun.Start(() =>
            {
                level = Game1.screenManager.GetScreens().OfType<MainGameFrame>().FirstOrDefault() ?? level;
                if (level != null)
                    return ++inLevel > 60;
                if (Loading() || Menu("Menus/titleScreen") == null)
                    return false;
                if (Menu("Menus/loadScreen") == null)
                {
                    load = 0;
                    if (++title == 1)
                        GameRun.Type("Z");
                    else if (title == 120)
                        GameRun.Type("Pad A");
                    return false;
                }
                title = 0;
                if (++load == 90 && backFirst && !wentBack)
                {
                    wentBack = true;
                    GameRun.Type("Pad B");
                }
                else if (load == 90)
                    GameRun.Type("Pad DPadDown");
                else if (load == 100)
                    GameRun.Type("Pad A");
                return false;
            });
            return level;
        }

        [Fact]
        public void StartNewGameInAnEmptySlotStartsTheGameInThatSlot()
        {
            try
            {
                MainGameFrame level = StartFromTheTitle();

                Assert.NotNull(level);
                Assert.Equal("dreamScene2", GameInfo.levelName);
                Assert.Equal(1, SaveGameManager.CurrentSlot);
                Assert.Empty(GameInfo.Log.FindAll(line => line.StartsWith("Crash")));
            }
            finally
            {
                SaveGameManager.CurrentSlot = 0;
            }
        }

        // The title keeps one load screen; Back removes it from the screen manager, and it must run
        // again when the title adds it back.
        [Fact]
        public void AfterBackTheLoadScreenOpensAgainAndStartsAGame()
        {
            try
            {
                Assert.NotNull(StartFromTheTitle(backFirst: true));
                Assert.Equal(1, SaveGameManager.CurrentSlot);
            }
            finally
            {
                SaveGameManager.CurrentSlot = 0;
            }
        }

        // Slot 2 holds a file that is no save; its autosave folder holds two, the newest (highest
        // order) in OwlboyLibrary. The load failure dialog that the load screen raises takes "Load
        // autosave" twice (the first press warns), and the newest autosave's level must then run,
        // whatever order the folder lists its files in, with no loading screen left over it.
        [Fact]
        public void LoadAutosaveInTheLoadFailureDialogRunsTheNewestAutosavesLevel()
        {
            MainGameFrame level = null;
            int title = 0, dialog = 0, inLevel = 0;
            bool written = false, seen = false;
            try
            {
                GameRun.Start(() =>
                {
                    if (!written)
                    {
                        written = true;
                        var manager = new SaveGameManager(null);
                        File.WriteAllText(manager.GetSavePath(2), "not a save");
                        foreach (var (name, map) in new[] { ("5_keeperDesk", "OwlboyLibrary"), ("3_lampRoom", "dreamScene2") })
                            using (Stream file = File.Create(Path.Combine(manager.GetAutosaveFolder(2), name + SaveGameManager.SaveExtension)))
                                new SaveGameStructure { mapfileName = map, mapCommonName = map, savedX = 700, savedY = 600 }.WriteSaveFile(file);
                    }
                    level = Game1.screenManager.GetScreens().OfType<MainGameFrame>().FirstOrDefault() ?? level;
                    if (level != null)
                        return ++inLevel > 120;
                    if (Menu("Menus/loadFailureDialog") != null)
                    {
                        seen = true;
                        if (++dialog == 30)
                            GameRun.Type("Pad DPadDown", "Pad A");
                        else if (dialog == 40)
                            GameRun.Type("Pad A");
                    }
                    else if (!Loading() && Menu("Menus/loadScreen") == null && Menu("Menus/titleScreen") != null)
                    {
                        if (++title == 1)
                            GameRun.Type("Z");
                        else if (title == 120)
                            GameRun.Type("Pad A");
                    }
                    return false;
                });

                Assert.True(seen);
                Assert.NotNull(level);
                Assert.False(Loading());
                Assert.Equal(ScreenState.Active, level.ScreenState);
                Assert.Equal("OwlboyLibrary", GameInfo.levelName);
                Assert.Equal(2, SaveGameManager.CurrentSlot);
            }
            finally
            {
                SaveGameManager.CurrentSlot = 0;
            }
        }

        // The texture pack's error dialog is asked for while the start's loading screen is up (as
        // ContentLoader asks for it); it must show once that screen has gone, close on Pad A, and
        // let the start go on to the title.
        [Fact]
        public void ConfirmDialogAskedForWhileLoadingShowsAndTheStartGoesOn()
        {
            bool asked = false, shown = false, closed = false;
            GameRun.Start(() =>
            {
                if (!asked)
                {
                    Assert.True(Loading());
                    asked = true;
                    GameInfo.ScreenManager.CreateConfirmDialog("Unknown load error", "Got an unknown error while loading\ntextures.\nThis is a bug.");
                }
                MenuScreen confirm = Menu("Menus/confirmMenu");
                if (confirm != null && !shown && confirm.ScreenState == ScreenState.Active)
                {
                    shown = true;
                    GameRun.Type("Pad A");
                }
                closed |= shown && confirm == null;
                return closed && Menu("Menus/titleScreen") != null;
            });

            Assert.True(shown);
            Assert.True(closed);
            Assert.NotNull(Menu("Menus/titleScreen"));
        }
    }
}
