/*
 * Tests single pieces of the game (event and texture packs, options, localizer, map parser, title
 * menu input, collisions, scripts, sprite names) against files each test writes itself. Every test
 * gets its own random temp folder, which the constructor makes both the XDG config and data home
 * and the working directory, so files written under it are what the game reads as Data/, options
 * and saves. The environment variables, working directory, options, localizer and font manager are
 * saved when the instance is built and put back in Dispose. Several tests reach non-public
 * constructors, methods and fields through reflection, and two drive a full run through
 * GameRun.Start.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using K4os.Compression.LZ4;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Owlboy;
using Owlboy.GameMovements;
using Owlboy.GameMovements.MenuMovements;
using Owlboy.Localization;
using Owlboy.ScreenManagement;
using Owlboy.Screens;
using Xunit;
using static GamedevUtility.Utility;

namespace Tests
{
    // The game reads Data/ under the working directory, options and saves under the XDG folders:
    // each test gets a fresh folder for them, and they and the game's statics are put back after it.
    public class RuleTests : IDisposable
    {
        /// <summary>
        /// Created when the field is initialized, so each instance, and xUnit makes one per test,
        /// starts with an empty folder of its own.
        /// </summary>
        readonly string folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName;
        readonly string[] homes = { "XDG_CONFIG_HOME", "XDG_DATA_HOME" }, savedHomes;
        /// <summary>
        /// Field initializers run before the constructor body, so this captures the working
        /// directory and statics as they were before the constructor changes them.
        /// </summary>
        readonly (string, Options, Localizer, FontManager) saved = (Environment.CurrentDirectory, GameInfo.Options, Localizer.Lang, TextureHandler.fontManager);

        public RuleTests()
        {
            // This has to read the variables before the loop below overwrites them, or Dispose
            // would restore the temp folder.
            savedHomes = homes.Select(Environment.GetEnvironmentVariable).ToArray();
            foreach (string home in homes)
                Environment.SetEnvironmentVariable(home, folder);
            (Environment.CurrentDirectory, TextureHandler.fontManager) = (folder, null);
        }

        public void Dispose()
        {
            // savedHomes is parallel to homes by index; a variable that was unset was saved as
            // null, and setting null removes it again.
            for (int i = 0; i < homes.Length; i++)
                Environment.SetEnvironmentVariable(homes[i], savedHomes[i]);
            (Environment.CurrentDirectory, GameInfo.Options, Localizer.Lang, TextureHandler.fontManager) = saved;
        }

        // Core: the event pack ScreenManager loads, the options and the localizer Game1 starts with,
        // the box of a backdrop tile and the Move of a vector.

        [Fact]
        public void EventPackReadsEventsByNameAndRefusesABodyThatDoesNotMatchItsChecksum()
        {
            // Builds a one-entry event pack by hand: an LZ4-pickled text body, a binary header
            // describing it, and a checksum file.
            string events = Directory.CreateDirectory(Path.Combine(folder, "Data", "Events")).FullName;
            byte[] body = LZ4Pickler.Pickle(Encoding.UTF8.GetBytes(">> speech\notus\nHello.")), header;
            using (var stream = new MemoryStream())
            using (var writer = new BinaryWriter(stream))
            {
                writer.Write(0); writer.Write(body.Length); writer.Write(1);
                // The 7 is the byte length of "npc_egg", written ahead of the name because
                // Write(byte[]) writes raw bytes with no length prefix of its own.
                writer.Write(7); writer.Write(Encoding.UTF8.GetBytes("npc_egg")); writer.Write(body.Length); writer.Write(0);
                header = stream.ToArray();
            }
            File.WriteAllBytes(Path.Combine(events, "Pack-header.pak"), header);
            File.WriteAllBytes(Path.Combine(events, "Pack-body.pak"), body);
            // One lowercase hex MD5 per line, header first and body second, 32 characters each.
            File.WriteAllLines(Path.Combine(events, "md5-checksums.txt"), new[] { header, body }.Select(b => string.Concat(MD5.Create().ComputeHash(b).Select(x => x.ToString("x2")))));

            // The stored name is lowercase and the two lookups use upper case and either path
            // separator, so both forms must resolve to the same entry.
            Assert.Equal(new[] { ">> speech", "otus", "Hello." }, new EventPack().LoadEvent("Data\\Events\\NPC_egg"));
            Assert.Equal(new[] { ">> speech", "otus", "Hello." }, new EventPack().LoadEvent("Data/Events/NPC_egg"));

            // Flipping the low bit of the body's last byte changes its MD5 but leaves the
            // header's, so the constructor's body check is what must throw.
            body[body.Length - 1] ^= 1;
            File.WriteAllBytes(Path.Combine(events, "Pack-body.pak"), body);
            Assert.StartsWith("The event file seems to be corrupt.", Assert.Throws<Exception>(() => new EventPack()).Message);
        }

        [Fact]
        public void OptionsFromACorruptFileAreAllTheDefaults()
        {
            new Options { FirstLanguagePromptCleared = true, ShowHUD = false, Locale = "fr" }.Save();
            string file = Path.Combine(folder, "Owlboy", "options.ini");
            // A volume that is not a number must make the whole file fall back: the expected
            // values are the defaults, not the true, false and "fr" saved above.
            File.WriteAllText(file, File.ReadAllText(file).Replace("MasterVolume=1", "MasterVolume=loud"));

            var corrupt = new Options();
            Assert.Equal((false, true, "en"), (corrupt.FirstLanguagePromptCleared, corrupt.ShowHUD, corrupt.Locale));
        }

        [Fact]
        public void OptionsWithARemappedKeyAreReadBackWhole()
        {
            new Options { FirstLanguagePromptCleared = true, Locale = "fr" }.Save();
            string file = Path.Combine(folder, "Owlboy", "options.ini");
            // The non-empty remap value is written straight into the file; the test expects the
            // fields beside it to still be read.
            File.WriteAllText(file, File.ReadAllText(file).Replace("remapInfo=", "remapInfo=87;38"));

            var read = GameInfo.Options = new Options();
            // Reading the options applies the remap to the keyboard, and those remaps outlive the
            // test, so they are reverted here.
            Owlboy.GameMovements.Input.RevertToDefaultKeyMaps();
            Assert.Equal((true, "fr"), (read.FirstLanguagePromptCleared, read.Locale));
        }

        [Fact]
        public void LocalizerFallsBackToEnglishForAMissingTextAndRevertsToEnglishWhenTheCsvIsBroken()
        {
            string csv = Path.Combine(Directory.CreateDirectory(Path.Combine(folder, "Data", "Localizations")).FullName, "Translations.csv");
            // The first row is an extra line the reader must get past, the second names the
            // columns, and the third maps "Start" to "Jouer" in the fr column.
            File.WriteAllText(csv, ",0,A,B,C,D\nContext,ID,Original,fr,Context,Line\nx,1,Start,Jouer,default.ini,0\n");
            // A fresh Options is needed because the broken case below writes its fallback locale
            // into GameInfo.Options.
            GameInfo.Options = new Options();

            var french = Localizer.Lang = new Localizer("fr");
            // "Quit" has no row, so its key text comes back untranslated.
            Assert.Equal(("Jouer", "Quit"), (french.GetString("Start"), french.GetString("Quit")));

            // A row with three fields where the others have six makes the CSV broken, so the next
            // localizer reverts both its language and the options' locale to "en".
            File.AppendAllText(csv, "x,2,Broken\n");
            var reverted = Localizer.Lang = new Localizer("fr");
            Assert.Equal(("en", "en", "Start"), (reverted.Language, GameInfo.Options.Locale, reverted.GetString("Start")));
        }

        [Fact]
        public void AFlippedRotatedBackdropTileGivesTheSameBoundingBoxEveryTime()
        {
            var tile = new BackdropTile { destRect = new Rectangle(0, 0, 32, 16), angle = MathHelper.PiOver2, effects = Microsoft.Xna.Framework.Graphics.SpriteEffects.FlipHorizontally };
            Rectangle first = tile.GetRealBackdropBoundingBox();
            // A second call must give the same box, so the computation may not depend on anything
            // the first call leaves behind.
            Assert.Equal(first, tile.GetRealBackdropBoundingBox());
        }

        [Fact]
        public void MovingAVectorByALengthAtAngleZeroShiftsItAlongX()
        {
            var position = new Vector2(1, 2);
            // A length of 3 at angle 0 adds (3, 0): (1, 2) becomes (4, 2).
            position.Move(3, 0);
            Assert.Equal(new Vector2(4, 2), position);
        }

        // Screens: the title map, which MenuScreen builds the title menu from.

        [Fact]
        public void TitleMapGivesEachSpriteItsMovementAndArgumentsAndAMapMissingAValueGivesNothing()
        {
            // Read from the test binaries' folder, not Data/ under the working directory, which
            // the constructor pointed at the empty temp folder.
            string title = File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Data", "Maps", "Menus", "titleScreen.ini"));
            Func<string, LevelData> parse = map => SaveGameParser.ParseMapFile(new MemoryStream(Encoding.UTF8.GetBytes(map)));
            SpriteData exit = parse(title).Sprites.Single(sprite => sprite.SprID == "Exit game");
            Assert.Equal(new[] { "TitleScreenBubble" }, exit.MovementNames);
            Assert.Equal(new[] { new[] { "index:3", "group:titlescreen", "onclick:ExitGame" } }, exit.MovementArgsList);

            // Blanking one sprite's class makes the parser return null for the whole map rather
            // than a map with that sprite missing.
            Assert.Null(parse(title.Replace("sprClass=0", "sprClass=")));
        }

        // Menus: the title menu's selection, which README's quit moves with the pad.

        // Once the title menu has its selection, it takes fresh presses of Down (the first under
        // mouse control) and Up, in an Input made as UpdateCurrentInputs makes it.
        static bool PressOnTitle(List<string> selected)
        {
            var title = Game1.screenManager.GetScreens().OfType<MenuScreen>().FirstOrDefault(m => m.fileName == "Menus/titleScreen");
            // False keeps GameRun.Start updating until the title menu exists and has a selection.
            if (!(title?.Controller is TitleScreenMenuController menu && menu.SelectedSprite.HasValue))
                return false;
            selected.Add(menu.SelectedSprite.Value.spriteID);
            GameButtons down = new GameButtons { dpadDown = ButtonState.Pressed }, up = new GameButtons { dpadUp = ButtonState.Pressed };
            foreach (var (p1, mouse) in new[] { (down, true), (down, false), (down, false), (down, false), (down, false), (up, false) })
            {
                // The non-public nine-argument constructor takes the mouse state, player one's
                // buttons, a second set of buttons left empty, and the mouse and stick positions,
                // copying the current mouse positions.
                Input.State = (Input)typeof(Input).GetConstructors(BindingFlags.NonPublic | BindingFlags.Instance).First(c => c.GetParameters().Length == 9)
                    .Invoke(new object[] { new MouseState(), p1, new GameButtons(), Input.mousePos, Vector2.Zero, Vector2.Zero, Input.adjustedMousePos, Vector2.Zero, Vector2.Zero });
                Input.mouseControl = mouse;
                // The menu is updated by hand once per built state, so each entry in the list
                // reflects exactly one press.
                menu.Update(menu.self);
                selected.Add(menu.SelectedSprite.Value.spriteID);
            }
            return true;
        }

        [Fact]
        public void DownAndUpMoveTheTitleSelectionOnlyWithoutMouseControlAndWrapAtTheEnds()
        {
            var selected = new List<string>();
            GameRun.Start(() => PressOnTitle(selected));

            Assert.Equal(new[] { "Start new game", "Start new game", "Options", "Languages", "Exit game", "Start new game", "Exit game" }, selected);
        }

        [Fact]
        public void LocalizerWithNoTranslationFileGivesTheEnglishText()
        {
            GameInfo.Options = new Options();
            var french = Localizer.Lang = new Localizer("fr");
            Assert.Equal(("fr", "Start"), (french.Language, french.GetString("Start")));
        }

        [Fact]
        public void ARebuiltTexturePackReadsEachImageAndNamesItWithoutTheTextureFolder()
        {
            string textures = Directory.CreateDirectory(Path.Combine(folder, "Data", "Textures")).FullName;
            using (var image = new SixLabors.ImageSharp.Image<SixLabors.ImageSharp.PixelFormats.Rgba32>(3, 2))
                SixLabors.ImageSharp.ImageExtensions.SaveAsPng(image, Path.Combine(textures, "dot.png"));
            // The build only runs with this flag on, and the finally turns it off even when Invoke
            // throws so later tests see the game's normal value.
            GameInfo.InContentProcessor = true;
            try
            {
                // The source path uses backslashes and a Data\Textures prefix; the pack written
                // into the temp folder must still name the image plainly "dot".
                typeof(TexturePack).GetMethod("InternalBuildTexturePack", BindingFlags.NonPublic | BindingFlags.Static)
                    .Invoke(null, new object[] { new[] { @"Data\Textures\dot.png" }, folder, "Pack-header.pak", "Pack-body.pak", "md5-checksums.txt" });
            }
            finally { GameInfo.InContentProcessor = false; }

            var pack = new TexturePack(null);
            // Keeps any existing dictionary and only supplies one when none is set before Load
            // runs.
            GameInfo.DebugStrings = GameInfo.DebugStrings ?? new System.Collections.Concurrent.ConcurrentDictionary<string, string>();
            pack.Load();
            Assert.Equal(("dot", 0), (pack.GetTextureName(0), pack.GetTextureNameIndex("dot")));
        }

        [Fact]
        public void ASpriteNameWithAnXInItsNameGivesItsSizeAndFrames()
        {
            // Both names, one with a folder prefix and one without, must yield 85 wide, 85 high
            // and 7 frames from both the strict and the forgiving parser.
            foreach (string name in new[] { @"Effects\explosionDust_85x85_strip7", "spr_box_85x85_strip7" })
            {
                SpriteInfo strict = name.AsSpriteInfo(), forgiving = name.TryAsSpriteInfo();
                Assert.Equal((85, 85, 7), (strict.Width.Value, strict.Height.Value, strict.Frames.Value));
                Assert.Equal((85, 85, 7), (forgiving.Width.Value, forgiving.Height.Value, forgiving.Frames.Value));
            }
        }

        // Movements: the button helper, the bottom fix and obstacle query of collisions, and the
        // scripted movement's instructions.

        [Fact]
        public void TheSweepObstacleQueryFindsAnObstacleThatHoldsOrCrossesTheArea()
        {
            var obstacle = new Sprite { ObstacleCollisionList = new[] { new Rectangle(0, 0, 200, 200) } };
            var handler = new Owlboy.ScreenManagement.SpriteClasses.SAPObstacleHandlerImpl(new List<Sprite> { obstacle });

            // The obstacle covers 0 to 200 on both axes: the first area lies inside it, the second
            // runs from y -10 to 290 across it, and the third starts at x 300, beyond it.
            Assert.Equal(new[] { 1, 1, 0 }, new[] { new Rectangle(50, 50, 20, 20), new Rectangle(50, -10, 20, 300), new Rectangle(300, 50, 20, 20) }
                .Select(area => handler.GetCollidableSprites(area).Count));
        }

        [Fact]
        public void AScriptRunsTheCreationHookOfEachInstructionItStarts()
        {
            // Builds the Level without running any constructor, so only the sprites field set
            // below is filled in.
            var level = (Level)System.Runtime.Serialization.FormatterServices.GetUninitializedObject(typeof(Level));
            level.sprites = new SpriteHandler(null);
            var script = new ScriptedMovement2(level, null, new string[0]);
            var context = new ScriptContext(script, false);
            ((List<ScriptInstruction>)typeof(ScriptedMovement2).GetField("instructions", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(script))
                .Add(new SetMoveSpeed(3) { Context = context });

            // The instruction goes straight into the private list, and one update must start it
            // and run its creation hook, which sets the context's speed to 3.
            script.Update(null);
            Assert.Equal(3, context.MoveSpeed);
        }

        [Fact]
        public void FixBottomLeavesASpriteThatIgnoresPlatformsInAFinePlatformTile()
        {
            // Every cell of the 16 by 16 collision map is solid, so only IgnorePlatforms can keep
            // the sprite from being moved.
            var tile = new Tile("platform", 0, 0, CollisionType.Platform, true, false) { collisionMap = new bool[16, 16] };
            for (int y = 0; y < 16; y++)
                for (int x = 0; x < 16; x++)
                    tile.collisionMap[y, x] = true;
            var gravity = new Owlboy.GameMovements.Movements.Gravity(new SpriteHandler(null), new Tile[2, 2] { { null, null }, { tile, null } })
                { detectorBottom = new Rectangle(0, 0, 8, 2), IgnorePlatforms = true };
            var sprite = new Sprite { Y = 21 };

            Owlboy.GameMovements.Movements.CollisionHandler.FixBottom(sprite, gravity);
            Assert.Equal(21, sprite.Y);
        }

        [Fact]
        public void ButtonPressedIsTrueForEachPressThatFollowsARelease()
        {
            // The same Pressed state gives true then false, so the result depends on the state
            // passed in the call before; a press after a release counts again.
            Assert.Equal(new[] { true, false, false, true },
                new[] { ButtonState.Pressed, ButtonState.Pressed, ButtonState.Released, ButtonState.Pressed }.Select(state => InputHandler.ButtonPressed(state)));
        }
    }
}
