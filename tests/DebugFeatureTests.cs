using System;
using System.Collections;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using Owlboy;
using Owlboy.GameMovements.MenuMovements;
using Owlboy.SavedGames;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;
using Owlboy.Screens;
using Xunit;

namespace Tests
{
    // The debug features that options.ini and the C+H+E chord open, driven by keys on standard input.
    public class DebugFeatureTests
    {
        static T Screen<T>() where T : GameScreen => Game1.screenManager.GetScreens().OfType<T>().FirstOrDefault();

        static bool Menu(Func<MenuScreen, bool> which) => Game1.screenManager.GetScreens().OfType<MenuScreen>().Any(which);

        static Level RunningLevel() => Screen<MainGameFrame>()?.Sprites?.level;

        // The game's output folder, where it reads Data/.
        static string Output(params string[] path) => Path.Combine(new[] { Path.GetDirectoryName(new Uri(typeof(Game1).Assembly.CodeBase).LocalPath) }.Concat(path).ToArray());

        static int Crashes() => GameInfo.Log.Count(line => line.StartsWith("Crash"));

        // Runs dreamScene2 with the given options; step gets the level and its updates counted from
        // the first one the hero is in, and says when the run is done.
        static void InLevel(Action<Options> options, Func<Level, int, bool> step)
        {
            int updates = 0, crashes = Crashes();
            GameRun.Start(() =>
            {
                options(GameInfo.Options);
                Level level = RunningLevel();
                return level?.hero != null && step(level, ++updates);
            }, map: "dreamScene2");
            Assert.Equal(crashes, Crashes());
        }

        [Fact]
        public void OverlayFindsTheHeroAndClosesTwiceWhileTheLevelRuns()
        {
            FieldInfo widgets = typeof(DebugScreen).GetField("widgets", BindingFlags.NonPublic | BindingFlags.Instance);
            int found = 0, wait = 0;
            uint ticks = 0;
            // Each round types the quote key, "hero" into the overlay's search box and Enter; the
            // hero's panel beside the menu shows it was found, and the quote key closes the overlay.
            InLevel(options => options.EnableDebugging = true, (level, updates) =>
            {
                DebugScreen overlay = Screen<DebugScreen>();
                if (updates == 60)
                    GameRun.Type("C+H+E", "OemQuotes", "H", "E", "R", "O", "Enter");
                else if (overlay != null && ((IList)widgets.GetValue(overlay)).Count == 2 && found == wait)
                {
                    found++;
                    GameRun.Type("OemQuotes");
                }
                else if (overlay == null && found > wait)
                {
                    wait = found;
                    ticks = level.ticks;
                    if (found < 2)
                        GameRun.Type("OemQuotes", "H", "E", "R", "O", "Enter");
                }
                return found == 2 && overlay == null && level.ticks > ticks + 60;
            });
            Assert.Equal(2, found);
        }

        [Fact]
        public void AnArrowKeyTypedIntoTheSearchBoxAddsNoText()
        {
            FieldInfo widgets = typeof(DebugScreen).GetField("widgets", BindingFlags.NonPublic | BindingFlags.Instance);
            bool found = false;
            // Right between the letters adds nothing, so the search is still for "hero".
            InLevel(options => options.EnableDebugging = true, (level, updates) =>
            {
                DebugScreen overlay = Screen<DebugScreen>();
                if (updates == 60)
                    GameRun.Type("C+H+E", "OemQuotes", "H", "E", "Right", "R", "O", "Enter");
                found |= overlay != null && ((IList)widgets.GetValue(overlay)).Count == 2;
                return found || updates > 300;
            });
            Assert.True(found);
        }

        [Fact]
        public void CheatKeysHealHurtTheHeroAndRoamTheCamera()
        {
            bool healed = false, roamed = false, roamEnded = false, hurt = false;
            // F4 adds 9999 health, which fills it; Delete takes 1000; Ctrl roams the camera while held.
            InLevel(options => options.EnableDebugging = true, (level, updates) =>
            {
                SaveGameStructure player = level.CurrentPlayerInfo;
                if (updates == 120)
                {
                    player.currentHealth = 10;
                    GameRun.Type("C+H+E", "F4", "LeftControl", "Delete");
                }
                healed |= updates > 120 && player.currentHealth == player.MaxHealth;
                roamEnded |= roamed && !level.sprites.CameraRoaming;
                roamed |= level.sprites.CameraRoaming;
                hurt |= healed && player.currentHealth == player.MaxHealth - 1000;
                return hurt || updates > 300;
            });
            Assert.True(healed);
            Assert.True(roamed && roamEnded);
            Assert.True(hurt);
        }

        // From the title screen: Z skips the intro; then the chord and the given lines, one every
        // half second. Done when a level runs; gives the title screen.
        static MenuScreen FromTitle(params string[] lines)
        {
            int updates = 0;
            MenuScreen title = null;
            GameRun.Start(() =>
            {
                MenuScreen shown = Game1.screenManager.GetScreens().OfType<MenuScreen>().FirstOrDefault(menu => menu.Controller is TitleScreenMenuController);
                if (shown != null)
                {
                    title = shown;
                    int line = (++updates - 240) / 30 - 1;
                    if (updates == 60)
                        GameRun.Type("Z");
                    else if (updates == 240)
                        GameRun.Type("C+H+E");
                    else if (updates > 240 && (updates - 240) % 30 == 0 && line < lines.Length)
                        GameRun.Type(lines[line]);
                }
                return RunningLevel()?.hero != null;
            });
            Assert.Equal("dreamScene2", GameInfo.levelName);
            return title;
        }

        [Fact]
        public void HiddenRowLoadsThePremadeSave()
        {
            // Down to "Load premade save", then to the save below "Back to main menu", listed by
            // number and map.
            MenuScreen title = FromTitle("Pad DPadDown", "Pad DPadDown", "Pad DPadDown", "Pad DPadDown", "Pad A", "Pad DPadDown", "Pad A");
            Assert.Contains(title.Layers.Values.SelectMany(layer => layer.Cast<Sprite>()), sprite => sprite.spriteID == "1 : dreamScene2");
        }

        [Fact]
        public void MapListShowsTheShippedMapAndStartsIt()
        {
            FromTitle("Tab", "Pad Start");
        }

        [Fact]
        public void SoundMixerListsTheSoundsPlayedAndSavesAChangedVolumeOnClosing()
        {
            string config = Output("Data", "SoundFNA", "soundConfig.ini"), shipped = File.ReadAllText(config), saved = null;
            bool listed = false;
            try
            {
                // Once the rows have settled, the first slider lies under window pixel (760, 532); a
                // click there sets its volume.
                InLevel(options => options.aaa_SoundMixerEnabled = true, (level, updates) =>
                {
                    if (updates == 60)
                        GameRun.Type("LeftShift");
                    if (updates == 180)
                        GameRun.Type("Mouse 760 532 Left", "LeftShift");
                    listed |= Menu(menu => menu.fileName == "Menus//audioScreen") && AudioManager.Mixer.GetRecentSounds().Any(sound => sound.soundName == "sndOtusLand");
                    saved = File.ReadAllText(config);
                    return saved != shipped || updates > 300;
                });
            }
            finally
            {
                File.WriteAllText(config, shipped);
            }
            Assert.True(listed);
            Assert.Contains("HeroLand-sndOtusLand=-13\n", saved);
        }

        // Crashes the level it is added to.
        class Crash : SpriteAnimator
        {
            public Crash(Level level) : base(level, level.hero) { }

            public override void Update(Sprite parent) { throw new InvalidOperationException("crash"); }
        }

        [Fact]
        public void F10OnTheErrorScreenOpensTheHelpFile()
        {
            // xdg-open hands the file to the browser that BROWSER names: here one that copies it.
            string folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName;
            string browser = Path.Combine(folder, "browser"), opened = Path.Combine(folder, "opened"), saved = Environment.GetEnvironmentVariable("BROWSER");
            File.WriteAllText(browser, "#!/bin/sh\ncp \"$1\" " + opened + "\n");
            Process.Start("chmod", "+x " + browser).WaitForExit();
            Environment.SetEnvironmentVariable("BROWSER", browser);
            int log = GameInfo.Log.Count, updates = 0;
            try
            {
                // A crash in the level shows the error screen, where F10 opens the help file.
                GameRun.Start(() =>
                {
                    Level level = RunningLevel();
                    if (level?.hero != null && Screen<DebugScreen>() == null)
                        level.hero.AddAnimator(new Crash(level));
                    if (Screen<DebugScreen>()?.IsErrorScreen == true && ++updates == 30)
                        GameRun.Type("F10");
                    return File.Exists(opened) || updates > 600;
                }, map: "dreamScene2");
            }
            finally
            {
                // The crash made here stays out of the log that other tests read.
                GameInfo.Log.RemoveRange(log, GameInfo.Log.Count - log);
                Environment.SetEnvironmentVariable("BROWSER", saved);
            }
            System.Threading.Thread.Sleep(500);
            Assert.Equal(File.ReadAllText(Output("Data", "Help", "troubleshooting.html")), File.ReadAllText(opened));
        }

        [Fact]
        public void YOnTheErrorScreenWithoutACheckpointKeepsTheScreen()
        {
            int log = GameInfo.Log.Count, updates = 0;
            SaveGameStructure checkpoint = GameInfo.LastCheckPointSave;
            try
            {
                // Without a checkpoint the error screen shows no checkpoint button, and Y has
                // nothing to load.
                GameRun.Start(() =>
                {
                    Level level = RunningLevel();
                    if (level?.hero != null && Screen<DebugScreen>() == null && updates == 0)
                        level.hero.AddAnimator(new Crash(level));
                    if (Screen<DebugScreen>()?.IsErrorScreen == true && ++updates == 30)
                    {
                        GameInfo.LastCheckPointSave = null;
                        GameRun.Type("Pad Y");
                    }
                    return updates > 90 || updates > 30 && Screen<DebugScreen>() == null;
                }, map: "dreamScene2");
            }
            finally
            {
                GameInfo.Log.RemoveRange(log, GameInfo.Log.Count - log);
                GameInfo.LastCheckPointSave = checkpoint;
            }
            Assert.True(updates > 90, "the error screen closed after Y");
        }

        [Fact]
        public void EventDialogKeepsAChosenEventInItsRecentList()
        {
            string folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName(), "Content", "Events")).Parent.Parent.FullName;
            File.WriteAllText(Path.Combine(folder, "Content", "Events", "npc_egg.lvl"), "");
            // The first dialog takes an event name and OK, the second shows its recent list.
            File.WriteAllText(Path.Combine(folder, "open.cs"), @"
using System.Windows.Forms;
using Owlboy.Dialogs.EventsEditor;
string events = System.IO.Path.GetFullPath(""Content/Events"") + ""/"";
var first = new OpenEventDialog(events);
first.Shown += (s, e) => { first.Controls[""autoCompleteBox""].Text = ""npc_egg.lvl""; ((Button)first.Controls[""okBtn""]).PerformClick(); };
first.ShowDialog();
var second = new OpenEventDialog(events);
second.Shown += (s, e) => { print(""recent: "" + string.Join("","", ((ListBox)second.Controls[""recentFilesLst""]).Items.Cast<string>())); second.Close(); };
second.ShowDialog();
");
            var start = new ProcessStartInfo("xvfb-run", "-a csharp -r:" + Output("Owlboy.exe") + " -r:System.Windows.Forms open.cs")
            {
                WorkingDirectory = folder,
                UseShellExecute = false,
                RedirectStandardOutput = true
            };
            string output;
            using (Process dialogs = Process.Start(start))
            {
                output = dialogs.StandardOutput.ReadToEnd();
                dialogs.WaitForExit();
            }
            Assert.Contains("recent: npc_egg.lvl", output);
            Assert.Equal(new[] { "npc_egg.lvl" }, File.ReadAllLines(Path.Combine(folder, "Content", "recentEvents.txt")));
        }
    }
}
