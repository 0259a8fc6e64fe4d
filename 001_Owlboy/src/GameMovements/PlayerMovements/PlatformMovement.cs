/*
 * Holds the player character's state and its one-time setup: movement flags, tuning values, timers
 * and the accessors other code uses to read or steer them. The constructor stores the level lists
 * and handlers it is given. It attaches helper animators (shaker, NPC-relative move, stun, cannon
 * dive, enemy indicator) to the hero sprite and builds side sprites for the enemy scanner, throw
 * arc, stamina bar and speed lines. It also picks sounds and flags from the level name.
 * LoadAdditionalContent then reads further level flags and builds the arm overlay, relying on the
 * animator, hat and stun/dive moves the constructor created. SetMood and the IsFlying setter gate
 * which movement abilities are available at any moment.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;
using Owlboy.ScreenManagement.Renderers;
using Owlboy.ScreenManagement.SpriteClasses;
using Owlboy.Screens;
using Owlboy.GameMovements.Movements;
using Owlboy.GameMovements.BulletMovements;
using BulletMovement = Owlboy.GameMovements.BulletMovements.BulletMovement;
using Owlboy.GameMovements.ItemMovements;
using Owlboy.GameMovements.EnemyMovements;
using Owlboy.GameMovements.NPCMovements;
using Owlboy.LightSystem.LightSources;
using Owlboy.Shaders;
using Owlboy.GameEvents;
using Owlboy.Localization;
using GamedevUtility;
using Steamworks;

namespace Owlboy.GameMovements.PlayerMovements
{
	public partial class PlatformMovement : AnimationController, ISubmergable, IInteractive, IMolstromGrabbable, IGravityCrushable, ISpriteWatcher
	{
		private int graphicDebugIndex;

		private DeathEffect deathEffect;
		private float addRunSpeed;
		private float flyRunSpeed;

		private float rollVol;
		/// <summary>
		/// Baseline for the maxRunningSpeed field; the restricted moods in SetMood divide it by 3,
		/// giving 1, and NORMAL restores it to 3.
		/// </summary>
		public const float MaxRunningSpeed = 3f;

		private FlashType flashType;
		private bool dead;

		/// <summary>
		/// Set through SetFlightDelay and counted down by UpdateFlightDelay; landing clears it.
		/// </summary>
		private int flightDelay;
		public bool IsAirThin;

		public void SetFlashType(FlashType fT)
		{
			flashType = fT;
		}

		public TextureSprite sprKiller { get; private set; }


		public bool IsRolling { get; private set; }
		/// <summary>
		/// Read-only view of dodgeSpeedFactor, which the constructor starts at 1.0.
		/// </summary>
		public float DodgeSpeedFactor {
			get { return dodgeSpeedFactor; }
		}

        public bool CanPickUpGunners = true;

        public string[] stepSounds { get; private set; }
        public string[] flapSounds { get; private set; }
        public float? stepSoundVolume { get; private set; }
        public bool SpectreCloakEquipped { get; private set; }
        public HeroLight heroLight { get; private set; }
		public HashSet<Sprite> spunEnemies { get; private set; }

		public bool SpinAttackIneffective { get; set; }
		public bool TwiddleThumbs { get; set; }
		private float musicFlyingVolume = -96f;
		public bool IsCreateLight = true;
		/// <summary>
		/// Gives the enum name of Mood, so Mood.Serious yields "Serious"; SetMood takes strings in
		/// the other direction but uses its own upper-case keys.
		/// </summary>
		public string MoodString { get { return this.Mood.ToString(); } }
		public Owlboy.GameMovements.PlayerMovements.Mood Mood { get; set; }
		/// <summary>
		/// Matches on the upper-cased string, so "stern" and "Stern" behave alike; any unrecognised
		/// string leaves every field unchanged, and a null mood throws from ToUpperInvariant before
		/// the switch.
		/// </summary>
		public void SetMood(string mood)
		{
			switch (mood.ToUpperInvariant()) {
				case "BLANK": this.Mood = Owlboy.GameMovements.PlayerMovements.Mood.Blank; break;
				case "SAD": this.Mood = Owlboy.GameMovements.PlayerMovements.Mood.Sad; break;
				case "SERIOUS": this.Mood = Owlboy.GameMovements.PlayerMovements.Mood.Serious; break;
				// STERN forces slow walking: flight, jumping, dodging and teleporting are switched
				// off and the top speed drops from 3 to 3 / 3 = 1.
				case "STERN":
					this.Mood = Owlboy.GameMovements.PlayerMovements.Mood.Stern;
					Walking = true;
					CanFly = false;
					CanJump = false;
					CanDodge = false;
					canTeleport = false;
					CheckRollMove();
					maxRunningSpeed = MaxRunningSpeed / 3;
					break;
				case "NERVOUS": this.Mood = Owlboy.GameMovements.PlayerMovements.Mood.Nervous; break;
				// GRAVEYARD shows the Sad mood but applies the same restrictions as STERN.
				case "GRAVEYARD":
					this.Mood = Owlboy.GameMovements.PlayerMovements.Mood.Sad;
					Walking = true;
					CanFly = false;
					CanJump = false;
					CanDodge = false;
					canTeleport = false;
					CheckRollMove();
					maxRunningSpeed = MaxRunningSpeed / 3;
					break;
				// NORMAL maps to the Serious mood and reverses both restricted cases, turning the
				// abilities back on and restoring the full running speed of 3.
				case "NORMAL":
					this.Mood = Owlboy.GameMovements.PlayerMovements.Mood.Serious;
					Walking = false;
					CanFly = true;
					CanJump = true;
					CanDodge = true;
					canTeleport = true;
					maxRunningSpeed = MaxRunningSpeed;
					break;
			}
		}

		public bool Underwater { get; set; }
		public bool DeactivateHurtScreen { get; set; }

		public bool Walking { get; set; }
		public bool CanSpinWhileWalking { get; set; }
		public bool CanFly { get; set; }
		public bool CanJump { get; set; }
		public bool CanDodge { get; set; }
		bool flashWhenHurt = true;

		public bool AlwaysScaleCamera { get; set; }
		public bool DisableOnlyControls { get; set; }
		public bool DisableOnlyMovement { get; set; }
		public bool DisableSprint { get; set; }

		public Option<float> CustomSpeed { get; set; }

		public Gravity PilotedStatueGravity { get; private set; }


		public void SetDeathEffect(DeathEffect effect, TextureSprite killerSprite)
		{
			deathEffect = effect;
			sprKiller = killerSprite;
		}

		/// <summary>
		/// The setter can refuse a change: turning flight on is ignored while CanFly or
		/// flightEnabled is false, and turning it off is ignored while a locked sprite is being
		/// carried. An accepted value is mirrored into gravity.ConvergeToZero.
		/// </summary>
		public bool IsFlying {
			get { return m_isFlying; }
			set {
				if (value) {
					if (!CanFly || !flightEnabled) {
						return; // can't gain air control without wings!
					}
				}
				if (!value && CarryingSprite != null && LockedToCarryingSprite) {
					// can't loose air control while carrying a locked sprite
					return;
				}
				m_isFlying = value;
				gravity.ConvergeToZero = value;
				if (value) {
					// Falling is usually set outside, but put a failsafe here just in case, doesn't really hurt.
					isFalling = false;
				} else {
					// Sprite offsets are reset only once StunMove exists and neither the stun nor
					// the dive move is running, so those moves keep their own offsets. The
					// constructor's early IsFlying = false runs before StunMove is created and
					// therefore leaves the offsets alone.
					if (StunMove != null && !StunMove.active && !DiveMove.active) {
						self.offsetX = 0;
						self.offsetY = 0;
					}
				}
			}
		}

		/// <summary>
		/// Reads and writes a static shared through GameInfo rather than instance state; each
		/// constructor overwrites it from the REFLECT_ISH level flag.
		/// </summary>
		public bool ReflectIshUnlocked {
			get { return GameInfo.ishReflectEnabled; }
			set { GameInfo.ishReflectEnabled = value; }
		}

		/// <summary>
		/// Stores the option's value or null. Setting a statue caches its first Gravity animator,
		/// and First throws if the statue has none; clearing the statue leaves PilotedStatueGravity
		/// at its previous value.
		/// </summary>
		public Option<TextureSprite> PilotedStatue {
			get { return (Option<TextureSprite>)pilotedStatue; }
			set {
				pilotedStatue = value.OrElse(null);
				if (pilotedStatue != null) {
					PilotedStatueGravity = pilotedStatue.SpriteAnimators.OfType<Gravity>().First();
				}
			}
		}

		public bool IsJumping {
			get { return isJumping; }
		}

		public bool MoneyMagnet { get; private set; }
		public bool AimArc { get; private set; }

		public Rectangle PickupRect { get; private set; }


		/// <summary>
		/// Widens the hero's collision box by 20 pixels on each side. For a box at X 100 with a
		/// defined width of 16, this gives X 80 and width 56. The width comes from
		/// collisionDefinition, not collisionRect.
		/// </summary>
		private Rectangle SpinAttackRect {
			get {
				return new Rectangle(self.collisionRect.X - 20, self.collisionRect.Y, self.collisionDefinition.Width + 40, self.collisionRect.Height);
			}
		}



		public bool IsNotCarrying => !isCarrying;

		public TextureSpriteAnimator CrossHairAnimations {
			set { crossHairAnimations = value; }
		}

		public bool FlappedWingsLastUpdate {
			get { return flappedWingsLastUpdate; }
		}

		public bool DoScale {
			set { doScale = value; }
		}

		public Sprite SavedHeroSprite {
			set { savedHeroSprite = value; }
		}

		public CameraMovement Camera {
			set { camera = value; }
		}

		public Sprite CarryingSprite {
			get { return carryingSprite; }
			set { carryingSprite = value; }
		}

		public bool LockedToCarryingSprite {
			get { return lockedToCarriedSprite; }
			set { lockedToCarriedSprite = value; }
		}

		public SortedList<string, Sprite> DoorListTouch {
			set { doorListTouch = value; }
		}

		public int DelayZoom {
			set { delayZoom = value; }
		}

		public GuiUpdater GuiUpdater {
			get { return guiUpdater; }
			set { guiUpdater = value; }
		}

		public bool GripGlovesEnabled { get; private set; }

		SortedList<string, Sprite> doorListCheck;
		SortedList<string, Sprite> doorListTouch;
		SortedList<string, Sprite> pickUpItemsList;
		FastClearList<Sprite> npcList;
		FastClearList<Sprite> enemyList;

		public ScreenManager screenManager;
		GameScreen currentScreen;

		Sprite currentDoor;

		/// <summary>
		/// The three readonly moves are created once in the constructor and attached to the hero
		/// sprite there.
		/// </summary>
		private readonly ShakerMovement ShakeMove;
		private readonly MoveRelativeToNPC moveToNpc;
		public readonly HeroCannonDive DiveMove;

		/// <summary>
		/// Copies of the gravity detector rectangles taken at construction, in the order bottom,
		/// left, right, top (indices 0 to 3).
		/// </summary>
		Rectangle[] originalCollision;
		Vector2 position;

		GameEventHandler gameEventHandler;
		Dictionary<string, EventQueue> availableEvents;

		GuiUpdater guiUpdater;
		AnimatedParticleController dustParticles;
		TextureSpriteAnimator crossHairAnimations;
		public CrossHairType cursorType;
		public CameraMovement camera;

		private readonly EnemyScanner enemyScanner;
		private bool recoverAfterDive;

		Sprite savedHeroSprite;
		Sprite carryingSprite;
		bool lockedToCarriedSprite;

		//Movements
		public TextureSprite sprArmOverlay;

		int currentGunnerIndex;
		int teleportCooldown;
		bool usingMouse;

		bool restartedLevel;

		public float bonusFlyingSpeed;

		System.Random random;
		public PickUpItem itemGrabbed;

		float runningDelay;

		bool enableFeetDust;
		bool enableWingDust;
		bool enableLandDust;
		bool enableFootstepSounds;

		float maxJumpStrength;
		float maxFlyingStrength;

		public Gravity gravity;

		public TextureSpriteAnimator animator;

		public int delayZoom;
		public float jumpDelay;
		public float downDelay;
		public float bonusRunningSpeed;
		public float horizontalSpeed;
		public float additionalHSpeed;

		private float cumulativeX;

		public bool floatingPrecisionMovement;

		private int delayAttack;
		private int delayMovement;
		public int delay;
		public int hurtDelay;
		public int deathTimer;
		public int flyDelay;

		public int currentDefence, currentAttack;

		public int powerUpCooldown;
		public int recoveryCooldown;
		public int attackCooldown;

		//Movements
		public bool flappedWings;
		public bool isHovering;
		private int hoverYPosition;

		int descendCounter;
		public bool m_isFlying;
		public bool isCarrying;
		public bool carriedLastStep;
		public bool recovery;
		public bool vampirism;
		public bool reflectProjectiles;
		public bool rapidFire;
		public bool invincible;
		public bool inDream;
		bool isDreaming;

		float momentum;

		int speedLineCooldown;

		List<SpeedlineMovement> speedLineList;

		public Sprite spriteToLookAt;

		int idleDelay;

		Input input;

		public Rectangle rectTeleportPickup;

		int cutsceneActionDelay;
		int regainDodgeFactorDelay;
		float dodgeSpeedFactor;
		bool attackingOnGround;
		bool wasFlyingBeforeSpin;
		bool attackingFinished;
		bool hasShot;

		public int jumpCooldown;
		public int flashingDelay;

		bool canFly;
		bool isJumping;
		bool isFalling;
		bool _stepSoundPlayed;
		bool flappedWingsLastUpdate;
		bool pressedTab;
		bool pressedF9;
		bool doScale;
		int randomAnimationDelay;

		public bool pirateDungeon;
		bool owlTemple;

		public bool useCustomAnimation;
		public bool wrapInCloak;

		public int ShaderFlashDelay;
		SpriteShader effectShader;
		FullColorShader flashShader;
		int spectreShaderDelay;
		float spectreShaderAlpha;
		BlendColorShader spectreShader;

		bool scaleWhenFlying = true;
		bool scaleWithCoeff;

		public bool cheats;
		bool oldFlipped;

		public bool attackAnimationActive;

		float targetGravityForce;

		NegotiatedBool inputDisabled = new NegotiatedBool();
		public bool canTeleportGunnerInCutscene;

		public bool CheckBottomFlight = true;
		bool dashingIsEnabled = true;
		public bool isDashing;
		public bool canTeleport = true;
		int tintTimer;
		public bool zoomInWhenFocus = true;

		public HatMovement hat;

		int pauseMenuCooldown;

		bool swooshSoundPlayed;

		public bool isExiting;

		BulletMovement heroBullet;

		SpectreAttackMove spectreAttackMove;

		float flapSoundVolume = 4f;

		public FocusPointHero focusPoint;

		private TextureSprite pilotedStatue;
		private bool setOffsetYDuringFlyAnim;
		private int dodgeCooldown;
		private int maxDodgeCooldown;

		private int interactCooldown;

		private TextureSprite sprArcRender;
		private ThrowArcRenderer throwArc;
		private bool aBtnFlightCheck;

		Pool<ReuseSprite> snowflakePool;

		float oldHorizontalSpeed;
		public bool SpinDisabled;

		private uint lastPauseScreenTime;
		private int timesClearedAchievements;

		public HeroStunned StunMove;
		public bool LandAfterSpin;

		public bool ContinueMusicOnDeath;
		string soundLand;
		string soundKickoff;
		string soundJump;
		string soundSpinAttack;

		int lastFlapSoundIndex;

		public float maxDescendSpeed = 4f;
		public float maxFlyingSpeed = 3f;
		public float maxZoomOutScale = 0.5f;

		public float JumpStrength = 5f;
		public float JumpGravPull = 0.24f;
		public float JumpSustainGravPull = 0.11f;
		public float flyForce = 0.5f;
		public float maxRunningSpeed = 3f;

		public int fireRate = 100; //Higher is slower

		public bool flightEnabled = true;

		public string previousHat = "";
		public string CurrentAnim = "";
		bool _speedLinesVisible;

		public bool CanSpinWhileFlying = true;

		/// <summary>
		/// Assignment order matters here. gravity is set before IsFlying = false because that
		/// setter writes gravity.ConvergeToZero, and StunMove is created after it, so the setter's
		/// offset reset does not fire during construction.
		/// </summary>
		public PlatformMovement(SpriteHandler spriteHandler, Gravity g, TextureSpriteAnimator animations, int x, int y, SortedList<string, Sprite> enemList, SortedList<string, Sprite> doorListCheck, SortedList<string, Sprite> npcList, SortedList<string, Sprite> pickUpItemsList, ScreenManager screenManager, GameScreen currentScreen, GameEventHandler gameEventHandler, Dictionary<string, EventQueue> availableEvents, AnimatedParticleController dustParticles, TextureSprite self, FocusPointHero focusPoint) : base(spriteHandler, g, animations)
		{
			this.self = self;
			this.doorListCheck = doorListCheck;
			this.screenManager = screenManager;
			this.currentScreen = currentScreen;
			this.pickUpItemsList = pickUpItemsList;
			this.gameEventHandler = gameEventHandler;
			this.availableEvents = availableEvents;
			this.dustParticles = dustParticles;
			// The map-tester countdown starts only when that system is present.
			if (GameInfo.MapTesterSystem != null) {
				GameInfo.MapTesterSystem.StartCountdown();
			}

			// Registers a shared pool of 10 "hpEffect" sprites, each 13 by 16 pixels, for this
			// level.
			Pool.SharedSprites<HpEffect>("hpEffect", level, 10, "Effects\\hpEffect_13x16_strip8", 13, 16);

			ShakeMove = new ShakerMovement(level, self);
			ShakeMove.AddTo(self);

			moveToNpc = new MoveRelativeToNPC(level, self);
			self.AddAnimator(moveToNpc);

			// The scanner lives on its own 32 by 32 sprite in the topmost layer and updates even
			// when off screen, so enemy scanning does not stop when the sprite leaves the view.
			var scannerObject = TextureSprite.CreateSprite(_spriteHandler, "white", 0, 0, 32, 32, level.topmostLayer);
			enemyScanner = new EnemyScanner(level, scannerObject, Input.lockOnSystem, Input.mouseLockOn);
			scannerObject.UpdateOffscreen = true;
			scannerObject.AddAnimator(enemyScanner);

			hat = new HatMovement(spriteHandler);
			// Registers the controller both as a watcher of its own sprite and as one of the
			// level's interactors.
			self.AddWatcher(this);
			level.AddToInteractors(this);

			flashShader = new FullColorShader(_spriteHandler);
			flashShader.LoadEffect();

			// The flash shader becomes the hero's active shader. The spectre shader is only loaded
			// here, starting at alpha 0, and is not assigned to the sprite.
			self.Shader = flashShader;

			spectreShader = new BlendColorShader(_spriteHandler, Color.Black, 0f);
			spectreShader.LoadEffect();

			movementType = "Player";
			speedLineList = new List<SpeedlineMovement>();
			spunEnemies = new HashSet<Sprite>();

			deathTimer = 300; //This is the maximum value for 'delay' of a dying sprite
			hurtDelay = 0;
			delayZoom = 0;

			gravity = g;
			animator = animations;

			position = new Vector2(x, y);

			//Integers
			delay = 0;
			flyDelay = 20;

			jumpDelay = 0;
			downDelay = 0;

			maxJumpStrength = 6f;
			maxFlyingStrength = 6.25f;

			//Set movement
			IsFlying = false;
			isCarrying = false;
			flappedWings = false;

			isExiting = false;

			flashingDelay = 0;

			doorListTouch = new SortedList<string, Sprite>();
			originalCollision = new Rectangle[4];
			// Snapshots the detectors before anything else can resize them.
			this.originalCollision[0] = copyRect(gravity.detectorBottom);
			this.originalCollision[1] = copyRect(gravity.detectorLeft);
			this.originalCollision[2] = copyRect(gravity.detectorRight);
			this.originalCollision[3] = copyRect(gravity.detectorTop);

			idleDelay = 0;
			random = new System.Random();

			useCustomAnimation = false;
			canFly = false;
			isJumping = false;
			delayAttack = 0;
			delayMovement = 0;

			isHovering = false;


			CanJump = true;
			CanFly = true;
			CanDodge = true;
			TwiddleThumbs = true;
			Mood = Owlboy.GameMovements.PlayerMovements.Mood.Serious;

			_spriteHandler.AddCustomEvent("intro_otus_started_flying");
			_spriteHandler.AddCustomTexture("dust");

			if (level.fileName.StartsWith("dungeon3")) {
				flightEnabled = false; // Disable flight during dialogue about temple
			}

			// Uses the level's step sounds when they are given; otherwise it builds the six names
			// "step1" through "step6".
			if (level.CurrentPlayerInfo.stepSounds != null) {
				stepSounds = level.CurrentPlayerInfo.stepSounds;
			} else {
				stepSounds = new string[6];
				for (int i = 0; i < 6; i++) {
					stepSounds[i] = "step" + (i + 1);
				}
			}
			enableFeetDust = true;
			enableWingDust = true;
			enableLandDust = true;
			soundLand = "sndOtusLand";
			soundKickoff = "kickoff";
			soundJump = "sndOtusJump";
			soundSpinAttack = "sndSpinAttack";
			flapSounds = new string[] { "flap1", "flap2", "flap3" };

			// Later level checks override earlier ones. For "vellie_dream" flapSounds becomes
			// null, so code that plays flaps must allow for null, and "dreamScene2" gets the cave
			// flaps and also marks the hero as dreaming.
			var levelName = level.MainGameFrame.LevelName;
			if (levelName == "DungeonVellie" || levelName == "dreamScene2") {
				flapSounds = new string[] { "flapCave2", "flapCave3", "flapCave5" };
			}
			if (levelName == "OwlboyLibrary") {
				flapSounds = new string[] { "flapEcho1", "flapEcho2", "flapEcho3", "flapEcho4" };
			}
			if (levelName == "vellie_dream") {
				flapSounds = null;
			}
			if (levelName == "dreamScene2") {
				isDreaming = true;
			}
			
			if (GameInfo.rpgStyle) {
				SetStats();
			}

			// pirateDungeon matches any file name starting with "pirateShip", while owlTemple
			// needs the exact name "dungeon1".
			pirateDungeon = level.fileName.StartsWith("pirateShip");
			owlTemple = level.fileName == "dungeon1";
			// An absent flag disables reflection, and a present flag enables it only when it
			// equals 1, so a value of 2 also disables it.
			if (level.Flags.ContainsKey("REFLECT_ISH"))
				GameInfo.ishReflectEnabled = level.Flags["REFLECT_ISH"] == 1;
			else
				GameInfo.ishReflectEnabled = false;

			// A single bullet tagged as the hero's spin attack, created with the hero sprite as
			// its source and the level's enemy list and collisions.
			heroBullet = new BulletMovement(_spriteHandler, level.enemyList, -1, 0, 0f, 0f, self, level.collisions);
			heroBullet.bulletType = BulletType.HeroSpinAttack;

			this.focusPoint = focusPoint;


			// These assignments override the field initialisers: the descend speed drops from 4 to
			// 3.5 and the flying speed from 3 to 2.5.
			scaleWhenFlying = true;
			maxRunningSpeed = MaxRunningSpeed;
			maxDescendSpeed = 3.5f;
			maxFlyingSpeed = 2.5f;

			// Stun and dive moves start inactive; once they exist, the IsFlying setter consults
			// them before resetting offsets.
			StunMove = new HeroStunned(level, self, gravity, dustParticles, this);
			StunMove.active = false;
			self.AddAnimator(StunMove);

			DiveMove = new HeroCannonDive(level, self, gravity, dustParticles, this);
			DiveMove.active = false;
			self.AddAnimator(DiveMove);


			var enemyInd = new EnemyIndicator(level, self);
			self.AddAnimator(enemyInd);
			maxDodgeCooldown = 15;

			// Creates 25 speed-line sprites up front and keeps their movements in speedLineList.
			for (int i = 0; i < 25; i++) {
				CreateSpeedlineParticle();
			}

			CreateArcRenderer();
			CreateStaminaRenderer();

			dodgeSpeedFactor = 1.0f;

			// Enrols the controller in the level's gravity-crushable list.
			level.gravityCrushableSprites.Add(this);

			// The cloak is equipped here without its equip effect, tied to this level's flag.
			if (level.Flags["spectreCloakEquip"] == 1) {
				EquipSpectreCloak(false);
			}
		}

		/// <summary>
		/// Moneymagnet and aim arc count as on for any flag value above zero. The base call comes
		/// last, so this setup is in place before the base content loads.
		/// </summary>
		public override void LoadAdditionalContent()
		{
			MoneyMagnet = level.Flags["moneyMagnet"] > 0;
			AimArc = level.Flags["aimArc"] > 0;

			currentGunnerIndex = level.currentGunner;

			// The arm overlay is a 112 by 96 sprite placed at the hero's position on the same
			// layer, with zOrder two above the hero, and is driven by its own movement bound to
			// the hero's animator.
			sprArmOverlay = TextureSprite.CreateSprite(level, @"Characters\Otus\ArmOverlay\fly_strip11", 112, 96, self.X, self.Y, self.Layer);
			sprArmOverlay.zOrder = self.zOrder + 2;
			sprArmOverlay.AddTextures(
				level,
				@"Characters\Otus\ArmOverlay\",
				"flyUp_strip8",
				"flyDown_strip6",
				"decend_strip3",
				"startToFly_strip8",
				"turnToFly_strip9"
			);
			sprArmOverlay.AddAnimator(new OtusArmOverlayMovement(level, self, animator, this, sprArmOverlay));

			hat.LoadAdditionalContent();

			StunMove.LoadAdditionalContent();
			DiveMove.LoadAdditionalContent();

			AudioManager.PreloadSounds(
				"Flame",
				"crush2",
				"sndCrack",
				"sndWingFlapBig01",
				"sndWingFlapBig02"
			);
			// In "vellie_dream", dust, dodging and footstep sounds are switched off. Every other
			// level re-enables them; enableFootstepSounds is set nowhere else in this class and
			// stays false until this runs.
			if (level.fileName == "vellie_dream") {
				enableFeetDust = false;
				enableWingDust = false;
				enableLandDust = false;
				CanDodge = false;
				enableFootstepSounds = false;
			} else {
				enableFeetDust = true;
				enableWingDust = true;
				enableLandDust = true;
				enableFootstepSounds = true;
			}

			base.LoadAdditionalContent();
		}

		/// <summary>
		/// The arc sprite is visible but at alpha 0 with the lowest possible zOrder, and it keeps
		/// updating off screen. Its ThrowArcRenderer does the drawing and is also handed to the
		/// level camera.
		/// </summary>
		private void CreateArcRenderer()
		{
			sprArcRender = TextureSprite.CreateSprite(level, "whiteDot", self.X, self.Y, 8, 8, self.Layer);
			sprArcRender.spriteID = "ThrowArc";
			throwArc = new ThrowArcRenderer(level);
			sprArcRender.SpriteRenderer = throwArc;
			sprArcRender.Alpha = 0;
			sprArcRender.Visible = true;
			sprArcRender.UpdateOffscreen = true;
			sprArcRender.zOrder = int.MinValue;
			level.cam.SetThrowArcRender(throwArc);
		}

		/// <summary>
		/// Makes a 32 by 32 sprite whose drawing is replaced by a StaminaBarRender; no field here
		/// keeps a reference to it.
		/// </summary>
		private void CreateStaminaRenderer()
		{
			var objStaminaRender = TextureSprite.CreateSprite(level, "white", self.X, self.Y, 32, 32, self.Layer);
			objStaminaRender.spriteID = "StaminaBar";
			var render = new StaminaBarRender(level, objStaminaRender);
			objStaminaRender.SpriteRenderer = render;
		}

		/// <summary>
		/// On "dungeonPirate" the radius is forced to 35 whatever tRad is; the light is then
		/// attached to the hero sprite as an animator.
		/// </summary>
		public void CreateHeroLight(int tRad)
		{
			int rad = tRad;
			if (level.fileName == "dungeonPirate") {
				rad = 35;
			}
			heroLight = HeroLight.CreateDefault(level, rad);
			this.self.AddAnimator(heroLight);
		}

		/// <summary>
		/// Does nothing when no light was created; otherwise it removes the light and detaches the
		/// HeroLight animator from the hero sprite.
		/// </summary>
		public void RemoveHeroLight()
		{
			if (heroLight != null) {
				heroLight.Remove();
				this.self.RemoveAnimator<HeroLight>();
			}
		}

		/// <summary>
		/// Swaps the hat, shakes it and plays a pitched click sound.
		/// </summary>
		public void EquipHat(string hatName)
		{
			hat.SetHat(hatName);
			hat.ShakeHat(0, 3);
			AudioManager.PlaySoundPitched("PlatformMovementEquipHat", "click", 0.3f, 4f);
		}

		private void CreateSpeedlineParticle()
		{
			var sprLine = TextureSprite.CreateSprite(level, @"levels\dream\speedLines_22x182", 22, 182, 0, 0, level.spriteLayer);
			var line = new SpeedlineMovement(level, sprLine);
			sprLine.AddAnimator(line);
			speedLineList.Add(line);
		}

		public void SetFocusXFactor(float fac)
		{
			focusPoint.SetMaxOffsetFactorX(fac);
		}

		/// <summary>
		/// True only when the current animation index is one of 32, 25, 26 or 40.
		/// </summary>
		public bool IsInAttackAnimation()
		{
			return animator.CurrentAnimation == 32 || animator.CurrentAnimation == 25 || animator.CurrentAnimation == 26 || animator.CurrentAnimation == 40;
		}

		public void SetFlightDelay(int f)
		{
			flightDelay = f;
		}

		public void UpdateFlightDelay()
		{
			// Moves flightDelay toward zero through StepTowards on each call; a bottom collision
			// zeroes it at once, so a delay set by SetFlightDelay only runs down while the hero is
			// off the ground.
			flightDelay = flightDelay.StepTowards(1, 0);

			if (gravity.BottomCollision) {
				flightDelay = 0;
			}
		}
	}
}
