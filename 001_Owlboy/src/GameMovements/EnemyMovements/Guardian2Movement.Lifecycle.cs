/*
 * Builds and runs the second Guardian boss. The constructor assembles the head sprite and its neck
 * parts, a tumour overlay with its own animator, a keyframe animator for the neck, a light
 * manager, a hidden fire-breath overlay, a pickup, ceiling debris, two hole sprites, a scripted
 * movement and two debris pools. After that, the State setter handles every phase change: each
 * assignment resets timers, camera focus and animations for the new Action. Update runs once per
 * frame in a fixed order, and ends by placing an invisible camera point that Focus hands to the
 * level camera. These members share health, blinking, timer, camFactor, onLeftSide and the
 * tumour's health.
 */
namespace Owlboy.GameMovements.EnemyMovements
{
   using System;
   using System.Collections.Generic;
   using System.Linq;
   using GamedevUtility;
   using GameMovements.BulletMovements;
   using GameMovements.ItemMovements;
   using GameMovements.Movements;
   using Microsoft.Xna.Framework;
   using Microsoft.Xna.Framework.Graphics;
   using Owlboy.ScreenManagement;
   using Owlboy.ScreenManagement.Animators;
   using Shaders;
   using BulletMovement = Owlboy.GameMovements.BulletMovements.BulletMovement;

   /// <summary>
   /// Second Guardian fight.
   /// </summary>
   public partial class Guardian2Movement : BaseEnemyMovement, IActivatable
   {
      #region Vars
      private readonly Point[] headShotPoints =
      {
         new Point(30, -15),
         new Point(52, -47),
         new Point(72, -28)
      };

      private Action[] idleActions = new[]
      {
         Action.ShootProjectiles,
         Action.BreatheFire,
         Action.Burrow
      };

      private readonly RoamingAction[] roamActions = new[]
      {
         RoamingAction.VerticalCut,
         RoamingAction.HorizontalCut,
         RoamingAction.WaveFromBelow,
         RoamingAction.WaveFromAbove,
         RoamingAction.None
      };

      /// <summary>
      /// Sprite path plus width and height for one debris look; the constructor gathers these into
      /// Rocks, and CreateRock picks one entry for each pooled rock.
      /// </summary>
      private readonly SpriteCreateInfo Rock1 = new SpriteCreateInfo("levels\\rocks\\_farbackmini\\rock1", 41, 46);

      private readonly SpriteCreateInfo Rock2 = new SpriteCreateInfo("levels\\rocks\\_farbackmini\\rock3", 45, 41);

      private readonly SpriteCreateInfo Rock5 = new SpriteCreateInfo("levels\\rocks\\_farbackrock\\rockback_3", 63, 57);

      private readonly SpriteCreateInfo Rock6 = new SpriteCreateInfo("levels\\rocks\\_farbackrock\\rockback_3f", 63, 57);

      private readonly SpriteCreateInfo Rock7 = new SpriteCreateInfo("levels\\rocks\\_farbackrock\\rockback_1", 56, 64);

      // Additional lava rocks
      private readonly SpriteCreateInfo Rock8 = new SpriteCreateInfo("levels\\dungeon2\\proprubble01", 13, 10);

      private readonly SpriteCreateInfo Rock9 = new SpriteCreateInfo("levels\\dungeon2\\proprubble02", 13, 10);

      private readonly SpriteCreateInfo Rock10 = new SpriteCreateInfo("levels\\dungeon2\\proprubble03", 13, 10);

      private readonly SpriteCreateInfo Rock11 = new SpriteCreateInfo("levels\\dungeon2\\proprubble04", 13, 10);
      #endregion

      public Guardian2Movement(
         Level level,
         TextureSprite self,
         TextureSpriteAnimator anims,
         string[] scriptArgs) : base(level.sprites, self)
      {
         // Nine debris looks; CreateRock draws one at random each time the rock pool builds a
         // sprite.
         Rocks = new[]
         {
            Rock1, Rock2, Rock5, Rock6, Rock7, Rock8, Rock9, Rock10, Rock11
         };

         roomRect = self.definedRectangles[0];
         fireListLeft = new List<Guardian2FireLeft>();
         fireListRight = new List<Guardian2FireRight>();
         fireListFloor = new List<Guardian2FireFloor>();
         smokeList = new List<Guardian2Smoke>();
         nextStageDelay = 120;

         // Gives the head a single 145x127 texture; UpdateOffscreen keeps its animators running
         // while it is off screen.
         self.SetNewTexture(145, 127, new[] { "levels\\dungeon2\\sprGuardianHead_145x127" });
         self.UpdateOffscreen = true;
         self.zOrder = 0;

         // pieces keeps only the neck parts that carry a Guardian2Piece animator, so it can be
         // shorter than neckParts.
         neckParts = GetNeckParts(level, self);
         pieces = neckParts
            .Select(s => s.TryGetAnimator<Guardian2Piece>())
            .Where(o => o.HasValue)
            .Select(o => o.Value)
            .ToArray();

         // The tumour overlay is a separate sprite on "spritelayer", created at the head's
         // position and drawn one zOrder above it.
         this.headOverlay = TextureSprite.CreateSprite(
            "Levels\\Dungeon2\\sprGuardian2HeadTumour_105x126",
            105,
            126,
            self.X,
            self.Y,
            "spritelayer",
            level);

         this.headOverlay.zOrder = self.zOrder + 1;

         // The pivot comes from the head's size, not from the overlay's own 105x126 frame, so the
         // overlay lines up with the head's centre shifted 4 pixels.
         this.headOverlay.origin = new Vector2(self.Width / 2 - 4, self.Height / 2f);

         // A solid white shader is loaded but switched off; CheckDamage and CheckFlashing switch
         // it on for white flashes, and Update copies its Active flag onto the head.
         this.headOverlay.TexRenderer.shader = new FullColorShader(
            _spriteHandler,
            "solidColor",
            Color.White);

         this.headOverlay.TexRenderer.shader.LoadEffect();
         this.headOverlay.TexRenderer.SetUseEffect(false);

         // X is set to 0 here; the overlay only tracks the head once Show attaches a FollowTarget
         // to it.
         this.headOverlay.X = 0;
         this.headOverlay.spriteID = "GuardianTumour";
         // Stores the overlay under the ID "GuardianTumour" so other level code can look it up.
         level.storedSprites[this.headOverlay.spriteID] = this.headOverlay;
         // The tumour animator owns the health and Exploded flag that CheckDamage reads, and backs
         // the Retracted property.
         this.tumour = new Guardian2Tumour(level, this.headOverlay, self, anims);
         this.headOverlay.AddAnimator(tumour);

         // animations stuff
         this.snakeAnims = new KeyframeAnimator(10, this.neckParts) { TweeningEnabled = true };
         // The last neck part is the anchor; it is moved to the head's spawn position, and its
         // coordinates seed origAnchorPoints further down.
         this.anchor = neckParts.Last();
         DefineKeyframes();

         this.anchor.X = self.X;
         this.anchor.Y = self.Y;

         // DefaultHead animations
         snakeAnims.setAnimationDetails(0, 18, 0, 0, 0.10f); // DefaultHead
         // Clip indices 0 to 9 match the order of the names loaded in DefineKeyframes, and the
         // State setter plays them by number (Idle plays 7, Burrow 1, Emerge 2, BreatheFire and
         // ShootProjectiles 3, Slam 5, Roar 0).
         snakeAnims.setAnimationDetails(1, 17, 0, 0, 0.10f); // Burrow
         snakeAnims.setAnimationDetails(2, 18, 0, 0, 0.10f); // Emerge
         snakeAnims.setAnimationDetails(3, 10, 0, 0, 0.10f); // Firebreath
         snakeAnims.setAnimationDetails(4, 9, 0, 0, 0.10f); // Emerge2
         snakeAnims.setAnimationDetails(5, 17, 0, 0, 0.10f); // Ouch
         snakeAnims.setAnimationDetails(6, 17, 0, 0, 0.10f); // Idle
         snakeAnims.setAnimationDetails(7, 10, -1, 0, 0.20f); // Turn
         snakeAnims.setAnimationDetails(8, 44, -1, 17, 0.25f); // FireballAttack
         snakeAnims.setAnimationDetails(9, 46, 0, 0, 0.12f); // Lifted

         // Attaching the keyframe animator to the head makes it update along with the head sprite.
         self.AddAnimator(snakeAnims);

         // Every neck part except the anchor; the light manager gets this list, so the anchor is
         // left out of lighting.
         var withoutAnchor = neckParts.Take(neckParts.Length - 1).ToList();

         this.waveMove = GetWaveMove(level, neckParts);

         this.lightManager = new Guardian2LightManager(level, withoutAnchor);
         self.AddAnimator(lightManager);

         // Fire-breath overlay: a 12-frame strip of 98x66 frames, pivoted at (47,42), hidden until
         // used and placed on "aboveLayer".
         this.firebreathOverlay = new TextureSprite(
            _spriteHandler,
            "levels\\dungeon2\\sprFireOverlay_98x66_strip12",
            98,
            66);

         firebreathOverlay.LoadTexture();
         firebreathOverlay.Visible = false;
         firebreathOverlay.origin = new Vector2(47, 42);

         // The beam spawner starts inactive with a yellow tint, is bounded by the still-unskipped
         // first rectangle, and shares the boss's light manager.
         firebreathOverlay.AddAnimator(new BeamSpawner(
            level,
            firebreathOverlay,
            135,
            225,
            self.definedRectangles[0],
            3)
         {
            active = false,
            Tint = Color.Yellow,
            LightManager = lightManager
         });

         firebreathOverlay.CreateAnimations(level, 1, false);
         firebreathOverlay.DefineAnimation(12, -1, 7, 0.12f, -1, string.Empty, null);
         firebreathOverlay.AddToLayer(level, "aboveLayer");

         this.chain = GetGuardianChain(this.neckParts, self);
         // The hero can carry the head through this pickup, which starts inactive with gravity off
         // and DontDrop set; PickedUpByHero and Gravity read from it.
         this.pickup = new PickUpItem(level, self, null, 0, 0)
         {
            MoveWithHero = false,
            CarryOffsetX = -20,
            CarryOffsetY = -10,
            DontDrop = true,
            active = false
         };
         this.pickup.Gravity.active = false;

         level.pickUpObjectList.Add(self.spriteID, self);

         self.AddAnimator(this.pickup);

         this.rockSpawner = new Guardian2CeilingDebris(level, self);
         self.AddAnimator(this.rockSpawner);

         // Two identical hole sprites, one for the entry and one for the exit, each with an open
         // strip and a close strip of 5 frames; they start hidden at (-1,-1).
         var guardianHole = new TextureSprite(
            _spriteHandler,
            73,
            162,
            new[] { "Levels\\Dungeon2\\sprGuardianHoleOpen_73x162_strip5", "Levels\\Dungeon2\\sprGuardianHoleClose_73x162_strip5" });

         guardianHole.SpriteRenderer.loadTexture();
         guardianHole.X = -1;
         guardianHole.Y = -1;
         guardianHole.Visible = false;

         guardianHole.setOriginMiddle();

         level.layerDictionary["aboveLayer"].AddSprite(guardianHole);

         var guardianExitHole = new TextureSprite(
            _spriteHandler,
            73,
            162,
            new[] { "Levels\\Dungeon2\\sprGuardianHoleOpen_73x162_strip5", "Levels\\Dungeon2\\sprGuardianHoleClose_73x162_strip5" });

         guardianExitHole.SpriteRenderer.loadTexture();
         guardianExitHole.X = -1;
         guardianExitHole.Y = -1;
         guardianExitHole.Visible = false;

         guardianExitHole.setOriginMiddle();

         level.layerDictionary["aboveLayer"].AddSprite(guardianExitHole);

         // Clip 0 (open) steps every 0.09 and clip 1 (close) every 0.06; the animator stays
         // inactive until something enables it.
         this.guardianHole = new TextureSpriteAnimator(level, guardianHole, 2);
         this.guardianHole.setAnimationDetails(0, 5, 0, 0, 0.09f, -1, string.Empty, 0, null);
         this.guardianHole.setAnimationDetails(1, 5, 0, 0, 0.06f, -1, string.Empty, 0, null);
         this.guardianHole.active = false;
         guardianHole.AddAnimator(this.guardianHole);

         this.guardianExitHole = new TextureSpriteAnimator(level, guardianExitHole, 2);
         this.guardianExitHole.setAnimationDetails(0, 5, 0, 0, 0.09f, -1, string.Empty, 0, null);
         this.guardianExitHole.setAnimationDetails(1, 5, 0, 0, 0.06f, -1, string.Empty, 0, null);
         this.guardianExitHole.active = false;
         guardianExitHole.AddAnimator(this.guardianExitHole);

         // MoveSpeed reads its value from this scripted movement.
         this.script = new ScriptedMovement(level, self, scriptArgs);

         // Registering in interactiveObjectList lets level code reach Activate and Deactivate
         // through IActivatable.
         level.interactiveObjectList.Add(this);
         self.UpdateOffscreen = true;

         active = true;
         // anims must be assigned before the State assignment below, because the State setter
         // calls this.anims.setAnimationSpeed.
         this.anims = anims;
         AlwaysPush = false;
         InvulnerableToPunch = true;

         // Runs the setter's None branch: the neck keyframe animator is stopped and all parts go
         // to alpha 0, so the neck stays hidden until another state is set.
         State = Action.None;
         // SecondStage turns true once health reaches 0 or less; CheckDamage sets it to exactly 0
         // when the tumour dies.
         health = 150;
         active = false;
         // camFactor is the blend used in Update between hero and head overlay; at 0.5 a hero at X
         // 100 and an overlay at X 300 put the camera point at X 200.
         camFactor = 0.5f;

         // This event is started later from the Emerge and Roar states while the head is blinking.
         LevelCreator.AddEvent(level, TumourExplodeEvent);
         // Drops the first rectangle after it has been read; from here on, Update's index 2 is the
         // fourth rectangle of the level data.
         self.definedRectangles = self.definedRectangles.Skip(1).ToList();
         // Index 0 keeps the anchor's spawn point and index 1 the same Y at a fixed X; the
         // OnLeftSide setter switches currentAnchor between them.
         this.origAnchorPoints = new Point[2];
         this.origAnchorPoints[0] = new Point(this.anchor.X, this.anchor.Y);
         this.origAnchorPoints[1] = new Point(43333, this.anchor.Y);
         this.currentAnchor = this.origAnchorPoints[0];
         // Invisible 32x32 sprite that Update moves each frame and Focus gives to the camera as
         // its target.
         this.sprCamPoint = TextureSprite.CreateSprite(level, "white", 32, 32, level.spriteLayer, true);
         this.sprCamPoint.Visible = false;

         // Colour swap applied to every pooled rock in CreateRock; the rubble sprites are not
         // recoloured.
         brownRockPalette = level.GetColorSwap(out var _, "brownrocktolava");

         #region Pools
         // Each pool holds 100 sprites; the factory gets the pool and passes it to the ReuseSprite
         // it builds.
         this.rockPool = new Pool<ReuseSprite>(100, CreateRock);
         this.rubblePool = new Pool<ReuseSprite>(100, CreateRubble);
         #endregion
      }

      public override void LoadAdditionalContent()
      {
         // Caches "aboveLayer" before the base class loads its own content.
         this.aboveLayer = this.level.layerDictionary["aboveLayer"];
         base.LoadAdditionalContent();
      }

      #region Pools stuff

      /// <summary>
      /// Builds one pooled rock: a random look, recoloured, centre origin, a 10x10 collision box
      /// centred on it, bouncing gravity with a pull of 0.6 and friction 0.02, then fading out
      /// after 120 steps.
      /// </summary>
      private ReuseSprite CreateRock(Pool<ReuseSprite> pool)
      {
         // Create debris prototype.
         var createInfo = Rocks.GetRandomItem();
         var rock = new ReuseSprite(this.level, pool, createInfo);

         rock.Recolor(this.brownRockPalette);
         rock.setOriginMiddle();
         rock.SetCollisionDefinition(-5, -5, 10, 10);
         var bounce = new ParticleMovement(this.level, rock, true, 0f, 0f, Utility.Randomize(0.5f), 0.12f)
         {
            bounceFromGround = true,
         };
         bounce.grav.active = true;
         bounce.grav.PullDelay = bounce.grav.MaxPull = 0.6f;
         bounce.grav.FloatingPointPrecision = true;
         bounce.grav.Bounce = true;
         bounce.grav.RecalculateDetectors(rock);
         bounce.frictionX = 0.02f;

         rock.AddAnimator(bounce);

         var fadeAndDestroy = new FadeOutAndDestroy(this.level, rock)
         {
            delaySteps = 120
         };

         rock.AddAnimator(fadeAndDestroy);

         return rock;
      }

      /// <summary>
      /// Same as CreateRock, with a fixed lava rock sprite, a lighter pull of 0.4, gravity force
      /// seeded from the particle's vspeed and a per-rock random spin.
      /// </summary>
      private ReuseSprite CreateRubble(Pool<ReuseSprite> pool)
      {
         // Create debris prototype.
         var rock = new ReuseSprite(this.level, pool, "Levels\\Dungeon2\\lavarock_23x21", 23, 21);

         rock.setOriginMiddle();
         rock.SetCollisionDefinition(-5, -5, 10, 10);
         var bounce = new ParticleMovement(this.level, rock, true, 0f, 0f, Utility.Randomize(0.5f), 0.12f)
         {
            bounceFromGround = true,
         };
         bounce.grav.active = true;
         bounce.grav.PullDelay = bounce.grav.MaxPull = 0.4f;
         // if bounce is present, then gravity takes
         // precedence over any particleMovement movement.
         bounce.grav.force = bounce.vspeed;
         bounce.grav.FloatingPointPrecision = true;
         bounce.grav.Bounce = true;
         bounce.grav.RecalculateDetectors(rock);
         bounce.rotateSpeed = -10.0f + Utility.Randomize(20.0f);
         bounce.frictionX = 0.02f;

         rock.AddAnimator(bounce);
         var fadeAndDestroy = new FadeOutAndDestroy(this.level, rock)
         {
            delaySteps = 120
         };

         rock.AddAnimator(fadeAndDestroy);

         return rock;
      }

      #endregion

      public double SnakeAnimSpeed => snakeAnims.DelaySeconds;

      #region Movement vars
      /// <summary>
      /// Gets the movement speed value.
      /// </summary>
      /// <value>
      /// The move speed.
      /// </value>
      public float MoveSpeed => script.MoveSpeed;

      /// <summary>
      /// Passes through to the tumour's Retracted flag; the boss keeps no copy of its own.
      /// </summary>
      private bool Retracted
      {
         get => tumour.Retracted;
         set => tumour.Retracted = value;
      }

      private bool PickedUpByHero => pickup.isPickedUp;

      private bool SecondStage => health <= 0;

      /// <summary>
      /// While blinking, true for 5 ticks of every 40 (ticks 80 to 84 on, 85 to 119 off); tick 0
      /// itself never counts.
      /// </summary>
      public bool BlinkingWhite => blinking && level.ticks % 40 < 5 && level.ticks != 0;

      #endregion Movement vars

      /// <summary>
      /// The getter returns the raw field, while the setter forces false in the second stage or
      /// while blinking. Update and BreatheFire read onLeftSide directly.
      /// </summary>
      private bool OnLeftSide
      {
         get => onLeftSide;
         set
         {
            // So once blinking starts or health hits 0, the head always uses the right-side anchor
            // and an unflipped keyframe animator.
            if (SecondStage || blinking)
            {
               value = false;
            }

            this.onLeftSide = value;
            snakeAnims.Flipped = value;

            if (this.onLeftSide)
            {
               // Left side uses the anchor at the fixed X, right side the spawn anchor.
               this.currentAnchor = this.origAnchorPoints[1];
            }
            else
            {
               this.currentAnchor = this.origAnchorPoints[0];
            }
         }
      }

      public int FlashingDelay
      {
         get => flashingDelay;
         set => flashingDelay = value;
      }

      /// <summary>
      /// bulletDamage sets this to 8; CheckFlashing tints the head with the reflect colour while it
      /// is above 0.
      /// </summary>
      public int ReflectFlash
      {
         get => reflectFlash;
         set => reflectFlash = value;
      }

      public Gravity Gravity => pickup.Gravity;

      public TextureSprite[] Parts => neckParts;

      public bool IsNotRoaringYet => this.State != Action.Roar;

      public bool IsRoaring => this.State == Action.Roar;

      #region Nested types
      /// <summary>
      /// None is -1, so Idle is 0 and the rest count up from there.
      /// </summary>
      public enum Action
      {
         None = -1,

         Idle,

         ReadyForEmerge,

         Emerge,

         Roar,

         Burrow,

         Roam,

         Pet,

         BreatheFire,

         ShootProjectiles,

         Slam
      }

      private enum RoamingAction
      {
         VerticalCut,

         HorizontalCut,

         WaveFromBelow,

         WaveFromAbove,

         None
      }
      #endregion

      public Guardian2Piece[] pieces { get; private set; }

      /// <summary>
      /// Every assignment reruns its branch, even when the value is unchanged. The value is stored
      /// first so helpers called inside already see the new state.
      /// </summary>
      public Action State
      {
         get => action;

         set
         {
            this.action = value;
            level.MainGameFrame.BackBufferColor = Color.Red;
            // Head clip 1 goes back to 0.12 on every change; only BreatheFire raises it
            // afterwards, to 0.22.
            this.anims.setAnimationSpeed(1, 0.12f);
            switch (value)
            {
               case Action.Idle:
                  ResetAnchorPoint();
                  ChangeCameraFocus(CameraFocus.Room);
                  animRepeatCounter = 0;
                  DeactivateAnim(anims);
                  // Idle plays clip 7, the Turn clip, and gives the timer 60.
                  snakeAnims.ShowAndPlayAnimation(7, true);
                  timer = 60;
                  break;

               // Only arms timers and the warning sound; during this state Update pins the camera
               // point to a fixed spot for the current side.
               case Action.ReadyForEmerge:
                  emergeDelay = 90;
                  roamWarningEffectDelay = 120;
                  AudioManager.PlaySound("EmergeWarning", "rockGate");
                  EmergeEffectTimer = 0;
                  break;

               case Action.Emerge:
                  // Stops the "rockGate" loop that ReadyForEmerge started.
                  AudioManager.stopSound("rockGate");
                  ResetAnchorPoint();
                  DeactivateAnim(anims);
                  ChangeCameraFocus(CameraFocus.Guardian);
                  lightManager.ActivateLights();
                  // Neck parts are flipped to match the side, and each real neck segment restarts
                  // its clip 0.
                  if (!OnLeftSide)
                  {
                     foreach (var neckPart in this.neckParts)
                     {
                        neckPart.flipped = SpriteEffects.None;
                        if (IsNeckPart(neckPart))
                        {
                           neckPart.Animator.PlayAnimation(0, true);
                        }
                     }
                  }
                  else
                  {
                     foreach (var neckPart in this.neckParts)
                     {
                        neckPart.flipped = SpriteEffects.FlipHorizontally;
                        if (IsNeckPart(neckPart))
                        {
                           neckPart.Animator.PlayAnimation(0, true);
                        }
                     }
                  }

                  // The tremor lasts 120 in the first stage and 60 once health is 0.
                  if (!SecondStage)
                  {
                     MakeTremor(120);
                  }
                  else
                  {
                     MakeTremor(60);
                  }

                  snakeAnims.ShowAndPlayAnimation(2, true);
                  if (blinking)
                  {
                     StartEvent(TumourExplodeEvent);
                  }

                  break;

               case Action.Roar:
                  ChangeCameraFocus(CameraFocus.Guardian);
                  level.cam.SetStirAmount(4);
                  ResetAnchorPoint();
                  snakeAnims.ShowAndPlayAnimation(0, true);
                  anims.setAnimation(0, true);
                  animRepeatCounter = 0;
                  anims.active = true;

                  // Light duration is set 40 steps after the roar starts.
                  Delay(40, () => lightManager.SetLightDuration(90));

                  timer = 60;
                  // Unlike Emerge, the explode event starts only when no other game event is
                  // queued.
                  if (blinking && level.gameEvents.isEmpty())
                  {
                     StartEvent(TumourExplodeEvent);
                  }

                  break;

               case Action.Burrow:
                  ChangeCameraFocus(CameraFocus.Room);
                  // camFactor 0.1 keeps the camera point close to the hero while the head burrows.
                  camFactor = 0.1f;
                  DeactivateFocusPoints();
                  timer = 0;
                  ResetAnchorPoint();
                  DeactivateAnim(anims);
                  snakeAnims.ShowAndPlayAnimation(1, true);
                  break;

               // Flips are cleared on both sides, and a fresh roam movement is created on every
               // entry. The keyframe animator is switched off so the chain moves the neck instead.
               case Action.Roam:
                  ChangeCameraFocus(CameraFocus.Room);
                  DeactivateAnim(anims);
                  // reset flip
                  foreach (var neckPart in this.neckParts)
                  {
                     neckPart.flipped = SpriteEffects.None;
                     if (IsNeckPart(neckPart))
                     {
                        neckPart.Animator.PlayAnimation(0, force: true);
                     }
                  }

                  roam = CreateRoamMovement(level, self);

                  RandomizeRoamActions();
                  RoamStep = RandomRoamingAction();
                  snakeAnims.active = false;
                  snakeAnims.SetPartsAlpha(1f);
                  chain.active = true;
                  timer = 0;
                  // Roaming runs at 1.5x speed in the second stage and 1.2x before it.
                  if (SecondStage)
                  {
                     roam.SpeedMultiplier = 1.5f;
                  }
                  else
                  {
                     roam.SpeedMultiplier = 1.2f;
                  }

                  break;

               case Action.BreatheFire:
                  // Fire area and smoke timings are fixed world values for this room.
                  fireRect = new Rectangle(42924, 1100, 3000, 128);
                  fireRectY = 1100;
                  smokeDelay = 180;
                  camFactor = 0.75f;
                  ChangeCameraFocus(CameraFocus.Room);
                  ResetAnchorPoint();
                  fireBreathState = FireBreathState.None;
                  firebreathOverlay.Alpha = 0f;
                  timer = 0;
                  headTurnedCounter = 0;
                  snakeAnims.ShowAndPlayAnimation(3, true);
                  anims.active = true;
                  animRepeatCounter = 1;
                  // Fire starts pointing opposite the head (its angle plus 180 degrees) and turns
                  // 0.01 radians at a time toward 30 degrees on the left side or 150 on the right.
                  firebreathAngle = self.angle + Geometry.Rad(180);
                  targetAngle = Rad.FromDeg(this.onLeftSide ? 30 : 150);
                  fireBreatheTurnRate = new Rad(0.01f);
                  this.anims.setAnimationSpeed(1, 0.22f);
                  break;

               // Uses the same neck clip 3 as BreatheFire but turns the head animator off, with
               // three repeats and 240-step floor fire and smoke delays.
               case Action.ShootProjectiles:
                  camFactor = 0.75f;
                  ChangeCameraFocus(CameraFocus.Room);
                  timer = 0;
                  ResetAnchorPoint();
                  snakeAnims.ShowAndPlayAnimation(3, true);
                  DeactivateAnim(anims);
                  animRepeatCounter = 3;
                  floorFireDelay = 240;
                  smokeDelay = 240;
                  break;

               case Action.Slam:
                  ChangeCameraFocus(CameraFocus.Guardian);
                  // The hero is made invincible for the slam; the timer starts at 200.
                  level.heroMove.invincible = true;
                  timer = 200;
                  ResetAnchorPoint();
                  snakeAnims.ShowAndPlayAnimation(5, true);
                  DeactivateAnim(anims);

                  snakeAnims.SetPartsAlpha(1f);
                  break;

               case Action.None:
                  snakeAnims.active = false;
                  snakeAnims.SetPartsAlpha(0f);
                  break;
            }
         }
      }

      private void DeactivateFocusPoints()
      {
      }

      #region Overriden or inherited AI routines

      /// <summary>
      /// Order matters: CheckDamage sets shader flags before CheckFlashing, which runs later and
      /// decides the head's final flag for the frame.
      /// </summary>
      public override void Update(Sprite parent)
      {
         base.Update(parent);

         #region emerge effect
         // EmergeEffect fires once, on the tick the countdown goes from 1 to 0; a timer already at
         // 0 does nothing.
         if (emergeEffectTimer > 0)
         {
            emergeEffectTimer--;

            if (emergeEffectTimer <= 0)
               EmergeEffect();
         }
         #endregion

         #region head Effect
         CheckDamage();
         MakeBadDecisions();
         CheckHeadFlameEffect();
         #endregion

         CheckCurrentAnimation();
         CheckAnimationFinished();
         CheckCollisions();
         CheckFlashing();

         #region Timer
         UpdateTimer();
         #endregion

         UpdateHeadKnockback();

         #region Camera Focus
         // Outside ReadyForEmerge, the camera point sits between hero and overlay by camFactor;
         // during it, the point is placed at a fixed side-dependent position.
         if (State != Action.ReadyForEmerge)
         {
            var target = Tween.ByFunction(level.hero.Pos, this.headOverlay.Pos, camFactor, Tween.LinearTween);
            this.sprCamPoint.SetPosition(target);
         }
         else
         {
            if (onLeftSide)
            {
               this.sprCamPoint.SetPosition(43027, 1119);
            }
            else
            {
               // right side
               this.sprCamPoint.SetPosition(43583, 1119);
            }
         }

         // This local shadows the roomRect field; after the Skip in the constructor, index 2 is
         // the fourth rectangle, and the clamp keeps the camera point inside it.
         var roomRect = self.definedRectangles[2];

         this.sprCamPoint.X = Utility.Clamp(this.sprCamPoint.X, roomRect.Left, roomRect.Right);
         this.sprCamPoint.Y = Utility.Clamp(this.sprCamPoint.Y, roomRect.Top, roomRect.Bottom);
         #endregion

         // The head's UseEffect follows whether the overlay's white shader is active.
         self.UseEffect = this.headOverlay.TexRenderer.shader.Active;
         this.UseDebugTools();
      }

      public void Focus()
      {
         // Only sets the target; Update keeps moving sprCamPoint, so the camera follows it from
         // then on.
         level.cam.setTarget(this.sprCamPoint);
      }

      public void Activate(Option<string> argument) { }

      public void Deactivate(Option<string> argument)
      {
         // Deactivate plays head clip 2; Activate does nothing.
         anims.PlayAnimation(2);
      }

      private void CheckFlashing()
      {
         // Shaders stuff
         if (FlashingDelay > 0 || BlinkingWhite)
         {
            this.headOverlay.TexRenderer.SetUseEffect(true);
            self.TexRenderer.SetUseEffect(true);
         }
         else
         {
            // When not flashing, the head shows the reflect tint while reflectFlash is above 0 and
            // plain white otherwise. The overlay's shader is left to CheckDamage.
            self.Tint = reflectFlash > 0 ? DefinedColors.ReflectColor : Color.White;
            self.TexRenderer.SetUseEffect(false);
         }
      }

      /// <summary>
      /// Checks health status and sets flashes, shaders.
      /// </summary>
      private void CheckDamage()
      {
         // Triggers when tumour health is 0 or less (but not int.MinValue) and the tumour has not
         // exploded. The health != 0 test means health is forced to 0 and blinking starts only
         // once.
         if (this.tumour.health <= 0 && this.tumour.health != int.MinValue && !this.tumour.Exploded && health != 0)
         {
            health = 0;
            blinking = true;
         }

         // While blinking, head and overlay flash with BlinkingWhite, and neck parts never use the
         // shader.
         if (blinking && !tumour.Exploded)
         {
            if (BlinkingWhite)
            {
               this.headOverlay.TexRenderer.SetUseEffect(true);
               self.TexRenderer.SetUseEffect(true);
               foreach (var neckPart in this.neckParts)
               {
                  neckPart.TexRenderer.SetUseEffect(false);
               }
            }
            else
            {
               this.headOverlay.TexRenderer.SetUseEffect(false);
               self.TexRenderer.SetUseEffect(false);
               foreach (var neckPart in this.neckParts)
               {
                  neckPart.TexRenderer.SetUseEffect(false);
               }
            }
         }
         else
         {
            if (flashingDelay > 0)
            {
               // nothing, handled in another place
            }
            else
            {
               this.headOverlay.TexRenderer.SetUseEffect(false);
               foreach (var neckPart in this.neckParts)
               {
                  neckPart.TexRenderer.SetUseEffect(false);
               }
            }
         }
      }

      /// <summary>
      /// Updates the head knockback.
      /// </summary>
      private void UpdateHeadKnockback()
      {
         // Knockback
         if (this.headKnockback < this.targetHeadKnockback)
         {
            this.headKnockback += 0.2f;

            if (this.headKnockback >= this.targetHeadKnockback)
            {
               this.headKnockback = this.targetHeadKnockback;
               this.targetHeadKnockback = 0;
            }
         }
         else if (this.headKnockback >= this.targetHeadKnockback)
         {
            this.headKnockback -= 0.01f;

            if (this.headKnockback < 0)
            {
               this.headKnockback = 0;
            }
         }

         // During a horizontal cut with time left, the angle is set outright to pi minus the
         // knockback, and the side logic is skipped.
         if (State == Action.Roam && RoamStep == RoamingAction.HorizontalCut && timer > 0)
         {
            self.angle = MathHelper.Pi - headKnockback;

            return;
         }

         // Otherwise knockback is added to the angle every call. On the left it is subtracted,
         // unless a positive angle would drop below 0; the right side mirrors this.
         if (OnLeftSide)
         {
            if (self.angle <= 0 || self.angle - this.headKnockback >= 0)
            {
               self.angle -= this.headKnockback;
            }
         }
         else
         {
            if (self.angle >= 0 || self.angle + this.headKnockback <= 0)
            {
               self.angle += this.headKnockback;
            }
         }
      }

      public void Show()
      {
         tumour.active = true;
         active = true;
         self.Alpha = 1;
         tumour.self.Alpha = 1;
         level.AddToNpcList(self);
         // The overlay starts following the head only from here; it is added as a new animator on
         // each call.
         headOverlay.AddAnimator(new FollowTarget(level, this.headOverlay, self, 0, 0, 1));
      }

      public bool IsYAbove(int y)
      {
         // True when the head's Y is greater than y, for example head Y 1200 against y 1100.
         return this.self.Y > y;
      }

      /// <summary>
      /// Gives the ten snake clips their neck poses, one file per clip under
      /// Data/Keyframes/Guardian2, in the format KeyframeAnimator.CreateFromFiles reads; a clip
      /// without a file keeps no poses and leaves the neck where it is.
      /// </summary>
      private void DefineKeyframes()
      {
         // Loads ten clips sized to the neck part count and appends their keyframes to the clip
         // with the same index. This must run after snakeAnims exists, and a second call would add
         // the keyframes again.
         var loaded = KeyframeAnimator.CreateFromFiles(neckParts.Length, "Guardian2\\", new[]
         {
            "DefaultHead", "Burrow", "Emerge", "Firebreath", "Emerge2",
            "Ouch", "Idle", "Turn", "FireballAttack", "Lifted"
         });
         for (int i = 0; i < loaded.Animations.Length; i++)
         {
            snakeAnims.GetAnimation(i).Keyframes.AddRange(loaded.Animations[i].Keyframes);
         }
      }

      private void TurnToSide(bool up)
      {
         // Going up uses head clip 5 and neck clip 1 is skipped in favour of clip 2; going down
         // uses head clip 4 and neck clip 1.
         var headIndex = up ? 5 : 4;
         var neckIndex = up ? 2 : 1;
         // An upward turn is ignored while the head is on clips 0 to 3. Otherwise head and neck
         // are always flipped horizontally, whichever side the boss is on.
         if (up && this.anims.CurrentAnimation.Is(0, 1, 2, 3))
         {
            return;
         }
         else
         {
            self.flipped = SpriteEffects.FlipHorizontally;
            anims.PlayAnimation(headIndex);
            foreach (var neckPart in this.neckParts)
            {
               neckPart.flipped = SpriteEffects.FlipHorizontally;
               if (IsNeckPart(neckPart))
               {
                  neckPart.Animator.PlayAnimation(neckIndex);
               }
            }
         }
      }

      /// <summary>
      /// How the boss handles receiving damage from some projectile.
      /// </summary>
      /// <param name="bullet">The bullet movement.</param>
      /// <param name="parent">The parent bullet.</param>
      public override void bulletDamage(BulletMovement bullet, Sprite parent, int damage, bool isProjectile, LightweightBullet newBullet = null)
      {
         // Every hit is marked as reflected and starts an 8-step reflect flash before the base
         // handling sees it.
         bulletCollision = BulletCollisionType.Reflect;
         ReflectFlash = 8;

         base.bulletDamage(bullet, parent, damage, isProjectile, newBullet);
      }

      public void Emerge()
      {
         // Goes through the State setter, so all of the Emerge branch runs.
         State = Action.Emerge;
      }

      public void SetTimer(int time)
      {
         // Overwrites the shared countdown directly, replacing whatever value the current state
         // set.
         timer = time;
      }
      #endregion
   }
}
