/*
 * Holds the live state of one loaded level: its sprite layers, the per-category sprite lists, the
 * tile collision grid, lazily built particle controllers, tooltip counters, and the save and load
 * entry points. The constructor builds the sprite handler, the camera and the layers, creates
 * every collection, and registers the ring particles. Several properties, including Flags,
 * DataStrings, airlocked and activeGunnerName, read and write straight through CurrentPlayerInfo,
 * so they always reflect whatever save structure is currently held. Sprites are added to
 * SortedLists keyed by spriteID, duplicates are ignored, and each add is mirrored into the
 * matching searcher when one has been assigned. Particle controllers are created on first request
 * and attached to particleSpriteContainer, and their capacities are summed into addToCapactiy.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using GamedevUtility;
using Owlboy.GameMovements;
using Owlboy.GameMovements.NPCMovements;
using Owlboy.GameMovements.Movements;
using Owlboy.GameMovements.PlayerMovements;
using Owlboy.GameMovements.BulletMovements;
using Owlboy.GameMovements.EnemyMovements;
using Owlboy.GameMovements.ItemMovements;
using Owlboy.GameMovements.ParticleMovements;
using Owlboy.LightMovements;
using Owlboy.GameEvents;
using Owlboy.Screens;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Renderers;
using Owlboy.LightSystem.LightSources;
using Owlboy.ScreenManagement.Animators;
using Owlboy.SavedGames;

namespace Owlboy {
    /// <summary>
    /// The constructor sets only some of the public fields. Others, such as guiUpdater, guiRender,
    /// col, collisions, CoinMaker, ColorSwaps and the searchers, have no initializer here and stay
    /// null until something assigns them. Members that dereference them throw
    /// NullReferenceException before that happens.
    /// </summary>
    public class Level {

        private string m_fileName;
        public uint ticks;
        /// <summary>
        /// This counter is static, so it is shared by every Level instance and keeps counting from
        /// one level to the next unless ResetRingNumber is called; the constructor does not reset
        /// it.
        /// </summary>
        private static int levelRingNumber;
        public string equippedHat = "";

        public int CoinsPickedUp;
        public int CoinsPickedUpThisLevel;
        public Dictionary<string, int> CoinDictionary;

        public String fileName {
            get { return m_fileName; }
            set { m_fileName = value; }
        }

        // == Properties ==

        public static int GetRingNumber {
            get {
                // The post-increment hands out the current value and then advances it, so
                // successive reads return 0, 1, 2 after a reset. Every read of this property
                // consumes a number, including reads made only to inspect it.
                return levelRingNumber++;
            }
        }

        public static void ResetRingNumber() {
            levelRingNumber = 0;
        }

        /// <summary>
        /// The value is kept on CurrentPlayerInfo, not on the level, so assigning a different
        /// SaveGameStructure changes what this property returns.
        /// </summary>
        public bool airlocked {
            get {
                return CurrentPlayerInfo.airlocked;
            }
            set {
                CurrentPlayerInfo.airlocked = value;
            }
        }

        public Sprite CameraSprite;
        public HashSet<String> loadedEvents = new HashSet<String>();
        public int currentGunner = -1;

        public List<TwigWebController> twigWebList;

        public CutsceneBarManager CutsceneManager;
        public bool CutsceneIsPlaying => CutsceneManager.AreBarsActive;
        /// <summary>
        /// This dereferences guiUpdater and its cooldownGunner, so it throws if read before
        /// guiUpdater has been assigned.
        /// </summary>
        public bool IsTeleportReady => guiUpdater.cooldownGunner.IsReady();

        // Cutscene Variables
        public EmoteSystem EmoteSystem;
        public TextureSprite cutsceneFrameTop;
        public TextureSprite cutsceneFrameBottom;
        public List<Sprite> CutsceneEnabledEnemies = new List<Sprite>();

        /// <summary>
        /// The global enemyMovementEnabled switch takes precedence. Only when it is false does the
        /// per-enemy cutscene list decide, and that check uses List.Contains, a linear scan.
        /// </summary>
        public bool CheckEnemyEnabled(Sprite enemy) {
            if(enemyMovementEnabled) {
                return true;
            } else if(CutsceneEnabledEnemies.Contains(enemy)) {
                return true;
            } else {
                return false;
            }
        }

        /// <summary>
        /// Linear search by Id that returns the first match together with its list position. When
        /// nothing matches, index is -1 and the result is null, so callers must check before using
        /// either. ColorSwaps is not created in the constructor, so it must be assigned before this
        /// is called.
        /// </summary>
        public ColorSwap GetColorSwap(out int index, string name) {
            for(int i = 0; i < ColorSwaps.Count; i++) {
                var cs = ColorSwaps[i];
                if(cs.Id == name) {
                    index = i;
                    return cs;
                }
            }
            index = -1;
            return null;
        }

        public GameEventDebugger eventDebugger;
        public GameEventHandler gameEvents;
        public GameEventLoader gameEventLoader;
        public GuiRenderer guiRender;
        public GuiUpdater guiUpdater;
        public ShadowRenderer shadowRender;
        public List<LightSource> CurrentlyDrawnLights;

        public MainGameFrame MainGameFrame;
        /// <summary>
        /// The grid is indexed row first, as [y, x]. Every collision helper below swaps its (gridX,
        /// gridY) arguments into that order.
        /// </summary>
        public Tile[,] collisions;
        public Collisions col;
        public SpriteList spriteLayer;
        public CameraMovement cam;
        public TextureSprite hero;
        public PlatformMovement heroMove;
        public FocusPointHero focusPointHero;

        private FlameParticleController flameParticleController;
        private BulletParticles ringParticles;

        /// <summary>
        /// Setting this replaces the cached controller without touching particleSpriteContainer or
        /// addToCapactiy. If it is set to null, the next GetRingParticles call builds and registers
        /// a fresh controller.
        /// </summary>
        public BulletParticles RingParticles {
            get { return ringParticles; }
            set { ringParticles = value; }
        }

        public BulletParticles SplashParticles { get; private set; }
        public BulletParticles SplashOverlayParticles { get; private set; }

        /// <summary>
        /// Lazy creation: the controller is built, attached to particleSpriteContainer, and counted
        /// into addToCapactiy only when the field is null. The constructor calls this once, so
        /// after construction the ring controller normally exists.
        /// </summary>
        public BulletParticles GetRingParticles() {
            if(ringParticles == null) {
                ringParticles = new BulletParticles(sprites, spriteLayer, 160, "Levels\\Rings\\particle", 9, 9, 0, 5, 0, 0, 0f, 1f, -1, 0, null, null, null, Rectangle.Empty, 0f, true, true, false, false, 0, false, false, "", 0f, 1f);
                particleSpriteContainer.AddAnimator(ringParticles);
                // The amount added equals the capacity passed to the constructor above (160),
                // which keeps addToCapactiy equal to the sum of all registered particle
                // capacities.
                addToCapactiy += 160;
            }
            return ringParticles;
        }

        public CallGunnerMovement callGunners;
        public Dictionary<string, EventQueue> availableEvents;
        public AnimatedParticleController dustParticles;
        public NormalExplosionCreator explosionType1;
        public List<Color> colorListWater;
        public List<Point> discoveredCoords;
        public TextureSprite sprGunner;
        public AnimationController CurrentGunnerMovement;
        public IGunner CurrentGunnerMove;
        public SpriteHandler sprites;
        public SpriteList guiLayer;
        public SpriteList topmostLayer;
        public Dictionary<string, ItemOffset> ItemDefinitions;
        public Dictionary<string, QuickbarItemData> QuickbarItemDefinitions;
        public Dictionary<string, SpriteList> layerDictionary;
        public Dictionary<string, int> storedBackdrops;
        /// <summary>
        /// Built in the constructor with this level and never replaced; every save and load method
        /// below forwards to it.
        /// </summary>
        private readonly SaveGameManager saveGameManager;
        public GuiScreen ScreenGui;
        public bool GravityEnabled = true;
        public DarknessControlMovement darknessControl;
        public TimelineManager TimelineManager;
        public List<FocusPointMovement> focusPointList;
        public List<ColorSwap> ColorSwaps;
        public InteractiveObjectManager Interactors;
        public readonly SharedPoolManager sharedPools;
        public LevelInfo vars;

        /// <summary>
        /// Uses List.Contains with the default string equality, so the match is exact and
        /// case-sensitive.
        /// </summary>
        public bool IsGunnerUnlocked(string gunnerName) {
            return gunnerUnlockList.Contains(gunnerName);
        }

        /// <summary>
        /// Reading returns the name stored in CurrentPlayerInfo. Writing first updates the GUI
        /// portrait for the four recognised names (Mechanic 0, Alphonse 1, Spiderguy 2, Kernelle
        /// 3), which requires guiRender to be set. Any other name leaves the portrait unchanged but
        /// is still stored.
        /// </summary>
        public string activeGunnerName {
            get {
                return CurrentPlayerInfo.currentGunnerName;
            }
            set {
                switch(value) {
                    case "Mechanic":
                        guiRender.setGunnerPortrait(0);
                        break;
                    case "Alphonse":
                        guiRender.setGunnerPortrait(1);
                        break;
                    case "Spiderguy":
                        guiRender.setGunnerPortrait(2);
                        break;
                    case "Kernelle":
                        guiRender.setGunnerPortrait(3);
                        break;
                    default:
                        break;
                }

                CurrentPlayerInfo.currentGunnerName = value;
            }
        }

        public bool FlagIs(string id, int val) {
            return Flags[id] == val;
        }

        /// <summary>
        /// Running total of particle capacity registered on particleSpriteContainer. After
        /// construction it is 160 (rings); GetFlameParticles brings it to 260 and
        /// CreateSplashParticles to 324.
        /// </summary>
        public int addToCapactiy;
        /// <summary>
        /// Plain sprite that owns every particle controller as an animator; each lazily created
        /// controller is attached here on creation.
        /// </summary>
        public Sprite particleSpriteContainer;
        public List<GrassDryMovement> grassList;
        public List<VineMovement> vineList;
        public List<Owlboy.GameMovements.Movements.TreeMovement> treeList;
        public List<BoulderBlockMovement> boulderBlockList;
        public List<BoulderRollingCheckerMovement> boulderRollingCheckerList;
        public List<CheckpointBase> listOfCheckpoints;
        public List<SpriteList> listOfLayers;
        public List<SpriteAnimator> interactiveObjectList;
        public List<IShockable> wireComponentList;

        // Enemy Movement Variables
        public bool enemyMovementEnabled = true;
        public List<EnemyTurner> enemyTurnerList;
        public List<IGravityCrushable> gravityCrushableSprites = new List<IGravityCrushable>();

        // == Lists ==
        public OptArray<Sprite> gunnerList;
        /// <summary>
        /// These SortedLists are keyed by spriteID and ordered by the default string comparer. A
        /// null key throws, which is why removal from obstacleList checks spriteID first.
        /// </summary>
        public SortedList<string, Sprite> npcList;
        public SortedList<string, Sprite> enemyList;
        public SortedList<string, Sprite> bulletList;
        public SortedList<string, Sprite> pickUpObjectList;
        public SortedList<string, Sprite> doorListCheck;
        public SortedList<string, Sprite> doorListTouch;
        public SortedList<string, Sprite> allDoors;
        public SortedList<string, Sprite> obstacleList;
        public SortedList<string, Sprite> ringList;
        public SortedList<string, CheckpointBase> checkpointList;
        public SortedList<string, Sprite> hazardList;
        public SortedList<string, Sprite> storedSprites;
        public EnemyManager enemySearcher;
        public SpriteSearcher npcSearcher;
        public SpriteSearcher doorSearcher;
        public SpriteSearcher pickupSearcher;

        /// <summary>
        /// Player and progress state. Flags, DataStrings, airlocked and the active gunner name are
        /// read through this object on every access, not copied.
        /// </summary>
        public SaveGameStructure CurrentPlayerInfo = new SaveGameStructure();

        // == SpriteLayers ==
        public SpriteList speechBubbleLayer;
        public SpriteList layer1;
        public SpriteList mouseLayer;

        public Unlocks Unlocks;
        public CoinMaker CoinMaker;

        public EffectCreator effects;

        /// <summary>
        /// Kept free of duplicates by AddToGunnerUnlockList, and kept in the order names were
        /// added, which is the order GetGunnerFromUnlockList indexes.
        /// </summary>
        private List<string> gunnerUnlockList;
        public bool lockOn;
        public bool dontFadeInMusic;

        public int currentBulletId = 0;
        public int currentFocusPointPriority;
        public int currentCheckpoint;

        public bool skipDialogue = false;
        public int skipDialogueCooldown = 0;

        public bool SkipCurrentCutscene = false;
        public bool SkipCurrentLevel = false;
        public string SkipLevelEvent = null;

        public TextureSpriteAnimator arrowAnims;
        public Color backdropColor;

        public PortedLuaFunctions portedLuaFunctions;

        /// <summary>
        /// Current per-tooltip counters, rebuilt by FillOutTooltipList. It is null until that runs,
        /// so TooltipCheck and the reset methods need it called first.
        /// </summary>
        public Dictionary<string, int> tooltipCheckList;
        /// <summary>
        /// Upper limit for each tooltip counter. A limit of 0 means TooltipCheck never raises that
        /// counter from a non-negative value.
        /// </summary>
        public Dictionary<string, int> tooltipCheckMaxList;

        /// <summary>
        /// Returned fresh on each access, so a replaced CurrentPlayerInfo is picked up immediately.
        /// </summary>
        public GameFlags Flags {
            get { return CurrentPlayerInfo.gameFlags; }
        }
        public Dictionary<string, string> DataStrings {
            get { return CurrentPlayerInfo.DataStrings; }
        }

        /// <summary>
        /// The lookup uses the SortedList indexer, so an unknown door id throws
        /// KeyNotFoundException; no flags are touched, only the door sprite's "active" value.
        /// </summary>
        public void ActivateDoor(string id) {
            var sprite = allDoors[id];
            sprite.AlterableValues["active"] = 1;
        }

        public void DeactivateDoor(string id) {
            var sprite = allDoors[id];
            sprite.AlterableValues["active"] = 0;
        }

        /// <summary>
        /// IsQualified, GetFlag and Flag all key the flag by the sprite's map-qualified name, so a
        /// value written by Flag is what the other two read back. IsQualified reads through the
        /// indexer, while GetFlag falls back to 0 when the key is absent.
        /// </summary>
        public bool IsQualified(Sprite spr, int value = 1) {
            var qualifiedName = spr.GetMapQualifiedName();
            return Flags[qualifiedName] == value;
        }

        public int GetFlag(Sprite spr) {
            var qualifiedName = spr.GetMapQualifiedName();
            return Flags.GetMaybe(qualifiedName).OrElse(0);
        }

        public void Flag(Sprite spr, int value = 1) {
            var qualifiedName = spr.GetMapQualifiedName();
            Flags[qualifiedName] = value;
        }

        public FlameParticleController FlameParticles {
            get { return flameParticleController; }
            set { flameParticleController = value; }
        }

        /// <summary>
        /// Same lazy pattern as GetRingParticles: created once, attached to
        /// particleSpriteContainer, and 100 is added to addToCapactiy to match its capacity.
        /// </summary>
        public FlameParticleController GetFlameParticles() {
            if(flameParticleController == null) {
                flameParticleController = new FlameParticleController(sprites, spriteLayer, 100, "levels\\level2\\molt-fire", 55, 55, 1, Vector2.Zero);
                particleSpriteContainer.AddAnimator(flameParticleController);
                addToCapactiy += 100;
            }
            return flameParticleController;
        }

        public Level(GameScreen gameScreen, ContentManager content) {
            // Unique sprite ids are reset before anything else, so sprites created for this level
            // get ids counted from the start.
            GameInfo.ResetUniqueSpriteId();
            portedLuaFunctions = new PortedLuaFunctions(this);
            CutsceneManager = new CutsceneBarManager(this);
            this.saveGameManager = new SaveGameManager(this);
            this.sharedPools = new SharedPoolManager();
            GameInfo.ForceTutorialPrompts = false;
            // Any other level leaves backdropColor at default(Color), which has all four
            // components at zero.
            if(GameInfo.levelName == "dream") {
                this.backdropColor = new Color(255, 255, 255, 255);
            }

            // The sprite handler must exist first, because the camera, every SpriteList and the
            // particle controllers are built from it.
            this.sprites = new SpriteHandler(gameScreen);

            var mainCam = new CameraMovement(this.sprites);
            this.cam = mainCam;
            this.sprites.Camera = mainCam;
            this.sprites.level = this;
            // The camera is also published through the static Input.camera, so the most recently
            // constructed level's camera is the one Input uses.
            Input.camera = mainCam;

            this.speechBubbleLayer = new SpriteList(this.sprites, 1f, 1f);
            this.speechBubbleLayer.ignoreScale = false;

            this.layer1 = new SpriteList(this.sprites, 1f, 1f);
            this.guiLayer = new SpriteList(this.sprites, 0f, 0f);
            this.guiLayer.sortList = true;
            this.guiLayer.ignoreScale = true;
            this.mouseLayer = new SpriteList(this.sprites, 0f, 0f);
            this.mouseLayer.ignoreScale = true;

            this.layer1.sortList = true;

            mainCam.LayerScale = 1f;
            // spriteLayer is the same object as layer1, so particle controllers built from
            // spriteLayer, including the ring particles below, draw into layer1 unless spriteLayer
            // is later reassigned.
            this.spriteLayer = this.layer1;

            availableEvents = new Dictionary<string, EventQueue>();
            layerDictionary = new Dictionary<string, SpriteList>();

            npcList = new SortedList<string, Sprite>();
            storedSprites = new SortedList<string, Sprite>();
            enemyList = new SortedList<string, Sprite>();
            bulletList = new SortedList<string, Sprite>();
            doorListTouch = new SortedList<string, Sprite>();
            doorListCheck = new SortedList<string, Sprite>();
            allDoors = new SortedList<string, Sprite>();
            pickUpObjectList = new SortedList<string, Sprite>();
            obstacleList = new SortedList<string, Sprite>();
            ringList = new SortedList<string, Sprite>();
            checkpointList = new SortedList<string, CheckpointBase>();
            gunnerList = new OptArray<Sprite>(4);
            hazardList = new SortedList<string, Sprite>();
            storedBackdrops = new Dictionary<string, int>();
            CurrentlyDrawnLights = new List<LightSource>();
            focusPointList = new List<FocusPointMovement>();
            discoveredCoords = new List<Point>();
            grassList = new List<GrassDryMovement>();
            vineList = new List<VineMovement>();
            treeList = new List<Owlboy.GameMovements.Movements.TreeMovement>();
            boulderBlockList = new List<BoulderBlockMovement>();
            interactiveObjectList = new List<SpriteAnimator>();
            boulderRollingCheckerList = new List<BoulderRollingCheckerMovement>();
            listOfCheckpoints = new List<CheckpointBase>();
            listOfLayers = new List<SpriteList>();
            gunnerUnlockList = new List<string>();
            enemyTurnerList = new List<EnemyTurner>();
            wireComponentList = new List<IShockable>();
            twigWebList = new List<TwigWebController>();
            // ItemDefinitions has no initializer, so it is always null in a fresh instance; in
            // practice only a null content skips loading.
            if(ItemDefinitions == null && content != null) {
                loadItemDefinitions(content);
            }
            if(QuickbarItemDefinitions == null && content != null) {
                LoadQuickbarItemDefinitions(content);
            }
            Interactors = new InteractiveObjectManager();

            colorListWater = new List<Color> {
                new Color(79, 114, 153),
                new Color(121, 175, 219),
                new Color(60, 89, 119)
            };

            var ringTexture = "Levels\\Rings\\particle";
            // The ring particle texture is registered before GetRingParticles below builds a
            // controller from the same path.
            this.sprites.AddCustomTexture(ringTexture);

            // This must be created before the GetRingParticles call below, because that call
            // attaches the ring controller to this container.
            this.particleSpriteContainer = new Sprite();

            this.Unlocks = new Unlocks(this);
            // Options may be null; the null-conditional call then skips linking the options to
            // this level.
            GameInfo.Options?.SetLevel(this);

            this.tooltipCheckMaxList = new Dictionary<string, int>();
            this.tooltipCheckMaxList.Add("shoot", 5);
            this.tooltipCheckMaxList.Add("throw", 3);
            this.tooltipCheckMaxList.Add("grab", 3);
            this.tooltipCheckMaxList.Add("consume", 3);
            this.tooltipCheckMaxList.Add("whack", 2);
            this.tooltipCheckMaxList.Add("web", 5);
            this.tooltipCheckMaxList.Add("grapple(hold)", 2);
            this.tooltipCheckMaxList.Add("blast", 2);
            this.tooltipCheckMaxList.Add("release", 0);
            this.tooltipCheckMaxList.Add("continue", 0);
            this.tooltipCheckMaxList.Add("get", 0);
            this.tooltipCheckMaxList.Add("inspect", 0);
            this.tooltipCheckMaxList.Add("leave", 0);
            this.tooltipCheckMaxList.Add("fast", 0);
            this.tooltipCheckMaxList.Add("skip", 0);
            this.tooltipCheckMaxList.Add("drop", 0);
            this.tooltipCheckMaxList.Add("launch", 0);
            this.tooltipCheckMaxList.Add("cancel", 0);
            this.tooltipCheckMaxList.Add("talk", 1);

            this.GetRingParticles();

            // Keys compare case-insensitively, so "dungeon1" and "DUNGEON1" hit the same entry.
            // Nothing in this class reads these values.
            this.CoinDictionary = new Dictionary<string, int>(StringComparer.InvariantCultureIgnoreCase);
            this.CoinDictionary.Add("DungeonVellie", 300);
            this.CoinDictionary.Add("Vellie", 300);
            this.CoinDictionary.Add("StratosSkies", 600);
            this.CoinDictionary.Add("dungeon1_entrance", 100);
            this.CoinDictionary.Add("dungeon1", 400);
            this.CoinDictionary.Add("dungeon2_jungle", 300);
            this.CoinDictionary.Add("dungeon2_lava", 300);
            this.CoinDictionary.Add("mesosVillage", 100);
            this.CoinDictionary.Add("MesosCorridor", 100);
            this.CoinDictionary.Add("tropos_cannonArea", 300);

            // GraphicsInfo is static, so these switches stay off for every later level too;
            // nothing here turns them back on.
            if(GameInfo.aaaa_IsNGC) {
                GraphicsInfo.MovingClouds = false;
                GraphicsInfo.ScrollingClouds = false;
                GraphicsInfo.AnimateBackdrops = false;
                GraphicsInfo.HoverEffects = false;
                GraphicsInfo.RingsFloat = false;
                GraphicsInfo.HeroAnimations = false;
                GraphicsInfo.DayNightCycle = false;
                GraphicsInfo.PrecisePositions = false;
            }
        }

        public void SetLevelSkipEvent(string eventName) {
            this.SkipLevelEvent = eventName;
        }

        /// <summary>
        /// Rebuilds every counter from its persisted flag "toolTutorial" + key. It must run before
        /// TooltipCheck, ResetTooltip or ResetTooltipValue, which all use tooltipCheckList. Every
        /// key in tooltipCheckMaxList gets an entry, even one with a limit of 0.
        /// </summary>
        public void FillOutTooltipList() {
            tooltipCheckList = new Dictionary<string, int>();
            foreach(KeyValuePair<string, int> pair in tooltipCheckMaxList) {
                string tarIndex = "toolTutorial" + pair.Key;
                int flagValue = Flags[tarIndex];
                tooltipCheckList.Add(pair.Key, flagValue);
            }
            this.TooltipCheck("continue");
            this.TooltipCheck("get");
            this.TooltipCheck("inspect");
            this.TooltipCheck("leave");
            this.TooltipCheck("fast");
            this.TooltipCheck("skip");
            this.TooltipCheck("drop");
            this.TooltipCheck("launch");
            this.TooltipCheck("cancel");
        }

        /// <summary>
        /// A missing key is first added with 0. A key that has no limit stops there and is never
        /// incremented. Otherwise the counter rises by one only while it is below its limit, and
        /// the new value is written back to the flag so it persists. For example, with "shoot"
        /// (limit 5) at 4, the counter and the flag toolTutorialshoot become 5, and later calls
        /// change nothing.
        /// </summary>
        public void TooltipCheck(string tooltip) {
            if(!tooltipCheckList.ContainsKey(tooltip)) {
                tooltipCheckList.Add(tooltip, 0);
            }
            if(tooltipCheckMaxList.ContainsKey(tooltip) && tooltipCheckList[tooltip] < tooltipCheckMaxList[tooltip]) {
                tooltipCheckList[tooltip]++;
                string tarIndex = "toolTutorial" + tooltip;
                Flags[tarIndex] = tooltipCheckList[tooltip];
            }
        }

        /// <summary>
        /// Only the in-memory counter is reset; the flag keeps its old value until the next
        /// TooltipCheck writes the new count (then 1) back. Unknown keys are ignored.
        /// </summary>
        public void ResetTooltip(string tooltip) {
            if(tooltipCheckList.ContainsKey(tooltip)) {
                tooltipCheckList[tooltip] = 0;
            }
        }

        /// <summary>
        /// Like ResetTooltip: the counter is set to val without updating the flag, and keys that
        /// are absent are ignored.
        /// </summary>
        public void ResetTooltipValue(string tooltip, int val) {
            if(tooltipCheckList.ContainsKey(tooltip)) {
                tooltipCheckList[tooltip] = val;
            }
        }

        /// <summary>
        /// Indexes the unlock list in the order gunners were added; an index outside 0 to Count-1
        /// throws ArgumentOutOfRangeException.
        /// </summary>
        public string GetGunnerFromUnlockList(int index) {
            string returnString = "";
            returnString = gunnerUnlockList[index];
            return returnString;
        }

        public int NumberOfGunnersUnlocked() {
            return gunnerUnlockList.Count;
        }

        public void AddToInteractors(SpriteAnimator interactor) {
            this.Interactors.AddToInteractiveList(interactor);
        }

        public void AddToGunnerUnlockList(string gunnerName) {
            if(!gunnerUnlockList.Contains(gunnerName)) {
                gunnerUnlockList.Add(gunnerName);
            }
        }

        public void RemoveFromGunnerUnlockList(string gunnerName) {
            if(gunnerUnlockList.Contains(gunnerName)) {
                gunnerUnlockList.Remove(gunnerName);
            }
        }

        /// <summary>
        /// Duplicate ids are skipped entirely, so the sprite is neither re-subscribed nor re-added
        /// to the searcher. The searcher is optional and is simply skipped while null.
        /// </summary>
        public void AddToNpcList(TextureSprite spr) {
            if(!this.npcList.ContainsKey(spr.spriteID)) {
                this.npcList.Add(spr.spriteID, spr);
                spr.addListSubscription(this.npcList);
                if(this.npcSearcher != null) {
                    this.npcSearcher.AddSprite(spr);
                }
            }
        }

        /// <summary>
        /// Besides the list, the sprite is registered with col, so col must be assigned before any
        /// obstacle is added.
        /// </summary>
        public void AddToObstacleList(TextureSprite spr) {
            if(!this.obstacleList.ContainsKey(spr.spriteID)) {
                this.obstacleList.Add(spr.spriteID, spr);
                this.col.AddSprite(spr);
                spr.addListSubscription(this.obstacleList);
            }
        }

        /// <summary>
        /// The null check avoids ArgumentNullException from the SortedList when a sprite has no id.
        /// The sprite is removed from both the list and col, but only if it was listed.
        /// </summary>
        public void RemoveFromObstacleList(TextureSprite spr) {
            if(spr.spriteID != null && this.obstacleList.ContainsKey(spr.spriteID)) {
                this.obstacleList.Remove(spr.spriteID);
                this.col.RemoveSprite(spr);
            }
        }

        public void AddToEnemyList(TextureSprite spr) {
            if(!this.enemyList.ContainsKey(spr.spriteID)) {
                this.enemyList.Add(spr.spriteID, spr);
                spr.addListSubscription(this.enemyList);
                if(this.enemySearcher != null) {
                    this.enemySearcher.AddSprite(spr);
                }
            }
        }

        /// <summary>
        /// SortedList.Remove returns false for a missing key, so an unlisted sprite is harmless
        /// here, but a null spriteID throws. The searcher removal runs whether or not the sprite
        /// was in the list.
        /// </summary>
        public void RemoveFromPickupList(TextureSprite spr) {
            this.pickUpObjectList.Remove(spr.spriteID);
            if(pickupSearcher != null) {
                this.pickupSearcher.RemoveSprite(spr);
            }
        }
        public void RemoveFromNPCList(TextureSprite spr) {
            this.npcList.Remove(spr.spriteID);
            if(npcSearcher != null) {
                this.npcSearcher.RemoveSprite(spr);
            }
        }
        public void RemoveFromEnemyList(TextureSprite spr) {
            this.enemyList.Remove(spr.spriteID);
            if(enemySearcher != null) {
                this.enemySearcher.RemoveSprite(spr);
            }
        }

        /// <summary>
        /// Bullets have no searcher; only the list and the sprite's list subscription are updated.
        /// </summary>
        public void AddToBulletList(TextureSprite spr) {
            if(!this.bulletList.ContainsKey(spr.spriteID)) {
                this.bulletList.Add(spr.spriteID, spr);
                spr.addListSubscription(this.bulletList);
            }
        }

        public void AddToPickupList(TextureSprite spr) {
            if(!this.pickUpObjectList.ContainsKey(spr.spriteID)) {
                this.pickUpObjectList.Add(spr.spriteID, spr);
                spr.addListSubscription(this.pickUpObjectList);
                if(pickupSearcher != null) {
                    this.pickupSearcher.AddSprite(spr);
                }
            }
        }

        /// <summary>
        /// Any failure, whether the name is missing from storedSprites or the sprite lacks an
        /// animator of type T, is replaced by a plain Exception naming both. The original exception
        /// and its stack are not kept.
        /// </summary>
        public T GetAnimator<T>(string spriteName) where T : class {
            try {
                return storedSprites[spriteName].MustGetAnimator<T>();
            } catch(Exception) {
                var message = String.Format("Couldn't find {0} of type {1}.", spriteName, typeof(T));
                throw new Exception(message);
            }
        }

        /// <summary>
        /// Yields an empty Option when the name is not stored; otherwise it returns whatever the
        /// sprite's own TryGetAnimator gives, which may also be empty.
        /// </summary>
        public Option<T> TryGetAnimator<T>(string spriteName) where T : class {
            var someSpr = storedSprites.GetMaybe(spriteName);
            if(someSpr.HasValue) {
                var spr = someSpr.Value;
                return spr.TryGetAnimator<T>();
            } else {
                return default(Option<T>);
            }
        }

        public void FocusHero() {
            this.cam.setTarget(this.focusPointHero);
        }
        /// <summary>
        /// roomID is 1-based: room 1 maps to roomList index 0. An id with no matching room leaves
        /// everything unchanged.
        /// </summary>
        public void SetRoomActive(int roomID, bool active) {
            var someRoom = this.cam.roomList.GetMaybe(roomID - 1);
            if(someRoom.HasValue) {
                someRoom.Value.active = active;
            }
        }

        public void SetCustomCoinLevel(string lvl) {
            this.CoinMaker.SetCustomLevel(lvl);
        }

        public void RemoveCollision(int gridX, int gridY) {
            // Note the [y, x] order. An out-of-range coordinate throws IndexOutOfRangeException.
            this.collisions[gridY, gridX] = null;
        }

        public void AddCollisions(Rectangle rect) {
            col.AddCollisions(rect, true);
        }

        /// <summary>
        /// Converts a pixel rectangle to 16-pixel tiles, including the tiles at both Right and
        /// Bottom. For example, X=20, Y=0, Width=30, Height=16 gives columns 20/16=1 through
        /// 50/16=3 and rows 0 through 16/16=1, so six cells are cleared.
        /// </summary>
        public void RemoveCollisions(Rectangle rect) {
            int tileXLeft = rect.X / 16;
            int tileXRight = rect.Right / 16;
            int tileYTop = rect.Top / 16;
            int tileYBot = rect.Bottom / 16;
            for(int i = tileXLeft; i < tileXRight + 1; i++) {
                for(int j = tileYTop; j < tileYBot + 1; j++) {
                    this.collisions[j, i] = null;
                }
            }
        }

        /// <summary>
        /// The range is inclusive on both ends. A maxX of -1 clears only (gridX, gridY), and maxY
        /// is then ignored.
        /// </summary>
        public void RemoveCollision(int gridX, int gridY, int maxX, int maxY) {

            //if no max is provided, only remove the one collision
            if(maxX == -1) {
                this.collisions[gridY, gridX] = null;
                return;
            }
            //go from top left to bottom right of the given rectangle removing collisions
            for(int y1 = gridY; y1 <= maxY; y1++) {
                for(int x1 = gridX; x1 <= maxX; x1++) {
                    this.collisions[y1, x1] = null;
                }
            }
        }

        /// <summary>
        /// Each combination of the two switches selects a different col query: precise with
        /// obstacles uses IsObstacle, precise without uses IsObstacleTile, and the imprecise pair
        /// uses HasObstacle and HasObstacleTile.
        /// </summary>
        public bool CollisionAt(int x, int y, bool precise = true, bool checkObstacles = false) {
            if(precise) {
                if(checkObstacles) {
                    return col.IsObstacle(x, y);
                } else {
                    return col.IsObstacleTile(x, y);
                }
            } else {
                if(checkObstacles) {
                    return col.HasObstacle(x, y);
                } else {
                    return col.HasObstacleTile(x, y);
                }
            }
        }

        public void AddCollision(int gridX, int gridY) {
            LevelCreator.AddNewTile(0, 0, gridX, gridY, this.collisions);
            Tile t = new Tile("ColLevel1", 0, 0, CollisionType.Obstacle, false, false);
            // The cell is overwritten after AddNewTile, so it always ends up holding this
            // ColLevel1 obstacle tile, whatever AddNewTile placed there.
            this.collisions[gridY, gridX] = t;
        }

        /// <summary>
        /// Unlike the single-cell AddCollision, this only calls AddNewTile for each cell and does
        /// not install the ColLevel1 tile afterwards. The range is inclusive, and a maxX of -1
        /// means just one cell.
        /// </summary>
        public void AddCollision(int gridX, int gridY, int maxX, int maxY) {
            //if no max is provided, only set the one collision
            if(maxX == -1) {
                LevelCreator.AddNewTile(0, 0, gridX, gridY, this.collisions);
                return;
            }
            //go from top left to bottom right of the given rectangle adding collisions
            for(int y1 = gridY; y1 <= maxY; y1++) {
                for(int x1 = gridX; x1 <= maxX; x1++) {
                    LevelCreator.AddNewTile(0, 0, x1, y1, this.collisions);
                }
            }
        }

        public void HideBackdrop(string layer, string backdropId) {
            SetBackdropVisible(layer, backdropId, false);
        }

        public void ShowBackdrop(string layer, string backdropId) {
            SetBackdropVisible(layer, backdropId, true);
        }

        /// <summary>
        /// Backdrops are found by the key layer + "-" + backdropId in storedBackdrops, which gives
        /// the tile's index within that layer; for example, layer "bg" and id "tree" use the key
        /// "bg-tree". An unknown layer or key throws KeyNotFoundException.
        /// </summary>
        public void SetBackdropVisible(string layer, string backdropId, bool visible) {
            SpriteList spriteLayer = this.layerDictionary[layer];
            spriteLayer.tiles[this.storedBackdrops[layer + "-" + backdropId]].visible = visible;
        }

        public BackdropTile GetBackdrop(string layer, string backdropId) {
            SpriteList spriteLayer = this.layerDictionary[layer];
            return spriteLayer.tiles[this.storedBackdrops[layer + "-" + backdropId]];
        }

        [Obsolete]
        public void SetBackdropPos(string layer, string backdropId, Vector2 pos) {
            this.layerDictionary[layer].tiles[this.storedBackdrops[layer + "-" + backdropId]].destRect.X =
                (int)pos.X;
            this.layerDictionary[layer].tiles[this.storedBackdrops[layer + "-" + backdropId]].destRect.Y =
                (int)pos.Y;
        }

        /// <summary>
        /// Entries are assigned through the indexer rather than Add, so a repeated key overwrites
        /// the earlier value instead of throwing.
        /// </summary>
        private void loadItemDefinitions(ContentManager content) {
            ItemDefinitions = new Dictionary<string, ItemOffset>();
            ItemDefinitions["GREEN_ISH"] = new ItemOffset(64, 0);
            ItemDefinitions["YELLOW_ISH"] = new ItemOffset(96, 0);
            ItemDefinitions["BLUE_ISH"] = new ItemOffset(96, 0);
            ItemDefinitions["RED_ISH"] = new ItemOffset(128, 0);
            ItemDefinitions["CHARTREUSE_ISH"] = new ItemOffset(160, 0);
            ItemDefinitions["AQUAMARINE_ISH"] = new ItemOffset(192, 0);
            ItemDefinitions["OLIVE_ISH"] = new ItemOffset(224, 0);
            ItemDefinitions["CANTEEN_1"] = new ItemOffset(128, 32);
            ItemDefinitions["DEEPGREEN_ISH"] = new ItemOffset(256, 0);
            ItemDefinitions["ORANGE_ISH"] = new ItemOffset(288, 0);
            ItemDefinitions["PURPLE_ISH"] = new ItemOffset(0, 32);
            ItemDefinitions["DARKBLUE_ISH"] = new ItemOffset(32, 32);
            ItemDefinitions["VOID_ISH"] = new ItemOffset(64, 32);
            ItemDefinitions["REPLENT_ISH"] = new ItemOffset(96, 32);
            ItemDefinitions["CANTEEN_2"] = new ItemOffset(160, 32);
            ItemDefinitions["CANTEEN_3"] = new ItemOffset(192, 32);
            ItemDefinitions["HAT_GEDDY"] = new ItemOffset(224, 32);
            ItemDefinitions["HAT_ALPHONSE"] = new ItemOffset(256, 32);
            ItemDefinitions["HAT_SPIDERGUY"] = new ItemOffset(288, 32);
            ItemDefinitions["HAT_KERNELLE"] = new ItemOffset(0, 0);
            ItemDefinitions["ALPHONSE_SKULL"] = new ItemOffset(128, 64);
            ItemDefinitions["GUN_POWER"] = new ItemOffset(160, 64);
            ItemDefinitions["PLAST_ISH"] = new ItemOffset(192, 64);
            ItemDefinitions["SPINDLESACK"] = new ItemOffset(224, 64);
            ItemDefinitions["HAT_AERONAUT"] = new ItemOffset(0, 64);
            ItemDefinitions["HAT_TOP"] = new ItemOffset(32, 64);
            ItemDefinitions["HAT_RAGE_MASK"] = new ItemOffset(96, 64);
            ItemDefinitions["SPECTRE_CLOAK"] = new ItemOffset(96, 64);
            ItemDefinitions["OWL_CANTEEN"] = new ItemOffset(256, 64);
            ItemDefinitions["REFLECT_ISH"] = new ItemOffset(0, 0);
            ItemDefinitions["DASH_ISH"] = new ItemOffset(0, 0);
            ItemDefinitions["LANTERN"] = new ItemOffset(288, 64);
            ItemDefinitions["SCOPE"] = new ItemOffset(320, 64);
            ItemDefinitions["FIREDRIVE"] = new ItemOffset(0, 96);
            ItemDefinitions["SHELL"] = new ItemOffset(32, 96);
            ItemDefinitions["KEY"] = new ItemOffset(64, 96);

        }

        /// <summary>
        /// Looks up the list registered under exactly typeof(T) and copies it into a new list, so
        /// callers can modify the result without affecting Interactors. An element that is not a T
        /// makes Cast throw while the copy is built.
        /// </summary>
        public List<T> GetInteractiveAnimators<T>() where T : SpriteAnimator {
            var type = typeof(T);
            var someList = Interactors.GetMaybe(type);
            var ret = new List<T>();
            if(someList.HasValue) {
                ret.AddRange(someList.Value.Cast<T>());
            }
            return ret;
        }

        private void LoadQuickbarItemDefinitions(ContentManager content) {
        }

        /// <summary>
        /// Both splash controllers are created together, guarded only by SplashParticles, and their
        /// capacities (60 and 4) are added to addToCapactiy.
        /// </summary>
        public void CreateSplashParticles() {
            if(SplashParticles == null) {
                // normal water particles
                SplashParticles = new BulletParticles(sprites,
                    spriteLayer,
                    60,
                    "Levels\\Level2\\water-splash",
                    19, 19,
                    1, 9,
                    0, 0,
                    0.01f, 0.8f,
                    30, 0,
                    null, null, null,
                    Rectangle.Empty,
                    0.01f,
                    false, false, false, false,
                    0,
                    false, false,
                    "",
                    0f, 0.05f
                );
                particleSpriteContainer.AddAnimator(SplashParticles);
                addToCapactiy += 60;

                SplashOverlayParticles = new BulletParticles(sprites,
                    spriteLayer,
                    4,
                    "Levels\\Level2\\water-splash-overlay",
                    47, 29,
                    0, 1,
                    -1, 0,
                    0.15f, 0.5f,
                    30, 0,
                    null, null, null,
                    Rectangle.Empty,
                    0.01f,
                    true, false, false, false,
                    0,
                    false, false,
                    "",
                    0f, 0.05f
                );
                particleSpriteContainer.AddAnimator(SplashOverlayParticles);
                addToCapactiy += 4;
            }
        }

        // Save
        public void SaveGame(int slot) {
            // A slot of -1 returns before saving, so no save notification is shown.
            if(slot == -1) {
                return;
            }
            this.saveGameManager.SaveGame(slot);
            this.guiUpdater.StartSaveNotification();
        }

        /// <summary>
        /// A checkpoint save happens only when its order is higher than the stored autosaveOrder
        /// flag, which then records it. For example, with a stored 3, order "5" saves and stores 5,
        /// and a later "4" is skipped. A non-numeric order parses to int.MaxValue, which saves and
        /// then blocks every later order.
        /// </summary>
        public void TryCreateBackupSave(string order, string checkpointName, int slot, bool forceFileSystem = false) {
            var someOrder = Parse.MaybeInt(order);
            var orderInt = someOrder.OrElse(int.MaxValue);
            int autoSaveOrder = Flags["autosaveOrder"];
            if(orderInt > autoSaveOrder) {
                this.saveGameManager.AutoSave(order, checkpointName, slot);
                this.guiUpdater.StartSaveNotification();
                Flags["autosaveOrder"] = orderInt;
            }
        }

        public void SaveGame(string fileName) {
            this.saveGameManager.SaveGame(fileName, false);
            // guiUpdater must be assigned, because the notification is started right after the
            // save.
            this.guiUpdater.StartSaveNotification();
        }

        public List<SaveGameStructure> GetAutosaves(int slot) {
            return this.saveGameManager.GetAutosaves(slot);
        }

        public void LoadGame(SaveGameStructure saveGameStructure) {
            this.saveGameManager.LoadGame(saveGameStructure);
        }

        public void LoadGame(int slot) {
            // The slot and file name overloads pass null for both extra arguments of the manager's
            // LoadGame.
            this.saveGameManager.LoadGame(slot, null, null);
        }

        public void LoadGame(string fileName) {
            this.saveGameManager.LoadGame(fileName, null, null);
        }

        /// <summary>
        /// The value changes only while keyToCheck is held, by +diff on a period press or -diff on
        /// a comma press, with period checked first. For example, value 1.0 with diff 0.1 becomes
        /// 1.1 on one press.
        /// </summary>
        public float DebugAdjustValue(Input input, Keys keyToCheck, float value, float diff, float max, float min) {
            if(input.KeyHeld(keyToCheck)) {
                if(input.KeyPressed(Keys.OemPeriod)) {
                    value = value + diff;
                } else if(input.KeyPressed(Keys.OemComma)) {
                    value = value - diff;
                }
            }
            return value;
        }

    }

}
