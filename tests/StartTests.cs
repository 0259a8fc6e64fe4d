using System;
using System.IO;
using Microsoft.Xna.Framework;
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
        // Updated after the screen manager: once the title screen's menu is up, it takes its quit
        // choice on every update until the menu lets it through.
        class QuitFromTitle : GameComponent
        {
            public MenuScreen Title;
            int updates;

            public QuitFromTitle(Game game) : base(game) { }

            public override void Update(GameTime gameTime)
            {
                foreach (GameScreen screen in Game1.screenManager.GetScreens())
                    if (screen is MenuScreen menu && menu.fileName == "Menus/titleScreen" && menu.Controller is TitleScreenMenuController controller)
                    {
                        Title = menu;
                        controller.ExitGame(null);
                    }
                if (++updates > 20000)
                    Game.Exit();
            }
        }

        [Fact]
        public void StartShowsTheTitleScreenAndQuitsFromItsMenu()
        {
            // Options, config and saves go to a fresh user folder; the game reads its data from
            // its output folder, as Program.Main does.
            string home = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", home);
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", home);
            Environment.CurrentDirectory = Path.GetDirectoryName(new Uri(typeof(Game1).Assembly.CodeBase).LocalPath);
            new Options { FirstLanguagePromptCleared = true }.Save();

            GameInfo.CloudService = CloudService.Initialize();
            QuitFromTitle quit;
            using (var game = new Game1())
            {
                game.IsFixedTimeStep = false;
                quit = new QuitFromTitle(game);
                game.Components.Add(quit);
                game.Run();
            }
            GameInfo.CloudService.Shutdown();

            Assert.NotNull(quit.Title);
            Assert.True(quit.Title.MenuSprites.ContainsKey("Exit game"));
            Assert.True(Game1.screenManager.GameClosed);
        }
    }
}
