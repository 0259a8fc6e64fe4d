/*
 * Holds the game's global static state: build and debug switches, runtime values shared between
 * screens (hero and camera position, sky tint, checkpoints, audio and minimap state), and a
 * logging path that keeps messages in a list and echoes them to the console. Type initialization
 * computes Version and creates Log, which also routes FNA's info, warning and error callbacks into
 * AddLog. MapTestSystem walks a fixed list of maps by closing the current MainGameFrame and
 * loading the next map once that frame has closed; StartMapTests creates and arms it. GraphicsInfo
 * and DebugInfo hold further static display and camera switches.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.IO;
using System.Diagnostics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using GamedevUtility;
using Owlboy.Screens;
using Owlboy.ScreenManagement;
using Owlboy.GameMovements.PostRelease;
using Owlboy.GameMovements;
using Owlboy.Localization;
using Owlboy.GameMovements.Movements;
using Owlboy.SavedGames;
using FNALoggerEXT = Microsoft.Xna.Framework.FNALoggerEXT;

namespace Owlboy
{
	public static class GameInfo
	{
		/// <summary>
		/// A constant, so unlike the other switches it cannot be changed at run time.
		/// </summary>
		public const bool DisableSpeedrunGlitches = true; //SHIPPABLE: True
		/// <summary>
		/// Filled during type initialization by GetVersion.
		/// </summary>
		public static string Version = GetVersion();
		public static bool IsBeta = false; //SHIPPABLE: False

		public static bool ShowOutOfBoundsZones = false; //SHIPPABLE: False

		public static bool InContentProcessor = false; //SHIPPABLE: False
	
		//Atlas all backdrops, feature for faster loading. Due to RAM.
		public static bool AtlasBackdrops = false; //SHIPPABLE: False

		/// <summary>
		/// Game1 uses this for the initial back buffer and as the smallest window size before
		/// resetting the resolution.
		/// </summary>
		public static Vector2 GameResolution = new Vector2(1280, 720);
		public static bool IsDemo = false; //SHIPPABLE: False
		public static bool PreloadingDone = false;
		/// <summary>
		/// When non-null, Game1 starts this map directly instead of the first screen.
		/// </summary>
		public static string CommandLineMap = null; //SHIPPABLE: Null
		public static bool TakeScreenshot = false;
		public static bool DisableStaticSpriteManager = true;
		public static bool DiedInMap = false;
		/// <summary>
		/// Set by Game1.Draw only for the duration of the base draw call.
		/// </summary>
		public static bool IsInDrawStep = false;
		public static bool FpsCounterOn = false; //SHIPPABLE: False
		public static bool TimerOn = false; //SHIPPABLE: False
		public static bool FastForwardEnabled = false; //SHIPPABLE: False
		public static bool GrappleFree = true;
		public static bool aaaa_IsNGC = false;
		public static bool aaa_CheckpointsActive = true;
		public static bool aaa_ShowOtus = true;
		public static bool aaa_CanMove = true;
		public static bool CheatsEnabled = false;
		public static bool DrawDebugStrings = false;

		/// <summary>
		/// Starts null; it has to be assigned before anything writes to it.
		/// </summary>
		public static ConcurrentDictionary<string, string> DebugStrings;
		public static int DebugCounter = 0;
		public static long DebugAccumulator = 0;
		public static LinkedList<long> TickList = new LinkedList<long>();
		public static bool DisableSweepAndPrune = false; //SHIPPABLE: False

		//Internal debug stats
		public static bool AdjustedFps = false;

		//DEBUG KEYS: CTRL+CAPSLOCK+
		//Debug Input Keys\\
		public static bool DrawCollisionRects = false;
		public static bool DrawSpriteIDs = false;
		public static bool DrawCursorPosition = false;
		public static bool DrawRealDestinationRects = false;
		public static bool DrawOrigins = false;
		public static bool TurboSpammingButtons = false;

		//New Options class for managing user settings.
		public static Options Options;
		public static bool ForceTutorialPrompts = false; //SHIPPABLE: False
		public static string WarningText = null; //SHIPPABLE: Null
		public static bool EventDebugging = false; //SHIPPABLE: False
		public static bool SoundDebugging = false; //SHIPPABLE: False
		public static bool DrawDebugging = false; //SHIPPABLE: False
		public static bool WarningsActive = true; //SHIPPABLE: True
		public static bool EnableDebugUnlocks = false;
		/// <summary>
		/// Set after the first failed console write so later writes skip the console.
		/// </summary>
		private static bool consoleUnavailable = false;
		
		// Used for automating play-throughs of ALL maps. For testing.
		public class MapTestSystem
		{
			/// <summary>
			/// Maps are visited in this list's order; the trailing numbers are their indices, 55
			/// maps in all.
			/// </summary>
			List<string> mapList;
			/// <summary>
			/// Index of the next map to load; it only increases, so one instance runs through the
			/// list once.
			/// </summary>
			int currentMap = 0;
			/// <summary>
			/// Number of Update calls left before the next map change; zero means idle.
			/// </summary>
			int mapDelay = 0;
			string mapToGoto;

			public MapTestSystem()
			{
				mapList = new List<string>();
				
				mapList.Add("dreamScene2"); //0
				mapList.Add("otusHouse"); //1
				mapList.Add("Vellie"); //2
				mapList.Add("mandolynsHouse"); //3
				mapList.Add("bombo_house"); //4
				mapList.Add("lab_interior"); //5
				mapList.Add("DungeonVellie"); //6
				mapList.Add("lab_exterior"); //7
				mapList.Add("piratesOutsideVellie"); //8
				mapList.Add("StratosSkies"); //9
				mapList.Add("buccanarys_shop"); //10
				mapList.Add("dungeon1_entrance"); //11
				mapList.Add("dungeon1"); //12
				mapList.Add("dungeon1_guardian"); //13
				mapList.Add("dungeon1_windmachineRoom"); //14
				mapList.Add("dungeon1_top"); //15
				mapList.Add("Advent_entrance"); //16
				mapList.Add("advent"); //17
				mapList.Add("school"); //18
				mapList.Add("aboveAdventPirateAttack"); //19
				mapList.Add("insideDreadnought"); //20
				mapList.Add("molstromBeforeAdvent"); //21
				mapList.Add("adventSplode"); //22
				mapList.Add("pirateFlashback"); //23
				mapList.Add("adventruins"); //24
				mapList.Add("Stratos_Pirateship"); //25
				mapList.Add("dungeon2_entrance"); //26
				mapList.Add("dungeon2_jungle"); //27
				mapList.Add("dungeon2_lava"); //28
				mapList.Add("dungeon2_boss"); //29
				mapList.Add("dungeon2_chase"); //30
				mapList.Add("mesosVillage"); //31
				mapList.Add("twigHouse"); //32
				mapList.Add("MesosCorridor"); //33
				mapList.Add("tropos_cannonArea"); //34
				mapList.Add("dungeonPirate"); //35
				mapList.Add("dungeonPirate_RastaBattle"); //36
				mapList.Add("dungeonPirate_CaptainsQuarters"); //37
				mapList.Add("relicRoom"); //38
				mapList.Add("SolusEscapes"); //39
				mapList.Add("rocketOutlook1"); //40
				mapList.Add("rocketOutlook2"); //41
				mapList.Add("rocketToDungeon3"); //42
				mapList.Add("Dungeon3_entrance"); //43
				mapList.Add("Dungeon3"); //44
				mapList.Add("elevator3"); //45
				mapList.Add("OwlboyLibrary"); //46
				mapList.Add("owlHallCutscene"); //47
				mapList.Add("endOfTheWorld");  //48
				mapList.Add("MesosNarration");  //49
				mapList.Add("D3MolstromAttacks");  //50
				mapList.Add("vellie_dream");  //51
				mapList.Add("endingFall");  //52
				mapList.Add("oceanView");  //53
				mapList.Add("extra_OwlHall");  //54
			}

			/// <summary>
			/// Arms a 20-call delay only while maps remain, so once currentMap reaches 55 the test
			/// stops advancing.
			/// </summary>
			public void StartCountdown()
			{
				if(currentMap < mapList.Count)
					mapDelay = 20;
			}

			/// <summary>
			/// Needs calling once per frame. After StartCountdown sets 20, the twentieth call
			/// reaches zero, stores the map at currentMap, advances the index and changes map; the
			/// delay then stays zero until StartCountdown is called again.
			/// </summary>
			public void Update()
			{
				if(mapDelay > 0)
				{
					mapDelay--;
					if(mapDelay <= 0)
					{
						mapToGoto = mapList[currentMap];
						currentMap++;
						ChangeMap();
					}
				}
			}

			/// <summary>
			/// With a MainGameFrame open, the next map loads from its OnClose event so the old
			/// frame finishes its circle-fade exit first. Without one, the test is switched off and
			/// nothing more loads.
			/// </summary>
			void ChangeMap()
			{
				Option<MainGameFrame> frame = GameInfo.ScreenManager.GetFirstScreen<MainGameFrame>();

				if(frame.HasValue)
				{
					MainGameFrame mainFrame = frame.Value;
					mainFrame.transitionType = Transitions.CircleFade;
					mainFrame.OnClose += LoadNextScreen;
					mainFrame.ExitScreen();
				}
				else
				{
					GameInfo.IsInMapTest = false;
				}
			}

			protected virtual void LoadNextScreen()
			{
				// Shows a black loading screen whose callback creates the game on the map stored
				// by Update.
				LoadingScreen.Load(GameInfo.ScreenManager, LoadNextGameScreen, true, false, false, Color.Black);
			}

			protected virtual void LoadNextGameScreen(object o, EventArgs e)
			{
				LevelCreator.CreateNewGame(mapToGoto);
			}
		}

		public static MapTestSystem MapTesterSystem;
		public static bool IsInMapTest = false; //SHIPPABLE: False

		public static ScreenManager ScreenManager;
		public static string ContentPath = "Data\\"; //SHIPPABLE: "Data\\"
		/// <summary>
		/// Created by StartLogging, which also points FNA's log callbacks at AddLog with an "FNA
		/// Info/Warn/Error" prefix.
		/// </summary>
		public static List<string> Log = StartLogging();

		//OnlineServices.
		public static CloudService CloudService;

		public static Option<string> ShownLevelName;

		public static bool AlphonseHitsOnce = false;

		//Profiler. FPS
		public static TimeSpan FPS;
		
		//Used to check which item was shown while rendering.
		public static string currentItemScreen;
		
		public static bool Aardvark = true;
		public static bool ishDashEnabled;
		public static bool ishReflectEnabled = true;

		public static bool autoTeleport = true;
		public static bool p2MovementEnabled = false;

		public static int maxTwigWebs = 1;

		public static int unlockedGunnerId = -1;
		public static int currentReflectSound;
		public static int updateDelay;
		public static int updateDelayCountdown;
		public static SaveGameStructure LastCheckPointSave;
		public static CheckpointBase checkmov;
		public static Checkpoint lastCheckpoint;
		public static OutOfBoundsZone OutOfBoundsEditor;
		public static bool exitGame = false;
		public static bool EditingOutOfBounds = true; //SHIPPABLE: True
		public static SpriteShader screenShader;
		public static bool ShaderTwoPointZero = true; //SHIPPABLE: True
		public static bool revealAllOnMapOpen;

		[Obsolete]
		public static bool NorwegianLanguage = false;

		//Audio current states.
		public static bool soundEnabled = true;
		public static bool musicEnabled = true;
		public static string groundMusic;
		public static string flyingMusic;

		public static Rectangle minimapCoords;
		public static bool rpgStyle;

		public static string menuTutorialToShow = "";
	
		//Gunner weapon properties.
		public static int currentAtk;
		public static int currentDef;
		public static int currentFireRate = 100;
		public static float maxRunSpeed = 3.0f;

		public static Random random = new Random();

		//Minimap Sprite
		public static TextureSprite sprMinimap;
		public static TextureSprite sprMinimapOverlay;
		public static string minimapTexture;
		public static Color[] minimapColors;

		//Used As Save Information.
		public static string currentRoomName;
		public static Vector2 currentRoomPos;

		//Used for quickbar.
		public static bool useQuickbar;

		//Keep Track of Current Hero Position.
		public static Vector2 heroPos;
		public static Vector2 cameraPos;
		public static Vector2 mapSize;

		//Used to prevent multiple calls to preload.
		public static bool PreloadingStarted = false;

		public static int GainedQuestProgress;

		//Hero/Otus Lights
		public static float lightsAlpha;

		// Skybox Time
		public static float skyTintR = 255;
		public static float skyTintG = 255;
		public static float skyTintB = 255;

		public static float skyTintRTarget = 255;
		public static float skyTintGTarget = 255;
		public static float skyTintBTarget = 255;

		public static float skyAlpha = 1.0f;
		public static float skyAlphaTarget = 1.0f;
		public static float dayCycleTime = 720; // 720 is the first time we'll see any sun. '9999' time is a map-reserved value

		#region LoggingLogic

		/// <summary>
		/// Builds "major.minor" from the assembly version and appends the text of
		/// Data/versioninfo.txt when it exists; an assembly version 1.3 with file text "4" gives
		/// "1.3.4". The file text is appended as read.
		/// </summary>
		private static string GetVersion()
		{
			var path = Path.Combine("Data", "versioninfo.txt");
			var version = Assembly.GetExecutingAssembly().GetName().Version;
			var formattedVersion = $"{version.Major}.{version.Minor}";
			if (ResExt.Exists(path))
			{
				var versionDetails = ResExt.ReadAllText(path);
				formattedVersion = $"{formattedVersion}.{versionDetails}";
			}

			return formattedVersion;
		}

		/// <summary>
		/// Returns a fresh empty list; the FNA hooks point at AddLog, which tolerates Log still
		/// being null while the initializer is running.
		/// </summary>
		private static List<string> StartLogging()
		{
			var log = new List<string>();
			FNALoggerEXT.LogInfo = LogInfo;
			FNALoggerEXT.LogWarn = LogWarn;
			FNALoggerEXT.LogError = LogError;

			return log;
		}

		/// <summary>
		/// Adds a log entry if the message is unique (not seen before in the log) to avoid log spam
		/// </summary>
		/// <param name="message"></param>
		public static void AddUniqueLog(string message)
		{
			// Unlike AddLog, a null Log means the message is not written to the console either.
			if (Log == null)
			{
				return;
			}

			// Contains scans the whole log, so each call costs time in proportion to the number of
			// entries.
			if (!Log.Contains(message))
			{
				Log.Add(message);
				TryWriteConsole(message);
			}
		}

		/// <summary>
		/// Appends a message to the log and writes it to the terminal window if present
		/// </summary>
		/// <param name="message"></param>
		public static void AddLog(string message)
		{
			// A null Log still lets the message reach the console.
			if (Log != null)
			{
				Log.Add(message);
			}

			TryWriteConsole(message);
		}

		private static void LogInfo(string message)
		{
			AddLog($"FNA Info: {message}");
		}

		private static void LogWarn(string message)
		{
			AddLog($"FNA Warn: {message}");
		}

		private static void LogError(string message)
		{
			AddLog($"FNA Error: {message}");
		}

		private static void TryWriteConsole(string message)
		{
			if (consoleUnavailable)
			{
				return;
			}

			try
			{
				Console.WriteLine(message);
			}
			catch
			{
				// The flag is set before calling AddLog so its nested TryWriteConsole returns at
				// once instead of throwing again; the notice lands only in Log.
				consoleUnavailable = true;
				AddLog("Console not available");
			}
		}

		public static string GetDebugOutputFolder()
		{
			// A "logs" folder inside the save folder.
			return Path.Combine(SaveGameManager.GetSaveFolder(), "logs");
		}
		#endregion

		#region MapTestingLogic

		/// <summary>
		/// IsInMapTest is set here and cleared by ChangeMap when no MainGameFrame is found.
		/// </summary>
		public static void StartMapTests()
		{
			MapTesterSystem = new MapTestSystem();
			MapTesterSystem.StartCountdown();
			IsInMapTest = true;
		}
		#endregion
		
		public static string levelName
		{
			get;
			set;
		}

		public static int CurrentReflectSound
		{
			get
			{
				return GameInfo.currentReflectSound;
			}
			// Values above 5 wrap to 1, e.g. 5 + 1 = 6 becomes 1; values below 1 are stored
			// unchanged, and writing the public field directly skips the wrap.
			set
			{
				GameInfo.currentReflectSound = value;

				if(GameInfo.currentReflectSound > 5)
					GameInfo.currentReflectSound = 1;
			}
		}

		private static int uniqueSpriteId = 100000;

		public static string UniqueSpriteId
		{
			// Each read increments first, so the first read after type initialization yields
			// "UNIQUE100001" and the first read after ResetUniqueSpriteId yields "UNIQUE1";
			// reading it twice gives two different ids.
			get 
			{
				GameInfo.uniqueSpriteId++;
				return "UNIQUE" + GameInfo.uniqueSpriteId.ToString(); 
			}
		}

		public static void ResetUniqueSpriteId()
		{
			GameInfo.uniqueSpriteId =0; //SHIPPABLE: Set to 0
		}

	}

	/// <summary>
	/// Static display switches read by rendering code.
	/// </summary>
	public static class GraphicsInfo
	{
		public static bool PrecisePositions = true;

		public static bool MovingClouds = true;
		public static bool CloudsVisible = true;
		public static bool ScrollingClouds = true;

		public static bool AnimateBackdrops = true;
		public static bool HoverEffects = true;
		public static bool RingsFloat = true;

		public static bool HeroAnimations = true;
		public static bool DayNightCycle = true;

		//Prefer atlases when finding textures.
		public static bool PreferAtlasing = false;
	}

	public static class DebugInfo
	{
		// debugging camera setting
		public enum CameraSetting
		{
			Normal,
			Static,
			FollowOtus,
			Move
		}

		private static CameraSetting camSetting;
		/// <summary>
		/// Normal turns the HUD, cutscene bars, tooltips and crosshair on; every other setting
		/// turns all four off. Filming is not touched by this setter.
		/// </summary>
		public static CameraSetting CamSetting
		{
			get
			{
				return camSetting;
			}
			set
			{
				camSetting = value;
				switch (value)
				{
					case CameraSetting.Normal:
						// reset to stock game settings
						DebugInfo.HUDEnabled = true;
						DebugInfo.CutsceneBarsEnabled = true;
						DebugInfo.TooltipsEnabled = true;
						DebugInfo.CrosshairEnabled = true;
						break;
					default:
						// filming mode
						// disable everything for now
						DebugInfo.HUDEnabled = false;
						DebugInfo.CutsceneBarsEnabled = false;
						DebugInfo.TooltipsEnabled = false;
						DebugInfo.CrosshairEnabled = false;
						break;
				}
			}
		}

		public static bool Filming = false;

		public static bool HUDEnabled = true;
		public static bool CutsceneBarsEnabled = true;
		public static bool TooltipsEnabled = true;
		public static bool CrosshairEnabled = true;

		//follow cam offset
		public static int followCamOffsetX = 0;
		public static int followCamOffsetY = 0;

		//camSpeed
		public static int camSpeedX = 5;
		public static int camSpeedY = 0;

		//DayTime Stuff
		public static int DayTime = 9999;
	}
}
