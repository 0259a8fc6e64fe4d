/*
 * Turns a map file into a playable level and moves the game between maps. LoadLevel waits for any
 * registered preload thread, then reads the map either as a binary .obm file or as text parsed by
 * SaveGameParser, and hands the result to LoadLevelIni. LoadLevelIni fills the Level step by step
 * in a fixed order: music and camera rooms, the collision grid, layers and backdrops, event
 * systems, the hero with camera and GUI, map sprites with their movements and Lua scripts, and
 * finally doors and events. Movements are chosen first by reflection on method names and otherwise
 * by a numeric movement ID. Static state links the calls: MoveToMap sets LoadedSave for the next
 * load, and CreateCollisionGrid rebuilds the tile cache that AddNewTile and ConvertTo read.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Path = System.IO.Path;
using System.Reflection;
using System.Text;
using GamedevUtility;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Owlboy.GameEvents;
using Owlboy.GameMovements.EnemyMovements;
using Owlboy.GameMovements.ItemMovements;
using Owlboy.GameMovements.Movements;
using Owlboy.GameMovements.NPCMovements;
using Owlboy.GameMovements.ParticleMovements;
using Owlboy.GameMovements.PlayerMovements;
using Owlboy.GameMovements.PostRelease;
using Owlboy.GameMovements.ScreenManagement;
using DrawInfo = Owlboy.GameMovements.ScreenManagement.DrawInfo;
using Owlboy.SavedGames;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;
using Owlboy.ScreenManagement.Renderers;
using Owlboy.ScreenManagement.SpriteClasses;
using Owlboy.Screens;
using static GamedevUtility.Parse;
using static GamedevUtility.Option;

namespace Owlboy.GameMovements
{
	public static class LevelCreator
	{
		/// <summary>
		/// The save for the map being entered. MoveToMap assigns it and LoadLevelIni copies it into
		/// level.CurrentPlayerInfo, so it must be set before a level is loaded.
		/// </summary>
		public static SaveGameStructure LoadedSave;

		/// <summary>
		/// Cache with one slot per tile cell of the ColLevel1 collision texture, indexed as imageY
		/// * collisionTypesX + imageX. CreateCollisionGrid replaces it on every call, so within one
		/// level all grid cells that use the same texture cell share one Tile object.
		/// </summary>
		private static Tile[] collisionTileArray;
		/// <summary>
		/// Number of tile columns in the collision texture. It is the row stride of
		/// collisionTileArray: if it were 10, texture cell (3, 2) would use slot 2 * 10 + 3 = 23.
		/// </summary>
		private static int collisionTypesX;
		private static int collisionTypesY;

		/// <summary>
		/// UnlockMissingAchievements counts these flags in order and stops at the first one missing
		/// from level.Flags. If the first three are present and the fourth is missing, the count is
		/// 3 even when later flags exist.
		/// </summary>
		private static readonly string[] trinketMasterFlags = new[]
		{
			"buccCoolCanteen",
			"buccGeddyHat",
			"buccNiceCanteen",
			"buccAlphonseHat",
			"buccGreatCanteen",
			"ScopeUnlocked",
			"buccTwigHat",
			"FireDriveUnlocked",
			"BuccanaryLeft",
		};

		/// <summary>
		/// Maps a flag name to the minimum flag value that unlocks its achievement.
		/// UnlockMissingAchievements checks every entry on each level load.
		/// </summary>
		private static readonly Dictionary<string, AchievementValue> eventAchievements = new Dictionary<string, AchievementValue>
		{
			{ "OtusIsSaunaEfficient", new AchievementValue(1, Achievements.AchievedHotSpringMastery) },
			{ "SpectreUnlocked", new AchievementValue(1, Achievements.TrinketGrandMaster) },
			{ "completeCannon", new AchievementValue(1, Achievements.CompletedCannonChallenge) },
			{ "BomboBongsSuccess", new AchievementValue(1, Achievements.PlayedBombomanTheme) },
			{ "GeddyDropId", new AchievementValue(1, Achievements.ThrewGeddyIntoClouds) },
			{ "TriedToWarnAsio", new AchievementValue(1, Achievements.TriedToReportToAsio)  },
			{ "gotShell", new AchievementValue(2, Achievements.ListenedToShell) },
		};

		/// <summary>
		/// A pair of a required flag value and the achievement it unlocks. The constructor takes
		/// the value first and the achievement second.
		/// </summary>
		private struct AchievementValue
		{
			public readonly Achievements achievement;
			public readonly int expectedFlagValue;

			public AchievementValue(int expectedFlagValue, Achievements achievement)
			{
				this.expectedFlagValue = expectedFlagValue;
				this.achievement = achievement;
			}
		}

		/// <summary>
		/// Holds particle controllers for one level load. CreateMovement creates each controller
		/// the first time a sprite needs it, and later sprites of the same kind reuse it. Each
		/// controller created this way adds its pool size to level.addToCapactiy, which
		/// LoadLevelIni later adds to the sprite layer's list capacities.
		/// </summary>
		private sealed class SillyOldParticleSystems
		{
			public AnimatedParticleController BarbDust;
			public BulletParticles BarbRocks;

			public AnimatedParticleController SteamBombFumes;

			public WindholeParticleController WindholeParticles;

			public SteambombParticles SteambombParticles;

			public BulletParticles MoltDamageParticles;

			public BulletParticles JugBreakParticles;
			public JugWaterParticleController JugWaterParticles;

			public BulletParticles WallParticles;

			public SmokeParticleController ChimneySmokeParticles;

			/// <summary>
			/// Runs during LoadLevelIni after the event systems exist and before AddHero. It must
			/// come before AddHero because AddHero passes level.dustParticles, created here, to
			/// PlatformMovement.
			/// </summary>
			public SillyOldParticleSystems(Level level)
			{
				level.explosionType1 = new NormalExplosionCreator(
					level.sprites,
					level.spriteLayer,
					10
				);
				level.particleSpriteContainer.AddAnimator(level.explosionType1);

				level.FlameParticles = null;

				level.speechBubbleLayer.UpdateSpritesOffscreen = true;
				level.guiLayer.UpdateSpritesOffscreen = true;

				level.dustParticles = new AnimatedParticleController(
					level.sprites,
					level.spriteLayer,
					2,
					"dust",
					46,
					20,
					0,
					8,
					0,
					0,
					0.08f,
					0.6f,
					0f,
					false,
					Vector2.Zero
				);
				// The dust controller was created with a pool of 2, so the sprite layer's capacity
				// grows by the same 2.
				level.addToCapactiy += 2;
				level.particleSpriteContainer.AddAnimator(level.dustParticles);

				//The particle container is added last, once all particle animators are attached.
				level.particleSpriteContainer.UpdateOffscreen = true;
				level.spriteLayer.AddSprite(level.particleSpriteContainer);
			}
		}

		/// <summary>
		/// Looks for the map in the content Maps folder, trying the exact name, then the name plus
		/// ".ini", then falls back to Data/Maps/&lt;name&gt;.xnb. It reads the whole text and
		/// passes it to SaveGameParser.ParseMapFile as a UTF-8 memory stream.
		/// </summary>
		public static LevelData ParseLevelData(Level level)
		{
			#region read file and set basic data
			var textLevelFile = level.CurrentPlayerInfo.mapfileName;
			GameInfo.levelName = textLevelFile;

			var mapDir = GameInfo.ContentPath + "Maps\\";
			string mapIdentifier;
			if (FileExt.Exists(mapDir + textLevelFile))
				mapIdentifier = mapDir + textLevelFile;
			else if (FileExt.Exists(mapDir + textLevelFile + ".ini"))
				mapIdentifier = mapDir + textLevelFile + ".ini";
			else
				mapIdentifier = Path.Combine("Data", "Maps", textLevelFile + ".xnb");
			string mapFileContents = FileExt.ReadAllText(mapIdentifier);

			string fileWithoutComments;
			using (var sr = new StringReader(mapFileContents))
			{
				// ReadToEnd returns the full text as it was read, so the stream below holds the
				// file contents unchanged.
				fileWithoutComments = sr.ReadToEnd();
			}
			using (var ms = new MemoryStream(Encoding.UTF8.GetBytes(fileWithoutComments)))
			{
				return SaveGameParser.ParseMapFile(ms);
			}
			#endregion
		}

		/// <summary>
		/// Set by RegisterPreloadThread. LoadLevel joins this thread and clears it before reading
		/// any map, so a level load never runs alongside a preload.
		/// </summary>
		static System.Threading.Thread preloadThread;

		/// <summary>
		/// Keeps the title screen's background preload of a level, so that the next level load
		/// waits for it instead of reading the content at the same time.
		/// </summary>
		public static void RegisterPreloadThread(System.Threading.Thread thread)
		{
			preloadThread = thread;
		}

		/// <summary>
		/// Reduces a full path to its path inside Maps without the extension, loads that entry
		/// through the content manager as a ContentString, and parses its text. For example,
		/// "Content\Maps\town\inn.ini" becomes "town\inn".
		/// </summary>
		public static Option<LevelData> TryPreloadLevelData(string fileName)
		{
			fileName = GetRelativePath(fileName);
			string content = GameInfo.ScreenManager.Content.Load<ContentString>(@"Data\Maps\" + fileName).text;
			using (var ms = new MemoryStream(Encoding.UTF8.GetBytes(content)))
			{
				return SaveGameParser.ParseMapFile(ms);
			}
		}
		
		/// <summary>
		/// True only when the text begins exactly with "[meta]", a single "\n", then "mapName".
		/// Text with "\r\n" line endings or a leading byte-order mark returns false.
		/// </summary>
		public static bool IsIniLevel(string fileText)
		{
			return fileText.StartsWith("[meta]\nmapName");
		}
		
		//Returns true if level loaded nicely, false otherwise
		public static bool LoadLevelIni(Level level,
			MainGameFrame gameFrame,
			ContentManager content,
			ref TextureSprite hero,
			Option<LevelData> levelData)
		{
			// The save is copied in first because the following steps read CurrentPlayerInfo for
			// money, the map file name and room data.
			level.CurrentPlayerInfo = LoadedSave;
			level.CoinsPickedUp = level.CurrentPlayerInfo.money;
			// Coins already picked up on this map are kept in a per-map flag whose name is
			// "CoinsIn_" followed by the level's file name.
			int flagValue = level.Flags["CoinsIn_" + level.fileName];
			level.CoinsPickedUpThisLevel = flagValue.Min(0);
			level.TimelineManager = new TimelineManager(level);

			LevelData map = levelData.Value;
			// A missing map returns false before any layer, hero or sprite exists. The save, coin
			// counts and TimelineManager set above have already been assigned.
			if (map == null) return false;

			//Reset and create every map-lived object
			level.ScreenGui = new GuiScreen(level, level.speechBubbleLayer, gameFrame.mouseLayer, level.guiLayer);
			Level.ResetRingNumber();

			GameInfo.levelName = level.CurrentPlayerInfo.mapfileName;

			//Be aware of the map's width and height, so not to scroll out of the
			//backdrops.
			GameInfo.mapSize = new Vector2(map.MapWidth, map.MapHeight);

			level.dontFadeInMusic = map.DontFadeInMusic;

			//Parse the music-strings
			string[] mapMusicFile = map.MapMusic.Split(',');
			GameInfo.groundMusic = mapMusicFile[0];
			GameInfo.flyingMusic = map.MapFlyingMusic;

			Option<string> volumeString = mapMusicFile.GetMaybe(1);
			AudioManager.MaxVolume = volumeString.OrElse("4").AsFloat();

			//evaluate minimap texture
			GameInfo.minimapTexture = map.MiniMapTexture;

			//Stop previous tracks unless the music should continue
			if (!gameFrame.ContinueMusic)
			{
				AudioManager.StopGroundMusic();
				AudioManager.StopFlyingMusic();
			}

			//Construct the minimap-dictionary, so that retrieval of room-data is straight forward using keys in the dictionary
			level.CurrentPlayerInfo.mapCommonName = map.MapName;
			level.backdropColor = map.BackdropColor;
			level.sprites.BackgroundColor = level.backdropColor;

			// A room dictionary is created for this minimap key only when none exists or the
			// stored one is null, so room data already in the save is kept.
			if (GameInfo.minimapTexture.Length > 0)
			{
				var rooms = level.CurrentPlayerInfo.roomData;
				var key = GameInfo.minimapTexture;
				if (!rooms.ContainsKey(key) || rooms[key] == null)
					rooms[key] = new Dictionary<string, Room>();
			}

			level.ColorSwaps = map.ColorSwapPresets;
			// The camera gets the map's room list, and its current room starts out spanning the
			// whole map size.
			level.cam.SetRoomList(map.Rooms.ToArray(), map.MapWidth, map.MapHeight);
			level.cam.currentRoom.maxX = (int) GameInfo.mapSize.X;
			level.cam.currentRoom.maxY = (int) GameInfo.mapSize.Y;

			// MovementCreator reads these static fields while it builds movements, so they must
			// point at this level before any sprite is created.
			MovementCreator.buildingSprites = level.sprites;
			MovementCreator.buildingLevel = level;

			// No grid is built for this map, so level.collisions keeps whatever value it had, and
			// Collisions and every movement receive that value.
			if (level.fileName != "dungeon2_chase")
				level.collisions = CreateCollisionGrid(level.sprites, map);

			var obstacleHandler = new BucketObstacleHandlerImpl(
				new List<Sprite>(),
				400,
				300,
				GameInfo.mapSize.X.Floor(),
				GameInfo.mapSize.Y.Floor());

			// Collisions is built after the grid so that it receives the grid for this map.
			level.col = new Collisions(level, obstacleHandler, level.collisions);

			level.CoinMaker = new CoinMaker(level);

			#region achievements

			// Runs after CoinMaker is assigned, because the achievement check calls
			// level.CoinMaker.
			UnlockMissingAchievements(level);

			#endregion

			level.effects = new EffectCreator(level);

			level.FillOutTooltipList();

			// Holds one slot per map layer plus one extra at the end. CreateSpriteWithMovements
			// uses this array to turn a sprite's CustomLayer n into element n - 1.
			var listOfLayers = new SpriteList[map.Layers.Count + 1];

			var orderedTextureCache = new List<BackdropLookupData>();
			var backdropTexturesLookup = new Dictionary<string, DrawInfo>();

			//Create all textures and layers for all the map's backdrops
			var scriptedSprites = new Dictionary<int, TextureSprite>();

			CreateStaticSpriteManager(level, level.spriteLayer);

			// Each map layer is registered by name, appended to level.listOfLayers, and stored in
			// the sprite handler under its two-digit index, such as "03". When the index equals
			// SpriteLayerIndex, the shared sprite layer is also stored right after it under the
			// index followed by the number again, such as "033".
			for (var index = 0; index < map.Layers.Count; index++)
			{
				var layerData = map.Layers[index];

				var currentLayer = CreateSpriteList(level, layerData);

				//Done with the new list in each iteration.
				level.layerDictionary.Add(layerData.Name, currentLayer);
				level.listOfLayers.Add(currentLayer);

				CreateStaticSpriteManager(level, currentLayer, layerData);

				if (layerData.Backdrops != null)
				{
					// The index i picks the slot in currentLayer.tiles that CreateSpriteList sized
					// to the backdrop count. Cacheable backdrops fill that slot.
					for (var i = 0; i < layerData.Backdrops.Count; i++)
					{
						var bd = layerData.Backdrops[i];
						CreateBackdrop(i,
							level,
							bd,
							currentLayer,
							scriptedSprites,
							backdropTexturesLookup,
							orderedTextureCache);
					}
				}

				level.sprites.SetSpriteList(index.ToString("00"), currentLayer);
				listOfLayers[index] = currentLayer;
				if (index == map.SpriteLayerIndex)
					level.sprites.SetSpriteList(index.ToString("00") + index, level.spriteLayer);
			}

			// The shared sprite layer follows all map layers in level.listOfLayers, and the top
			// layer follows it.
			level.listOfLayers.Add(level.spriteLayer);

			var topLayer = new SpriteList(level.sprites);
			topLayer.layerName = "topmostLayer";
			level.listOfLayers.Add(topLayer);
			topLayer.scrollingCoeff = Vector2.One;
			level.layerDictionary["topMostLayer"] = topLayer;
			// The key is built from the current list count. With 7 lists it is "07" followed by
			// "7", which gives "077".
			level.sprites.SetSpriteList(
				level.sprites.SpriteListCount.ToString("00") + level.sprites.SpriteListCount,
				topLayer
			);
			listOfLayers[map.Layers.Count] = topLayer;
			level.topmostLayer = topLayer;

			var deathLayer = new SpriteList(level.sprites);
			topLayer.layerName = "deathLayer";

			level.listOfLayers.Add(deathLayer);
			deathLayer.scrollingCoeff = Vector2.One;
			level.layerDictionary.Add("deathlayer", deathLayer);
			// Keyed by the map layer count. For a map with 5 layers the key is "05", one past the
			// highest map layer key "04".
			level.sprites.SetSpriteList(map.Layers.Count.ToString("00"), deathLayer);

			listOfLayers[map.Layers.Count] = deathLayer;

			level.spriteLayer.UpdateSpritesOffscreen = false;
			// Gives the sprite handler every distinct backdrop texture, in the order
			// CreateBackdrop first met them.
			level.sprites.texturesToLoad = orderedTextureCache;

			level.EmoteSystem = new EmoteSystem(level);

			//Create the hero
			hero = new TextureSprite(level.sprites);
			// The hero uses 112 by 96 frames from the textures in GetHeroTextureList, found under
			// the Characters\Otus\ folder.
			hero.SetNewTexture(@"Characters\Otus\", 112, 96, GetHeroTextureList());
			hero.SpriteRenderer.loadTexture();
			level.hero = hero;

			level.guiUpdater = new GuiUpdater(level.sprites);
			level.guiUpdater.mapNameText.SetText(map.MapName);

			//Create shadow renderer here, because it uses hero
			var shadow = new Sprite() {UpdateOffscreen = true};
			level.shadowRender = new ShadowRenderer(level.sprites);
			shadow.SpriteRenderer = level.shadowRender;
			level.spriteLayer.AddSprite(shadow);

			level.sprites.ShadowRenderer = level.shadowRender;

			//Create OOBZone
			var oobzone = new TextureSprite(level.sprites);
			var oob = new OutOfBoundsZone(level, oobzone);
			oobzone.AddAnimator(oob);
			level.topmostLayer.Add(oobzone);


			//Create various things such as the game "event" system, the "start event", hero, and other things that are created with manual reference to each other
			InitializeEventSystems(level, content, out var startEvents, out var eventCreator);

			var particleSystems = new SillyOldParticleSystems(level);

			// AddHero sets level.hero, level.heroMove and the camera target. The sprite movements
			// built below and TrySetGunner depend on them.
			AddHero(hero, level, map.DontZoom, eventCreator, map.DefaultPosition);


			//Things that need to be done as soon as the Hero and camera are made

			hero.AddToLayer(level.spriteLayer);

			eventCreator.Hero = hero;
			level.sprites.Camera = level.cam;

			// Sprites are built in map order. ScriptID -1 means no script. A script ID already
			// used by a backdrop makes Dictionary.Add throw.
			var createdSprites = new TextureSprite[map.Sprites.Count];
			for (var i = 0; i < map.Sprites.Count; i++)
			{
				var data = map.Sprites[i];
				var sprite = CreateSpriteWithMovements(level, data, listOfLayers, particleSystems);
				if (data.ScriptID != -1) scriptedSprites.Add(data.ScriptID, sprite);
				createdSprites[i] = sprite;
			}

			// A fresh Lua state per level: the map's scripts first, then each scripted sprite or
			// backdrop runs its script through a LuaMovement.
			LuaContext.RemakeContext(level);
			if (map.MapScripts != null)
				foreach (var mapScript in map.MapScripts)
					LuaContext.Get().RegisterScript(mapScript.Script, mapScript.Name);
			foreach (var scripted in scriptedSprites)
			{
				// Each script ID collected above must have an entry in SpriteScripts. That entry
				// supplies the constructor and update code for the sprite's LuaMovement.
				var script = map.SpriteScripts[scripted.Key];
				scripted.Value.AddAnimator(new LuaMovement(level, scripted.Value, script.Constructor, script.Update, scripted.Key));
			}

			//Add capacity to all lists
			level.spriteLayer.Capacity += level.addToCapactiy;
			level.spriteLayer.SpritesToUpdate.Capacity += level.addToCapactiy;
			level.spriteLayer.SpritesToDraw.Capacity += level.addToCapactiy;
			level.spriteLayer.SpritesOnScreen.Capacity += level.addToCapactiy;

			if (map.Doors != null)
				foreach (var dd in map.Doors)
				{
					var door = CreateDoor(level, dd);

					var spawnDoorId = gameFrame.doorToSpawnAt;
					// A door whose ID matches the requested spawn door moves the hero onto it. The
					// request is then cleared to "", so later doors with the same ID do not move
					// the hero again.
					if (spawnDoorId.IsNotNull() && door.spriteID == gameFrame.doorToSpawnAt)
					{
						gameFrame.doorToSpawnAt = "";
						hero.X = door.X;
						hero.Y = door.Y;
					}

					// ActivateOnCollision == 1 puts the door in the touch list. Any other value
					// puts it in the check list. Every door also goes into allDoors, and a later
					// door with the same ID replaces an earlier one.
					var list = dd.ActivateOnCollision == 1 ? level.doorListTouch : level.doorListCheck;
					list[door.spriteID] = door;
					level.allDoors[door.spriteID] = door;
				}

			// All four event names of every created sprite are loaded here. LoadEvent skips empty
			// names and names already loaded. Each non-empty start event is then added to the
			// start-up sprite's StartEvents.
			foreach (var sprite in createdSprites)
			{
				LoadEvent(level, sprite.AlterableStrings["eventOnStart"]);
				LoadEvent(level, sprite.AlterableStrings["eventOnDestroy"]);
				if (!sprite.AlterableStrings["eventOnStart"].Equals(""))
					startEvents.AddEvent(level.availableEvents[sprite.AlterableStrings["eventOnStart"]]);
				LoadEvent(level, sprite.AlterableStrings["eventOnCheck"]);
				LoadEvent(level, sprite.AlterableStrings["eventOnTouch"]);
			}

			level.sprites.LoadCustomEvents(content, eventCreator, level.availableEvents);

			level.cam.fixTarget();
			level.sprites.Camera = level.cam;

			// The searchers are built only now, after every sprite has been sorted into the enemy,
			// NPC and pickup lists.
			level.enemySearcher = new EnemyManager(level, level.hero, level.enemyList);
			level.npcSearcher = SpriteSearcher.CreateDefault(level, level.hero, level.npcList);
			level.pickupSearcher = SpriteSearcher.CreateDefault(level, level.hero, level.pickUpObjectList);

			//Do gunner stuff, only the first time we create gunners are created!
			MovementCreator.CreateGunnerMechanic();
			MovementCreator.CreateGunnerAlphonse();
			MovementCreator.CreateGunnerTwig();

			level.Unlocks.UnlockByFlags();

			// These debug switches are turned off on every level load.
			GameInfo.CheatsEnabled = false;
			GameInfo.SoundDebugging = false;
			GameInfo.DrawSpriteIDs = false;
			GameInfo.DrawCursorPosition = false;

			// Runs last because it needs the filled gunner list and the heroMove created by
			// AddHero. A null name does nothing.
			TrySetGunner(level, level.MainGameFrame.CarriedGunnerAtStart);

			return true;
		}

		/// <summary>
		/// Any exception from the checks is caught and logged, so a failing achievement service
		/// never stops a level load. The coin, big-coin and Geddy checks run every time. The
		/// trinket stat and the flag-based unlocks run only when a cloud service exists.
		/// </summary>
		private static void UnlockMissingAchievements(Level level)
		{
			var cs = GameInfo.CloudService;

			try
			{
				level.CoinMaker.CheckAchievementUnlocked(level.CurrentPlayerInfo.money);
				GoldenCoin.AdvanceBigCoinAchievement(level.Flags);
				level.Flags.CheckGeddyAbuseAchievement();

				if (cs != null)
				{
					// trinket master is a bit odd
					var trinketCounter = 0;
					foreach (var existingTrinketFlag in trinketMasterFlags)
					{
						if (!level.Flags.ContainsKey(existingTrinketFlag))
						{
							break;
						}

						++trinketCounter;
					}

					// With the counting rule above, a save holding the first five trinket flags
					// reports 5 to the stat.
					if (trinketCounter > 0 && GameInfo.CloudService != null)
					{
						cs.SetStat(Achievements.TrinketMaster, Stat.TrinketMasterStat, trinketCounter, true);
					}

					// event based
					foreach (var keyValuePair in eventAchievements)
					{
						var flagName = keyValuePair.Key;
						var achievementValue = keyValuePair.Value;

						// An achievement is unlocked when its flag has reached at least the stored
						// value. For "gotShell" that means a flag value of 2 or more.
						if (level.Flags[flagName] >= achievementValue.expectedFlagValue)
						{
							cs.UnlockAchievement(achievementValue.achievement);
						}
					}
				}
			}
			catch (Exception ex)
			{
				GameInfo.AddLog("Didn't manage to add all missing achievements. Error was:\n" + ex);
			}
		}

		/// <summary>
		/// Searches level.gunnerList for sprites whose ID equals the name. If several match, the
		/// last one wins. No match leaves the hero unchanged.
		/// </summary>
		private static void TrySetGunner(Level level, string gunnerName)
		{
			// load carried gunner (from override or checkpoint)
			if (gunnerName != null)
			{
				Option<Sprite> op = Option<Sprite>.None;
				foreach (var sprite in level.gunnerList)
				{
					if (sprite.spriteID == gunnerName)
					{
						op = sprite;
					}
				}

				if (op.HasValue)
				{
					var newGunner = op.Value;

					// The hero is put into flying and carrying state, and the gunner is placed on
					// the hero's position. The gunner's PickUpNPC animator, if it has one, then
					// performs the pickup.
					level.heroMove.IsFlying = true;
					level.heroMove.CarryingSprite = newGunner;
					level.heroMove.isCarrying = true;
					newGunner.X = level.hero.X;
					newGunner.Y = level.hero.Y;
					var maybeAnim = newGunner.TryGetAnimator<PickUpNPC>();
					if (maybeAnim.HasValue)
					{
						var anim = maybeAnim.Value;
						anim.PerformPickup((TextureSprite) newGunner);
					}
				}
			}
		}

		#region Helpers

		static void CreateStaticSpriteManager(Level level,
			SpriteList layer,
			LayerData ld = null)
		{
		}

		/// <summary>
		/// Turns one map backdrop into either a BackdropTile in the layer's tile array or a
		/// TextureSprite. A backdrop is cacheable when it has no animation frames, no movement name
		/// and script ID -1, and only cacheable backdrops become tiles. Each texture name is loaded
		/// once, and its DrawInfo is shared by every later backdrop with that name.
		/// backdropTextures records each texture the first time it is seen.
		/// </summary>
		public static void CreateBackdrop(int index,
			Level level,
			BackdropData bd,
			SpriteList newLayer,
			Dictionary<int, TextureSprite> scriptedSprites,
			Dictionary<string, DrawInfo> backdropTexturesLookup,
			List<BackdropLookupData> backdropTextures)
		{
			var dest = new Rectangle(bd.X, bd.Y, bd.W, bd.H);

			var angle = bd.Angle;
			var alpha = bd.Alpha;
			var origin = bd.Origin;
			var scriptid = bd.ScriptID;
			var source = bd.SourceRect;

			var maybeRects = bd.MaybeDefinedRects;

			var movementName = bd.MovementName;
			var args = bd.MovementArgs;

			var repeatX = bd.RepeatX;
			var repeatY = bd.RepeatY;

			var texId = bd.TextureId;
			var flipHoriz = bd.FlippedHoriz;
			var flipVert = bd.FlippedVert;

			var animFrames = bd.Animations;
			// A backdrop without its own animation speed uses 12. The animators later divide this
			// by 100, so 12 becomes 0.12.
			var animSpeed = bd.AnimSpeed.OrElse(12);
			var colorSwap = bd.ColorSwap;

			var daTex = newLayer.spriteHandler.AtlasManager;
			var bg = new BackdropLookupData(level.ColorSwaps, bd.Texture, colorSwap);

			var isCacheable = animFrames == 0 && string.IsNullOrEmpty(movementName) && scriptid == -1;

			DrawInfo drawInfo = null;
			// The first backdrop that uses a texture decides how it is stored. A later backdrop
			// with the same texture reuses that DrawInfo whether or not it is cacheable itself.
			if (backdropTexturesLookup.ContainsKey(bg.TextureName))
			{
				drawInfo = backdropTexturesLookup[bg.TextureName];
			}
			else
			{
				var tex = newLayer.spriteHandler.LoadBackdropTexture(bg);
				backdropTextures.Add(bg);

				//Cacheable backdrops go on the atlas when atlasing is enabled
				if (GameInfo.AtlasBackdrops && isCacheable)
				{
					var frame = new Frame(tex, new Rectangle(0, 0, tex.Width, tex.Height));
					drawInfo = daTex.AddFrame("backdrops", frame);
					drawInfo.texture = tex;

					if (GameInfo.InContentProcessor)
					{
						// In the content processor, a texture no larger than 500 in both
						// directions keeps an area the size of the texture. A 400 by 300 texture
						// keeps a 400 by 300 area, while a 600 by 300 texture gets
						// Rectangle.Empty.
						var isSmallTexture = frame.texture.Height <= 500 && frame.texture.Width <= 500;

						if (isSmallTexture)
						{
							drawInfo.area.Width = tex.Width;
							drawInfo.area.Height = tex.Height;
						}
						else
							drawInfo.area = Rectangle.Empty;
					}
				}
				else
				{
					drawInfo = new DrawInfo(tex, Rectangle.Empty);
				}

				backdropTexturesLookup[bg.TextureName] = drawInfo;
			}

			//If it's a backdroptile simply pass in its parameters to AddBackdropTile.
			if (isCacheable)
			{
				AddBackdroptile(
					newLayer,
					drawInfo.texture,
					index,
					drawInfo,
					dest,
					angle,
					alpha,
					flipHoriz,
					flipVert,
					source,
					repeatX,
					repeatY,
					animFrames,
					animSpeed,
					colorSwap
				);

				// A tile with a texture ID is findable under "<layer name>-<texture ID>", such as
				// "bg-tree". Two tiles with the same key on one layer make Add throw.
				if (texId != "")
				{
					level.storedBackdrops.Add(newLayer.layerName + "-" + texId, index);
				}

				return;
			}

			// Otherwise...

			// Do not create backdrops as sprites in the content processor
			if (!GameInfo.InContentProcessor)
			{
				var id = texId;
				// A movement name selects AddBackdropWithMovement, which also applies origin and
				// defined rectangles. Otherwise the backdrop becomes a plain or frame-animated
				// sprite.
				var newSprite = !movementName.IsNull()
					? AddBackdropWithMovement(level,
						dest,
						bg.OriginalTextureName,
						newLayer,
						flipHoriz,
						flipVert,
						source,
						colorSwap,
						movementName,
						id,
						args,
						angle,
						alpha,
						origin,
						maybeRects,
						animFrames,
						animSpeed)
					: AddAnimatedBackdrop(level,
						dest,
						bg.OriginalTextureName,
						newLayer,
						flipHoriz,
						flipVert,
						animFrames,
						animSpeed,
						source,
						colorSwap,
						id,
						angle,
						alpha);

				// Scripted backdrops join the same script-ID dictionary as scripted map sprites,
				// so the two must not share an ID.
				if (scriptid != -1)
				{
					scriptedSprites.Add(scriptid, newSprite);
					newSprite.definedRectangles = maybeRects.OrElse(null);
				}

				// Backdrop sprites with an ID are stored by it, and a later sprite with the same
				// ID replaces an earlier one.
				if (!string.IsNullOrEmpty(newSprite.spriteID))
				{
					level.storedSprites[newSprite.spriteID] = newSprite;
				}
			}
		}

		/// <summary>
		/// Builds one map sprite. It creates the base sprite, then its animation, layer, collision
		/// and movements, then applies a color swap, sorts it into the level's lists and stores it
		/// by ID. The first movement name and its arguments are published in MovementCreator's
		/// static "current" fields before anything else, and the parameterless movement creators
		/// read those fields.
		/// </summary>
		static TextureSprite CreateSpriteWithMovements(
			Level level,
			SpriteData sd,
			SpriteList[] layers,
			SillyOldParticleSystems oldParticleSystems)
		{
			var maybeColDef = sd.ColDef.ToNullable();

			var spriteClass = sd.SpriteClass;

			var spriteID = sd.SprID;
			// A sprite without an ID gets a generated unique one, so the storedSprites.Add below
			// does not collide on "".
			if (spriteID == "")
			{
				spriteID = GameInfo.UniqueSpriteId;
			}

			var moveId = sd.MovementType;

			var movementIDList = sd.MovementNames;
			var movementArgsList = sd.MovementArgsList;

			//First time, define the name and the args as the first ones
			var movementIDString = movementIDList[0];
			var movementArgs = movementArgsList[0];
			MovementCreator.currentMovementName = movementIDString;
			MovementCreator.currentArgs = movementArgs;

			var ts = AddSprite(level,
				sd.X,
				sd.Y,
				sd.W,
				sd.H,
				sd.Texture,
				sd.Angle.ToNullable(),
				sd.Alpha.ToNullable(),
				sd.Origin.ToNullable(),
				sd.FlipHor,
				sd.FlipVer);

			ts.spriteID = spriteID;
			ts.definedRectangles = sd.MaybeDefinedRectangles.OrElse(null);

			MovementCreator.currentSprite = ts;

			//Given texture and movement type, create the sprite animator for animated sequances
			var anims = CreateAnimation(level, ts, sd.Texture, movementIDString, movementArgs);

			MovementCreator.currentAnim = anims;

			ts.AlterableStrings["eventOnStart"] = sd.EventOnStart;
			ts.AlterableStrings["eventOnDestroy"] = sd.EventOnDestroy;
			ts.AlterableStrings["eventOnCheck"] = sd.EventOnCheck;
			ts.AlterableStrings["eventOnTouch"] = sd.EventOnTouch;

			var customLayer = sd.CustomLayer;

			var ColorSwap = sd.ColorSwap;
			if (ColorSwap >= 0) ts.ColorSwap = ColorSwap;

			// CustomLayer 0 or less uses the shared sprite layer. CustomLayer 1 uses layers[0],
			// the first map layer, and the number can go up to the extra slot after the map
			// layers.
			var listChosen = customLayer <= 0 ? level.spriteLayer : layers[customLayer - 1];

			MovementCreator.currentCustomLayer = customLayer;
			MovementCreator.currentLayer = listChosen;

			ts.Layer = listChosen;

			// With a collision definition, the sprite also gets an obstacle rectangle. Any Gravity
			// animator already attached at this point re-aims its detectors at the new definition.
			if (maybeColDef.HasValue)
			{
				ts.SetCollisionDefinition(maybeColDef.Value);
				ts.SetObstacleRect(maybeColDef.Value);

				foreach (var a in ts.SpriteAnimators)
					if (a is Gravity g)
						g.SetDetectors(ts.collisionDefinition);
			}

			//Create movements and animations.
			CreateMovement(level, ts, anims, moveId, movementIDList, movementArgsList, oldParticleSystems);


			// Color swaps are applied after the movements are built. The texture is loaded first
			// so that Recolor has pixels to work on.
			if (ts.ColorSwap != -1)
			{
				//Make sure it's loaded!!
				ts.LoadTexture();
				var swap = level.ColorSwaps[ts.ColorSwap];

				ts.Recolor(swap);
			}

			AddToLists(level, ts, spriteClass);

			// Add throws if another sprite was already stored with the same ID, including one
			// stored by a backdrop.
			level.storedSprites.Add(ts.spriteID, ts);

			return ts;
		}

		/// <summary>
		/// A door is an invisible sprite whose collision box runs from its position over Width by
		/// Height. Its destination map, target position, transition and flag to set are kept in
		/// AlterableValues and AlterableStrings for the door animators to read. "active" always
		/// starts at 1.
		/// </summary>
		private static Sprite CreateDoor(Level level, DoorData dd)
		{
			var door = new TextureSprite(level.sprites);
			door.Visible = false;
			door.SetPosition(dd.X, dd.Y);

			door.SetCollisionDefinition(0, 0, dd.Width, dd.Height);

			door.spriteID = dd.SpriteID;

			door.AlterableValues["newX"] = dd.NewX;
			door.AlterableValues["newY"] = dd.NewY;
			door.AlterableStrings["mapFileName"] = dd.MapFileName;
			door.AlterableValues["transition"] = dd.Transition;
			door.AlterableValues["active"] = 1;
			door.AlterableStrings["flagToSet"] = dd.FlagToSet;
			door.AlterableValues["flagValueToSet"] = dd.FlagValueToSet;

			if (dd.ActivateOnCollision == 1)
			{
				door.AddAnimator(new StandardTouchDoor(level, door));
			}
			else
			{
				door.AddAnimator(new StandardCheckDoor(level, door));
			}

			return door;
		}

		/// <summary>
		/// Builds an empty layer from layer data. With no ListType it is a plain SpriteList. The
		/// three known type names select a subclass, and any other name throws. The tiles array is
		/// sized to the backdrop count so that CreateBackdrop can fill tiles[i]. Slots for
		/// backdrops that become sprites keep their default value.
		/// </summary>
		public static SpriteList CreateSpriteList(Level level, LayerData layerData)
		{
			var LayerTint = layerData.LayerTint;
			var ListType = layerData.ListType;

			SpriteList currentLayer;
			if (!ListType.HasValue)
			{
				currentLayer = new SpriteList(level.sprites);
			}
			else
			{
				switch (ListType.Value)
				{
					case "ShiftableSpriteList":
						currentLayer = new ShiftableSpriteList(level.sprites);
						break;
					case "NonCullingSpriteList":
						currentLayer = new NonCullingSpriteList(level.sprites);
						break;
					case "GuardianChaseSpriteList":
						currentLayer = new GuardianChaseSpriteList(level.sprites);
						break;
					default:
						throw new Exception("Invalid spriteList-type.");
				}
			}

			currentLayer.LayerTint = LayerTint;
			currentLayer.layerName = layerData.Name;
			currentLayer.UpdateSpritesOffscreen = false;
			currentLayer.scrollingCoeff = layerData.ScrollCoeffs;

			if (layerData.Backdrops == null)
				currentLayer.tiles = new BackdropTile[0];
			else
				currentLayer.tiles = new BackdropTile[layerData.Backdrops.Count];

			return currentLayer;
		}

		/// <summary>
		/// A visible start-up sprite that also updates offscreen carries the StartEvents animator
		/// on the sprite layer. The event creator, handler and loader are then built in that order,
		/// because the loader takes the newly assigned level.gameEvents.
		/// </summary>
		private static void InitializeEventSystems(Level level,
			ContentManager content,
			out StartEvents startEvents,
			out GameEventCreator eventCreator)
		{
			var startUpSprite = new Sprite();
			startUpSprite.UpdateOffscreen = true;
			startUpSprite.Visible = true;
			startEvents = new StartEvents(level.sprites, level.gameEvents);
			startUpSprite.AddAnimator(startEvents);
			level.spriteLayer.AddSprite(startUpSprite);

			eventCreator = new GameEventCreator(level, level.hero, level.cam, content);
			level.gameEvents = new GameEventHandler(eventCreator);
			level.gameEventLoader = new GameEventLoader(content, level.gameEvents);
			eventCreator.ThisFrame = level.MainGameFrame;
		}

		/// <summary>
		/// The grid is indexed [row, column], which means [GridHeight, GridWidth], and starts with
		/// every cell empty. Each collision entry copies a cell of the ColLevel1 texture into one
		/// grid cell through AddNewTile. A map without collisions returns an all-empty grid.
		/// </summary>
		private static Tile[,] CreateCollisionGrid(SpriteHandler spriteHandler, LevelData map)
		{
			var collisionGrid = new Tile[map.GridHeight, map.GridWidth];

			var texture = TextureHandler.GetTexture("ColLevel1", spriteHandler.GameScreen.LoadHandle);

			// The texture size in tiles defines the cache. For example, a texture 4 tiles wide and
			// 5 tiles high gives 20 slots.
			collisionTypesX = texture.Width / Tile.tileWidth;
			collisionTypesY = texture.Height / Tile.tileHeight;

			collisionTileArray = new Tile[collisionTypesX * collisionTypesY];

			if (map.Collisions != null)
				foreach (var cd in map.Collisions)
					AddNewTile(cd.TileX, cd.TileY, cd.GridX, cd.GridY, collisionGrid);
			return collisionGrid;
		}

		/// <summary>
		/// Looks for a public static method on AnimationCreator named "Create" + the movement name
		/// + "Anims", such as "CreateGawkAnims" for "Gawk". If it exists, it is invoked with the
		/// sprite handler and the sprite. A result that is not a TextureSpriteAnimator becomes
		/// null. Otherwise the hard-coded table may fill anims through its ref parameter. The
		/// result can be null.
		/// </summary>
		private static TextureSpriteAnimator CreateAnimation(
			Level level,
			TextureSprite ts,
			string texture,
			string movementIDString,
			string[] movementArgs)
		{
			TextureSpriteAnimator anims = null;
			var methodName = "Create" + movementIDString + "Anims";
			var mi = typeof(AnimationCreator).GetMethod(methodName, BindingFlags.Static | BindingFlags.Public);

			object[] parameters = { level.sprites, ts };

			if (mi != null)
			{
				var animation = mi.Invoke(null, parameters);
				anims = animation as TextureSpriteAnimator;
			}
			else
				AnimationCreator.TryHardCodedAnimations(level, texture, ts, movementArgs, ref anims);

			ts.X = ts.X;
			return anims;
		}

		/// <summary>
		/// Adds movements for each entry in the name list. A public static parameterless "Create" +
		/// name + "Movement" on MovementCreator is invoked directly and skips the switch for that
		/// entry. Such methods get no arguments and read the static current fields, which still
		/// hold the first entry's name and arguments. Every other entry falls into the switch on
		/// movementID, which is the sprite's single MovementType rather than a value per entry.
		/// </summary>
		private static void CreateMovement(
			Level level,
			TextureSprite ts,
			TextureSpriteAnimator anims,
			int movementID,
			List<string> movementNameList,
			List<string[]> movementArgsList,
			SillyOldParticleSystems old)
		{
			#region get common variables

			var collisions = level.collisions;
			var cam = level.cam;
			var sl = level.spriteLayer;
			var hero = level.hero;

			#endregion

			for (var index = 0; index < movementNameList.Count; index++)
			{
				var movementName = movementNameList[index];
				var movementArgs = movementArgsList[index];

				var methodName = "Create" + movementName + "Movement";
				var methodInfo = typeof(MovementCreator).GetMethod(methodName, BindingFlags.Static | BindingFlags.Public);
				if (methodInfo != null && methodInfo.GetParameters().Length == 0)
				{
					methodInfo.Invoke(null, null);
					continue;
				}

				switch (movementID)
				{
					// Movement IDs 71 and 86 add nothing for this entry.
					case 71:
						continue;
					case 86:
						continue;
					case 1:
						MovementCreator.CreateLookAtHeroMovement(ts,
							collisions,
							cam,
							level.sprites,
							sl,
							hero,
							level.obstacleList,
							level.shadowRender);
						break;
					case 2:
						MovementCreator.CreateGawkMovement(
							ts,
							collisions,
							anims,
							cam,
							level.sprites,
							sl,
							hero,
							level.enemyList,
							level.explosionType1,
							level.shadowRender,
							movementArgs
						);
						break;
					case 3:
						MovementCreator.CreateMechanicMovement(ts, anims);
						break;
					case 4:
						MovementCreator.CreateSpikeballMovement(ts, level.sprites, hero, collisions, movementArgs);
						break;
					case 5:
						MovementCreator.CreateBirdMovement(ts, level.sprites, anims);
						break;
					case 6:
						MovementCreator.CreateTeapotMovement(
							ts,
							collisions,
							cam,
							level.sprites,
							sl,
							hero,
							anims,
							level.bulletList,
							level.enemyList,
							level.shadowRender
						);
						break;
					case 8:
						MovementCreator.CreateRockMovement(ts, anims, false, false, level.shadowRender);
						break;
					case 11: //npc_travelmentor mentor-checker!
						MovementCreator.CreateMentorTooHighCheckerMovement(
							level.sprites,
							ts,
							hero,
							level.gameEvents,
							level.availableEvents
						);
						break;
					case 13:
						MovementCreator.CreateMentorMovement(level, ts);
						break;
					case 14:
						MovementCreator.CreateBreakableBlockMovement(
							ts,
							level.sprites,
							collisions,
							level.gameEvents,
							level.availableEvents,
							level.npcList,
							sl,
							cam,
							level.enemyList,
							movementArgs
						);
						break;
					case 15:
						MovementCreator.CreateSearchShipMovement(ts, level);
						break;
					case 16:
						MovementCreator.CreateSpiderMovement(
							level,
							ts,
							anims,
							collisions,
							cam,
							level.sprites,
							sl,
							hero,
							level.obstacleList,
							level.shadowRender
						);
						break;
					case 17:
						MovementCreator.CreateProfessorMovement(
							ts,
							collisions,
							cam,
							level.sprites,
							sl,
							hero,
							level.obstacleList,
							anims,
							level.shadowRender
						);
						break;
					case 18:
						MovementCreator.CreateSteamCreatorMovement(ts, level.sprites, sl);
						break;
					case 22:
						MovementCreator.CreateHeroOverlappingRectangleMovement(level, ts, movementArgs);
						break;
					case 23:
						// BarbDust and BarbRocks are created once per level and shared by every
						// Barb. Case 49 creates the same BarbRocks with the same pool of 40, so
						// whichever of the two kinds comes first builds it.
						if (old.BarbDust == null)
						{
							old.BarbDust = new AnimatedParticleController(
								level.sprites,
								sl,
								6,
								"barb-dust",
								82,
								44,
								0,
								10,
								0,
								0,
								0.15f,
								1f,
								0.007f,
								true,
								new Vector2(39, 32)
							);
							level.particleSpriteContainer.AddAnimator(old.BarbDust);
							level.addToCapactiy += 6;
						}

						if (old.BarbRocks == null)
						{
							old.BarbRocks = new BulletParticles(
								level.sprites,
								sl,
								40,
								"barb-debris",
								12,
								13,
								0,
								4,
								-1,
								0,
								0.08f,
								1f,
								-1,
								0,
								null,
								null,
								null,
								new Rectangle(-6, -6, 12, 0),
								0.015f,
								true,
								false, false, false, 0, false, false, "", 0f, 1f
							);
							level.addToCapactiy += 40;
							level.particleSpriteContainer.AddAnimator(old.BarbRocks);
						}

						MovementCreator.CreateBarbMovement(
							ts,
							level.sprites,
							anims,
							hero,
							movementArgs,
							sl,
							collisions,
							cam,
							old.BarbDust,
							old.BarbRocks,
							level.explosionType1
						);
						break;
					case 24:
						MovementCreator.CreateCutoutShaderMovement(
							ts,
							level.sprites,
							movementArgs,
							level.listOfLayers.ToArray()
						);
						break;
					case 25:
						// Case 41 creates SteamBombFumes with a pool of 10 and case 25 with a pool
						// of 20. The first sprite of either kind decides the pool size and the
						// capacity added.
						if (old.SteamBombFumes == null)
						{
							old.SteamBombFumes = new AnimatedParticleController(
								level.sprites,
								sl,
								20,
								"fumes",
								29,
								28,
								0,
								17,
								0,
								0,
								0f,
								1f,
								0.04f,
								true,
								new Vector2(14.5f, 52)
							);
							level.particleSpriteContainer.AddAnimator(old.SteamBombFumes);
							level.addToCapactiy += 20;
						}

						MovementCreator.CreateSteambombMovement(
							ts,
							collisions,
							cam,
							level.sprites,
							sl,
							hero,
							anims,
							level.enemyList,
							false,
							level.obstacleList,
							old.SteamBombFumes,
							false,
							level.shadowRender
						);
						break;
					case 26:
						MovementCreator.CreateRingMovement(
							ts,
							level,
							level.sprites,
							anims,
							sl,
							hero,
							movementArgs,
							level.ringList,
							level.GetRingParticles()
						);
						break;
					case 27:
						MovementCreator.CreateBalloonMovement(
							ts,
							level.sprites,
							anims,
							level.ringList,
							sl,
							movementArgs
						);
						break;
					case 28:
						MovementCreator.CreateTooltipMovement(ts, level.sprites, level.guiUpdater, movementArgs);
						break;
					case 29:
						MovementCreator.CreateRaincloudMovement(
							ts,
							level.sprites,
							collisions,
							level.obstacleList,
							hero,
							sl,
							level.npcList,
							cam,
							movementArgs
						);
						break;
					case 30:
						MovementCreator.CreateCloudWaterMovement(
							level.sprites,
							level.npcList,
							level.enemyList,
							level.pickUpObjectList,
							collisions,
							hero,
							cam,
							ts,
							sl,
							movementArgs,
							level.gameEvents,
							level.availableEvents,
							level.bulletList
						);
						break;
					case 31:
						MovementCreator.CreateDoorMovement(level.sprites, anims, ts, movementArgs);
						break;
					case 32:
						MovementCreator.CreateTorchMovement(
							ts,
							level.sprites,
							anims,
							hero,
							movementArgs,
							level.gameEvents,
							level.availableEvents,
							level.guiUpdater
						);
						break;
					case 33:
						MovementCreator.CreateTimerMovement(
							ts,
							level.sprites,
							movementArgs,
							level.gameEvents,
							level.availableEvents
						);
						break;
					case 34:
						MovementCreator.CreateContainerWaterMovement(
							level.sprites,
							level.gameEvents,
							level.availableEvents,
							sl,
							ts,
							movementArgs
						);
						break;
					case 35:
						MovementCreator.CreateSpikeMovement(level.sprites, ts, movementArgs);
						break;
					case 36:
						MovementCreator.CreateFishMovement(ts, level.sprites, hero, collisions, anims, movementArgs);
						break;
					case 37:
						MovementCreator.CreateBarbNestMovement(
							ts,
							level.sprites,
							hero,
							sl,
							level.enemyList,
							movementArgs
						);
						break;
					case 38:
						MovementCreator.CreateWaterfallMovement(level.sprites, ts, hero, sl, movementArgs);
						break;
					case 39:
						if (old.WindholeParticles == null)
						{
							old.WindholeParticles = new WindholeParticleController(
								level.sprites,
								sl,
								100,
								@"Levels\Level2\wind-clouds",
								32,
								32,
								level.obstacleList
							);

							level.particleSpriteContainer.AddAnimator(old.WindholeParticles);
							level.addToCapactiy += 100;
						}

						MovementCreator.CreateWindHoleMovement(
							level.sprites,
							ts,
							hero,
							sl,
							level.enemyList,
							level.npcList,
							level.pickUpObjectList,
							level.obstacleList,
							movementArgs,
							cam,
							old.WindholeParticles
						);
						break;
					case 40:
						MovementCreator.CreateDungeonBreakableBlockMovement(
							ts,
							level.sprites,
							collisions,
							sl,
							cam,
							level.gameEvents,
							level.availableEvents,
							movementArgs
						);
						break;
					case 41:
						if (old.SteamBombFumes == null)
						{
							old.SteamBombFumes = new AnimatedParticleController(
								level.sprites,
								sl,
								10,
								"fumes",
								29,
								28,
								0,
								17,
								0,
								0,
								0,
								1f,
								0.04f,
								true,
								new Vector2(14.5f, 52)
							);

							level.particleSpriteContainer.AddAnimator(old.SteamBombFumes);
							level.addToCapactiy += 10;
						}

						// The particles used by steambomb creators get the shared fumes
						// controller, so the fumes are created first in the same case.
						if (old.SteambombParticles == null)
						{
							old.SteambombParticles = new SteambombParticles(
								level.sprites,
								sl,
								10,
								level.pickUpObjectList,
								collisions,
								cam,
								hero,
								level.enemyList,
								level.obstacleList,
								old.SteamBombFumes,
								level.shadowRender
							);

							level.particleSpriteContainer.AddAnimator(old.SteambombParticles);
							level.addToCapactiy += 10;
						}

						MovementCreator.CreateSteambombCreatorMovement(
							ts,
							collisions,
							cam,
							level.sprites,
							old.SteambombParticles,
							hero,
							anims,
							level.enemyList,
							level.pickUpObjectList,
							level.obstacleList,
							movementArgs
						);
						break;
					case 42: //special steambomb that just ticks in place!
						MovementCreator.CreatePlugMovement(
							ts,
							collisions,
							cam,
							level.sprites,
							sl,
							hero,
							anims,
							level.enemyList,
							false,
							level.obstacleList,
							level.shadowRender
						);
						break;
					case 43:
						MovementCreator.CreateSwitchMovement(
							level.sprites,
							ts,
							anims,
							level.gameEvents,
							level.availableEvents,
							hero,
							level.npcList,
							movementArgs
						);
						break;

					case 44:
						MovementCreator.CreateTargetMovement(level.sprites, ts, sl, hero);

						break;

					case 45: //Molt not actually moving
						MovementCreator.CreateMoltMovement(
							level.sprites,
							ts,
							anims,
							collisions,
							hero,
							sl,
							level.enemyList,
							movementArgs,
							level.explosionType1,
							old.MoltDamageParticles,
							level.GetFlameParticles()
						);
						break;

					case 46:
						MovementCreator.CreateCheckpointMovement();
						break;

					case 47:
						// The jug water controller is created in the same null check as the break
						// particles, so both exist once the first jug has been built.
						if (old.JugBreakParticles == null)
						{
							old.JugBreakParticles = new BulletParticles(
								level.sprites,
								sl,
								4,
								@"levels\level2\jug",
								48,
								48,
								4,
								1,
								-1,
								0,
								0.15f,
								1f,
								-1,
								0,
								null,
								null,
								null,
								Rectangle.Empty,
								0.06f,
								true,
								false, false, false, 0, false, false, "", 0f, 1f
							);

							level.particleSpriteContainer.AddAnimator(old.JugBreakParticles);
							level.addToCapactiy += 4;

							old.JugWaterParticles = new JugWaterParticleController(
								level.sprites,
								sl,
								20,
								@"effects\waterDrop_12x12_strip3",
								12,
								12,
								level.npcList,
								collisions
							);
							level.particleSpriteContainer.AddAnimator(old.JugWaterParticles);
							level.addToCapactiy += 20;
						}

						MovementCreator.CreateJugMovement(
							ts,
							movementArgs,
							collisions,
							cam,
							level.sprites,
							sl,
							hero,
							anims,
							level.enemyList,
							false,
							level.obstacleList,
							level.shadowRender,
							old.JugBreakParticles,
							level.dustParticles,
							old.JugWaterParticles
						);
						break;

					case 48:
						if (old.WallParticles == null)
						{
							old.WallParticles = new BulletParticles(
								level.sprites,
								sl,
								4,
								@"levels\level2\brick-particle",
								56,
								46,
								0,
								1,
								-1,
								0,
								0.15f,
								1f,
								-1,
								0,
								null,
								null,
								null,
								Rectangle.Empty,
								0.05f,
								true,
								false, false, false, 0, false, false, "", 0f, 1f
							);

							level.particleSpriteContainer.AddAnimator(old.WallParticles);
							level.addToCapactiy += 4;
						}

						MovementCreator.CreatePlantMovement(
							level.sprites,
							ts,
							sl,
							movementArgs,
							level.gameEvents,
							level.availableEvents,
							level.npcList,
							old.WallParticles,
							anims
						);
						break;
					case 49: // pike pillar creator!
						if (old.BarbRocks == null)
						{
							old.BarbRocks = new BulletParticles(
								level.sprites,
								sl,
								40,
								"barb-debris",
								12,
								13,
								0,
								4,
								-1,
								0,
								0.08f,
								1f,
								-1,
								0,
								null,
								null,
								null,
								new Rectangle(-6, -6, 12, 0),
								0.015f,
								true,
								false, false, false, 0, false, false, "", 0f, 1f
							);
							level.addToCapactiy += 40;
							level.particleSpriteContainer.AddAnimator(old.BarbRocks);
						}

						MovementCreator.CreateSpikePillarMovement(
							level.sprites,
							hero,
							ts,
							level.obstacleList,
							level.enemyList,
							sl,
							collisions,
							old.BarbRocks,
							movementArgs
						);
						break;
					case 50:
						MovementCreator.CreateMovingSpikePillarMovement(
							level.sprites,
							hero,
							ts,
							level.obstacleList,
							level.enemyList,
							sl,
							movementArgs
						);
						break;
					case 53:
						MovementCreator.CreateTotemMovement(
							level.sprites,
							ts,
							anims,
							movementArgs,
							level.npcList,
							collisions,
							level.obstacleList,
							hero,
							level.enemyList,
							level.availableEvents,
							level.gameEvents
						);
						break;
					case 54:
						MovementCreator.CreateWalkRandomlyMovement(
							ts,
							collisions,
							cam,
							level.sprites,
							sl,
							hero,
							level.obstacleList,
							level.shadowRender,
							movementArgs
						);
						break;
					case 55:
						MovementCreator.CreateGnomeMovement(
							ts,
							collisions,
							anims,
							cam,
							level.sprites,
							sl,
							hero,
							level.enemyList,
							level.pickUpObjectList,
							level.obstacleList,
							level.explosionType1,
							level.shadowRender
						);
						break;
					case 56:
						MovementCreator.CreateStationaryBalloonMovement(ts, level.sprites, anims, sl, movementArgs);
						break;
					case 57:
						// The smoke controller is put on the layer of the first chimney sprite
						// built. Later chimneys on other layers share it.
						if (old.ChimneySmokeParticles == null)
						{
							old.ChimneySmokeParticles = new SmokeParticleController(
								level.sprites,
								ts.Layer,
								12,
								@"Levels\Level1\chimney-smoke",
								73,
								58,
								0,
								7,
								-1,
								0,
								0.15f,
								1f,
								false,
								new Vector2(0, 0)
							);

							level.particleSpriteContainer.AddAnimator(old.ChimneySmokeParticles);
							level.addToCapactiy += 12;
						}

						MovementCreator.CreateChimneySmokeEmitterMovement(
							level,
							ts,
							old.ChimneySmokeParticles,
							movementArgs
						);
						break;

					case 58:
						MovementCreator.CreateGnomeDoorMovement(ts, level.sprites, anims, sl);
						break;

					case 59:
						MovementCreator.CreateTeleportEffectMovement(ts, level.sprites, anims, sl);
						break;
					case 60:
						MovementCreator.CreateRuinMovement(ts, level.sprites, anims, sl);
						break;
					case 62:
						MovementCreator.CreateFlyingTargetMovement(level.sprites, ts, sl, hero);
						break;
					case 63:
						MovementCreator.CreateOneWayDoorMovement(level.sprites, ts, anims, hero);
						break;
					case 64:
						MovementCreator.CreateCrashedPirateShipMovement(level, ts);
						break;
					case 65:
						MovementCreator.CreateAlphonseMovement(ts, anims, sl);
						break;
					case 66:
						MovementCreator.CreatePirateMovement(ts);
						break;
					case 67:
						MovementCreator.CreatePirateTurretMovement(level.sprites, ts, anims);
						break;
					case 68:
						MovementCreator.CreateSignPostMovement(level.sprites, ts, hero, movementArgs);
						break;
					case 69:
						MovementCreator.CreatePirateEntranceBlockMovement(level.sprites, level, ts, anims, sl);
						break;
					case 70:
						MovementCreator.CreatePirateBlock(
							level,
							level.sprites,
							ts,
							movementArgs,
							collisions,
							level.obstacleList,
							level.enemyList,
							level.gameEvents,
							level.availableEvents
						);
						break;
					case 73:
						MovementCreator.CreateChestMovement(
							level.sprites,
							ts,
							anims,
							hero,
							sl,
							level.obstacleList,
							level.heroMove.animator,
							movementArgs
						);
						break;
					case 74:
						MovementCreator.CreateAlphonseGunnerMovement(level, ts, anims);
						break;
					case 75:
						MovementCreator.CreateVineMovement(level.sprites, ts, anims, movementArgs);
						break;
					case 76:
						MovementCreator.CreateGrassDryMovement(level.sprites, ts, anims);
						break;
					case 77:
						// Uses the fifth list in level.listOfLayers, so the map needs at least
						// that many layers before trees are built.
						MovementCreator.CreateTreeMovement(level.sprites, ts, sl, level.listOfLayers[4]);
						break;
					case 78:
						MovementCreator.CreateStalagmiteSpikeFallingMovement(
							level.sprites,
							ts,
							movementArgs,
							collisions,
							level.obstacleList,
							anims
						);
						break;
					case 79:
						MovementCreator.CreateBoulderRollingMovement(level, ts);
						break;
					case 82:
						MovementCreator.CreatePenguinShopMovement(level.sprites, ts, hero, anims, movementArgs);
						break;
					case 83:
						MovementCreator.CreateGuardian2Movement(ts, anims, movementArgs);
						break;
					case 84:
						MovementCreator.CreateLavaMonkeyMovement();
						break;
					case 85:
						MovementCreator.CreateSporePlantMovement(level.sprites, ts, hero, anims, sl, movementArgs,
							level.obstacleList, level.npcList, level.enemyList);
						break;
					case 88:
						MovementCreator.CreateLavaMovement();
						break;
					case 89:
						MovementCreator.CreateBoulderBlockMovement();
						break;
					case 90:
						MovementCreator.CreateBoulderRollingCheckerMovement(level.sprites, ts, movementArgs);
						break;
					case 91:
						MovementCreator.CreateBoulderRollingSpawnerMovement(level.sprites, ts, movementArgs);
						break;
					case 92:
						MovementCreator.CreateSporePlantDudMovement(level.sprites, ts, anims, movementArgs);
						break;
					case 93:
						MovementCreator.CreateFireHoleMovement(level.sprites, ts, movementArgs);
						break;
					case 94:
						MovementCreator.CreateScrewMovement();
						break;
					case 95:
						MovementCreator.CreateMiniBossDungeon2Movement(level.sprites, ts, anims);
						break;
					case 96:
						MovementCreator.CreateLavaCorridorMovement(level.sprites, ts, movementArgs);
						break;
					case 97:
						MovementCreator.CreateOwlTempleGuardianMovement(level.sprites, ts, collisions,
							level.obstacleList);
						break;
					case 98:
						MovementCreator.CreateBuccanaryItemsMovement(level.sprites, ts, level.availableEvents);
						break;
					case 100:
						MovementCreator.CreateGuardianDoorMovement(level.sprites, ts);
						break;
					case 104:
						MovementCreator.CreateFlippingPlatformMovement(level.sprites, ts);
						break;
					case 105:
						MovementCreator.CreateInstaDeathAreaMovement(level.sprites, ts, movementArgs);
						break;
					case 106:
						MovementCreator.CreatePlatformPillarMovement(level, ts, movementArgs);
						break;
					case 107:
						MovementCreator.CreateAirLockDoorMovement(level.sprites, ts);
						break;
					case 108:
						MovementCreator.CreateAirLockButtonMovement(level.sprites, ts, movementArgs);
						break;
					case 109:
						MovementCreator.CreateButtonSpikeMovement(level.sprites, ts);
						break;
					case 110:
						MovementCreator.CreateBombomanHouseManagerMovement(level.sprites, ts);
						break;
					case 111:
						MovementCreator.CreateEnemySpriteBatMovement(
							level.sprites,
							ts,
							movementArgs,
							collisions,
							level.obstacleList
						);
						break;
					case 112:
						MovementCreator.CreateEnemyTurnerMovement(level.sprites, ts);
						break;
					case 113:
						MovementCreator.CreateBlockerMovement(level.sprites, ts, movementArgs);
						break;
					case 114:
						MovementCreator.CreateDistantSoundMovement(level.sprites, ts, hero, movementArgs);
						break;
					case 115:
						MovementCreator.CreateSpawnerEnemyBattleMovement(level.sprites, ts);
						break;
					case 116:
						MovementCreator.CreateGuardian1BlockageMovement(level.sprites, ts);
						break;
					case 117:
						MovementCreator.CreateFiringRangeControllerMovement(ts);
						break;
					case 118:
						MovementCreator.CreateFiringRangeTargetMovement(ts, movementArgs);
						break;
					case 120:
						MovementCreator.CreateInvisibleNPCMovement(ts, movementArgs);
						break;
					case 121:
						MovementCreator.CreateRespawnerMovement(ts, movementArgs);
						break;
					case 122:
						MovementCreator.CreateSporeSpawnAreaMovement(ts, movementArgs);
						break;
					case 123:
						MovementCreator.CreatePirateRoomMovement(ts, movementArgs);
						break;
					case 124:
						MovementCreator.CreateHidingSpotMovement(ts, movementArgs);
						break;
					case 125:
						MovementCreator.CreatePirateLadderMovement(ts, movementArgs);
						break;
					case 126:
					case 127:
						MovementCreator.CreateDryGrassPatchMovement(ts, movementArgs);
						break;
					case 128:
						MovementCreator.CreateLanternMovement();
						break;
					case 129: // actually buccaneer mini boss level 1
						MovementCreator.CreateMiniBossDungeon2Movement(level.sprites, ts, anims);
						break;
					case 130:
						MovementCreator.CreateAdventElevatorMovement();
						break;
					case 131:
						MovementCreator.CreateTalkingNPCMovement(ts, movementArgs);
						break;
					case 132:
						MovementCreator.CreatePirateExplosivesMovement();
						break;
					case 133:
						MovementCreator.CreatePirateDreadnoughtMovement();
						break;
					default: // created here so that sprites have the opportunity to be created without a known scripted movement (for the world editor)
					{
						// Unknown IDs still get a movement by name through InstanceCreator. An
						// empty name or "(none)" leaves the sprite without a movement.
						if (!string.IsNullOrEmpty(movementName) && movementName != "(none)")
						{
							InstanceCreator.CreateSpriteWithMovement(level, ts, movementName, movementArgs);
						}

						break;
					}
				}
			}
		}

		/// <summary>
		/// Sorts a sprite into the level's lists by its SpriteClass. Classes 5, 6, 9 and 11 also
		/// make it an active obstacle. Class 8 goes into the ring list and class 12 into the hazard
		/// list, both keyed by sprite ID, and in those two cases the sprite subscribes to the list.
		/// Class 10 and any unlisted class are put in no list.
		/// </summary>
		private static void AddToLists(Level level, TextureSprite ts, int classID)
		{
			switch (classID)
			{
				case 1:
					level.AddToNpcList(ts);
					break;
				case 2:
					level.AddToEnemyList(ts);
					break;
				case 3:
					level.AddToPickupList(ts);
					break;
				case 4:
					level.AddToNpcList(ts);
					level.AddToPickupList(ts);
					break;
				case 5:
					level.AddToObstacleList(ts);
					ts.ObstacleEnabled = true;
					break;
				case 6:
					level.AddToNpcList(ts);
					level.AddToObstacleList(ts);
					ts.ObstacleEnabled = true;
					break;
				case 7:
					level.AddToEnemyList(ts);
					level.AddToNpcList(ts);
					break;
				case 8:
					// Dictionary-style Add, so two ring sprites with the same ID would throw here,
					// and the same holds for hazards below.
					level.ringList.Add(ts.spriteID, ts);
					ts.addListSubscription(level.ringList);
					break;
				case 9:
					level.AddToObstacleList(ts);
					level.AddToEnemyList(ts);
					ts.ObstacleEnabled = true;
					break;
				case 11: //used currently for no enemy _OR_ flying enemy npcs
					level.AddToNpcList(ts);
					level.AddToPickupList(ts);
					level.AddToObstacleList(ts);
					ts.ObstacleEnabled = true;
					break;
				case 12:
					level.hazardList.Add(ts.spriteID, ts);
					ts.addListSubscription(level.hazardList);
					break;
				default: //10
					break;
			}
		}

		#endregion

		/// <summary>
		/// Returns the texture names used by the hero sprite.
		/// </summary>
		/// <returns></returns>
		public static string[] GetHeroTextureList()
		{
			return new[]
			{
				"hero",
				"hero2",
				"otusDream_112x96",
				"sprOtusSpreadWings_112x96_strip9",
				"sprOtusDive_strip5",
				"sprOtusFallingEyesOpen_112x96_strip4",
				"sprOtusShock_112x96_strip5",
				"sprOtusShockPart2_112x96",
				"sprOtusStumble_112x96_strip9",
				"sprOtusDeathSpin_strip9",
				"sprOtusDie_112x96_strip12",
				"sprOtusTreasure_strip7",
				"sprOtusDashSide",
				"sprOtusDrink_112x96_strip16",
				"sprOtusPowerup_112x96_strip8",
				"sprOtusStand",
				"sprOtusCower_112x96_strip10",
				"sprOtusCowerEnd_112x96_strip2",
				"sprOtusDepressedStart_strip4",
				"sprOtusDepressedDown_strip2",
				"sprOtusDepressedUp_strip2",
				"sprOtusDepressedRecover_strip2",
				"sprOtusNervousStart_strip4",
				"sprOtusNervousL_strip2",
				"sprOtusNervousR_strip2",
				"sprOtusNervousEnd_strip3",
				"sprOtusSmile_strip4",
				"sprOtusSubtleNervousBegin_strip4",
				"sprOtusSubtleNervous_strip6",
				"sprOtusSubtleNervousEnd_strip1",
				"sprOtusEnterDoor_112x96_strip13",
				"sprOtusEat_strip5",
				"sprThrow_strip6",
				"sprWebbed",
				"sprGrab_strip2",
				"sprOtusWalkSerious_strip8",
				"sprOtusWalkBlank_strip8",
				"sprOtusWalkSad_strip8",
				"startRun_strip5",
				"turnToRun_strip5",
				"startToFly_strip8",
				"turnToFly_strip9",
				"flyUpStart_strip8",
				"flyDownStart_strip6",
				"run_strip8",
				"otusTiredFlight_strip8",
				"startToFlyCarry_strip8",
				"turnToFlyCarry_strip9",
				"flyUpStartCarry_strip8",
				"flyDownStartCarry_strip6",
				"recoverFromStun_strip4",
				"recoverSlowly_strip9",
				"roll_strip8",
				"rollGround_strip6",
				"turnBack_strip9",
				"eatThrow_strip7",
				"eatChomp_strip3",
				"exitLoop_strip8",
				"exitEnd_strip4",
				"exitSad_strip15",
				"drinkTea_strip15",
				"sitDown_strip14",
				"sitTalk_strip17",
				"standUp_strip6",
				"turnBackToFront_strip6",
				@"Crawl\twitching_strip2",
				@"Crawl\stirring_strip2",
				@"Crawl\sitUp_strip8",
				@"Crawl\twitchSitting_strip2",
				@"Crawl\turnToCrawl_strip7",
				@"Crawl\crawlRight_strip8",
				@"Crawl\crawlLeft_strip8",
				@"Crawl\crawlToSit_strip7",
				@"Crawl\sitToStand_strip6"
			};
		}

		/// <summary>
		/// Prepares the save for the target map and adds a MainGameFrame screen for it. The level
		/// itself is built later by the new screen. With newGame, the given save is replaced by a
		/// fresh one at "dreamScene2", position (600, 807). Explicit x and y override the saved
		/// position, and a null slot becomes 0. The spawn door, flying, carried gunner, preloaded
		/// data, transition and music options are passed to the frame unchanged.
		/// </summary>
		public static void MoveToMap(
			SaveGameStructure save,
			int? saveSlot = null,
			string doorToSpawnAt = null,
			bool newGame = false,
			int? x = null,
			int? y = null,
			bool flying = false,
			LevelData preloadedLevel = null,
			Transitions transitionType = Transitions.CircleFade,
			float secondsTransition = 1f,
			string carryingSprite = null,
			bool continueMusic = false)
		{
			if (newGame)
			{
				save = ConstructSaveFromMapInfo("dreamScene2", false, 600, 807, saveSlot);
			}

			if (x != null)
				save.savedX = x.Value;
			if (y != null)
				save.savedY = y.Value;

			save.saveSlot = saveSlot.ToOption().OrElse(0);

			//Create a new checkpoint based on the save
			Checkpoint newCheckPoint = default(Checkpoint);
			// The checkpoint is the save's position and map. LastCheckPointSave gets its own copy
			// made by CloneStructure.
			newCheckPoint.position = new Vector2(save.savedX, save.savedY);
			newCheckPoint.levelName = save.mapfileName;

			//We tell it to load its character, load its level, and so forth.
			var newLevel = new MainGameFrame(newCheckPoint.levelName);

			// continue the music?
			newLevel.ContinueMusic = continueMusic;

			// player starts flying
			newLevel.PlayerFlyAtStart = flying;

			// and might carry a gunner
			newLevel.CarriedGunnerAtStart = carryingSprite;

			newLevel.doorToSpawnAt = doorToSpawnAt;

			newLevel.LevelData = preloadedLevel;

			newLevel.transitionType = transitionType;
			newLevel.TransitionOnTime = TimeSpan.FromSeconds(secondsTransition);

			// LoadedSave must be set before the screen is added, because LoadLevelIni reads it
			// when the frame builds the level.
			LoadedSave = save;
			GameInfo.levelName = save.mapfileName;
			GameInfo.lastCheckpoint = newCheckPoint;
			GameInfo.LastCheckPointSave = SaveGameStructure.CloneStructure(save);

			GameInfo.ScreenManager.AddScreen(newLevel);
		}

		/// <summary>
		/// Retargets an existing save to another map, then forwards with newGame false. The default
		/// transition here is ColorFade, while the main overload uses CircleFade.
		/// </summary>
		public static void MoveToMap(string mapFileName, SaveGameStructure existingSave, int? saveSlot = null,
			int? x = null, int? y = null, 
			string doorToSpawnAt = null, bool flying = false, LevelData preloadedLevel = null, 
			Transitions transitionType = Transitions.ColorFade, 
			float transitionSeconds = 1f,
			string carryingSprite = null,
			bool continueMusic = false)
		{
			existingSave.mapfileName = mapFileName;
			MoveToMap(existingSave, saveSlot, doorToSpawnAt, false, x, y, flying, preloadedLevel, transitionType,
				transitionSeconds, carryingSprite, continueMusic);
		}

		/// <summary>
		/// Builds a fresh save for the named map and moves there. If newGame is true, MoveToMap
		/// discards that save in favor of the "dreamScene2" one.
		/// </summary>
		public static void CreateNewGame(string mapFileName, bool isFullPath = false,
			int? saveSlot = null, int? x = null, int? y = null, bool newGame = false, bool flying = false,
			string doorToSpawnAt = null, LevelData preloadedLevel = null,
			Transitions transitionType = Transitions.ColorFade, float transitionSeconds = 1f)
		{
			var save = ConstructSaveFromMapInfo(mapFileName, isFullPath, x, y, saveSlot);
			MoveToMap(save, saveSlot, doorToSpawnAt, newGame, x, y, flying, preloadedLevel, transitionType,
				transitionSeconds);
		}

		public static void CreateNewGame(int saveSlot)
		{
			// Starts a fresh save in the given slot at "dreamScene2", position (600, 807), with
			// every other MoveToMap option at its default.
			var save = ConstructSaveFromMapInfo("dreamScene2", false, 600, 807, saveSlot);
			MoveToMap(save);
		}

		/// <summary>
		/// Creates a save with 75 of 75 health, no money and the given map. A full path is first
		/// reduced to its path inside Maps. A null x or y is stored as int.MinValue, which AddHero
		/// treats as no saved position, so the map's default position is used. Omitted x and y
		/// default to 0, not null.
		/// </summary>
		private static SaveGameStructure ConstructSaveFromMapInfo(
			string mapFileName,
			bool isFullPath = false,
			int? x = 0,
			int? y = 0,
			int? saveSlot = null)
		{
			var realMapName = mapFileName;
			if (isFullPath)
			{
				realMapName = GetRelativePath(realMapName);
			}

			var save = new SaveGameStructure
			{
				MaxHealth = 75,
				saveSlot = 0,
				money = 0,
				currentHealth = 75,
				mapfileName = realMapName,
				savedX = x.ToOption().OrElse(int.MinValue),
				savedY = y.ToOption().OrElse(int.MinValue)
			};

			return save;
		}

		/// <summary>
		/// Keeps only the part after the first "Maps\" and cuts it at the first '.'. For example,
		/// "Data\Maps\cave\deep.ini" gives "cave\deep". A path without "Maps\" is returned as it
		/// was.
		/// </summary>
		private static string GetRelativePath(string fullPath)
		{
			var indexOfMaps = fullPath.IndexOf(@"Maps\", StringComparison.Ordinal);
			if (indexOfMaps == -1)
			{
				// not a full path (probably relative already)
				return fullPath;
			}

			var inMapRelativePath = fullPath.Remove(0, indexOfMaps + 5);
			var filenameParts = inMapRelativePath.Split('.');
			return filenameParts[0];
		}
		/// <summary>
		/// Reads the binary map named after the save's map file name.
		/// </summary>
		private static LevelData ParseObmLevelData(Level level)
		{
			return ObmReader.Deserialize(level.CurrentPlayerInfo.mapfileName);
		}

		/// <summary>
		/// Waits for any registered preload to finish, so the preload and this load never read
		/// content at the same time. If Data/Maps/&lt;map&gt;.obm exists it is read, otherwise the
		/// text map is parsed. The resulting data goes to LoadLevelIni.
		/// </summary>
		public static void LoadLevel(
			Level level,
			MainGameFrame gameFrame,
			ContentManager content,
			ref TextureSprite hero,
			Option<LevelData> levelData)
		{
			// A preload still running on the title screen's thread is waited for first.
			if (preloadThread != null)
			{
				preloadThread.Join();
				preloadThread = null;
			}

			var thisLevel = level.CurrentPlayerInfo.mapfileName;
			GameInfo.levelName = thisLevel;

			var obmFilename = Path.Combine("Data", "Maps", level.CurrentPlayerInfo.mapfileName + ".obm");

			var data = ResExt.Exists(obmFilename) ? ParseObmLevelData(level) : ParseLevelData(level);

			LoadLevelIni(level, gameFrame, content, ref hero, data);
		}

		/// <summary>
		/// Returns the first line that does not start with "//", or null at the end of input. Lines
		/// shorter than two characters, including empty ones, are returned. Given "// a", "// b",
		/// "x=1", it returns "x=1".
		/// </summary>
		public static string ReadLineStripComments(StringReader re)
		{
			string line = "//";
			while (line != null && line.Length >= 2 && line.Substring(0, 2).Equals("//"))
			{
				line = re.ReadLine();
			}

			return line;
		}

		/// <summary>
		/// Same lookup as AddNewTile but without the check for a missing cache, so it relies on
		/// CreateCollisionGrid having run. On a cache miss, CreateNewTile builds the tile and
		/// writes it into the grid cell. On a hit, the shared tile goes into the cell.
		/// </summary>
		public static void ConvertTo(
			int imageX,
			int imageY,
			int gridX,
			int gridY,
			Tile[,] collisionMap)
		{
			var index = imageY * collisionTypesX + imageX;

			if (collisionTileArray[index] == null)
			{
				var tile = CreateNewTile(imageX, imageY, gridX, gridY, collisionMap);
				collisionTileArray[index] = tile;
			}
			else
			{
				collisionMap[gridY, gridX] = collisionTileArray[index];
			}
		}

		/// <summary>
		/// Does nothing while no cache exists. Otherwise it reuses the tile for that texture cell
		/// or builds one. With 10 columns, cell (4, 1) uses slot 14, and every later use of (4, 1)
		/// gets the same Tile.
		/// </summary>
		public static void AddNewTile(
			int imageX,
			int imageY,
			int gridX,
			int gridY,
			Tile[,] collisionMap)
		{
			if (collisionTileArray != null)
			{
				var index = imageY * collisionTypesX + imageX;
				if (collisionTileArray[index] == null)
				{
					var tile = CreateNewTile(imageX, imageY, gridX, gridY, collisionMap);
					collisionTileArray[index] = tile;
				}
				else
				{
					collisionMap[gridY, gridX] = collisionTileArray[index];
				}
			}
		}

		/// <summary>
		/// Derives a tile's collision kind and flags from the tile's row and column in the
		/// collision texture. The defaults are a solid obstacle that counts as floor, with no
		/// on-top or border flag and no thorn. Any row above 4 keeps these defaults. The Tile
		/// constructor takes the row before the column.
		/// </summary>
		private static Tile CreateNewTile(
			int imageX,
			int imageY,
			int gridX,
			int gridY,
			Tile[,] collisionMap)
		{
			var ct = CollisionType.Obstacle;
			bool onTopObstacle = false;
			bool border = false;
			var isFloor = true;
			var isThorn = false;

			switch (imageY)
			{
				// In row 0, column 1 is a platform with no other flags. Columns 2 to 7 stay
				// obstacles but gain the on-top and border flags, and column 8 and beyond get only
				// the on-top flag. Column 0 keeps the defaults.
				case 0:
					if (imageX >= 1 && imageX < 8)
					{
						if (imageX == 1)
							ct = CollisionType.Platform;

						if (imageX >= 2)
						{
							onTopObstacle = true;
							border = true;
						}
					}
					else if (imageX >= 8)
					{
						onTopObstacle = true;
					}

					break;
				// Every tile in row 1 is on-top. Columns 2 and beyond become bordered platforms,
				// while columns 0 and 1 stay obstacles.
				case 1:
					onTopObstacle = true;

					if (imageX > 1)
					{
						ct = CollisionType.Platform;
						border = true;
					}

					break;

				// Row 2 starts every column as an on-top bordered platform. Columns 6 and above
				// turn back into obstacles, and column 8 also loses the border. So column 7 is a
				// bordered obstacle and column 8 a plain on-top obstacle.
				case 2:
					onTopObstacle = true;

					if (imageX >= 0)
					{
						ct = CollisionType.Platform;
						border = true;
					}

					if (imageX > 5)
					{
						ct = CollisionType.Obstacle;
					}

					if (imageX == 8)
					{
						border = false;
					}

					break;
				// In row 3, columns 2 to 6 are platforms. The border is on up to column 5 and off
				// from column 6. Columns 7 and above are obstacles. Column 6 is therefore an
				// unbordered platform and column 7 an unbordered obstacle.
				case 3:
					onTopObstacle = true;
					border = true;

					if (imageX > 1 && imageX < 7)
						ct = CollisionType.Platform;

					if (imageX > 5)
						border = false;
					if (imageX > 6)
					{
						ct = CollisionType.Obstacle;
					}

					break;
				// In row 4, column 0 is a non-floor obstacle without the on-top flag, and columns
				// 1 to 4 are non-floor and on-top. Column 5 is a thorn obstacle that counts as
				// floor but is not on-top. Columns 6 and above are thorns with both the border and
				// on-top flags.
				case 4:
					// courtyard floor
					if (imageX <= 4)
					{
						isFloor = false; // (hence, take fall damage)
					}

					if (imageX > 0)
					{
						onTopObstacle = true;
					}

					// courtyard pikes
					if (imageX >= 5)
					{
						ct = CollisionType.Obstacle;
						isThorn = true;
						onTopObstacle = false;
						isFloor = true;
					}

					if (imageX >= 6)
					{
						border = true;
						onTopObstacle = true;
					}

					break;
			}

			var tileCt = new Tile("ColLevel1", imageY, imageX, ct, onTopObstacle, border);
			tileCt.isThorn = isThorn;
			tileCt.isFloor = isFloor;
			tileCt.loadTexture();

			// A null grid still returns the tile and still lets the caller cache it.
			if (collisionMap != null)
				collisionMap[gridY, gridX] = tileCt;

			return tileCt;
		}

		/// <summary>
		/// Fills the prepared slot tiles[index] and writes it back once every field is set. Origin
		/// is zero and there is no shader. A null repeat flag counts as false. Alpha becomes the
		/// tint's alpha byte, so 0.5 gives (byte)127.5 = 127.
		/// </summary>
		private static void AddBackdroptile(
			SpriteList currentLayer,
			Texture2D texture,
			int index,
			DrawInfo drawInfo,
			Rectangle dest,
			float angle,
			float alpha,
			bool flipHoriz,
			bool flipVert,
			Rectangle sourceRect,
			bool? repeatX,
			bool? repeatY,
			int animFrames,
			int animDelay,
			int colorSwap)
		{
			var layerBackgroundTile = currentLayer.tiles[index];
			layerBackgroundTile.drawInfo = drawInfo;
			layerBackgroundTile.texture = texture;
			layerBackgroundTile.sourceRect = sourceRect;
			layerBackgroundTile.destRect = dest;
			layerBackgroundTile.angle = angle;
			layerBackgroundTile.effects = SpriteEffects.None;
			layerBackgroundTile.origin = Vector2.Zero;
			layerBackgroundTile.tint = Color.FromNonPremultiplied(255, 255, 255, (byte) (alpha * 255));
			layerBackgroundTile.shaderNum = -1;
			layerBackgroundTile.visible = true;
			layerBackgroundTile.repeatX = repeatX ?? false;
			layerBackgroundTile.repeatY = repeatY ?? false;

			// A horizontal flip alone sets FlipHorizontally and moves the destination right by its
			// width, so X 100 with width 40 becomes 140. A vertical flip alone sets
			// FlipVertically. Both flips together are drawn as a half-turn rotation by π instead,
			// which replaces the backdrop's own angle.
			if (flipHoriz && !flipVert)
			{
				layerBackgroundTile.effects = SpriteEffects.FlipHorizontally;
				layerBackgroundTile.destRect.X += dest.Width;
			}
			else if (flipVert && !flipHoriz)
			{
				layerBackgroundTile.effects = SpriteEffects.FlipVertically;
			}
			else if (flipHoriz)
			{
				layerBackgroundTile.angle = (float) Math.PI;
			}

			currentLayer.tiles[index] = layerBackgroundTile;
		}

		/// <summary>
		/// A texture name ending in ".spr" loses those four characters and is loaded as a prepared
		/// sprite through TextureHandler, with its animator rebound to this level's handler. Any
		/// other name becomes a plain texture sprite sized w by h. In both cases the source
		/// rectangle is reset to (0, 0, w, h).
		/// </summary>
		private static TextureSprite AddSprite(
			Level level,
			int x,
			int y,
			int w,
			int h,
			string texture,
			float? angle,
			float? alpha,
			Vector2? origin,
			bool flipHor,
			bool flipVer)
		{
			TextureSprite ts;
			if (texture.EndsWith(".spr"))
			{
				texture = texture.Substring(0, texture.Length - 4);
				ts = TextureHandler.GetSprite(level, texture, level.sprites.GameScreen.LoadHandle);
				ts.Animator.SpriteHandler = level.sprites;
			}
			else
			{
				ts = new TextureSprite(level.sprites, texture);
				ts.Width = w;
				ts.Height = h;
			}

			var tr = ts.TexRenderer;

			var ang = 0f;
			if (angle.HasValue)
				ang = angle.Value;

			// Without an origin, the pivot is the bottom centre, so a 64 by 32 sprite gets (32,
			// 32).
			var o = Vector2.Zero;
			if (origin.HasValue)
			{
				o = origin.Value;
			}
			else
				o = new Vector2(ts.Width / 2, ts.Height);

			var e = SpriteEffects.None;
			if (flipHor)
				e = SpriteEffects.FlipHorizontally;
			// When both flips are set, the vertical flip overwrites the horizontal one.
			if (flipVer)
				e = SpriteEffects.FlipVertically;

			tr.SetSourceRectX(0);
			tr.SetSourceRectY(0);
			tr.Width = w;
			tr.Height = h;
			tr.SetSourceRectWidth(w);
			tr.SetSourceRectHeight(h);
			ts.BatchChangeHeavy(x, y, w, h, ang, e, o);
			return ts;
		}

		/// <summary>
		/// Builds a backdrop sprite that carries a movement. Flips follow the same rules as
		/// AddBackdroptile. A missing source rectangle becomes (0, 0, width, height) of the
		/// destination. The sprite is placed before its movement is created, so the stationary
		/// check only sees animators that existed before this method added any. A color swap of 0
		/// or more recolors the sprite.
		/// </summary>
		private static TextureSprite AddBackdropWithMovement(
			Level level,
			Rectangle dest,
			string texture,
			SpriteList currentLayer,
			bool flipHoriz,
			bool flipVert,
			Rectangle? sourceRect,
			int colorSwap,
			string movementName,
			string backdropID,
			string[] args,
			float angle,
			float alpha,
			Vector2 origin,
			Option<List<Rectangle>> definedRectangles,
			int animFrames = 0,
			float animSpeed = 12)
		{
			var ts = new TextureSprite(level.sprites, texture);
			var tr = ts.TexRenderer;
			ts.spriteID = backdropID;
			ts.definedRectangles = definedRectangles.OrElse(null);

			var effects = SpriteEffects.None;
			if (flipHoriz && !flipVert)
			{
				effects = SpriteEffects.FlipHorizontally;
				dest.X += dest.Width;
			}
			else if (flipVert && !flipHoriz)
			{
				effects = SpriteEffects.FlipVertically;
			}
			else if (flipHoriz)
			{
				angle = (float) Math.PI;
			}

			ts.Alpha = alpha;
			ts.Width = dest.Width;
			ts.Height = dest.Height;
			if (sourceRect == null)
			{
				tr.SetSourceRectX(0);
				tr.SetSourceRectY(0);
				tr.Width = dest.Width;
				tr.Height = dest.Height;
				tr.SetSourceRectWidth(dest.Width);
				tr.SetSourceRectHeight(dest.Height);
			}
			else
			{
				tr.SourceRect = sourceRect.Value;
				tr.Width = sourceRect.Value.Width;
				tr.Height = sourceRect.Value.Height;
			}

			ts.BatchChangeHeavy(dest, angle, effects, origin);
			ts.LoadTexture();

			var movingObject = false;
			foreach (var a in ts.SpriteAnimators)
			{
				movingObject |= !a.Stationary;
			}

			// The sprite goes into the static manager only when the layer has one and every
			// animator present so far is stationary. Otherwise it is added to the layer directly.
			if (movingObject || currentLayer.staticManager == null)
				ts.AddToLayer(currentLayer);
			else
				currentLayer.staticManager.AddSprite(ts);

			InstanceCreator.CreateSpriteWithMovement(level, ts, movementName, args);

			if (colorSwap >= 0)
			{
				var swap = level.ColorSwaps[colorSwap];

				ts.Recolor(swap);
			}

			// Frame animation is added only when the movement did not already give the sprite a
			// TextureSpriteAnimator. It starts on a random frame, so repeated backdrops do not
			// animate in step.
			if (animFrames > 0 && ts.GetAnimator<TextureSpriteAnimator>() == null)
			{
				var anim = new LightweightAnimator(level, ts, animFrames, animSpeed / 100f, false, true);
				anim.CurrentFrame = animFrames.Randomize();
				ts.AddAnimator(anim);
			}

			return ts;
		}

		//Creates a backdrop, animated or otherwise,without movements
		private static TextureSprite AddAnimatedBackdrop(Level level,
			Rectangle dest,
			string texture,
			SpriteList currentLayer,
			bool flipHoriz,
			bool flipVert,
			int animations,
			float animSpeed,
			Rectangle? sourceRect,
			int colorSwap,
			string backdropID,
			float newAngle,
			float newAlpha)
		{
			var ts = new TextureSprite(level.sprites, texture);
			var tr = ts.TexRenderer;
			ts.spriteID = backdropID;

			var x = dest.X;
			var y = dest.Y;
			var wid = dest.Width;
			var hei = dest.Height;

			float ang = newAngle;

			var effects = SpriteEffects.None;
			var xCorrection = 0;
			if (flipHoriz && !flipVert)
			{
				effects = SpriteEffects.FlipHorizontally;
				xCorrection = wid;
			}
			else if (flipVert && !flipHoriz)
			{
				effects = SpriteEffects.FlipVertically;
			}
			else if (flipHoriz)
			{
				ang = (float) Math.PI;
			}

			ts.Alpha = newAlpha;

			ts.Width = wid;
			ts.Height = hei;
			if (sourceRect == null)
			{
				tr.SetSourceRectX(0);
				tr.SetSourceRectY(0);
				tr.Width = wid;
				tr.Height = hei;
				tr.SetSourceRectWidth(wid);
				tr.SetSourceRectHeight(hei);
			}
			else
			{
				tr.SourceRect = sourceRect.Value;
				tr.Width = sourceRect.Value.Width;
				tr.Height = sourceRect.Value.Height;
			}

			ts.BatchChangeHeavy(x + xCorrection, y, wid, hei, ang, effects,
				Vector2.Zero);

			LightweightAnimator anim;
			if (animations > 0)
			{
				anim = new LightweightAnimator(level, ts, animations, animSpeed / 100f, false, true);
				anim.CurrentFrame = animations.Randomize();
				ts.AddAnimator(anim);
			}

			var manager = currentLayer.staticManager;
			if (manager != null)
			{
				// The static manager's own sprite is tied to this layer the first time a sprite is
				// added to a manager whose sprite has no layer yet.
				var self = manager.self;
				if (self.Layer == null)
					self.Layer = currentLayer;

				manager.AddSprite(ts);
			}
			else if (currentLayer != null)
			{
				currentLayer.AddSprite(ts);
			}

			ts.LoadTexture();

			if (colorSwap >= 0)
			{
				var swap = level.ColorSwaps[colorSwap];

				ts.Recolor(swap);
			}

			return ts;
		}

		/// <summary>
		/// Sets up the hero and everything built around it. This covers position and facing,
		/// gravity and inertia, the aiming arrow and hero focus point, the camera sprite, platform
		/// movement, gunner calling, and the GUI sprites and renderer. Parts are built in
		/// dependency order: gravity before inertia and PlatformMovement, which take it, and the
		/// focus point before the camera, which targets it. It stores the hero as "hero" and the
		/// camera sprite as "CameraMain".
		/// </summary>
		private static void AddHero(
			TextureSprite hero,
			Level level,
			bool dontZoom,
			GameEventCreator eventCreator,
			Option<Point> defaultHeroPosition)
		{
			var savedPos = new Point {X = level.CurrentPlayerInfo.savedX, Y = level.CurrentPlayerInfo.savedY};
			var startFlying = level.MainGameFrame.PlayerFlyAtStart;

			#region Basic Values

			hero.spriteID = "hero";
			hero.Height = 96;
			hero.collisionDefinition = new Rectangle(-9, -53, 16, 32);
			hero.TexRenderer.SourceRect = new Rectangle(0, 0, 112, 96);
			hero.SetDestinationRectBounds(112, 96);

			if (level.fileName == "OwlBoyHouse")
				hero.flipped = SpriteEffects.FlipHorizontally;

			if (level.Flags["heroFlipped"] == 1)
				hero.IsFlipped = true;

			hero.UpdateOffscreen = true;
			hero.setOriginBottom();
			hero.SetOriginX(48);

			hero.zOrder = 1;

			// The saved position is used unless both coordinates are int.MinValue. Otherwise the
			// map's default is used, or (-1, -1) when the map has none. A save with only savedX at
			// int.MinValue still uses the saved position.
			if (savedPos.X != int.MinValue || savedPos.Y != int.MinValue)
			{
				hero.SetPosition(savedPos);
			}
			else
			{
				hero.SetPosition(defaultHeroPosition.OrElse(new Point(-1, -1)));
			}

			level.hero = hero;

			#endregion

			#region Animation

			var heroAnimations = AnimationCreator.CreateHeroAnims(level, hero);

			#endregion

			#region Gravitymovement

			// Four is passed to RecalculateDetectors. The obstacle list and shadow renderer are
			// attached so the hero's gravity reacts to obstacles and draws its shadow.
			var gravity = new Gravity(level.sprites, level.collisions) {self = hero};
			gravity.RecalculateDetectors(hero, 4);
			gravity.ObstacleList = level.obstacleList;
			gravity.ShadowRender = level.shadowRender;

			hero.AddAnimator(gravity);

			#endregion

			#region Inertia

			var inertia = new InertiaMovement(level.sprites, gravity);
			hero.AddAnimator(inertia);

			#endregion

			#region Focus Sprite & Strikelock

			var focuspoint = new TextureSprite(level.sprites, "arrow", 36, 36);
			focuspoint.SpriteRenderer.loadTexture();
			focuspoint.spriteID = "Arrow";
			focuspoint.Alpha = 0f;

			// The arrow gets three animation slots: slot 0 is a single still frame, and slots 1
			// and 2 run six frames at 0.08 each.
			level.arrowAnims = new TextureSpriteAnimator(level.sprites, focuspoint, 3);
			level.arrowAnims.active = true;
			level.arrowAnims.setAnimationDetails(0, 1, -1, 0, 0f, -1, "", 0);
			level.arrowAnims.setAnimationDetails(1, 6, -1, 0, 0.08f, -1, "", 0);
			level.arrowAnims.setAnimationDetails(2, 6, -1, 0, 0.08f, -1, "", 0);

			focuspoint.AddAnimator(level.arrowAnims);

			// The hero focus point is a 32 by 32 sprite centred on its origin and added to the NPC
			// list. The camera follows it instead of the hero itself.
			var white = new TextureSprite(level.sprites, "white", 32, 32);
			white.UpdateOffscreen = true;
			white.SpriteRenderer.loadTexture();
			white.spriteID = "HeroFocusPoint";
			white.SetCollisionDefinition(-16, -16, 32, 32);
			white.setOriginMiddle();

			var focusPointHero = new FocusPointHero(level, white);
			white.AddAnimator(focusPointHero);

			level.AddToNpcList(white);

			level.spriteLayer.AddSprite(white);

			level.focusPointHero = focusPointHero;

			#endregion

			#region Camera

			var cameraMain = new Sprite();
			cameraMain.Visible = true;
			cameraMain.Alpha = 0f;
			cameraMain.spriteID = "CameraMain";
			cameraMain.UpdateOffscreen = true;

			level.cam.DelaySeconds = 0;

			level.cam.CrossHairSprite = focuspoint;
			level.cam.CrosshairFlash = new CrosshairFlash(level, focuspoint);
			focuspoint.AddAnimator(level.cam.CrosshairFlash);
			level.cam.setMap(level.collisions);
			level.cam.setTarget(focusPointHero);
			level.cam.setCurrentLayer(level.spriteLayer);
			cameraMain.AddAnimator(level.cam);

			level.CameraSprite = cameraMain;
			level.storedSprites["CameraMain"] = cameraMain;

			level.speechBubbleLayer.AddSprite(cameraMain);

			#endregion

			#region Platformmovement

			var platformMovement = new PlatformMovement(
				level.sprites,
				gravity,
				heroAnimations,
				hero.X,
				hero.Y,
				level.enemyList,
				level.doorListCheck,
				level.npcList,
				level.pickUpObjectList,
				level.MainGameFrame.ScreenManager,
				level.MainGameFrame,
				level.gameEvents,
				level.availableEvents,
				level.dustParticles,
				hero,
				focusPointHero);

			platformMovement.SavedHeroSprite = level.MainGameFrame.SavedHeroSprite;
			platformMovement.AnimateSeconds = 0;
			platformMovement.CrossHairAnimations = level.arrowAnims;
			platformMovement.DoScale = !dontZoom;
			platformMovement.Camera = level.cam;
			platformMovement.DoorListTouch = level.doorListTouch;
			level.heroMove = platformMovement;
			hero.AddAnimator(platformMovement);
			// Starting in flight sets flying and zeroes the gravity pull, delay and force, so the
			// hero does not fall before it moves.
			if (startFlying)
			{
				platformMovement.IsFlying = true;
				gravity.MaxPull = 0f;
				gravity.PullDelay = 0f;
				gravity.force = 0f;
			}

			level.callGunners = new CallGunnerMovement(level, platformMovement, level.spriteLayer);
			hero.AddAnimator(level.callGunners);

			#endregion

			#region GUI

			var tree = TextureHandler.CreateAssetCache("fonts", true);

			var numbers = FontMaker.GetBitmapFont("Numbers", "Numbers");
			// ringText becomes the money display in the GUI renderer. clockText and
			// clockTextNoText are handed to the GUI updater.
			var ringText = new BitmapFontSprite(level.sprites, numbers);
			ringText.displayText = "1234567890";
			ringText.X = 12;
			ringText.Y = 32;

			var clockText = new BitmapFontSprite(level.sprites, numbers);
			clockText.displayText = "";
			clockText.X = 12;
			clockText.Y = 56;

			eventCreator.AddGuiSprite(ringText);
			eventCreator.AddGuiSprite(clockText);
			level.guiUpdater.SetRingText(ringText, clockText);

			var clockTextNoText = new BitmapFontSprite(level.sprites, numbers);
			clockTextNoText.displayText = "";
			level.guiUpdater.SetClockFont(clockTextNoText);

			level.guiRender = new GuiRenderer(level, "GUI", level.guiLayer, level.guiUpdater);
			level.guiRender.loadTexture();
			// The base health is 75, matching the 75 in new saves, and up to 25 more can be added.
			level.guiRender.MaxHealth = 75;
			level.guiRender.MaxAddedHealth = 25;
			level.guiRender.MoneyTextSprite = ringText;

			if (level.fileName == "dream" || level.fileName == "OwlboyHouse")
				level.guiRender.HealthBarActive = false;

			var saveHandler = new DebugSaveMovement(level.sprites, hero);
			hero.AddAnimator(saveHandler);

			var guiSprite = new TextureSprite(level.sprites);
			guiSprite.SpriteRenderer = level.guiRender;
			guiSprite.X = 16;
			guiSprite.Y = 16;
			eventCreator.AddGuiSprite(guiSprite);
			guiSprite.AddAnimator(level.guiUpdater);
			platformMovement.GuiUpdater = level.guiUpdater;

			level.guiLayer.AddSprite(guiSprite);

			level.guiLayer.AddSprite(ringText);
			level.guiLayer.AddSprite(clockText);
			level.guiLayer.AddSprite(clockTextNoText);
			level.guiLayer.ZoomWithoutPerspective = true;

			// The aiming arrow lives on the game frame's mouse layer, which zooms without
			// perspective like the GUI layer.
			level.MainGameFrame.mouseLayer.AddSprite(focuspoint);
			focuspoint.Layer = level.MainGameFrame.mouseLayer;
			level.MainGameFrame.mouseLayer.ZoomWithoutPerspective = true;
			var crosshairZoomin = new CrosshairZoomin(level, focuspoint);
			focuspoint.AddAnimator(crosshairZoomin);

			level.storedSprites["hero"] = hero;

			level.cam.CrosshairZoomin = crosshairZoomin;

			#endregion
		}

		/// <summary>
		/// Loads an event from the loader for this level's file the first time its name is seen.
		/// Empty names and names already loaded are skipped.
		/// </summary>
		public static void LoadEvent(Level level, string eventName)
		{
			if (!level.availableEvents.ContainsKey(eventName) && eventName != "")
				level.availableEvents[eventName] = level.gameEventLoader.loadEvent(eventName, level.fileName);
		}

		public static void AddEvent(Level level, string eventName)
		{
			level.sprites.AddCustomEvent(eventName);
		}

		/// <summary>
		/// Starts the named event only while no event is running. A request made while another
		/// event runs is ignored.
		/// </summary>
		public static void StartEvent(Level level, string eventName)
		{
			if (level.gameEvents.isEmpty())
				level.availableEvents[eventName].AddNextEvent(null, null);
		}

		/// <summary>
		/// Like the two-argument StartEvent, but it first records which sprite triggered the event.
		/// </summary>
		public static void StartEvent(Level level, string eventName, Sprite caller)
		{
			if (level.gameEvents.isEmpty())
			{
				var ev = level.availableEvents[eventName];
				ev.CallerSprite = caller;
				ev.AddNextEvent(null, null);
			}
		}

		/// <summary>
		/// Hands the name to the event handler's queue instead of checking whether an event is
		/// running.
		/// </summary>
		public static void QueueEvent(Level level, string eventName)
		{
			level.gameEvents.QueueEvent(eventName);
		}

		/// <summary>
		/// Rebuilds the minimap texture only when room coordinates are set (X is not -1) and the
		/// minimap sprite exists. It reads all pixels and makes the frame color transparent. It
		/// turns every white pixel into the interior color, then paints the current room white, so
		/// only that room stays white. The result is written back into the renderer's first
		/// texture.
		/// </summary>
		public static void FillOutMinimap()
		{
			if (GameInfo.minimapCoords.X != -1 && GameInfo.sprMinimap != null)
			{
				var renderer = GameInfo.sprMinimap.SpriteRenderer as TextureSpriteRenderer;
				renderer.loadTexture();
				var texture = renderer._texture[0];
				GameInfo.minimapColors = new Color[texture.Width * texture.Height];
				texture.GetData(GameInfo.minimapColors);

				var xStart = GameInfo.minimapCoords.X;
				var yStart = GameInfo.minimapCoords.Y;
				var xEnd = GameInfo.minimapCoords.Width;
				var yEnd = GameInfo.minimapCoords.Height;

				var frameColor = new Color(70, 40, 40);
				var interiorColor = new Color(69, 41, 43);

				for (int i = 0; i < texture.Width; i++)
				{
					for (int j = 0; j < texture.Height; j++)
					{
						if (GameInfo.minimapColors[i + j * texture.Width] == frameColor)
							GameInfo.minimapColors[i + j * texture.Width] = new Color(0, 0, 0, 0);
						if (GameInfo.minimapColors[i + j * texture.Width] == Color.White)
							GameInfo.minimapColors[i + j * texture.Width] = interiorColor;
					}
				}

				// Width and Height here are the inclusive end coordinates, not sizes. With X 2, Y
				// 3, Width 4 and Height 3, the pixels (2,3), (3,3) and (4,3) are painted, each at
				// index i + j * texture width.
				for (int i = xStart; i <= xEnd; i++)
				{
					for (int j = yStart; j <= yEnd; j++)
					{
						GameInfo.minimapColors[i + j * texture.Width] = Color.White;
					}
				}

				texture.SetData(GameInfo.minimapColors);
				renderer._texture[0] = texture;
			}
		}
	}
}
