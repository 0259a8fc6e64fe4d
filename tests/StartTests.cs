using System;
using System.IO;
using Microsoft.Xna.Framework;
using Owlboy;
using Owlboy.GameMovements.MenuMovements;
using Owlboy.Localization;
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

        // Updated after the screen manager: ends the run after two seconds' updates in a level.
        class ExitInLevel : GameComponent
        {
            public MainGameFrame Level;
            int updates;

            public ExitInLevel(Game game) : base(game) { }

            public override void Update(GameTime gameTime)
            {
                foreach (GameScreen screen in Game1.screenManager.GetScreens())
                    if (screen is MainGameFrame frame)
                        Level = frame;
                if ((Level != null && ++updates > 120) || gameTime.TotalGameTime.TotalMinutes > 1)
                    Game.Exit();
            }
        }

        // Runs the start as Program.Main joins it, with a fresh user folder and the game's output
        // folder as the working directory.
        static void Start(Func<Game, GameComponent> watcher)
        {
            string current = Environment.CurrentDirectory;
            string home = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", home);
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", home);
            Environment.CurrentDirectory = Path.GetDirectoryName(new Uri(typeof(Game1).Assembly.CodeBase).LocalPath);
            new Options { FirstLanguagePromptCleared = true }.Save();

            GameInfo.CloudService = CloudService.Initialize();
            try
            {
                using (var game = new Game1())
                {
                    game.IsFixedTimeStep = false;
                    game.Components.Add(watcher(game));
                    game.Run();
                }
                GameInfo.CloudService.Shutdown();
            }
            finally
            {
                // The language the game set would keep the tool's character sets empty.
                Environment.CurrentDirectory = current;
                Localizer.Lang = null;
            }
        }

        [Fact]
        public void StartShowsTheTitleScreenAndQuitsFromItsMenu()
        {
            QuitFromTitle quit = null;
            Start(game => quit = new QuitFromTitle(game));

            Assert.NotNull(quit.Title);
            Assert.True(quit.Title.MenuSprites.ContainsKey("Exit game"));
            Assert.True(Game1.screenManager.GameClosed);
        }

        [Fact]
        public void StartWithAMapArgumentStartsInThatMap()
        {
            ExitInLevel exit = null;
            GameInfo.CommandLineMap = "dreamScene2";
            try
            {
                Start(game => exit = new ExitInLevel(game));
            }
            finally
            {
                GameInfo.CommandLineMap = null;
            }

            Assert.NotNull(exit.Level);
            Assert.Equal("dreamScene2", GameInfo.levelName);
            Assert.Empty(GameInfo.Log.FindAll(line => line.StartsWith("Crash")));
        }
    }
}
