/*
 * Drives a non-player gunner character that can walk, run, get knocked down, slide down walls, and
 * shoot while the hero carries it. Update is the per-frame entry point. It clears per-frame state,
 * handles tears, knockdowns and slide recovery, then updates the weapon cooldown and water capsule
 * bars and hands control to ControlGeddyInAir when picked up, or to ControlGeddyOnGround
 * otherwise. Firing is split into two steps: CheckShoot spends a shot and calls Shoot to capture
 * the aim, and CreateBullet later spawns the projectile through the current GunnerWeaponGeddy when
 * the body animation reaches frame 1. The counters shots, shootDelay and shotCooldown are shared
 * by the burst logic in CheckShoot, the cooldown bar in Update and the weapon presets in
 * SetWeapon. Separate leg, upper-body, jump and arm sprites are positioned every frame and shown
 * only while aiming.
 */
using GamedevUtility;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Owlboy.GameMovements.BulletMovements;
using Owlboy.GameMovements.EnemyMovements;
using Owlboy.GameMovements.Movements;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;
using Owlboy.ScreenManagement.SpriteClasses;
using Owlboy.Shaders;
using System;
using System.Collections.Generic;

namespace Owlboy.GameMovements.NPCMovements {

  /// <summary>
  /// The main sprite is drawn whole most of the time. While a second player aims on the ground, it
  /// is hidden and the split sprites built in the constructor are drawn instead.
  /// </summary>
  public class MechanicMovement : AnimationController, IGunner, ISubmergable, IInteractive {

    /// <summary>
    /// Compared against aimAngle, which outside player-2 control holds the sine of the pickup aim
    /// angle. 0.707106 is about sin 45°, so aim more than 45° below horizontal selects the
    /// shoot-down animation and more than 45° above selects shoot-up.
    /// </summary>
    private const float TurnThreshold = 0.707106f;
    /// <summary>
    /// Frames the character must spend facing away from the hero before CheckTurn flips it. The
    /// same 60 also sets the full cooldown bar width and the random spread of the tear interval.
    /// </summary>
    private const int TurnDelay = 60;
    private const string BulletTexture = "mechanicBullet";
    /// <summary>
    /// Frames the right mouse button must be held while carried before the hammer counts as
    /// charged. Also the value chargeCooldown is reset to after a shot or a hammer deactivation.
    /// </summary>
    private const int HammerCooldown = 10;

    /// <summary>
    /// Player-2 aiming stores a raw stick angle in radians here. Otherwise Update stores the sine
    /// of pickUpNPC.AimAngle, a value from -1 to 1.
    /// </summary>
    public float aimAngle;
    public bool overrideAnimationActivity;

    public bool isPierceWallsEnabled;

    /// <summary>
    /// Chooses which fire buttons count in CheckShoot and on the ground. When true, edge-triggered
    /// presses or releases are used; when false, held buttons are used.
    /// </summary>
    public bool chargeShot = true;
    private int tutorialShots = 3;


    /// <summary>
    /// Reduced by CheckWalkSound each moving frame; a step cue plays each time it reaches zero.
    /// </summary>
    private float walkSoundCooldown = 15f;

    /// <summary>
    /// Refilled by UpdateGunnerEnergy and copied to the GUI renderer every frame, together with the
    /// maximum and the per-shot consumption.
    /// </summary>
    private float gunnerEnergy = 100f;
    private float gunnerEnergyMax = 100f;
    private float gunnerEneryConsumation = 20f;
    private float gunnerEnergyRechargeRate = 0.75f;

    public bool running;

    /// <summary>
    /// Steam puffs spawned by CheckSweating, kept so they can follow the sprite's X and be removed
    /// once finished.
    /// </summary>
    private readonly List<TextureSprite> sweatParticles;
    private readonly Owlboy.GameMovements.Movements.Gravity gravity;
    private readonly TextureSpriteAnimator anims;
    private readonly TextureSprite sprCooldownBack;
    private readonly TextureSprite sprCooldownBar;
    private readonly TextureSprite sprLegs;
    private readonly TextureSprite sprUpperBody;
    private readonly TextureSprite sprJump;
    private readonly TextureSpriteAnimator animUpperBody;
    private readonly TextureSpriteAnimator animJump;
    private readonly TextureSpriteAnimator animLegs;
    private readonly TextureSprite sprWCapsuleBarBack;
    private readonly TextureSprite sprWCapsuleBar;
    private readonly TextureSprite sprCrossHair;
    private readonly TextureSprite sprChargeEffect;
    private readonly AnimatedParticleController dustParticles;
    private readonly GeddyHammer hammerMovement;
    private readonly PickUpGeddy pickUpNPC;
    public bool IsAimTutorialActive;
    public bool SuppressThrowTutorial;
    private StretchTweenEffect stretchMove;
    /// <summary>
    /// Origin Y captured at construction. Update resets originOffsetY to it every frame before
    /// SetLegAnimation may lower it by one pixel.
    /// </summary>
    private readonly float originalOriginOffsetY;
    private TextureSprite sprArm;
    private TextureSpriteAnimator animArms;
    /// <summary>
    /// One-shot latch: Shoot clears it and CreateBullet sets it, so a single Shoot yields at most
    /// one bullet even while the trigger frame persists.
    /// </summary>
    private bool shotBullet;
    /// <summary>
    /// Aim angle captured by Shoot, so the bullet flies where the player aimed when firing rather
    /// than when the animation frame arrives.
    /// </summary>
    private float shotAngle;
    /// <summary>
    /// Frames until the next shot may fire. Burst spacing is 12 for Normal and 6 for Rapid, 30
    /// after a burst ends, and 25 on the ground.
    /// </summary>
    private int shootDelay;
    /// <summary>
    /// Countdown used by CheckTurn, restarted to TurnDelay whenever the facing already matches the
    /// hero side.
    /// </summary>
    private int turnDelay;
    private bool hammerSoundPlayed;
    /// <summary>
    /// Input snapshot taken once at the start of Update, so every check in a frame reads the same
    /// button state.
    /// </summary>
    private Input currentInput;
    private float originOffsetY;
    private List<GunnerWeaponGeddy> weaponList;
    private int currentWeaponIndex;
    private GeddyWeaponSystem weaponSystem;
    /// <summary>
    /// Cleared at the start of Update and set when a bullet is spawned. JustFiredBullets therefore
    /// reports only bullets from the current frame.
    /// </summary>
    private Option<Sprite> justFiredBullet;

    public bool IsPierceEnemiesEnabled { get; set; }
    public bool WeaponSwitchEnabled { get; private set; }

    /// <summary>
    /// Slide-in progress of the water capsule bar, stepped by 0.05 per frame between 0 (hidden at x
    /// -24) and 1 (shown at x 8).
    /// </summary>
    private float wCapsuleOffsetFactor;
    /// <summary>
    /// Shots left in the current burst; maxShots is the burst size set by SetWeapon.
    /// </summary>
    private int shots;
    private int maxShots = 3;
    /// <summary>
    /// For Charge, shotCooldown counts up as the charge level. For Normal and Rapid it counts down
    /// until ready. maxShotCooldown is the full value in both cases.
    /// </summary>
    private int maxShotCooldown;
    private int shotCooldown;
    private float lastAimAngle;
    /// <summary>
    /// Four-step cycle (0 to 3) that alternates between the two kinds of steam puff in
    /// CheckSweating.
    /// </summary>
    private int sweatStep;
    private int sweatTimer;
    /// <summary>
    /// Frames left in the scared reaction. A new scare can trigger once it drops to 30 or below.
    /// </summary>
    private int scaredDelay;

    /// <summary>
    /// Set when the hammer is charged while carried. It stops CheckShoot and the air bullet spawn,
    /// and lets a falling character start a hammer dive.
    /// </summary>
    private bool charged;
    private Mood mood;
    private int tearDelay;
    public bool GeddyUpgraded;
    public float WaterModuleFill { get; private set; }
    public SpriteList BulletLayer { get; private set; }

    /// <summary>
    /// Toggle for mouse control: dropping needs two releases of B.
    /// </summary>
    private bool bPushedOnce;
    /// <summary>
    /// Landing after a dive deactivates the hammer only when this is at or below zero.
    /// </summary>
    private int chargeHammerCooldown = 30;
    private bool shootSequenceFinished = true;
    /// <summary>
    /// Frames left of right-mouse hold before charged is set; refilled to HammerCooldown.
    /// </summary>
    private int chargeCooldown = 10;
    private int bulletType;
    private bool energizedBullet;
    /// <summary>
    /// Read once from the level flags in the constructor. The water capsule sprites are created
    /// only when it is true.
    /// </summary>
    private readonly bool WaterModuleEnabled;
    public bool SubmergedInWater;
    private ShakerMovement shakeMove;
    /// <summary>
    /// Frames after HitWall during which gravity pull stays at zero, so the character hangs on the
    /// wall before sliding.
    /// </summary>
    private int slideDelay;
    /// <summary>
    /// Frames spent lying in the fallen animation, during which touched shootables are hit; at zero
    /// the character hops back up.
    /// </summary>
    private int slideRecoverDelay;
    /// <summary>
    /// Animation frame from the previous call, so CheckStepSound fires once per frame change.
    /// </summary>
    private int previousFrame;
    private bool isSliding;
    private bool slideOffWall;
    private bool isSpun;
    private int flashDelay;
    private FullColorShader flashShader;
    /// <summary>
    /// Shared pool of 10 directional dust sprites, used by the wall slide.
    /// </summary>
    private Pool<ReuseSprite> dustPool;

    /// <summary>
    /// Registers this movement as the level's current gunner, builds the split body sprites and the
    /// weapon arms, and hooks up hammer, shaker, flash shader and stretch effects. Every part
    /// sprite is added to the sprite layer, handed to pickUpNPC as a gunner part, and starts
    /// invisible.
    /// </summary>
    public MechanicMovement(SpriteHandler spriteHandler, Owlboy.GameMovements.Movements.Gravity gravity, TextureSpriteAnimator animations, PickUpGeddy npcMov, TextureSprite self, AnimatedParticleController dustParticles, int bulletType) : base(spriteHandler, gravity, animations) {
      // The upgrade state is read only here, so a flag change later in the level has no effect
      // until a new instance is built.
      if (level.Flags["ScopeUnlocked"] == 1) {
        GeddyUpgraded = true;
      }
      this.gravity = gravity;
      this.gravity.ShadowRender = level.shadowRender;
      this.dustParticles = dustParticles;
      this.bulletType = bulletType;
      this.self = self;
      this.self.TalkOffMap = false;
      anims = animations;
      anims.movementType = "Animations";
      pickUpNPC = npcMov;
      // Gives the pickup controller a back-reference, so carrying code can call into this
      // movement.
      pickUpNPC.SetGeddyMovement(this);
      active = true;
      shotBullet = false;
      shootDelay = 0;
      movementType = "GunnerMovement";
      _spriteHandler.AddCustomTexture(BulletTexture);
      shotAngle = 0f;
      shots = 3;
      turnDelay = TurnDelay;
      self.Animator = anims;
      // Must run before the next line, which takes the arm sprite at currentWeaponIndex (0, the
      // normal arm) from the list it fills.
      CreateWeapons();
      sprArm = this.weaponList[currentWeaponIndex].self;
      animArms = sprArm.Animator;
      level.sprGunner = self;
      level.CurrentGunnerMovement = this;
      level.CurrentGunnerMove = this;
      // Attached now but inactive until ActivateHammer runs.
      hammerMovement = new GeddyHammer(level, self)
      {
        active = false
      };
      self.AddAnimator(hammerMovement);
      // Leg strips 0 idle, 1 run, 2 backwards match the indices used by RestoreAnimation,
      // PlayRunAnimation and SetLegAnimation.
      sprLegs = new TextureSprite(_spriteHandler, new string[]{"sprGeddyLegsIdle_64x70",
        "sprGeddyLegsRun_64x70_strip6",
        "sprGeddyLegsBackwards_64x70_strip6"
      }, 64, 70);
      sprLegs.SpriteRenderer.loadTexture();
      sprLegs.setOriginBottom();
      sprLegs.Visible = false;
      animLegs = new TextureSpriteAnimator(_spriteHandler, 3);
      animLegs.setAnimationDetails(0, 1, 0, 0, 0.0f, -1, "", 0, null);
      animLegs.setAnimationDetails(1, 6, -1, 0, 0.08f, -1, "", 0, null);
      animLegs.setAnimationDetails(2, 6, -1, 0, 0.1f, -1, "", 0, null);
      animLegs.active = true;
      sprLegs.AddAnimator(animLegs);
      level.spriteLayer.AddSprite(sprLegs);
      npcMov.AddGunnerPart(sprLegs);
      // The three animation slots are selected by the ground aim helpers: 0 for up, 1 for
      // straight, 2 for down.
      sprUpperBody = new TextureSprite(_spriteHandler, "sprGeddyUpperBodyShoot_64x70", 64, 70);
      sprUpperBody.SpriteRenderer.loadTexture();
      sprUpperBody.setOriginBottom();
      sprUpperBody.Visible = false;
      animUpperBody = new TextureSpriteAnimator(_spriteHandler, 3);
      animUpperBody.setAnimationDetails(0, 5, 0, 0, 0.07f, -1, "", 0, null);
      animUpperBody.setAnimationDetails(1, 5, 0, 0, 0.07f, -1, "", 0, null);
      animUpperBody.setAnimationDetails(2, 5, 0, 0, 0.07f, -1, "", 0, null);
      animUpperBody.active = true;
      sprUpperBody.AddAnimator(animUpperBody);
      level.spriteLayer.AddSprite(sprUpperBody);
      sprUpperBody.Visible = false;
      npcMov.AddGunnerPart(sprUpperBody);
      sprJump = new TextureSprite(_spriteHandler, "sprGeddyShootAir_64x70", 64, 70);
      sprJump.SpriteRenderer.loadTexture();
      sprJump.setOriginBottom();
      sprJump.Visible = false;
      animJump = new TextureSpriteAnimator(_spriteHandler, 3);
      animJump.setAnimationDetails(0, 5, 0, 0, 0.08f, -1, "", 0, null);
      animJump.setAnimationDetails(1, 5, 0, 0, 0.08f, -1, "", 0, null);
      animJump.setAnimationDetails(2, 5, 0, 0, 0.08f, -1, "", 0, null);
      animJump.active = true;
      sprJump.AddAnimator(animJump);
      level.spriteLayer.AddSprite(sprJump);
      sprJump.Visible = false;
      npcMov.AddGunnerPart(sprJump);
      // originOffsetY is recomputed each frame from originalOriginOffsetY, so both start at the
      // same value.
      originOffsetY = self.origin.Y;
      originalOriginOffsetY = self.origin.Y;
      // Ring drawn at the gun tip by UpdateChargeEffect. It starts on its looping slot 2 and
      // appears only once a Charge weapon's shotCooldown passes 60.
      sprChargeEffect = new TextureSprite(_spriteHandler, 74, 74, new string[]{"Bullets//sprChargeLoopGreen_74x74_strip9",
        "Bullets//sprChargeFinishedGreen_74x74_strip13",
        "Bullets//sprChargeFinishedLoopGreen_74x74_strip5"
      });
      sprChargeEffect.SpriteRenderer.loadTexture();
      sprChargeEffect.setOriginMiddle();
      sprChargeEffect.Visible = false;
      TextureSpriteAnimator textureSpriteAnimator = new TextureSpriteAnimator(_spriteHandler, 3);
      textureSpriteAnimator.setAnimationDetails(0, 9, -1, 0, 0.05f, -1, "", 0, null);
      textureSpriteAnimator.setAnimationDetails(1, 13, 0, 0, 0.05f, -1, "", 0, null);
      textureSpriteAnimator.setAnimationDetails(2, 5, -1, 0, 0.05f, -1, "", 0, null);
      textureSpriteAnimator.setAnimation(2);
      textureSpriteAnimator.active = true;
      sprChargeEffect.AddAnimator(textureSpriteAnimator);
      sprChargeEffect.zOrder = 9999999;
      sprChargeEffect.Tint = new Color(180, 180, 255);
      sprChargeEffect.Alpha = 0.75f;
      level.spriteLayer.AddSprite(sprChargeEffect);
      sweatParticles = new List<TextureSprite>();
      // Crosshair shown only for player-2 aiming, placed 64 pixels out along the stick angle.
      sprCrossHair = new TextureSprite(_spriteHandler, "arrow", 36, 36);
      sprCrossHair.LoadTexture();
      sprCrossHair.SpriteRenderer.loadTexture();
      sprCrossHair.CreateAnimations(level, 3, true);
      sprCrossHair.DefineAnimation(1, -1, 0, 0.12f, -1, "", null);
      sprCrossHair.DefineAnimation(6, -1, 0, 0.08f, -1, "", null);
      sprCrossHair.DefineAnimation(6, -1, 0, 0.08f, -1, "", null);
      sprCrossHair.setOriginMiddle();
      sprCrossHair.Animator.setAnimation(1);
      sprCrossHair.AddToLayer(level.spriteLayer);
      sprCrossHair.Visible = false;
      // PickupOrigin is applied to the sprite while carried by ControlGeddyInAir. OrigOrigin and
      // the collision definition are kept by the pickup controller.
      pickUpNPC.PickupOrigin = new Vector2(48f, 64f);
      pickUpNPC.OrigOrigin = new Vector2(48f, 96f);
      pickUpNPC.OrigCollisionDefinition = self.collisionDefinition;
      // Back and bar are both sized 60 by 4 through TurnDelay; Update then scales the bar's width
      // between 0 and 60 to show cooldown or charge.
      sprCooldownBack = TextureSprite.CreateSprite(level, "black", 32, 32, self.X, self.Y, self.Layer, true);
      sprCooldownBack.SetDestinationRectBounds(TurnDelay, 4);
      sprCooldownBar = TextureSprite.CreateSprite(level, "white", 32, 32, self.X, self.Y, self.Layer, true);
      sprCooldownBar.SetDestinationRectBounds(TurnDelay, 4);
      sprCooldownBar.Tint = new Color(90, 90, 255);
      if (level.Flags["waterModule"] > 0) {
        WaterModuleEnabled = true;
        // Capsule sits on the GUI layer 96 pixels above the vertical screen centre, starting at x
        // -24 until the fill slides it in.
        sprWCapsuleBarBack = TextureSprite.CreateSprite(level, "black", 32, 32, -24, (int)GameInfo.GameResolution.Y / 2 - 96, level.guiLayer);
        sprWCapsuleBarBack.SetDestinationRectBounds(16, 90);
        sprWCapsuleBar = TextureSprite.CreateSprite(level, "white", 32, 32, -24, (int)GameInfo.GameResolution.Y / 2 - 96, level.guiLayer);
        sprWCapsuleBar.SetDestinationRectBounds(16, 90);
        sprWCapsuleBar.Tint = new Color(128, 128, 255);
      }
      if (level.Flags["geddyWeapons"] > 0) {
        WeaponSwitchEnabled = true;
      }
      // Bullets default to the sprite layer; LoadAdditionalContent may swap this for a torch
      // layer.
      BulletLayer = level.spriteLayer;
      level.AddToInteractors(this);
      shakeMove = new ShakerMovement(level, self);
      shakeMove.AddTo(self);
      flashShader = new FullColorShader(_spriteHandler);
      flashShader.LoadEffect();
      self.Shader = flashShader;
      stretchMove = new StretchTweenEffect(level, self);
      self.AddAnimator(stretchMove);
      string spriteLocation = "Effects\\directDustSheet_40x26";
      // Pool of 10 shared under the key "directDust".
      dustPool = Pool.SharedSprites<DirectDustEffect>("directDust", level, 10, spriteLocation, 40, 26);
    }

    /// <summary>
    /// Switches the bullet layer to the torch flame layer when the level has one, before the base
    /// loads its own content.
    /// </summary>
    public override void LoadAdditionalContent() {
      if (level.layerDictionary.ContainsKey("torchFlameLayer")) {
        BulletLayer = level.layerDictionary["torchFlameLayer"];
      }
      base.LoadAdditionalContent();
    }

    public void Surprise() => stretchMove.PerformStretch(0.1f);

    /// <summary>
    /// Number of Update frames during which the flash shader effect stays on.
    /// </summary>
    public void SetFlashDelay(int d) {
      flashDelay = d;
    }

    /// <summary>
    /// Builds the normal, red and blue weapons in that order, so currentWeaponIndex 0, 1 and 2
    /// address them. Each arm is created at -1000, -1000, off-screen until positioned, and
    /// registered with the pickup controller.
    /// </summary>
    private void CreateWeapons() {
      weaponList = new List<GunnerWeaponGeddy>();
      TextureSprite normalArm = TextureSprite.CreateSprite(level, "Characters\\Geddy\\arm_48x32", 48, 32, -1000, -1000, level.spriteLayer);
      GunnerWeaponGeddyNormal normalWeapon = new GunnerWeaponGeddyNormal(level, normalArm, this);
      weaponList.Add(normalWeapon);
      TextureSprite redArm = TextureSprite.CreateSprite(level, "Characters\\Geddy\\Weapons\\redWeapon", 48, 32, -1000, -1000, level.spriteLayer);
      GunnerWeaponGeddyRed redWeapon = new GunnerWeaponGeddyRed(level, redArm, this);
      weaponList.Add(redWeapon);
      TextureSprite blueArm = TextureSprite.CreateSprite(level, "Characters\\Geddy\\Weapons\\blueWeapon", 48, 32, -1000, -1000, level.spriteLayer);
      GunnerWeaponGeddyBlue blueWeapon = new GunnerWeaponGeddyBlue(level, blueArm, this);
      weaponList.Add(blueWeapon);
      foreach (GunnerWeaponGeddy weapon in weaponList) {
        pickUpNPC.AddGunnerPart(weapon.self);
      }
    }

    /// <summary>
    /// Starts a wall slide. right chooses which way the sprite faces and sends landing dust 16
    /// pixels to that side, angled 270° or 90°. It then freezes gravity for 30 frames via
    /// slideDelay before UpdateWallSlide lets it slide.
    /// </summary>
    public void HitWall(bool right) {
      AudioManager.PlaySound("MechanicHitWall", "hitWall1");
      AudioManager.PlaySound("MechanicHitWall2", "sndHit");
      ReuseSprite reuseSprite = level.effects.CreateLandingDust(self.X, self.Y - 32, self.Layer);
      if (reuseSprite != null) {
        if (right) {
          self.IsFlipped = false;
          reuseSprite.angle = Geometry.Rad(270);
          reuseSprite.X += 16;
        } else {
          self.IsFlipped = true;
          reuseSprite.angle = Geometry.Rad(90);
          reuseSprite.X -= 16;
        }
      }
      level.cam.SetWildShake(6, 0.25f, 3);
      isSliding = true;
      shakeMove.SetShake(3f, 3f);
      anims.setAnimation("wallSlide");
      slideDelay = 30;
      // Zero pull and zero force leave the character hanging still against the wall.
      gravity.PullDelay = (gravity.MaxPull = 0f);
      gravity.force = 0f;
    }

    public override void Update(Sprite parent) {
      // Reset first, so bullets reported for this frame are only those spawned below.
      justFiredBullet = null;
      currentInput = Input.State;
      bool P2active = Input.P2active;
      // Parks the arm off-screen every frame. Only the paths that show the arm reposition it, so
      // it is not left at a stale spot.
      sprArm.X = -1001;
      sprArm.Y = -1001;
      // With flashDelay 7, the next six frames draw the effect. On the seventh decrement it
      // reaches 0 and UseEffect turns off.
      if (flashDelay > 0) {
        flashDelay--;
        self.Shader = flashShader;
        self.UseEffect = flashDelay > 0;
      }
      // While crying, a one-pixel tear drops from 36 pixels above the feet, randomly at the sprite
      // X or 7 pixels toward the facing side. The next tear follows 180 frames plus a random part
      // of TurnDelay later.
      if (mood == Mood.Crying) {
        tearDelay--;
        if (tearDelay <= 0) {
          int tearX = self.X;
          if (Utility.Randomize(100) < 50) {
            tearX = self.X + 7;
          }
          if (self.IsFlipped) {
            tearX = self.X;
            if (Utility.Randomize(100) < 50) {
              tearX = self.X - 7;
            }
          }
          TextureSprite textureSprite = TextureSprite.CreateSprite(level, "whitePixel", 1, 1, tearX, self.Y - 36, self.Layer);
          textureSprite.zOrder = self.zOrder + 1;
          textureSprite.setOriginMiddle();
          textureSprite.AddAnimator(new WaterDropPixel(level, textureSprite, self.Y - 4));
          tearDelay = 180 + Utility.Randomize(TurnDelay);
        }
      }
      // ChangedFrameTo makes the distress shot fire once, at the moment the animation enters frame
      // 1, not on every frame it holds.
      if (anims.IsAnimationPlaying("distressShoot") && anims.ChangedFrameTo(1)) {
        AudioManager.PlaySound("MechanicDistresShoot", "shootLaser");
        ShootABullet(165f);
      }
      // Runs before knockdown detection, so a landing from an earlier knockdown is resolved before
      // a new one can start.
      if (isSliding || isSpun) {
        UpdateWallSlide();
      }
      // Spin knockdown: the hero's collision rect is widened 30 pixels on each side, and the hero
      // must be in animation 25 or 26. HasBeenSpun and RegisterSpinHit stop one spin from hitting
      // twice. Knockback is 3 to 3.5 away from the hero.
      if (!isSpun && pickUpNPC.active) {
        Rectangle rect = level.hero.collisionRect.WithInflate(30, 0);
        if (self.CollidesWith(rect) && !level.heroMove.HasBeenSpun(self) && (level.heroMove.animator.CurrentAnimation == 25 || level.heroMove.animator.CurrentAnimation == 26)) {
          level.Flags.AddGeddyAbuse();
          AudioManager.PlaySound("SpunGeddy", "sndHit");
          isSpun = true;
          float knockbackSpeed = -(3f + Utility.Randomize(0.5f));
          self.IsFlipped = true;
          if (self.X > level.hero.X) {
            knockbackSpeed = 3f + Utility.Randomize(0.5f);
            self.IsFlipped = false;
          }
          pickUpNPC.velocityX = knockbackSpeed;
          // Lifting one pixel with upward force breaks floor contact, so UpdateWallSlide does not
          // end the knockdown on the same frame.
          self.Y--;
          shakeMove.SetShake(3f, 3f);
          flashDelay = 7;
          anims.setAnimation("thrown", false, 0);
          gravity.force = -(2f + Utility.Randomize(0.5f));
          level.heroMove.RegisterSpinHit(self);
        }
        // When not carried, any touching enemy with KnockOutGeddy knocks the character away from
        // that enemy in the same way and receives a zero-damage hit.
        if (!pickUpNPC.IsPickedUp) {
          FastClearList<Sprite> closeSprites = level.enemySearcher.GetCloseSprites(self.collisionRect);
          foreach (Sprite closeSprite in closeSprites) {
            if (closeSprite.CollidesWith(self)) {
              Option<BaseEnemyMovement> enemyOption = closeSprite.TryGetAnimator<BaseEnemyMovement>();
              if (enemyOption.HasValue) {
                BaseEnemyMovement value = enemyOption.Value;
                if (value.KnockOutGeddy) {
                  AudioManager.PlaySound("SpunGeddy", "sndHit");
                  isSpun = true;
                  float knockbackSpeed = -(3f + Utility.Randomize(0.5f));
                  self.IsFlipped = true;
                  if (self.X > closeSprite.X) {
                    knockbackSpeed = 3f + Utility.Randomize(0.5f);
                    self.IsFlipped = false;
                  }
                  pickUpNPC.velocityX = knockbackSpeed;
                  self.Y--;
                  shakeMove.SetShake(3f, 3f);
                  flashDelay = 7;
                  anims.setAnimation("thrown", false, 0);
                  gravity.force = -(2f + Utility.Randomize(0.5f));
                  value.HurtEnemy(0, "collideWithGeddy", this);
                }
              }
            }
          }
        }
      }
      // For the 90 recovery frames spent fallen, every touching IShootable takes a zero-damage
      // "geddySlide" hit. When the count runs out, a small hop (force -2) starts the fall
      // animation.
      if (anims.AnimationPlaying == "fallen" && slideRecoverDelay > 0) {
        FastClearList<Sprite> closeSprites = level.enemySearcher.GetCloseSprites(self.collisionRect);
        foreach (Sprite closeSprite in closeSprites) {
          if (closeSprite.CollidesWith(self)) {
            Option<IShootable> shootableOption = closeSprite.TryGetAnimator<IShootable>();
            if (shootableOption.HasValue) {
              bool state = shootableOption.Value.HurtEnemy(0, "geddySlide", this);
            }
          }
        }
        slideRecoverDelay--;
        if (slideRecoverDelay <= 0) {
          gravity.force = -2f;
          anims.setAnimation("fall");
          AudioManager.PlaySound("MechanicFall", "sndOtusJump");
        }
      }
      if (active) {
        if (!pickUpNPC.IsPickedUp) {
          self.zOrder = -1;
        }
        // X, LT or RT held all count as holding fire.
        bool isFireHeld = currentInput.X || currentInput.LT || currentInput.RT;
        // Charge weapons build charge only while held and carried. For example, with
        // maxShotCooldown 120 and shotCooldown 60 the bar is 30 pixels. On release the charge
        // drains by 2 per frame and is clamped at 0.
        if (weaponSystem == GeddyWeaponSystem.Charge) {
          if (isFireHeld) {
            if (IsCarried) {
              if (shotCooldown <= 0) {
                AudioManager.PlaySound("MechanicCharge", "chargeShort");
              }
              if (shotCooldown < maxShotCooldown) {
                shotCooldown++;
                float chargeFraction = (float)shotCooldown / maxShotCooldown;
                int barWidth = (int)(chargeFraction * 60f);
                sprCooldownBar.SetDestinationRectWidth(barWidth);
              }
            }
          } else {
            if (AudioManager.isSoundPlaying("chargeShort")) {
              AudioManager.stopSound("chargeShort");
            }
            if (shotCooldown > 0) {
              shotCooldown -= 2;
              shotCooldown = Utility.Clamp(shotCooldown, 0, maxShotCooldown);
              float chargeFraction = (float)shotCooldown / maxShotCooldown;
              int barWidth = (int)(chargeFraction * 60f);
              sprCooldownBar.SetDestinationRectWidth(barWidth);
            }
          }
        } else if (shotCooldown > 0) {
          shotCooldown--;
          if (weaponSystem == GeddyWeaponSystem.Rapid && !isFireHeld) {
            shotCooldown--;
          }
          float readyFraction = 1f - (float)shotCooldown / maxShotCooldown;
          int barWidth = (int)(readyFraction * 60f);
          sprCooldownBar.SetDestinationRectWidth(barWidth);
        }
        // A fresh press on Normal refills the burst and clears shootDelay only if the burst was
        // empty, which skips the 30-frame post-burst wait. Holding fire with an empty burst and no
        // delay refills it for the other systems.
        if (currentInput.XPressed || currentInput.LTPressed || currentInput.RTPressed) {
          if (weaponSystem == GeddyWeaponSystem.Normal) {
            if (shots <= 0) {
              shootDelay = 0;
            }
            shots = maxShots;
            shotCooldown = maxShotCooldown;
            sprCooldownBar.SetDestinationRectWidth(60);
          }
        } else if (isFireHeld && shots <= 0 && shootDelay <= 0) {
          shots = maxShots;
          shotCooldown = maxShotCooldown;
        }
        UpdateGunnerEnergy();
        // Restored each frame so the one-pixel dip from SetLegAnimation lasts only while the leg
        // frame calls for it.
        originOffsetY = originalOriginOffsetY;
        // Player-2 right stick beyond 0.5 on either axis sets the aim. Y is negated in Atan2 to
        // turn stick-up into screen-up.
        if (P2active && GameInfo.p2MovementEnabled && !(bool)level.heroMove.InputDisabled) {
          bool isRightStickPushed = Math.Abs(currentInput.RightThumbstickP2.X) > 0.5f || Math.Abs(currentInput.RightThumbstickP2.Y) > 0.5f;
          if (isRightStickPushed) {
            aimAngle = (float)Math.Atan2(-1f * currentInput.RightThumbstickP2.Y, currentInput.RightThumbstickP2.X);
            pickUpNPC.aimAngle = aimAngle;
          }
          if (pickUpNPC.IsPickedUp) {
            sprCrossHair.Visible = true;
            sprCrossHair.SetPosition(self.X + (int)(Math.Cos(aimAngle) * 64.0), self.CenterY + (int)(Math.Sin(aimAngle) * 64.0));
          }
        } else {
          // Stores the vertical component of the aim. For example, an AimAngle of π/2 (straight
          // down) gives 1, above TurnThreshold, so the shoot-down animation is chosen.
          aimAngle = (float)Math.Sin(pickUpNPC.AimAngle);
        }
        // The cooldown bar sits 30 pixels left of and 40 below the sprite's X and Y, with the bar
        // drawn over its back.
        sprCooldownBack.SetPosition(self.X - 30, self.Y + 40);
        sprCooldownBar.SetPosition(sprCooldownBack.Pos);
        if (pickUpNPC.IsPickedUp && pickUpNPC.active) {
          ControlGeddyInAir();
          sprCooldownBack.Visible = true;
          sprCooldownBar.Visible = true;
        } else {
          ControlGeddyOnGround();
          sprCooldownBack.Visible = false;
          sprCooldownBar.Visible = false;
        }
        // The bars stay visible only when weapon switching is enabled, the system is not Normal
        // and, for Rapid and Charge, shotCooldown is above zero.
        if (!WeaponSwitchEnabled || weaponSystem == GeddyWeaponSystem.Normal || (weaponSystem == GeddyWeaponSystem.Rapid && shotCooldown <= 0) || (weaponSystem == GeddyWeaponSystem.Charge && shotCooldown <= 0)) {
          sprCooldownBack.Visible = false;
          sprCooldownBar.Visible = false;
        }
        if (weaponSystem == GeddyWeaponSystem.Charge) {
          UpdateChargeEffect();
        }
        // Submerged frames add 2 fill until 100. The capsule slides in over 20 frames while any
        // water is held, easing from x -24 to 8. The bar grows upward: at 50 fill it is 45 high,
        // with its top 51 pixels above the vertical screen centre.
        if (WaterModuleEnabled) {
          if (IsSubmerged && WaterModuleFill < 100f) {
            AddWaterFill(2f);
          }
          if (WaterModuleFill > 0f) {
            wCapsuleOffsetFactor = Utility.StepTowards(wCapsuleOffsetFactor, 0.05f, 1f);
          } else {
            wCapsuleOffsetFactor = Utility.StepTowards(wCapsuleOffsetFactor, 0.05f, 0f);
          }
          if (wCapsuleOffsetFactor > 0f) {
            sprWCapsuleBar.X = (int)Tween.ByFunction(-24f, 8f, wCapsuleOffsetFactor, Tween.EaseOutSine);
          } else {
            sprWCapsuleBar.X = -24;
          }
          sprWCapsuleBarBack.X = sprWCapsuleBar.X;
          float fillFraction = WaterModuleFill / 100f;
          sprWCapsuleBar.Y = (int)(GameInfo.GameResolution.Y / 2f) - (6 + (int)(90f * fillFraction));
          sprWCapsuleBar.SetDestinationRectHeight((int)(90f * fillFraction));
        }
        SetPartPositions();
        // Turning to face the hero applies only when more than one gunner is unlocked.
        if (level.NumberOfGunnersUnlocked() > 1) {
          CheckTurn();
        }
        CheckStepSound();
        CheckScared();
      }
    }

    /// <summary>
    /// Plays the click once when animation 36 enters frame 3. Comparing with previousFrame stops it
    /// repeating while that frame is held.
    /// </summary>
    private void CheckStepSound() {
      int currentAnimation = anims.CurrentAnimation;
      if (currentAnimation == 36 && anims.CurrentFrame == 3 && previousFrame != 3) {
        AudioManager.PlaySound("MechanicMadStep", "click");
      }
      previousFrame = anims.CurrentFrame;
    }

    /// <summary>
    /// Scare check: it runs only while standing on ground with no game events, not carried, and in
    /// animation 0 or 7. An enemy with ScareGeddy whose rectangle meets the sprite's rectangle
    /// widened by 32 starts a 120-frame scared animation. Animation 7 returns to idle when the
    /// delay runs out.
    /// </summary>
    private void CheckScared() {
      if (!gravity.CheckBottom()) {
        return;
      }
      if (!level.gameEvents.isEmpty()) {
        return;
      }
      if (level.heroMove.CarryingSprite == self) {
        return;
      }
      if (anims.CurrentAnimation != 0 && anims.CurrentAnimation != 7) {
        return;
      }
      if (scaredDelay > 0) {
        scaredDelay--;
      }
      if (scaredDelay <= 30) {
        Rectangle dRect = self.DestinationRect.WithInflate(32, 32);
        FastClearList<Sprite> closeSprites = level.enemySearcher.GetCloseSprites(self.collisionRect);
        foreach (Sprite item in closeSprites) {
          if (item.DestinationRect.Intersects(dRect) && item != self) {
            Option<BaseEnemyMovement> enemyOption = item.TryGetAnimator<BaseEnemyMovement>();
            if (enemyOption.HasValue && enemyOption.Value.ScareGeddy) {
              anims.PlayAnimation("scared", false, 0);
              anims.setAnimationSpeed("scared", 0.1f);
              scaredDelay = 120;
              return;
            }
          }
        }
      }
      if (anims.CurrentAnimation == 7 && scaredDelay <= 0) {
        anims.PlayAnimation("idle", false, 0);
      }
    }

    /// <summary>
    /// The character turns so that IsFlipped matches standing right of the hero. The 60-frame
    /// countdown advances only while turning is allowed: grounded, not carried, no events, not
    /// sliding, spun or fallen. It pauses but does not reset when turning is blocked, and restarts
    /// at 60 once aligned.
    /// </summary>
    private void CheckTurn() {
      bool isRightOfHero = self.X > level.hero.X;
      bool isFlipped = self.IsFlipped;
      bool canTurn = level.gameEvents.isEmpty() && level.heroMove.CarryingSprite != self && gravity.CheckBottom() && !isSliding && !isSpun && self.Animator.AnimationPlaying != "fallen";
      if (isRightOfHero == isFlipped) {
        turnDelay = TurnDelay;
      } else if (canTurn && turnDelay > 0) {
        turnDelay--;
        if (turnDelay == 0) {
          self.IsFlipped = !self.IsFlipped;
        }
      }
    }

    /// <summary>
    /// While running in animation 17, the character puffs steam alternately from two sides about
    /// every 21 frames. Steps 0 and 2 spend one frame before each puff, and steps 1 and 3 spawn
    /// puff "1" or "2" and restart the 20-frame timer.
    /// </summary>
    private void CheckSweating() {
      if (running) {
        if (anims.CurrentAnimation == 17) {
          if (sweatStep < 2 && sweatTimer == 0) {
            if (sweatStep == 0) {
              sweatStep = 1;
              return;
            }
            float angle = 0f;
            bool facesLeft = self.flipped == SpriteEffects.FlipHorizontally;
            int puffX = self.X;
            if (facesLeft) {
              puffX += 15;
            } else {
              puffX -= 15;
            }
            TextureSprite steamPuff = EffectCreator.CreateSpriteAnimationEffect(level, "sprSteam_61x51_strip15", puffX, self.Y - 75, 0.04f, level.spriteLayer, angle, facesLeft, 0.04f, true, false);
            steamPuff.spriteID = "1";
            sweatParticles.Add(steamPuff);
            sweatStep = 2;
            sweatTimer = 20;
          }
          if (sweatStep >= 2 && sweatTimer == 0) {
            if (sweatStep == 2) {
              sweatStep = 3;
              return;
            }
            float angle = 0f;
            bool facesLeft = self.flipped == SpriteEffects.FlipHorizontally;
            int puffX = self.X;
            if (facesLeft) {
              puffX += 15;
            } else {
              puffX -= 15;
            }
            TextureSprite steamPuff = EffectCreator.CreateSpriteAnimationEffect(level, "sprSteam_61x51_strip15", puffX, self.Y - 75, 0.04f, level.spriteLayer, angle, facesLeft, 0.04f, true, false);
            steamPuff.spriteID = "2";
            sweatParticles.Add(steamPuff);
            sweatStep = 0;
            sweatTimer = 20;
          }
        }
        if (sweatTimer > 0) {
          sweatTimer--;
        }
      }
      // At most one finished puff is removed per call, and only after the loop, because removing
      // from the list inside the foreach would break the enumeration.
      TextureSprite finishedParticle = null;
      foreach (TextureSprite sweatParticle in sweatParticles) {
        if (sweatParticle == null || sweatParticle.ShouldDelete()) {
          finishedParticle = sweatParticle;
        }
        // Puff "1" mirrors the sprite and sits 7 pixels toward its back. Puff "2" is flipped
        // against the sprite and sits 5 pixels toward its front.
        if (sweatParticle.spriteID == "1") {
          bool facesLeft = self.flipped == SpriteEffects.FlipHorizontally;
          int particleX = self.X;
          sweatParticle.flipped = self.flipped;
          if (facesLeft) {
            particleX -= 7;
          } else {
            particleX += 7;
          }
          sweatParticle.X = particleX;
        }
        if (sweatParticle.spriteID == "2") {
          bool facesRight = self.flipped != SpriteEffects.FlipHorizontally;
          int particleX = self.X;
          if (facesRight) {
            sweatParticle.flipped = SpriteEffects.FlipHorizontally;
          } else {
            sweatParticle.flipped = SpriteEffects.None;
          }
          if (facesRight) {
            particleX += 5;
          } else {
            particleX -= 5;
          }
          sweatParticle.X = particleX;
        }
      }
      if (finishedParticle != null) {
        sweatParticles.Remove(finishedParticle);
      }
    }

    public void SetAlpha(float i) {
      self.Alpha = i;
    }

    /// <summary>
    /// The upper body hangs 25 pixels below the sprite's Y. Its origin is rewritten only when it
    /// differs from originOffsetY, which makes the one-pixel bob visible.
    /// </summary>
    private void SetPartPositions() {
      sprLegs.SetPosition(self.X, self.Y);
      sprUpperBody.SetPosition(self.X, self.Y + 25);
      sprJump.SetPosition(self.X, self.Y);
      if (!Utility.IsCloseTo(sprUpperBody.origin.Y, originOffsetY)) {
        sprUpperBody.SetOriginY((int)originOffsetY);
      }
    }

    /// <summary>
    /// Keeps the charge ring 28 pixels from the arm along the aim, tilted 5° toward the facing
    /// side. It spins by the previous frame's alpha times 20 degrees before alpha is set to
    /// shotCooldown / 120, capped at 1. At 90 the alpha becomes 0.75 and the next frame turns it
    /// 15°.
    /// </summary>
    private void UpdateChargeEffect() {
      float tiltAngle = MathHelper.ToRadians(5f);
      if (self.flipped == SpriteEffects.None) {
        sprChargeEffect.X = (int)(sprArm.X + Math.Cos(pickUpNPC.AimAngle + tiltAngle) * 28.0);
        sprChargeEffect.Y = (int)(sprArm.Y + Math.Sin(pickUpNPC.AimAngle + tiltAngle) * 28.0);
      } else {
        sprChargeEffect.X = (int)(sprArm.X + Math.Cos(pickUpNPC.AimAngle - tiltAngle) * 28.0);
        sprChargeEffect.Y = (int)(sprArm.Y + Math.Sin(pickUpNPC.AimAngle - tiltAngle) * 28.0);
      }
      if (shotCooldown > 60) {
        sprChargeEffect.Visible = true;
      } else {
        sprChargeEffect.Visible = false;
      }
      sprChargeEffect.angle += MathHelper.ToRadians(sprChargeEffect.Alpha * 20f);
      sprChargeEffect.Alpha = shotCooldown / 120f;
      if (sprChargeEffect.Alpha >= 1f) {
        sprChargeEffect.Alpha = 1f;
      }
    }

    /// <summary>
    /// Leg frames 0 and 3 lower originOffsetY by one, and SetPartPositions then applies that to the
    /// upper body as a step bob.
    /// </summary>
    private void SetLegAnimation(int anim) {
      animLegs.setAnimation(anim);
      if (animLegs.CurrentFrame == 0 || animLegs.CurrentFrame == 3) {
        originOffsetY = originalOriginOffsetY - 1f;
      }
    }

    /// <summary>
    /// Spawns nothing. It clears the latch and captures the aim, and the bullet appears when
    /// CreateBullet runs on the firing frame.
    /// </summary>
    public void Shoot() {
      shotBullet = false;
      shotAngle = pickUpNPC.AimAngle;
      level.cam.FlashCrosshairs();
    }

    /// <summary>
    /// Spawns at most one bullet per Shoot. The muzzle point is 24 pixels from the sprite along the
    /// arm angle, mirrored when the arm is flipped. The current weapon builds the bullets, and the
    /// first is reported as just fired. Any hammer charge is cleared.
    /// </summary>
    public void CreateBullet() {
      if (!shotBullet) {
        SetAimAnimation(aimAngle);
        CalculateArmRotation();
        shotBullet = true;
        if (charged) {
          AudioManager.stopSound("sndGunCharged02");
          AudioManager.PlaySound("MechanicChargedBullet", "sndBulletChargeShot");
        }
        int armDirection = 1;
        if (sprArm.flipped == SpriteEffects.FlipHorizontally) {
          armDirection = -1;
        }
        string equippedHat = level.equippedHat;
        Point bulletPos = Utility.AsPoint(self.Pos + Geometry.ToVector(24 * armDirection, sprArm.angle));
        List<TextureSprite> list = new List<TextureSprite>();
        list = weaponList[currentWeaponIndex].CreateBullet(bulletPos, shotAngle);
        level.TooltipCheck("shoot");
        justFiredBullet = list[0];
        charged = false;
        chargeCooldown = HammerCooldown;
      }
    }

    public void ShootABullet(float angle) {
      Vector2 vector = new Vector2(self.X, self.CenterY);
      Geometry.MoveInDirection(ref vector, 12f, 135f);
      TextureSprite textureSprite = TextureSprite.CreateSprite(level, "Bullets\\sprRoundBullet_8x8_strip8", 8, 8, (int)vector.X, (int)vector.Y, level.spriteLayer);
      textureSprite.zOrder = 9999999;
      textureSprite.SetCollisionDefinition(new Rectangle(-8, -8, 16, 16));
      textureSprite.UpdateOffscreen = true;
      textureSprite.angle = Utility.ToRadians(angle);
      textureSprite.setOriginMiddle();
      Vector2 position = vector;
      Geometry.MoveInDirection(ref position, 128f, Utility.ToRadians(angle));
      textureSprite.AddAnimator(new SligthlyHomedBullet(level, textureSprite, null));
      textureSprite.AddAnimator(new LightweightAnimator(level, textureSprite, 8));
      level.currentBulletId++;
      textureSprite.spriteID = "bullet" + level.currentBulletId;
      level.AddToBulletList(textureSprite);
      TextureSprite muzzleFlash = TextureSprite.CreateSprite(level, "Effects\\muzzle2_27x101", 27, 101, (int)vector.X, (int)vector.Y, level.spriteLayer);
      muzzleFlash.AddAnimator(new FadeOutAndDestroy(_spriteHandler, 0.33f, muzzleFlash));
      muzzleFlash.angle = Geometry.Rad(Utility.Randomize(360));
      muzzleFlash.setOriginMiddle();
      muzzleFlash.zOrder = 9999999;
    }

    /// <summary>
    /// Spends one shot from the burst when fire is triggered and every delay allows it. Normal
    /// spaces shots 12 frames apart and Rapid 6, with 30 frames after the last shot. Charge weapons
    /// fire one shot on release, but reset the animation to the firing frame only when charged to
    /// within 2 of full.
    /// </summary>
    public void CheckShoot() {
      if (charged) {
        return;
      }
      if (shootDelay > 0) {
        shootDelay--;
      }
      bool isFirePressed;
      // Picks which input counts as fire: player-2 buttons, the charge release, held X/RT, or held
      // X/LT without chargeShot.
      if (Input.P2active && GameInfo.p2MovementEnabled) {
        isFirePressed = (Input.buttonsP2.X == ButtonState.Pressed || Input.buttonsP2.RT == ButtonState.Pressed);
      } else if (chargeShot) {
        if (weaponSystem == GeddyWeaponSystem.Charge) {
          isFirePressed = (currentInput.XReleased || currentInput.LTReleased || currentInput.RTReleased);
          if (isFirePressed) {
            shootDelay = 0;
            shots = 1;
          }
        } else {
          isFirePressed = (currentInput.X || currentInput.RT);
        }
      } else {
        isFirePressed = (currentInput.X || currentInput.LT);
      }
      bool canShoot = anims.CurrentAnimation != 2;
      canShoot = true;
      // The hero's attack cooldown must also have run out, so the gunner cannot fire in the middle
      // of a hero attack.
      if (level.heroMove.attackCooldown <= 0 && isFirePressed && canShoot && shootDelay <= 0 && shots > 0) {
        shootSequenceFinished = false;
        shots--;
        switch (weaponSystem) {
          case GeddyWeaponSystem.Normal:
            shotCooldown = maxShotCooldown;
            shootDelay = 12;
            anims.setAnimationSpeed(anims.CurrentAnimation, 0.06f);
            anims.CurrentFrame = 1;
            anims.active = true;
            break;
          case GeddyWeaponSystem.Rapid:
            shotCooldown = maxShotCooldown;
            shootDelay = 6;
            anims.setAnimationSpeed(anims.CurrentAnimation, 0.04f);
            anims.CurrentFrame = 1;
            anims.active = true;
            break;
          case GeddyWeaponSystem.Charge:
            // Below full charge, the animation frame is not reset, so the firing frame that
            // ControlGeddyInAir waits for may not come.
            if (shotCooldown >= maxShotCooldown - 2) {
              anims.CurrentFrame = 1;
              anims.active = true;
              anims.setAnimationSpeed(anims.CurrentAnimation, 0.1f);
              shootDelay = 12;
              shotCooldown = 0;
              sprCooldownBar.SetDestinationRectWidth(0);
            }
            break;
        }
        Shoot();
        // Ending the burst raises the delay to 30, so Normal fires three shots 12 frames apart,
        // then waits 30.
        if (shots <= 0) {
          shootSequenceFinished = true;
          shootDelay = 30;
        }
      }
    }

    private void ActivateHammer() {
      hammerMovement.active = true;
      charged = true;
    }

    /// <summary>
    /// Also refills chargeCooldown, so recharging needs a full HammerCooldown of held right mouse
    /// again.
    /// </summary>
    private void DeactivateHammer() {
      hammerMovement.active = false;
      charged = false;
      chargeCooldown = HammerCooldown;
    }

    /// <summary>
    /// Chooses the air shooting animation from the sine value in aimAngle, using ±TurnThreshold as
    /// the 45° boundary.
    /// </summary>
    private void SetAimAnimation(float aimAngle) {
      if (aimAngle > TurnThreshold) {
        SetShootDownAnimation();
      } else if (aimAngle < -TurnThreshold) {
        SetShootUpAnimation();
      } else {
        SetShootStraightAnimation();
      }
    }

    private void SetAimAnimationOnGround(float aimAngle) {
      if (aimAngle > TurnThreshold) {
        SetShootDownAnimationGround();
      } else if (aimAngle < -TurnThreshold) {
        SetShootUpAnimationGround();
      } else {
        SetShootStraightAnimationGround();
      }
    }

    /// <summary>
    /// Aim strictly between -π/2 and π/2 faces right; anything else flips the sprite. A flipped arm
    /// gets π added, so the mirrored art still points along the aim; at 3π/4 the arm angle becomes
    /// 7π/4. The arm sits 6 pixels toward the back.
    /// </summary>
    private void CalculateArmRotation() {
      if (pickUpNPC.AimAngle < Math.PI / 2.0 && pickUpNPC.AimAngle > -1.5707963267948966) {
        self.flipped = SpriteEffects.None;
      } else {
        self.flipped = SpriteEffects.FlipHorizontally;
      }
      if (self.flipped == SpriteEffects.FlipHorizontally) {
        sprArm.angle = pickUpNPC.AimAngle + 3.14159274f;
        sprArm.X = self.X + self.offsetX + 6;
      } else {
        sprArm.angle = pickUpNPC.AimAngle;
        sprArm.X = self.X + self.offsetX - 6;
      }
    }

    /// <summary>
    /// Running forward passes 1 per frame, giving a step every 15 frames. Walking backwards passes
    /// 0.75, about every 20 frames. The cue is chosen at random from step1 to step6.
    /// </summary>
    private void CheckWalkSound(float decrement) {
      walkSoundCooldown -= decrement;
      if (walkSoundCooldown <= 0f) {
        walkSoundCooldown = 15f;
        int stepNumber = 1 + GameInfo.random.Next(6);
        string cueName = "step" + stepNumber;
        AudioManager.PlaySound("MechanicStepSound", cueName);
      }
    }

    /// <summary>
    /// Always records abuse, but teleports the gunner out and starts the GUI cooldown only when the
    /// dungeon flag equals 1.
    /// </summary>
    public override void TeleportOutOfDanger() {
      bool isDungeonCompleted = level.Flags["DungeonVellie/completedDungeon"] == 1;
      bool isDungeonIncomplete = !isDungeonCompleted;
      level.Flags.AddGeddyAbuse();
      if (!isDungeonIncomplete) {
        pickUpNPC.TeleportOutGunner(self);
        level.guiUpdater.StartGunnerCooldown(0.12f);
      }
    }

    /// <summary>
    /// Adds 0.75 per frame up to the maximum, so an empty pool refills in about 134 frames, then
    /// publishes the values for the GUI.
    /// </summary>
    private void UpdateGunnerEnergy() {
      if (gunnerEnergy < gunnerEnergyMax) {
        gunnerEnergy += gunnerEnergyRechargeRate;
        if (gunnerEnergy > gunnerEnergyMax) {
          gunnerEnergy = gunnerEnergyMax;
        }
      }
      level.guiRender.gunnerEnergy = gunnerEnergy;
      level.guiRender.gunnerMaxEnergy = gunnerEnergyMax;
      level.guiRender.gunnerEneryConsumation = gunnerEneryConsumation;
    }

    /// <summary>
    /// Places a muzzle flash xoffset times 24 pixels along the arm angle and spawns a round bullet
    /// there, at shotAngle plus addAngle.
    /// </summary>
    private void CreateBulletSprite(int xoffset, float addAngle, string hatName) {
      Vector2 vector = new Vector2(sprArm.X + (int)(xoffset * 24 * Math.Cos(sprArm.angle)), sprArm.Y + (int)(xoffset * 24 * Math.Sin(sprArm.angle)));
      float bulletAngle = shotAngle + addAngle;
      TextureSprite textureSprite = TextureSprite.CreateSprite(level, "Effects\\muzzle2_27x101", 27, 101, (int)vector.X, (int)vector.Y, level.spriteLayer);
      textureSprite.AddAnimator(new FadeOutAndDestroy(_spriteHandler, 0.33f, textureSprite));
      textureSprite.angle = Geometry.Rad(Utility.Randomize(360));
      textureSprite.setOriginMiddle();
      textureSprite.zOrder = 9999999;
      CreateRoundBullet(vector, bulletAngle);
    }

    /// <summary>
    /// Energized bullets home on the visible enemy closest to the mouse position. A bullet born
    /// inside an obstacle tile is destroyed at once with its destroy effect.
    /// </summary>
    private void CreatEnergizedBullet(Vector2 bulletPos, float bulletAngle) {
      TextureSprite textureSprite = TextureSprite.CreateSprite(level, "Bullets\\energizedBullet_105x28", 105, 28, (int)bulletPos.X, (int)bulletPos.Y, level.spriteLayer);
      textureSprite.origin = new Vector2(90f, 14f);
      AudioManager.PlaySound("MechanicCreateEnergizedBullet", "sndBulletChargeShot");
      energizedBullet = false;
      textureSprite.zOrder = 9999999;
      textureSprite.UpdateOffscreen = true;
      textureSprite.angle = bulletAngle;
      Vector2 vector = Input.adjustedMousePos;
      float direction = Geometry.PointDirection(bulletPos, vector);
      vector = bulletPos;
      Geometry.MoveInDirection(ref vector, 480f, direction);
      float closestDistance = 1000000f;
      TextureSprite target = null;
      foreach (Sprite value in level.enemyList.Values) {
        if (value.IsInsideView(level)) {
          float mouseDistance = Geometry.PointDistance(value.Position, Utility.AsPoint(Input.mousePos));
          if (mouseDistance < closestDistance) {
            closestDistance = mouseDistance;
            target = (value as TextureSprite);
          }
        }
      }
      SligthlyHomedBullet sligthlyHomedBullet = new SligthlyHomedBullet(level, textureSprite, target);
      textureSprite.AddAnimator(sligthlyHomedBullet);
      textureSprite.AddAnimator(new LightweightAnimator(level, textureSprite, 8));
      level.currentBulletId++;
      textureSprite.spriteID = "bullet" + level.currentBulletId;
      level.AddToBulletList(textureSprite);
      if (level.col.IsObstacleTile(textureSprite.X, textureSprite.Y, level.collisions)) {
        sligthlyHomedBullet.CreateDestroyEffect();
        textureSprite.destroy();
      }
    }

    /// <summary>
    /// Creates a green flair and a GeddyRoundBullet carrying the current pierce settings. It gets a
    /// new level bullet id, is destroyed at once if spawned inside a wall, and is reported as just
    /// fired.
    /// </summary>
    private void CreateRoundBullet(Vector2 bulletPos, float bulletAngle) {
      TextureSprite textureSprite = TextureSprite.CreateSprite(level, "Bullets\\sprRoundBullet_8x8_strip8", 8, 8, (int)bulletPos.X, (int)bulletPos.Y, level.spriteLayer);
      textureSprite.SetCollisionDefinition(new Rectangle(-8, -8, 16, 16));
      textureSprite.setOriginMiddle();
      textureSprite.zOrder = 9999999;
      textureSprite.UpdateOffscreen = true;
      textureSprite.angle = bulletAngle;
      TextureSprite flair = TextureSprite.CreateSprite(level, "Effects\\flairGreen_35x37_strip12", 35, 37, (int)bulletPos.X, (int)bulletPos.Y, level.spriteLayer);
      flair.setOriginMiddle();
      flair.angle = Utility.ToRadians(Utility.Randomize(360));
      flair.AddAnimator(new LightweightAnimator(level, flair, 12, 0.05f, true));
      GeddyRoundBullet geddyRoundBullet = new GeddyRoundBullet(level, textureSprite, isPierceWallsEnabled, IsPierceEnemiesEnabled, 30, 8f);
      textureSprite.AddAnimator(geddyRoundBullet);
      textureSprite.AddAnimator(new LightweightAnimator(level, textureSprite, 8));
      level.currentBulletId++;
      textureSprite.spriteID = "bullet" + level.currentBulletId;
      textureSprite.AddToBulletList(level);
      if (level.col.IsObstacleTile(textureSprite.X, textureSprite.Y, level.collisions)) {
        geddyRoundBullet.CreateDestroyEffect();
        textureSprite.destroy();
      }
      justFiredBullet = textureSprite;
    }

    public void HideParts() {
      sprArm.Visible = false;
      sprLegs.Visible = false;
      sprUpperBody.Visible = false;
      sprJump.Visible = false;
    }

    /// <summary>
    /// Ground behaviour. All part sprites are hidden first and re-shown below only while player 2
    /// aims. Player-2 control covers walking, backwards walking, jumping and firing. Other cases
    /// handle falling, landing, hammer dives, rock throws and hammering sounds.
    /// </summary>
    private void ControlGeddyOnGround() {
      sprArm.Visible = false;
      sprLegs.Visible = false;
      sprUpperBody.Visible = false;
      sprJump.Visible = false;
      chargeCooldown = HammerCooldown;
      if (!overrideAnimationActivity) {
        anims.active = true;
      }
      // Finished upper-body and jump shots rewind to frame 0 and stop, which lets the aim helpers
      // pick a new direction.
      if (animUpperBody.active && animUpperBody.AnimationFinished) {
        animUpperBody.CurrentFrame = 0;
        animUpperBody.active = false;
      }
      if (animJump.active && animJump.AnimationFinished) {
        animJump.CurrentFrame = 0;
        animJump.active = false;
      }
      // Player-2 control runs only while this sprite is the level's gunner, the pickup controller
      // is active and hero input is enabled.
      if (level.sprGunner == self && pickUpNPC.active && Input.P2active && GameInfo.p2MovementEnabled && !(bool)level.heroMove.InputDisabled) {
        self.Visible = true;
        if (shootDelay > 0) {
          shootDelay--;
        }
        bool isAiming = currentInput.RightThumbstickP2 != Vector2.Zero;
        sprCrossHair.Visible = false;
        if (isAiming) {
          float stickAngle = (float)Math.Atan2(-1f * currentInput.RightThumbstickP2.Y, currentInput.RightThumbstickP2.X);
          pickUpNPC.aimAngle = stickAngle;
          sprCrossHair.Visible = true;
          sprCrossHair.SetPosition(self.X + (int)(Math.Cos(stickAngle) * 64.0), self.CenterY + (int)(Math.Sin(stickAngle) * 64.0));
          CalculateArmRotation();
          if (!animUpperBody.active) {
            SetAimAnimationOnGround(stickAngle);
          }
          // The arm animation is picked from the upper-body state, and its current frame is kept
          // so switching does not restart it.
          if (animUpperBody.CurrentAnimation == 19) {
            animArms.setAnimation(0, true, animArms.CurrentFrame);
          } else {
            animArms.setAnimation(1, true, animArms.CurrentFrame);
          }
          if (!hammerMovement.active) {
            sprArm.Visible = true;
          }
          sprArm.flipped = self.flipped;
          sprArm.Y = self.Y + self.offsetY - 30;
          sprArm.zOrder = self.zOrder + 1;
          sprLegs.Visible = true;
          sprLegs.X = self.X;
          sprLegs.Y = self.Y;
          sprLegs.zOrder = self.zOrder - 1;
          sprLegs.flipped = self.flipped;
          sprUpperBody.Visible = true;
          sprUpperBody.X = self.X;
          sprUpperBody.Y = self.Y + 24;
          sprUpperBody.zOrder = self.zOrder;
          sprUpperBody.flipped = self.flipped;
          sprJump.zOrder = self.zOrder;
          sprJump.flipped = self.flipped;
          // While aiming, the split parts replace the main sprite.
          self.Visible = false;
          bool isFirePressed;
          if (Input.P2active && GameInfo.p2MovementEnabled) {
            isFirePressed = (Input.buttonsP2.X == ButtonState.Pressed || Input.buttonsP2.RT == ButtonState.Pressed);
          } else if (chargeShot) {
            isFirePressed = (currentInput.XPressed || currentInput.LTPressed);
          } else {
            isFirePressed = (currentInput.X || currentInput.LT);
          }
          // Ground shots fire immediately through CreateBullet with a 25-frame delay. The latch is
          // cleared at once, so the next trigger after the delay can fire again.
          if (level.heroMove.attackCooldown <= 0 && isFirePressed && shootDelay <= 0) {
            animUpperBody.CurrentFrame = 1;
            animUpperBody.active = true;
            animJump.CurrentFrame = 0;
            animJump.active = true;
            shotAngle = pickUpNPC.AimAngle;
            CreateBullet();
            shootDelay = 25;
            shotBullet = false;
          }
        } else {
          level.cam.SetCursorAnimation(CrossHairType.Arrow);
        }
        // Collision slot 3 is treated as standing on ground; landing cancels any hammer charge and
        // ends the thrown state.
        if (gravity.collision[3]) {
          DeactivateHammer();
          if (pickUpNPC.isBeingThrown) {
            pickUpNPC.isBeingThrown = false;
          }
          // Landing from the fall animation 4 with the stick centred plays the landing animation 5
          // with dust. If the player is aiming, the aim pose is kept instead.
          if (anims.CurrentAnimation == 4 && currentInput.LeftThumbstickP2.X == 0f) {
            if (isAiming) {
              if (!animUpperBody.active) {
                SetAimAnimationOnGround(aimAngle);
              }
            } else {
              DeactivateHammer();
              anims.active = true;
              anims.setAnimation(5);
              dustParticles.CreateNewParticle(self.collisionRect.Center.X, self.collisionRect.Bottom, 0f);
              AudioManager.PlaySound("MechanicLand", "sndOtusLand");
              pickUpNPC.velocityX = 0f;
            }
          }
          // Ground movement is blocked during the landing animation. Stick beyond ±0.5 moves at
          // speed 4. Walking against the facing while aiming uses the backwards legs at speed 3
          // and slower steps.
          if (anims.CurrentAnimation != 5) {
            if (currentInput.LeftThumbstickP2.X > 0.5f) {
              pickUpNPC.velocityX = 4f;
              if (isAiming) {
                if (!animUpperBody.active) {
                  SetAimAnimationOnGround(aimAngle);
                }
                if (self.flipped == SpriteEffects.None) {
                  SetLegAnimation(1);
                  CheckWalkSound(1f);
                } else {
                  SetLegAnimation(2);
                  pickUpNPC.velocityX = 3f;
                  CheckWalkSound(0.75f);
                }
              } else {
                self.flipped = SpriteEffects.None;
                PlayRunAnimation();
                CheckWalkSound(1f);
              }
            } else if (currentInput.LeftThumbstickP2.X < -0.5f) {
              pickUpNPC.velocityX = -4f;
              if (isAiming) {
                if (!animUpperBody.active) {
                  SetAimAnimationOnGround(aimAngle);
                }
                if (self.flipped == SpriteEffects.FlipHorizontally) {
                  SetLegAnimation(1);
                  CheckWalkSound(1f);
                } else {
                  SetLegAnimation(2);
                  pickUpNPC.velocityX = -3f;
                  CheckWalkSound(0.75f);
                }
              } else {
                self.flipped = SpriteEffects.FlipHorizontally;
                PlayRunAnimation();
                CheckWalkSound(1f);
              }
            } else {
              pickUpNPC.velocityX = 0f;
              if (isAiming) {
                if (!animUpperBody.active) {
                  SetAimAnimationOnGround(aimAngle);
                }
                animLegs.setAnimation(0);
              } else {
                RestoreAnimation();
              }
            }
            // A jump press applies force -5.7 with dust and sound.
            if (Input.buttonsP2.A == ButtonState.Pressed || Input.buttonsP2.LT == ButtonState.Pressed) {
              gravity.force = -5.7f;
              AudioManager.PlaySound("MechanicJump", "sndOtusJump");
              dustParticles.CreateNewParticle(self.collisionRect.Center.X, self.collisionRect.Bottom, 0f);
            }
          }
        } else {
          // In the air the stick accelerates by 0.25 per frame up to ±4, and the sprite faces the
          // way it is now moving.
          if (currentInput.LeftThumbstickP2.X > 0.5f) {
            if (pickUpNPC.velocityX < 4f) {
              pickUpNPC.velocityX += 0.25f;
              if (pickUpNPC.velocityX > 0f) {
                self.flipped = SpriteEffects.None;
              }
            }
          } else if (currentInput.LeftThumbstickP2.X < -0.5f && pickUpNPC.velocityX > -4f) {
            pickUpNPC.velocityX -= 0.25f;
            if (pickUpNPC.velocityX < 0f) {
              self.flipped = SpriteEffects.FlipHorizontally;
            }
          }
          // Holding jump, or being thrown, halves the pull to 0.16 from the normal 0.32, giving
          // higher jumps and longer throws.
          if (Input.buttonsP2.A == ButtonState.Pressed || Input.buttonsP2.LT == ButtonState.Pressed) {
            gravity.MaxPull = 0.16f;
            gravity.PullDelay = 0.16f;
          } else if (!pickUpNPC.isBeingThrown) {
            gravity.MaxPull = 0.32f;
            gravity.PullDelay = 0.32f;
          } else {
            gravity.MaxPull = 0.16f;
            gravity.PullDelay = 0.16f;
          }
        }
        // Keeps the arm frame in step with the upper-body frame.
        animArms.CurrentFrame = animUpperBody.CurrentFrame;
      } else if (anims.CurrentAnimation == 17 && !running) {
        RestoreAnimation();
      }
      // Airborne and not hammering: the split parts are hidden. Aiming shows only the arm and the
      // jump pose; otherwise the whole sprite is shown and a hammer dive may start.
      if (!gravity.collision[3] && anims.CurrentAnimation != 11) {
        bool isAiming = currentInput.RightThumbstickP2 != Vector2.Zero;
        self.Visible = false;
        sprJump.Visible = false;
        sprArm.Visible = false;
        sprLegs.Visible = false;
        sprUpperBody.Visible = false;
        if (isAiming) {
          sprArm.Visible = true;
          sprJump.Visible = true;
          if (!Input.P2active) {
            level.cam.SetCursorAnimation(CrossHairType.Gunner);
          }
          float stickAngle = (float)Math.Atan2(-1f * currentInput.RightThumbstickP2.Y, currentInput.RightThumbstickP2.X);
          pickUpNPC.aimAngle = stickAngle;
          sprCrossHair.Visible = true;
          CalculateArmRotation();
          if (!animJump.active) {
            SetAimAnimationOnGround(stickAngle);
          }
        } else {
          self.Visible = true;
          sprCrossHair.Visible = false;
          if (!hammerMovement.active) {
            bool startedHammerDive = false;
            if (level.Unlocks.GeddyHammerUnlocked) {
              // A charged character dives with the hammer from animation 29 at frame 5 or later,
              // or from 30 or 27, restarting 27 at frame 1. Without a dive, the charge is dropped
              // and a free fall uses animation 4.
              bool flag6 = anims.CurrentAnimation == 29 && anims.CurrentFrame >= 5;
              bool flag7 = anims.CurrentAnimation == 30;
              bool flag8 = anims.CurrentAnimation == 27;
              bool canHammerDive = flag6 || flag7 || flag8;
              if (charged && canHammerDive) {
                ActivateHammer();
                anims.setAnimation(27);
                anims.CurrentFrame = 1;
                anims.active = true;
                startedHammerDive = true;
              }
            }
            if (!startedHammerDive) {
              charged = false;
              if (gravity.active && !gravity.CheckBottom() && !isSliding && !isSpun) {
                anims.setAnimation(4);
              }
            }
          }
        }
      } else {
        int currentAnimation = anims.CurrentAnimation;
        // Touching down from fall (4) or dive (27, 28) stops sideways motion. Within the first 10
        // level ticks it goes straight to idle without landing dust or sound.
        if ((currentAnimation == 4 || currentAnimation == 27 || currentAnimation == 28) && self.Visible) {
          pickUpNPC.velocityX = 0f;
          if (level.ticks > 10) {
            anims.setAnimation(5);
            dustParticles.CreateNewParticle(self.collisionRect.Center.X, self.collisionRect.Bottom - 8, 0f);
            AudioManager.PlaySound("MechanicFallWithHammer", "sndOtusLand");
          } else {
            anims.setAnimation(0);
          }
          anims.active = true;
          if (chargeHammerCooldown <= 0) {
            DeactivateHammer();
          }
        }
      }
      // Animation 38 releases a rock on entering frame 9, 12 pixels left of and 32 above the feet,
      // with velocity (-9, -6).
      if (anims.CurrentAnimation == 38 && anims.ChangedFrameTo(9)) {
        TextureSprite textureSprite = TextureSprite.CreateSprite(level, "Characters\\Geddy\\rock_10x9", 10, 9, self.X - 12, self.Y - 32, self.Layer);
        GeddyRock geddyRock = new GeddyRock(level, textureSprite, -9f, -6f);
        geddyRock.AddTo(self);
      }
      if (anims.CurrentAnimation == 5 && anims.AnimationFinished) {
        anims.setAnimation(0);
      }
      // Hammering (animation 11) plays the wield sound once at frame 4 if within 320 pixels of the
      // hero. The blow on frame 13 plays at a fixed volume 3 when in view, or, before the greet
      // flag is set, at 9 - 42 × distance / 800: 9 at 0 pixels, -1.5 at 200.
      if (anims.CurrentAnimation == 11) {
        if (anims.CurrentFrame == 4) {
          if (!hammerSoundPlayed && Vector2.Distance(new Vector2(self.X, self.Y), new Vector2(level.hero.X, level.hero.Y)) < 320f) {
            hammerSoundPlayed = true;
            AudioManager.PlaySound("MechanicWieldHammer", "sndMechanicWieldHammer");
          }
        } else if (anims.ChangedFrameTo(13)) {
          if (level.Flags["Vellie/GeddyGreetOtus"] > 0) {
            if (self.IsInsideView(level)) {
              AudioManager.PlaySound("MechanicHammeringCannon", "sndMechanicHammer01", 3f);
            }
          } else {
            float heroDistance = Geometry.PointDistance(self.Pos, level.hero.Pos);
            if (heroDistance < 800f) {
              float cueVolume = 9f - 42f * (heroDistance / 800f);
              AudioManager.PlaySound("MechanicHammeringCannon", "sndMechanicHammer01", cueVolume);
            }
          }
        }
      }
      // During target practice, walking off-camera snaps the character to a fixed point with 20
      // dust puffs.
      if (level.CurrentPlayerInfo.gameFlags.ContainsKey("TargetPractiseInProgress") && level.CurrentPlayerInfo.gameFlags["TargetPractiseInProgress"] == 1 && !level.cam.IsCloseWithinView(self.X, self.Y)) {
        self.X = 347;
        self.Y = 2046;
        for (int i = 0; i < 20; i++) {
          level.effects.CreateDustEffect(self.X, self.Y, 32, level.spriteLayer, 0.005f, -1f, -3f, -2f, 2f, 1f, 1f);
        }
      }
    }

    /// <summary>
    /// Only the arm is moved; the other parts follow the sprite in SetPartPositions.
    /// </summary>
    public override void MoveParts(int x, int y) {
      sprArm.X = x;
      sprArm.Y = y;
    }

    public void TrapInWeb(int x, int y, int x2, int y2) {
      WebController webController = MovementCreator.TrapSpriteInWeb(self, x, y, x2, y2);
      webController.geddyCaughtInWeb = true;
    }

    /// <summary>
    /// Behaviour while carried: the whole sprite is shown, tooltips follow the active control
    /// scheme, the hammer charges with the right mouse, and the aim animation and arm are updated.
    /// Shooting and dropping are handled last.
    /// </summary>
    private void ControlGeddyInAir() {
      self.Visible = true;
      sprLegs.Visible = false;
      sprUpperBody.Visible = false;
      sprJump.Visible = false;
      sprLegs.Visible = false;
      if (!(bool)level.heroMove.InputDisabled) {
        if (Input.mouseControl) {
          level.guiUpdater.SetTooltipRight("throw", "mouseRight");
          level.guiUpdater.SetTooltipLeft("shoot", "mouseLeft");
        } else {
          if (IsAimTutorialActive) {
            level.guiUpdater.SetTooltipRightTop("aim", "Rthumbstick", "", true, true, true);
            level.guiUpdater.SetTooltipRight("shoot", "RT", "", true);
          } else {
            level.guiUpdater.SetTooltipRightTop("aim", "Rthumbstick");
            level.guiUpdater.SetTooltipRight("shoot", "RT");
          }
          // With the right stick pushed past 0.5, LT is labelled throw; otherwise drop.
          if (currentInput.RightThumbstick.Length() > 0.5f) {
            level.guiUpdater.SetTooltipLeft("throw", "LT");
          } else {
            level.guiUpdater.SetTooltipLeft("drop", "LT");
          }
        }
      }
      self.origin = pickUpNPC.PickupOrigin;
      string animationPlaying = anims.AnimationPlaying;
      // Holding the right mouse for HammerCooldown frames sets charged and draws the hammer,
      // unless a hammer animation is already running. The counter then restarts, so the check
      // repeats every 10 frames while held.
      if (level.Unlocks.GeddyHammerUnlocked && currentInput.RightMouse) {
        chargeCooldown--;
        if (chargeCooldown <= 0) {
          charged = true;
          chargeCooldown = HammerCooldown;
          if (animationPlaying != "drawHammer1" && animationPlaying != "drawHammer2" && animationPlaying != "hammerChargeAir1") {
            anims.PlayAnimation("drawHammer1");
            AudioManager.PlaySound("MechanicDrawHammer", "sndTransform");
          }
          sprArm.Visible = false;
        }
      } else {
        DeactivateHammer();
        sprArm.Visible = true;
        SetAimAnimation(aimAngle);
        CalculateArmRotation();
      }
      // The air hammer charge pose is frozen. Finished shoot animations 3, 13 and 14 also freeze
      // on their last frame until CheckShoot rewinds them.
      if (anims.AnimationPlaying == "hammerChargeAir1") {
        anims.active = false;
      }
      if (anims.AnimationFinished && anims.IsAnimationPlaying(new int[] { 3, 13, 14 })) {
        anims.active = false;
      }
      if (!anims.active && animationPlaying != "hammerChargeAir1") {
        SetAimAnimation(aimAngle);
      }
      CalculateArmRotation();
      // The arm is offset 8 pixels perpendicular to the body angle, turned 180° when not flipped,
      // so it stays on the correct side of a tilted body.
      float armSideAngle = Geometry.Rad(self.angle + 90f);
      if (!self.IsFlipped) {
        armSideAngle += Utility.ToRadians(180);
      }
      sprArm.X = self.X + self.offsetX + (int)(8.0 * Geometry.Sin(armSideAngle));
      int currentFrame = animArms.CurrentFrame;
      if (anims.CurrentAnimation == 3) {
        animArms.setAnimation(0, true, currentFrame);
      } else {
        animArms.setAnimation(1, true, currentFrame);
      }
      animArms.CurrentFrame = anims.CurrentFrame;
      sprArm.flipped = self.flipped;
      sprArm.Y = self.Y + self.offsetY + (int)(8.0 * Geometry.Cos(armSideAngle));
      // Tells the pickup controller where the gun is, using the arm position just computed.
      pickUpNPC.SetActionPoint(sprArm.Pos);
      sprArm.zOrder = self.zOrder + 1;
      // Animation 2 hands over to straight shooting (3) at frame 0 and stays frozen there until a
      // shot.
      if (anims.CurrentAnimation == 2 && anims.AnimationFinished) {
        anims.setAnimation(3, true, 0);
        anims.CurrentFrame = 0;
        anims.active = false;
      }
      if (!(bool)level.heroMove.InputDisabled) {
        if (WeaponSwitchEnabled) {
          CheckWeaponSwitch();
        }
        CheckShoot();
        // The bullet spawns when the body animation sits on frame 1. The shotBullet latch inside
        // CreateBullet stops repeats while that frame lasts.
        if (!charged && anims.CurrentFrame == 1 && anims.CurrentAnimation != 2 && shootDelay >= 0) {
          CreateBullet();
        }
        // The first B release only arms the drop; the second drops if DropCooldown allows, and
        // clears the toggle either way.
        if (Input.mouseControl && currentInput.BReleased) {
          if (bPushedOnce) {
            if (pickUpNPC.DropCooldown <= 0) {
              pickUpNPC.Drop(self);
            }
            bPushedOnce = false;
          } else {
            bPushedOnce = true;
          }
        }
      }
    }

    private void CheckWeaponSwitch() {
    }

    /// <summary>
    /// Swaps the visible arm and loads the cooldown preset. Because weaponSystem is read from
    /// weaponList[currentWeaponIndex], the caller must set currentWeaponIndex to this weapon first.
    /// Normal allows 3 shots with a 30-frame cooldown and Rapid 6 with 240, both starting empty.
    /// Charge uses a 120-frame charge starting at 0, and CheckShoot gives it one shot per release.
    /// </summary>
    private void SetWeapon(GunnerWeaponGeddy weapon) {
      sprArm.X = -1000;
      sprArm.Y = -1000;
      sprArm = weapon.self;
      animArms = sprArm.Animator;
      weaponSystem = weaponList[currentWeaponIndex].weaponSystem;
      switch (weaponSystem) {
        case GeddyWeaponSystem.Normal:
          maxShots = 3;
          shotCooldown = 30;
          maxShotCooldown = 30;
          shots = 0;
          break;
        case GeddyWeaponSystem.Rapid:
          maxShots = 6;
          maxShotCooldown = 240;
          shotCooldown = maxShotCooldown;
          shots = 0;
          break;
        case GeddyWeaponSystem.Charge:
          maxShotCooldown = 120;
          shotCooldown = 0;
          sprCooldownBar.SetDestinationRectWidth(0);
          break;
      }
      weapon.shakeMove.SetShakeAmount(0f, 3f, false);
      AudioManager.PlaySound("MechanicSetWeapon", "break");
    }

    /// <summary>
    /// Clears hammer and slide state before the base class teleport handling runs.
    /// </summary>
    public override void TeleportationEvent() {
      hammerMovement.active = false;
      chargeHammerCooldown = 30;
      StopSliding();
      base.TeleportationEvent();
    }

    /// <summary>
    /// Restores the normal 0.16 pull and clears vertical force, ending both wall slide and spin.
    /// </summary>
    public void StopSliding() {
      isSliding = false;
      isSpun = false;
      gravity.PullDelay = (gravity.MaxPull = 0.16f);
      gravity.force = 0f;
    }

    /// <summary>
    /// Hides the sprite and bursts 100 pixel particles in three tints. They start on a 16-pixel
    /// circle around the centre and fly outward at 3 to 6 speed; TeleportationParticleMovement
    /// receives the target point.
    /// </summary>
    public void UseTeleportation(int targetX, int targetY) {
      List<Color> list = new List<Color> {
        new Color(224, 182, 124),
        new Color(119, 206, 141),
        new Color(69, 41, 43)
      };
      self.Visible = false;
      AudioManager.PlaySound("MechanicUseTeleportation", "sndTeleport2");
      level.callGunners.CreateTeleportEffect(self.CenterX, self.CenterY, false);
      for (int i = 0; i < 5; i++) {
        level.effects.CreateDustEffect(self.CenterX, self.CenterY, 16, level.spriteLayer, 0.005f, -1f, -3f, -2f, 2f, 1f, 1f);
      }
      for (int j = 0; j < 100; j++) {
        TextureSprite textureSprite = new TextureSprite(_spriteHandler, 2, 2, new string[1] {
          "spr_whitePixel_2x2"
        });
        textureSprite.SpriteRenderer.loadTexture();
        textureSprite.setOriginMiddle();
        textureSprite.SetScale(1f + Utility.Random(1f));
        int index = (int)Math.Floor(Utility.Random(list.Count));
        textureSprite.Tint = list[index];
        float spawnAngle = Utility.ToRadians(Utility.Randomize(360));
        textureSprite.X = (int)(self.CenterX + 16.0 * Math.Cos(spawnAngle));
        textureSprite.Y = (int)(self.CenterY + 16.0 * Math.Sin(spawnAngle));
        level.spriteLayer.AddSprite(textureSprite);
        textureSprite.zOrder = 200001;
        TeleportationParticleMovement teleportationParticleMovement = new TeleportationParticleMovement(level, textureSprite, new Vector2(targetX, targetY));
        float particleSpeed = 3f + Utility.Random(3f);
        teleportationParticleMovement.HSpeed = particleSpeed * (float)Math.Cos(spawnAngle);
        teleportationParticleMovement.VSpeed = particleSpeed * (float)Math.Sin(spawnAngle);
        textureSprite.AddAnimator(teleportationParticleMovement);
      }
    }

    /// <summary>
    /// Scatters 15 debris pieces at random points inside the rectangle from x, y to x2, y2. Each
    /// holds a random one of 4 frames with its animator stopped, rises at 2 to 3, falls with
    /// gravity 0.12, spins and fades out.
    /// </summary>
    public void CreateDigEffect(int x, int y, int x2, int y2) {
      AudioManager.PlaySound("MechanicDigEffect", "sndSand");
      level.cam.SetShakeAmount(3f, 0.2f);
      for (int i = 0; i < 15; i++) {
        TextureSprite textureSprite = new TextureSprite(_spriteHandler, "barb-debris", 12, 13);
        textureSprite.LoadTexture();
        textureSprite.setOriginMiddle();
        textureSprite.zOrder = 2147483646;
        textureSprite.angle = Geometry.Rad(Utility.Randomize(360));
        textureSprite.X = x + Utility.Randomize(x2 - x);
        textureSprite.Y = y + Utility.Randomize(y2 - y);
        textureSprite.CreateAnimations(level, 1, true);
        textureSprite.DefineAnimation(4, -1, 0, 0.12f, -1, "");
        textureSprite.Animator.active = false;
        textureSprite.Animator.CurrentFrame = Utility.Randomize(4);
        FadeOutAndDestroy fadeOutAndDestroy = new FadeOutAndDestroy(_spriteHandler, 0.025f, textureSprite);
        textureSprite.AddAnimator(fadeOutAndDestroy);
        ParticleMovement particleMovement = new ParticleMovement(_spriteHandler, textureSprite);
        particleMovement.rotateSpeed = 2 - Utility.Randomize(4);
        particleMovement.gravity = 0.12f;
        particleMovement.vspeed = -(2 + Utility.Randomize(1));
        textureSprite.AddAnimator(particleMovement);
        level.spriteLayer.AddSprite(textureSprite);
      }
    }

    /// <summary>
    /// Matching ignores case, and unknown strings leave the mood unchanged. Crying sheds its first
    /// tear 15 frames later.
    /// </summary>
    public void SetMood(string moodStr) {
      switch (moodStr.ToUpperInvariant()) {
        case "NORMAL":
          mood = Mood.Normal;
          break;
        case "DEPRESSED":
          mood = Mood.Depressed;
          break;
        case "CRYING":
          mood = Mood.Crying;
          tearDelay = 15;
          break;
      }
    }

    /// <summary>
    /// Running uses animation 17, the one CheckSweating and ControlGeddyOnGround look for. Sad
    /// moods walk with "sadWalk", and otherwise animation 8 is used.
    /// </summary>
    public override void PlayWalkingAnimation() {
      base.PlayWalkingAnimation();
      if (!running) {
        switch (mood) {
          case Mood.Depressed:
          case Mood.Crying:
            anims.setAnimation("sadWalk");
            break;
          default:
            anims.setAnimation(8);
            break;
        }
      } else {
        anims.setAnimation(17);
      }
    }

    public void SetRunning(bool run) {
      running = run;
    }

    /// <summary>
    /// Also resets the legs to idle, so a later split pose does not start mid-stride.
    /// </summary>
    public override void RestoreAnimation() {
      base.RestoreAnimation();
      switch (mood) {
        case Mood.Normal:
          anims.setAnimation(0);
          break;
        case Mood.Depressed:
        case Mood.Crying:
          anims.setAnimation("sadIdle");
          break;
      }
      animLegs.setAnimation(0);
    }

    /// <summary>
    /// Coming from straight (3) or down (14), the current frame is kept so a change of aim does not
    /// restart the shot. Any other animation starts shoot-up from the beginning.
    /// </summary>
    public override void SetShootUpAnimation() {
      base.SetShootUpAnimation();
      switch (anims.CurrentAnimation) {
        case 3:
        case 14:
          if (anims.CurrentAnimation != 13) {
            anims.setAnimation(13, false, anims.CurrentFrame);
          }
          break;
        default:
          if (anims.CurrentAnimation != 13) {
            anims.setAnimation(13);
          }
          break;
      }
    }

    /// <summary>
    /// Switching from up (13) or down (14) keeps the current frame; otherwise straight shooting
    /// starts fresh.
    /// </summary>
    public override void SetShootStraightAnimation() {
      base.SetShootUpAnimation();
      switch (anims.CurrentAnimation) {
        case 13:
        case 14:
          if (anims.CurrentAnimation != 3) {
            anims.setAnimation(3, false, anims.CurrentFrame);
          }
          break;
        default:
          if (anims.CurrentAnimation != 3) {
            anims.setAnimation(3);
          }
          break;
      }
    }

    /// <summary>
    /// Switching from straight (3) or up (13) keeps the current frame; otherwise shoot-down starts
    /// fresh.
    /// </summary>
    public override void SetShootDownAnimation() {
      base.SetShootUpAnimation();
      switch (anims.CurrentAnimation) {
        case 3:
        case 13:
          if (anims.CurrentAnimation != 14) {
            anims.setAnimation(14, false, anims.CurrentFrame);
          }
          break;
        default:
          if (anims.CurrentAnimation != 14) {
            anims.setAnimation(14);
          }
          break;
      }
    }

    public void PlayRunAnimation() {
      anims.setAnimation(17);
      animLegs.setAnimation(1);
    }

    /// <summary>
    /// Upper-body and jump animations are set to the same slot and restarted at frame 0, so both
    /// poses agree whether standing or airborne.
    /// </summary>
    public void SetShootUpAnimationGround() {
      base.SetShootUpAnimation();
      animUpperBody.setAnimation(0, true, 0);
      animJump.setAnimation(0, true, 0);
    }

    public void SetShootStraightAnimationGround() {
      base.SetShootStraightAnimation();
      animUpperBody.setAnimation(1, true, 0);
      animJump.setAnimation(1, true, 0);
    }

    public void SetShootDownAnimationGround() {
      base.SetShootDownAnimation();
      animUpperBody.setAnimation(2, true, 0);
      animJump.setAnimation(2, true, 0);
    }

    /// <summary>
    /// True when the hero's carried sprite is this one; pickUpNPC.IsPickedUp is checked separately
    /// elsewhere.
    /// </summary>
    public bool IsCarried {
      get {
        return level.heroMove.CarryingSprite == self;
      }
    }

    /// <summary>
    /// Returns true when the action was handled. "torqueRock" knocks the character away from the
    /// other sprite's X, and "tortoise" knocks it in the direction the tortoise faces. "fruit" only
    /// scares a grounded character, with no knockback. All three are ignored while spun or carried.
    /// </summary>
    public bool EnemyCollisionAction(string action, TextureSprite other) {
      if (!isSpun) {
        if (action == "torqueRock" && !pickUpNPC.IsPickedUp) {
          AudioManager.PlaySound("SpunGeddy", "sndHit");
          isSpun = true;
          float knockbackSpeed = -(3f + Utility.Randomize(0.5f));
          self.IsFlipped = true;
          if (self.X > other.X) {
            knockbackSpeed = 3f + Utility.Randomize(0.5f);
            self.IsFlipped = false;
          }
          pickUpNPC.velocityX = knockbackSpeed;
          self.Y--;
          shakeMove.SetShake(3f, 3f);
          flashDelay = 7;
          anims.setAnimation("thrown", false, 0);
          gravity.force = -(2f + Utility.Randomize(0.5f));
          return true;
        }
        if (action == "tortoise" && !pickUpNPC.IsPickedUp) {
          AudioManager.PlaySound("SpunGeddy", "sndHit");
          isSpun = true;
          float knockbackSpeed = -(3f + Utility.Randomize(0.5f));
          self.IsFlipped = true;
          if (other.IsFlipped) {
            knockbackSpeed = 3f + Utility.Randomize(0.5f);
            self.IsFlipped = false;
          }
          pickUpNPC.velocityX = knockbackSpeed;
          self.Y--;
          shakeMove.SetShake(3f, 3f);
          flashDelay = 7;
          anims.setAnimation("thrown", false, 0);
          gravity.force = -(2f + Utility.Randomize(0.5f));
          return true;
        }
        if (action == "fruit" && !pickUpNPC.IsPickedUp && gravity.BottomCollision) {
          AudioManager.PlaySound("SpunGeddy", "sndHit");
          shakeMove.SetShake(0f, 3f);
          flashDelay = 7;
          anims.PlayAnimation("scared", false, 0);
          anims.setAnimationSpeed("scared", 0.1f);
          scaredDelay = 120;
          return true;
        }
      }
      return false;
    }

    /// <summary>
    /// Yields zero or one sprite: the bullet fired during the current frame.
    /// </summary>
    public IEnumerable<Sprite> JustFiredBullets {
      get {
        return justFiredBullet.ToEnumerable();
      }
    }

    /// <summary>
    /// Each use removes 34, so a full capsule of 100 lasts three uses: 66, 32, then 0 after
    /// clamping.
    /// </summary>
    public void UseWaterFill() {
      WaterModuleFill -= 34f;
      if (WaterModuleFill <= 0f) {
        WaterModuleFill = 0f;
      }
      sprWCapsuleBar.Y = (int)(GameInfo.GameResolution.Y / 2f) - 96 + (int)(90f * WaterModuleFill);
      sprWCapsuleBar.SetDestinationRectHeight((int)(90f * (WaterModuleFill / 100f)));
    }

    /// <summary>
    /// The slurp cue starts only if not already playing, so continuous filling does not stack
    /// sounds. Fill is clamped to 0–100.
    /// </summary>
    public void AddWaterFill(float fillAmount) {
      if (WaterModuleEnabled && WaterModuleFill < 100f) {
        if (!AudioManager.isSoundPlaying("slurp")) {
          AudioManager.PlaySound("MechanicFillWater", "slurp");
        }
        WaterModuleFill += fillAmount;
        WaterModuleFill = Utility.Clamp(WaterModuleFill, 0f, 100f);
      }
    }

    public bool IsSubmerged { get; private set; }

    public bool Submerge() {
      IsSubmerged = true;
      return IsSubmerged;
    }

    public bool Emerge() {
      IsSubmerged = false;
      return IsSubmerged;
    }

    public bool TouchWater() => false;

    enum Mood {
      Normal,
      Depressed,
      Crying
    }
    /// <summary>
    /// After HitWall, the character hangs for slideDelay frames, then slides with pull 0.08. Every
    /// 5th tick it probes 8 pixels beyond each side at its centre height. Dust and sound appear
    /// only when falling faster than 1, and losing both walls raises pull to 0.2.
    /// </summary>
    private void UpdateWallSlide() {
      if (isSliding) {
        if (slideDelay > 0) {
          slideDelay--;
          if (slideDelay <= 0) {
            gravity.PullDelay = (gravity.MaxPull = 0.08f);
          }
        } else if (level.ticks % 5u == 0) {
          bool isTouchingWall = false;
          if (level.col.IsObstacleTile(self.collisionRect.Left - 8, self.CenterY, gravity)) {
            if (gravity.force > 1f) {
              AudioManager.PlaySound("MechanicWallSlide", "throw");
              Option<ReuseSprite> option = dustPool.PlaceParticle(self.X + 16, self.CenterY - 32, self.Layer);
              if (option.HasValue) {
                DirectDustEffect directDustEffect = option.Value.MustGetAnimator<DirectDustEffect>();
                directDustEffect.SetAngle(Geometry.Rad(90), false);
              }
            }
            isTouchingWall = true;
          }
          if (level.col.HasTile(self.collisionRect.Right + 8, self.CenterY, gravity)) {
            if (gravity.force > 1f) {
              AudioManager.PlaySound("MechanicWallSlide", "throw");
              Option<ReuseSprite> option = dustPool.PlaceParticle(self.X - 16, self.CenterY - 32, self.Layer);
              if (option.HasValue) {
                DirectDustEffect directDustEffect = option.Value.MustGetAnimator<DirectDustEffect>();
                directDustEffect.SetAngle(Geometry.Rad(270), true);
              }
            }
            isTouchingWall = true;
          }
          if (!isTouchingWall) {
            gravity.PullDelay = (gravity.MaxPull = 0.2f);
          }
        }
      }
      // Reaching the floor while sliding or spun ends the move in the fallen animation. A spun
      // character faces away from its travel. The 90 recovery frames then start.
      if (gravity.BottomCollision && (isSliding || isSpun)) {
        AudioManager.PlaySound("MechanicSlideToFloor", "hitWall1");
        AudioManager.PlaySound("MechanicSlideToFloor2", "sndHit");
        if (isSpun) {
          self.IsFlipped = (pickUpNPC.velocityX < 0f);
        }
        anims.setAnimation("fallen");
        level.cam.SetWildShake(6, 0.25f, 3);
        shakeMove.SetShake(0f, 3f);
        StopSliding();
        level.effects.CreateLandingDust(self.X, self.Y + 8, self.Layer);
        slideRecoverDelay = 90;
      }
    }

    /// <summary>
    /// Passes a shake request to the sprite's ShakerMovement.
    /// </summary>
    public void SetShake(float sX, float sY) => shakeMove.SetShake(sX, sY);
  }

}
