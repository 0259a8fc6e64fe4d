using System;
using System.Collections.Concurrent;
using System.IO;
using Microsoft.Xna.Framework;
using Owlboy;
using Owlboy.Localization;
using Owlboy.ScreenManagement;

namespace Tests
{
    // Runs the game as Program.Main joins it, with a fresh user folder and the game's output folder
    // as the working directory, until a check made after each update of the screens says it is done
    // (or a minute has passed). Type puts lines on the standard input that the keyboard reads.
    static class GameRun
    {
        static readonly BlockingCollection<string> lines = new BlockingCollection<string>();

        class Lines : TextReader
        {
            public override string ReadLine() { return lines.Take(); }
        }

        static GameRun() { Console.SetIn(new Lines()); }

        public static void Type(params string[] keys)
        {
            foreach (string key in keys)
                lines.Add(key);
        }

        // Updated after the screen manager.
        class AfterScreens : GameComponent
        {
            public Func<bool> Done;

            public AfterScreens(Game game) : base(game) { }

            public override void Update(GameTime gameTime)
            {
                if (Done() || gameTime.TotalGameTime.TotalMinutes > 1)
                    Game.Exit();
            }
        }

        static string home;

        // Again: in the user folder of the last start, as that user's next start. Map: the map
        // that the start goes into, as the command line's map argument.
        public static void Start(Func<bool> done, bool again = false, string map = null)
        {
            string current = Environment.CurrentDirectory;
            if (!again)
                home = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", home);
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", home);
            Environment.CurrentDirectory = Path.GetDirectoryName(new Uri(typeof(Game1).Assembly.CodeBase).LocalPath);
            new Options { FirstLanguagePromptCleared = true }.Save();
            // xunit runs a shadow copy of the game's assembly, without the content/scripts folder
            // that the build puts beside the exe and that LuaContext reads on each level load.
            Directory.CreateDirectory(Path.Combine(Path.GetDirectoryName(typeof(Game1).Assembly.Location), "content", "scripts"));

            GameInfo.CommandLineMap = map;
            GameInfo.CloudService = CloudService.Initialize();
            try
            {
                using (var game = new Game1())
                {
                    game.IsFixedTimeStep = false;
                    game.Components.Add(new AfterScreens(game) { Done = done });
                    game.Run();
                }
                GameInfo.CloudService.Shutdown();
            }
            finally
            {
                // The language the game set would keep the tool's character sets empty.
                Environment.CurrentDirectory = current;
                Localizer.Lang = null;
                GameInfo.CommandLineMap = null;
            }
        }
    }
}
