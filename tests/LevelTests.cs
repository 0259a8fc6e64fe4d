using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.Xna.Framework.Input;
using Owlboy;
using Owlboy.GameMovements;
using Owlboy.GameMovements.Movements;
using Owlboy.GameMovements.NPCMovements;
using Owlboy.ScreenManagement;
using Owlboy.Screens;
using Xunit;

namespace Tests
{
    // Jobs in a level: each starts the game in a map of tests/Maps, whose sprites start the events
    // of tests/Events, or in the shipped dreamScene2.
    public class LevelTests
    {
        // Starts in the map; once the level is built, presses Space every half second (to close
        // speech bubbles; not without bubbles, as it flies the hero) until done says so for it or
        // the run logs a crash. Hands back the lines the run logged, which leave the shared log so
        // that no other test sees this run's crash.
        static List<string> RunMap(string map, Func<Level, bool> done, bool bubbles = true)
        {
            int updates = 0, logged = GameInfo.Log.Count;
            GameRun.Start(() =>
            {
                Level level = Game1.screenManager.GetScreens().OfType<MainGameFrame>().Any() ? MovementCreator.buildingLevel : null;
                if (bubbles && level != null && ++updates % 30 == 0)
                    GameRun.Type("Space");
                return GameInfo.Log.Skip(logged).Any(line => line.StartsWith("Crash")) || done(level);
            }, map: map);
            Assert.Equal(map, GameInfo.levelName);
            List<string> lines = GameInfo.Log.GetRange(logged, GameInfo.Log.Count - logged);
            GameInfo.Log.RemoveRange(logged, lines.Count);
            return lines;
        }

        static bool Crashed(List<string> log) => log.Any(line => line.StartsWith("Crash"));

        [Fact]
        public void AnEventStartedBySpriteRunsItsDialogueThenItsOtherLines()
        {
            var said = new HashSet<string>();
            List<string> log = RunMap("talkLevel", level =>
            {
                if (level == null) return false;
                foreach (SpeechBubbleSprite bubble in level.guiLayer.OfType<SpeechBubbleSprite>())
                    said.Add(bubble.storedText);
                return level.Flags["talkedToOtus"] == 1;
            });

            Assert.Contains("Hello, you.", said);
            Assert.Contains("The owls are waiting for you.", said);
            Assert.False(Crashed(log));
        }

        [Fact]
        public void AnEmotionChoiceWithAPauseThenALongPauseShowsItsText()
        {
            // A short pause and a long pause at one place of the text: each goes to its own table.
            var said = new HashSet<string>();
            List<string> log = RunMap("emoteLevel", level =>
            {
                if (level == null) return false;
                foreach (SpeechBubbleSprite bubble in level.guiLayer.OfType<SpeechBubbleSprite>())
                    said.Add(bubble.storedText);
                return said.Contains("Well, maybe.");
            });

            Assert.False(Crashed(log));
            Assert.Contains("Well, maybe.", said);
        }

        [Fact]
        public void ASaveEventAndACheckpointWriteTheSaveFiles()
        {
            List<string> log = RunMap("saveLevel", level => level != null && level.Flags["saveEventDone"] == 1);

            string saves = SaveGameManager.GetSaveFolder();
            Assert.Contains("file=saveLevel", File.ReadAllLines(Path.Combine(saves, "save0.sav")));
            Assert.True(File.Exists(Path.Combine(saves, "AutoSaves0", "1_firstCheckpoint.sav")));
            Assert.False(Crashed(log));
        }

        [Fact]
        public void ASpriteScriptRunsItsConstructorAndUpdateAndItsErrorShowsTheErrorScreen()
        {
            // The map's script moves the sprite up in its constructor and right on each update,
            // through a function of the map's scripts, and fails once it is past x 600.
            List<string> log = RunMap("luaLevel", level => Game1.screenManager.GetScreens().OfType<DebugScreen>().Any(screen => screen.IsErrorScreen));

            Assert.Contains(log, line => line.Contains("mover reached 602,604"));
        }

        [Fact]
        public void ASpawnerWhoseWatchedSpritesAreGoneSpawnsItsCountOnce()
        {
            // The spawner watches no sprite, so they are all gone from the start; it spawns its
            // three items once, not three on every update.
            int updates = 0, spawned = 0;
            List<string> log = RunMap("spawnerLevel", level =>
            {
                if (level == null)
                    return false;
                spawned = level.spriteLayer.Count(sprite => sprite.spriteID != null && sprite.spriteID.StartsWith("spawner") && sprite.spriteID != "spawner");
                return ++updates > 60;
            });

            Assert.Equal(3, spawned);
            Assert.False(Crashed(log));
        }

        [Fact]
        public void AStirMovementOfAMapShakesItsSprite()
        {
            // The map gives the movement by name with its magnitude, which the Arguments
            // constructor takes.
            var ys = new HashSet<int>();
            int updates = 0;
            List<string> log = RunMap("stirLevel", level =>
            {
                if (level == null) return false;
                ys.Add(level.storedSprites["stirred"].Y);
                return ++updates > 30;
            });

            Assert.False(Crashed(log));
            Assert.True(ys.Count > 1);
        }

        [Fact]
        public void APlugSpawnerSpawnsItsSecondPlug()
        {
            // The spawner stands off camera with room for two plugs in its area.
            int plugs = 0, updates = 0;
            List<string> log = RunMap("plugSpawnerLevel", level =>
            {
                if (level == null) return false;
                plugs = level.pickUpObjectList.Values.Count(sprite => sprite.spriteID.StartsWith("plug"));
                return ++updates > 30;
            });

            Assert.False(Crashed(log));
            Assert.Equal(2, plugs);
        }

        // Each map holds one movement whose setup or first updates used to throw.
        [Theory]
        [InlineData("severalLevel")]   // SeveralMovements with two children of one name
        [InlineData("floatyLevel")]    // an attached floaty platform without definedRects, the case its constructor gives a fallback box for
        [InlineData("faderLevel")]     // a music fader whose track no additional music has played when it looks it up at load
        [InlineData("bombrackLevel")]  // a bomb rack without its optional gate argument
        [InlineData("ringLevel")]      // a ring with an angle and a height but no hover percent, so it doesn't hover
        public void AMovementOfAMapRunsWithoutACrash(string map)
        {
            int updates = 0;
            List<string> log = RunMap(map, level => level != null && ++updates > 60);

            Assert.False(Crashed(log));
        }

        [Fact]
        public void AScriptedMoveCircleEndsAtItsAngleAndTheScriptGoesOn()
        {
            // A quarter of a radian at 0.005 a frame, then the script's next command sets the
            // sprite's position.
            bool placed = false;
            int updates = 0;
            List<string> log = RunMap("circleLevel", level =>
            {
                if (level == null) return false;
                placed |= level.storedSprites["circler"].X == 100;
                return placed || ++updates > 240;
            });

            Assert.True(placed);
            Assert.False(Crashed(log));
        }

        [Fact]
        public void AWebWithNoCeilingAboveItTopsOutAtTheMapTop()
        {
            // The web's upper strand runs from the first solid tile above it; here there is none.
            int webY = 0, topY = int.MaxValue, updates = 0;
            List<string> log = RunMap("webLevel", level =>
            {
                if (level == null)
                    return false;
                webY = level.spriteLayer.First(sprite => sprite.spriteID == "web").Y;
                topY = level.spriteLayer.OfType<TextureSprite>().Where(sprite => sprite.Texture.ToLowerInvariant().EndsWith("web_128x8")).Min(sprite => sprite.Y);
                return ++updates > 10;
            });

            Assert.True(topY < webY);
            Assert.False(Crashed(log));
        }

        [Fact]
        public void AQuestItemThatAnEventSpawnsLiesInTheLevelWithoutACrash()
        {
            // The map's event spawns a quest item away from the hero, then sets its flag.
            int updates = 0;
            List<string> log = RunMap("questItemLevel", level => level != null && level.Flags["questItemSpawned"] == 1 && ++updates > 60);

            Assert.False(Crashed(log));
        }

        [Fact]
        public void AColonyOfOneGnatRustlesWithoutACrash()
        {
            // The colony is in view, so it rustles within 360 updates of the level.
            List<string> log = RunMap("gnatColonyLevel", level => level != null && level.ticks > 600, bubbles: false);

            Assert.False(Crashed(log));
        }

        [Fact]
        public void AnObstacleReachingPastTheLeftEdgeOfTheMapIsFoundAtItsRightEnd()
        {
            // The wall starts 500 pixels left of the map (more than one 400-pixel cell) and ends at
            // x 100, so it lies in the map's first cell.
            bool found = false;
            int updates = 0;
            List<string> log = RunMap("edgeWallLevel", level =>
            {
                if (level == null) return false;
                found = level.col.GetObstacles(new Microsoft.Xna.Framework.Rectangle(50, 100, 10, 10)).Any(sprite => sprite.spriteID == "edgeWall");
                return ++updates > 30;
            });

            Assert.False(Crashed(log));
            Assert.True(found);
        }

        [Fact]
        public void AFinePlatformPixelBelowTheMaxHeightIsGroundForARectangle()
        {
            // A rectangle that came from y 10 rests on a platform tile whose pixels start at y 16.
            var platform = new Tile("platform", 0, 0, CollisionType.Platform, true, false) { collisionMap = new bool[16, 16] };
            platform.collisionMap[0, 0] = true;
            var rect = new Microsoft.Xna.Framework.Rectangle(0, 16, 8, 8);

            Assert.True(Owlboy.GameMovements.Movements.CollisionHandler.CheckBottom(ref rect, 10, null, new Tile[2, 1] { { null }, { platform } }));
        }

        [Fact]
        public void ASpriteSprayOfASprNamedSpriteFinishesItsEvent()
        {
            // "spr_pebble_8x7": the size follows the name part, as TextureSprite reads it.
            bool done = false;
            List<string> log = RunMap("sprayLevel", level => done = level != null && level.Flags["sprayDone"] == 1);

            Assert.False(Crashed(log));
            Assert.True(done);
        }

        [Fact]
        public void SetNpcDimensionsFinishesSoTheEventsNextLineRuns()
        {
            bool done = false;
            int updates = 0;
            List<string> log = RunMap("dimensionsLevel", level => level != null && ((done = level.Flags["dimensionsDone"] == 1) || ++updates > 300));

            Assert.False(Crashed(log));
            Assert.True(done);
        }

        [Fact]
        public void AHeldKeyWalksTheHero()
        {
            int start = 0, x = 0, updates = 0;
            GameRun.Start(() =>
            {
                Level level = Game1.screenManager.GetScreens().OfType<MainGameFrame>().Any() ? MovementCreator.buildingLevel : null;
                if (level?.hero == null)
                    return false;
                if (++updates == 60)
                {
                    start = level.hero.X;
                    GameRun.Type("Right 120");
                }
                x = level.hero.X;
                // Done once the key is let go, so that none of its updates is left for another test.
                return updates > 60 && x > start + 100 && Keyboard.GetState().IsKeyUp(Keys.Right) || updates > 600;
            }, map: "dreamScene2");

            Assert.True(x > start + 100, $"the hero went from x {start} to {x}");
        }

        [Fact]
        public void TheHeroTalksToAnNpcAtTheMapsRightEdge()
        {
            // The map is 1200 wide, three cells of the searchers' 400; the one it talks to ends at
            // the map's right edge.
            int updates = 0;
            bool talked = false;
            RunMap("edgeTalkLevel", level =>
            {
                if (level?.hero == null)
                    return false;
                if (++updates == 60)
                    GameRun.Type("Right 20");
                if (updates == 120)
                    GameRun.Type("Pad LeftTrigger");
                talked = level.Flags["edgeTalked"] == 1;
                return talked || updates > 240;
            }, bubbles: false);

            Assert.True(talked);
        }

        [Fact]
        public void AMapScriptsSyntaxErrorShowsTheErrorScreenOnTopWherePadBGoesToTheTitle()
        {
            // The map's script misses an operand. Its error screen must come above the level, and
            // Pad B on it go to the title, as on a sprite script's error.
            int onTop = 0;
            GameRun.Start(() =>
            {
                GameScreen top = Game1.screenManager.GetScreens().LastOrDefault();
                if (top is DebugScreen screen && screen.IsErrorScreen && ++onTop == 30)
                    GameRun.Type("Pad B");
                return top is MenuScreen menu && menu.fileName == "Menus/titleScreen";
            }, map: "luaSyntaxLevel");

            Assert.True(onTop >= 30);
            Assert.Single(Game1.screenManager.GetScreens());
        }

        [Fact]
        public void TheMachineEditorKeepsRunningWhenShiftDeleteFindsNoAnimationLeft()
        {
            // The editor starts with one animation: the first Shift+Delete removes it, the second
            // finds none.
            int updates = 0;
            List<string> log = RunMap("machineEditor", level =>
            {
                if (level == null) return false;
                if (++updates == 30 || updates == 60)
                    GameRun.Type("LeftShift+Delete");
                return updates > 120;
            });

            Assert.True(updates > 120, $"the level ran {updates} updates");
            Assert.False(Crashed(log));
        }

        [Fact]
        public void AHangingCrateWithNoCeilingAboveItStillHangsAboveTheFloor()
        {
            // Nothing is above the crate (the room has only a floor, at y 704), so the search for
            // the tile its rope hangs from stops at the top of the map, not at the floor.
            int y = 0, updates = 0;
            List<string> log = RunMap("crateRoom", level =>
            {
                if (level == null) return false;
                y = level.spriteLayer.First(sprite => sprite.HasAnimator<Owlboy.GameMovements.Movements.FallingCrate>()).Y;
                return ++updates > 30;
            });

            Assert.True(y < 704, $"the crate is at y {y}");
            Assert.False(Crashed(log));
        }

        [Fact]
        public void AHitWhileTheCameraEasesToItsTargetLeavesTheCameraWhereItWas()
        {
            // The camera eases as after an event that eases it to a sprite (here the one it
            // follows); the hurt screen that the hit opens keeps it there, not drifting off.
            int updates = 0;
            float x = 0, drift = 0;
            List<string> log = RunMap("stirLevel", level =>
            {
                if (level == null) return false;
                if (++updates == 60)
                {
                    (x, level.cam.TargetSpeed, level.cam.EaseIn) = (level.cam.x, 3, true);
                    level.heroMove.HurtPlayer(1);
                }
                if (updates > 60)
                    drift = Math.Max(drift, Math.Abs(level.cam.x - x));
                return updates > 120;
            }, bubbles: false);

            Assert.True(drift < 32, $"the camera moved {drift} pixels");
            Assert.False(Crashed(log));
        }

        static void ForgetAchievements()
        {
            foreach (Achievement entry in Achievement.achievements)
                (entry.unlocked, entry.currentValue) = (false, entry.minValue);
        }

        [Fact]
        public void SteamEventsAreKeptInTheUsersFileAndReadBackAtTheNextStart()
        {
            string file = null;
            ForgetAchievements();
            RunMap("steamLevel", level =>
            {
                file = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Steam", "115800", "stats.txt");
                return File.Exists(file) && File.ReadAllLines(file).Contains("stat TreasureSeekerStat 3");
            });
            Assert.Contains("achievement ListenedToShell", File.ReadAllLines(file));

            // The next start: the game knows nothing until the Steam client reads the file.
            ForgetAchievements();
            GameInfo.CloudService = CloudService.Initialize();
            GameInfo.CloudService.Update();
            GameInfo.CloudService.Shutdown();

            Assert.True(Achievement.achievements[(int)Achievements.ListenedToShell].unlocked);
            Assert.Equal(3, Achievement.achievements[(int)Achievements.TreasureSeeker].currentValue);
        }

        [Fact]
        public void ScriptedMovesOfASpriteWithGravityStepTowardTheirTargets()
        {
            // Each move is for a sprite in the air whose script has gravity, so it checks the
            // walls of the sprite's level as it steps.
            var moved = new List<bool>();
            List<string> log = RunMap("stirLevel", level =>
            {
                if (level == null) return false;
                foreach (ScriptInstruction move in new ScriptInstruction[] { new DiagonalMovement(200, 400), new MoveToX(200), new MoveToX(0), new MoveToY(200) })
                {
                    var sprite = new TextureSprite(level.sprites, "white", 32, 32) { X = 100, Y = 300 };
                    move.Context = new ScriptContext(new ScriptedMovement2(level, sprite, new string[0]), false) { Gravity = MovementCreator.CreateGravityMovement(level.sprites, sprite, level.collisions, null) };
                    move.OnCreate(sprite);
                    for (int i = 0; i < 3; i++)
                        move.Update(sprite);
                    moved.Add(sprite.X != 100 || sprite.Y != 300);
                }
                return true;
            });

            Assert.Equal(new[] { true, true, true, true }, moved);
            Assert.False(Crashed(log));
        }

        [Fact]
        public void ABulletThatHitsNothingEndsAfterItsLifeSpanOfDistance()
        {
            // 100 pixels of life at 5 a frame: gone within 30 frames of flight through the air.
            bool destroyed = false;
            List<string> log = RunMap("stirLevel", level =>
            {
                if (level == null) return false;
                var sprite = new TextureSprite(level.sprites, "white", 8, 8) { X = 100, Y = 300 };
                var bullet = new Owlboy.GameMovements.BulletMovements.BulletMovement(level, sprite, 100, 1, 5f, 0f);
                for (int i = 0; i < 30; i++)
                    bullet.Update(sprite);
                destroyed = bullet.Destroyed;
                return true;
            });

            Assert.True(destroyed);
            Assert.False(Crashed(log));
        }

        [Fact]
        public void ABarrelDispenserPutsItsFirstBarrelOnTheLayerItNames()
        {
            // The dispenser's second argument names the layer its barrels start on, behind the
            // hero; the first barrel is made in its constructor and falls 464 pixels before it
            // moves to the sprite layer.
            bool behind = false;
            int updates = 0;
            List<string> log = RunMap("barrelLevel", level => level != null
                && ((behind = level.layerDictionary["behindLayer"].Any(sprite => sprite.spriteID.StartsWith("dispenserBarrel"))) || ++updates > 10), bubbles: false);

            Assert.True(behind);
            Assert.False(Crashed(log));
        }

        [Fact]
        public void ADryVineShakenBy2SettlesBy05AfterFourUpdates()
        {
            // The vine's shake loses its decay of 0.5 every fourth update.
            float shake = 0;
            List<string> log = RunMap("vineFogLevel", level =>
            {
                if (level == null) return false;
                Sprite sprite = level.storedSprites["dryVine"];
                var vine = sprite.GetAnimator<Owlboy.GameMovements.Movements.DryVine>();
                vine.SetShakeAmount(2, 0, false);
                for (int i = 0; i < 4; i++)
                    vine.Update(sprite);
                shake = vine.shakeX;
                return true;
            });

            Assert.Equal(1.5f, shake);
            Assert.False(Crashed(log));
        }

        [Fact]
        public void AMorningFogAwayFromTheOriginIsMadeOf32PixelSprites()
        {
            // The fog sprites are 32 by 32 at scale 20, wherever the manager stands.
            int width = 0, height = 0;
            List<string> log = RunMap("vineFogLevel", level =>
            {
                if (level == null) return false;
                TextureSprite fog = level.layerDictionary["above"].OfType<TextureSprite>().First();
                (width, height) = (fog.Width, fog.Height);
                return true;
            });

            Assert.Equal((32, 32), (width, height));
            Assert.False(Crashed(log));
        }

        [Fact]
        public void ASwitchHeldDownWhileAnEventRunsRaisesNoDustBeforeItsPressLands()
        {
            // The hero stands on the switch while Otus's talk, started with the level, waits for a key.
            int dust = 0, updates = 0;
            bool busy = false;
            List<string> log = RunMap("switchLevel", level =>
            {
                if (level == null) return false;
                if (updates++ == 0)
                    level.storedSprites["switch"].GetAnimator<Owlboy.GameMovements.Movements.SwitchMovement>().AddSpriteThatCanPressButton(level.hero);
                dust = level.spriteLayer.OfType<TextureSprite>().Count(sprite => sprite.Texture == "sprlandingdust_79x50_strip8");
                busy = !level.gameEvents.isEmpty();
                return updates > 30;
            }, bubbles: false);

            Assert.True(busy);
            Assert.Equal(0, dust);
            Assert.False(Crashed(log));
        }

        // Shops and prompts that a map's sprite holds, switched on as the level's events do.
        [Fact]
        public void AnActivatedBomboShopShowsItsItemsWithoutACrash()
        {
            int updates = 0;
            List<string> log = RunMap("bomboShopLevel", level =>
            {
                if (level == null) return false;
                if (updates++ == 0)
                    level.GetAnimator<BomboShop>("bombo").Activate(0, 1, 2);
                return updates > 30;
            }, bubbles: false);

            Assert.False(Crashed(log));
        }

        [Fact]
        public void AnActivePenguinShopStartsTheArriveEventOfItsArgumentsWhenTheHeroIsAtIt()
        {
            // The shop stands at the hero's spawn point.
            int updates = 0;
            bool arrived = false;
            List<string> log = RunMap("penguinShopLevel", level =>
            {
                if (level == null) return false;
                level.GetAnimator<PenguinShopMovement>("penguin").active = true;
                arrived = level.Flags["penguinArrived"] == 1;
                return arrived || ++updates > 120;
            }, bubbles: false);

            Assert.False(Crashed(log));
            Assert.True(arrived);
        }

        [Fact]
        public void AnActiveTooltipShowsItsActionAsTheText()
        {
            // The map gives the tooltip its button, then its action.
            int updates = 0;
            bool shown = false;
            List<string> log = RunMap("tooltipLevel", level =>
            {
                if (level == null) return false;
                level.GetAnimator<ShowTooltip>("sign").active = true;
                shown = level.topmostLayer.OfType<BitmapFontSprite>().Any(text => text.displayText == "examine");
                return shown || ++updates > 60;
            }, bubbles: false);

            Assert.False(Crashed(log));
            Assert.True(shown);
        }

        [Fact]
        public void AnAtlasPageWithNoBakedImageIsDrawnAtRunTime()
        {
            // No BakedAtlases image ships, so the page is drawn from its frame: 8 by 8.
            Owlboy.GameMovements.ScreenManagement.DrawInfo info = null;
            List<string> log = RunMap("stirLevel", level =>
            {
                if (level == null) return false;
                var atlases = new Owlboy.GameMovements.ScreenManagement.TextureAtlasManager(level.sprites);
                var texture = new Microsoft.Xna.Framework.Graphics.Texture2D(Game1.screenManager.GraphicsDevice, 8, 8);
                info = atlases.AddFrame("test", new Owlboy.GameMovements.ScreenManagement.Frame(texture, new Microsoft.Xna.Framework.Rectangle(0, 0, 8, 8)));
                atlases.RenderAtlases(Game1.screenManager.SpriteBatch);
                return true;
            });

            Assert.Equal(8, info.texture.Width);
            Assert.False(Crashed(log));
        }

        [Fact]
        public void ALightWithATargetedRadiusGrowsItsDrawnSizeTowardTheTarget()
        {
            // From radius 0 to 40 at 2 a step, so the 32-wide light is drawn wider than 64.
            int width = 0;
            List<string> log = RunMap("stirLevel", level =>
            {
                if (level == null) return false;
                var sprite = new TextureSprite(level.sprites, "white", 32, 32);
                var light = new Owlboy.LightSystem.LightSources.LightWithTargetedRadius(level, sprite, false, 0, 2);
                light.SetTargetRadius(40, 2);
                for (int i = 0; i < 20; i++)
                    light.Update(sprite);
                width = sprite.DestinationRect.Width;
                return true;
            });

            Assert.True(width > 64, "width " + width);
            Assert.False(Crashed(log));
        }

        [Fact]
        public void AClockGivenOnlyItsFirstTorchDestroysThatTorchWhenItCompletes()
        {
            // The map gives the clock "null" for its second torch, as it may.
            Sprite torch = null;
            List<string> log = RunMap("owlClockLevel", level =>
            {
                if (level == null) return false;
                var clock = level.GetAnimator<Owlboy.GameMovements.EnemyMovements.OwlClock>("clock");
                torch = clock.torch1.self;
                clock.clockHandle.SetCompleted();
                return true;
            }, bubbles: false);

            Assert.True(torch.ShouldDelete());
        }

        [Fact]
        public void AFocusPointYWithItsDefaultPercentagePullsTheCameraHalfwayToIt()
        {
            // A point 200 px right of the hero moves the camera's focus 100 px.
            int shift = 0, updates = 0;
            List<string> log = RunMap("stirLevel", level =>
            {
                if (level == null) return false;
                if (updates++ == 0)
                {
                    var point = new TextureSprite(level.sprites, "white", 32, 32) { spriteID = "focus" };
                    point.SetPosition(level.hero.X + 200, level.hero.CenterY);
                    new FocusPointY(level, point);
                }
                shift = level.heroMove.focusPoint.self.X - level.hero.X;
                return updates > 30;
            }, bubbles: false);

            Assert.InRange(shift, 95, 105);
            Assert.False(Crashed(log));
        }

        [Fact]
        public void FoodThrownOntoAVillagerStartsTheThanksEventAndGlows()
        {
            // The villagers stand together; the fruit is let go of on them. The test drives the
            // manager, whose own sprite is destroyed at once.
            int updates = 0, glows = 0;
            bool fed = false;
            FeedVillagerManager manager = null;
            List<string> log = RunMap("villageLevel", level =>
            {
                if (level == null) return false;
                if (updates++ == 0)
                {
                    manager = new FeedVillagerManager(level, new TextureSprite(level.sprites, "white", 32, 32));
                    manager.LoadAdditionalContent();
                    level.sprites.AddAndLoadEvent("Vellie/thanksForFood");
                    var fruit = TextureSprite.CreateSprite(level, "white", 32, 32, level.storedSprites["Kid"].X, level.storedSprites["Kid"].Y, level.spriteLayer);
                    fruit.AddAnimator(new Fruit(level, fruit));
                    (level.heroMove.isCarrying, level.heroMove.CarryingSprite) = (true, fruit);
                }
                else
                    (level.heroMove.isCarrying, level.heroMove.CarryingSprite) = (false, null);
                if (updates < 3)
                    manager.Update(manager.self);
                glows = Math.Max(glows, level.layerDictionary["above1"].OfType<Sprite>().Count());
                fed = level.Flags["fedVillager"] == 1;
                return fed || updates > 60;
            }, bubbles: false);

            Assert.True(glows > 0);
            Assert.True(fed);
            Assert.False(Crashed(log));
        }

        [Fact]
        public void AFadingLavaAreaFadesBackToWhiteOnceTheViewLeavesIt()
        {
            // Inside, the tint is lava red (214); with the area gone it steps 0.8 a frame back to 255.
            byte red = 0;
            List<string> log = RunMap("stirLevel", level =>
            {
                if (level == null) return false;
                var sprite = new TextureSprite(level.sprites, "white", 32, 32) { definedRectangles = new List<Microsoft.Xna.Framework.Rectangle> { new Microsoft.Xna.Framework.Rectangle(0, 0, 1280, 720) } };
                var lava = new FadingLavaAreaEffectManager(level, sprite, new string[0]);
                for (int i = 0; i < 10; i++)
                    lava.Update(sprite);
                sprite.definedRectangles.Clear();
                for (int i = 0; i < 60; i++)
                    lava.Update(sprite);
                red = level.spriteLayer.LayerTint.Value.R;
                return true;
            }, bubbles: false);

            Assert.Equal(255, red);
            Assert.False(Crashed(log));
        }

        [Fact]
        public void AGrateWallSetToFadeFadesAway()
        {
            float alpha = 1;
            List<string> log = RunMap("stirLevel", level =>
            {
                if (level == null) return false;
                // A darkness control that the hero is not inside (its shader does not ship).
                var darkness = System.Runtime.Serialization.FormatterServices.GetUninitializedObject(typeof(Owlboy.LightMovements.DarknessControlMovement));
                var wall = new TextureSprite(level.sprites, "white", 32, 32);
                var grateWall = new GrateWall(level, wall);
                typeof(GrateWall).GetField("darknessControl", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).SetValue(grateWall, darkness);
                grateWall.fade = true;
                for (int i = 0; i < 60; i++)
                    grateWall.Update(wall);
                alpha = wall.Alpha;
                return true;
            }, bubbles: false);

            Assert.Equal(0f, alpha);
            Assert.False(Crashed(log));
        }

        [Fact]
        public void MistsInAnAreaGivenOnlyTheirSpacingSpawnInView()
        {
            int mists = 0, updates = 0;
            List<string> log = RunMap("villageLevel", level =>
            {
                if (level == null) return false;
                if (updates++ == 0)
                {
                    var sprite = TextureSprite.CreateSprite(level, "white", 32, 32, 0, 0, level.spriteLayer);
                    sprite.definedRectangles = new List<Microsoft.Xna.Framework.Rectangle> { new Microsoft.Xna.Framework.Rectangle(0, 0, 1280, 720) };
                    sprite.AddAnimator(new Owlboy.GameMovements.EnvironmentMovements.MistsInArea(level, sprite, new[] { "100" }));
                }
                mists = level.spriteLayer.Concat(level.layerDictionary["wallLayer"]).OfType<TextureSprite>().Count(mist => mist.Texture.Contains("dreammist"));
                return mists > 0 || updates > 30;
            }, bubbles: false);

            Assert.True(mists > 0);
        }

        [Fact]
        public void AChopperFarFromTheCameraAimsItsRotorAtItsQuietestVolume()
        {
            // The rotor goes from 3 at 300 px from the camera to -40 at 500 px; at 1100 px it stays -40.
            float target = 0;
            List<string> log = RunMap("stirLevel", level =>
            {
                if (level == null) return false;
                var sprite = new TextureSprite(level.sprites, "white", 32, 32);
                sprite.SetPosition(level.cam.Pos + new Microsoft.Xna.Framework.Vector2(1100, 0));
                var chopper = new Owlboy.GameMovements.EnemyMovements.CruisingChopper(level, sprite) { SpeedCoefficient = 0 };
                chopper.Update(sprite);
                const System.Reflection.BindingFlags hidden = System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance;
                object sound = chopper.GetType().GetField("propellerSound", hidden).GetValue(chopper);
                target = (float)sound.GetType().GetField("target", hidden).GetValue(sound);
                return true;
            });

            Assert.Equal(-40f, target);
            Assert.False(Crashed(log));
        }

        class SteppedGawkGray : Owlboy.GameMovements.EnemyMovements.GawkGray
        {
            public SteppedGawkGray(Level level, TextureSprite self) : base(level, self) { }

            public float Step()
            {
                self.Animator.Update(self);
                PerformMovement();
                return velocity.Length();
            }
        }

        [Fact]
        public void AGrayGawkWaitsForItsFlapTimerBetweenFlaps()
        {
            // In flight, a flap shows as a rise in speed; after each flap the timer holds the next
            // one back for at least 60 updates, longer than the flap animation (about 42).
            var flaps = new List<int>();
            SteppedGawkGray gawk = null;
            float speed = 0;
            int updates = 0;
            List<string> log = RunMap("stirLevel", level =>
            {
                if (level == null) return false;
                if (gawk == null)
                {
                    var sprite = new TextureSprite(level.sprites, "white", 32, 32) { X = 300, Y = 300, spriteID = "grayGawk" };
                    gawk = new SteppedGawkGray(level, sprite);
                    sprite.Animator.setAnimation("fly", true);
                }
                float next = gawk.Step();
                if (next > speed) flaps.Add(updates);
                speed = next;
                return ++updates > 400;
            }, bubbles: false);

            Assert.False(Crashed(log));
            Assert.True(flaps.Count > 2, "flaps " + flaps.Count);
            for (int i = 1; i < flaps.Count; i++)
                Assert.True(flaps[i] - flaps[i - 1] >= 60, string.Join(",", flaps));
        }

        [Fact]
        public void AHorizontalLavaPillarNearItsEndChecksItsCrushZoneWithoutACrash()
        {
            // Starting at its left end, the pillar waits 60 updates, then checks the left crush zone.
            List<string> log = RunMap("stirLevel", level =>
            {
                if (level == null) return false;
                var sprite = new TextureSprite(level.sprites, "white", 32, 32) { X = 100, Y = 300 };
                var pillar = new Owlboy.GameMovements.EnemyMovements.MovingLavaPillarMovementHorizontal(level.sprites, sprite, null, new[] { "100", "400", "0", "100", "-1" });
                for (int i = 0; i < 62; i++)
                    pillar.Update(sprite);
                return true;
            }, bubbles: false);

            Assert.False(Crashed(log));
        }
    }
}
