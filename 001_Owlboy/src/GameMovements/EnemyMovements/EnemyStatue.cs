/*
 * Drives a sword-wielding statue enemy that walks toward the hero, fires eye lasers at a flying
 * hero, runs a chain of blade slashes, blocks or is knocked back by the hero's attacks, and counts
 * as dead once its separate head sprite is knocked off. The constructor builds the body's animator
 * and gravity and two companion sprites: a head moved by StatueHeadMovement and a blade registered
 * as a hazard. Update runs once per frame as a priority chain: the emerging animation, waiting to
 * be piloted, exploding and being launched each take the frame alone, and otherwise the AI runs.
 * Attacks are small state machines over counters such as bladeTimer, shootTimer, bladeStep,
 * currentSlash and bladeRatio, each advanced one step per frame. Horizontal movement from walking
 * and from slash dashes shares one sub-pixel accumulator, and hits from bulletDamage and
 * HitWithBlade feed a shared counter that can start a battle event tied to an airlock.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Owlboy.GameMovements.BulletMovements;
using Owlboy.GameMovements.Movements;
using Owlboy.GameMovements.ParticleMovements;
using Owlboy.GameMovements.PlayerMovements;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;
using Owlboy.ScreenManagement.SpriteClasses;
using Owlboy.Shaders;
using GamedevUtility;
using Color = Microsoft.Xna.Framework.Color;
using Rectangle = Microsoft.Xna.Framework.Rectangle;
using BulletMovement = Owlboy.GameMovements.BulletMovements.BulletMovement;

namespace Owlboy.GameMovements.EnemyMovements {
    /// <summary>
    /// Works on the sprite passed in as self; the head and blade are separate sprites whose
    /// position and visibility this class rewrites every frame.
    /// </summary>
    public class EnemyStatue : BaseEnemyMovement, IAnimationController {
        /// <summary>
        /// The head sprite is placed 102 px above the body's Y every frame until it is dislodged.
        /// </summary>
        protected const int HeadOffsetY = -102;
        /// <summary>
        /// Besides the turn lock, the same 20 is reused as the laser wind-up, the pause after a
        /// slash, an explosion Y offset and a 20-degree angle, so changing it changes all of them.
        /// </summary>
        protected const int TurnDelay = 20;

        /// <summary>
        /// Static, so every statue shares it; this class only ever sets it to true, in
        /// MakeAllStatuesControllable, and reads it when a spinning hazard blade kills a statue.
        /// </summary>
        static public bool StatuesControllableAfterDeath;

        /// <summary>
        /// Set only by the four-argument constructor; an inactive statue never ticks its script or
        /// chases, and only primes a swing when the hero is within 150 px.
        /// </summary>
        protected readonly bool inactive;
        /// <summary>
        /// True while knocked back; it pauses the AI and makes the next hero hit start another
        /// knockback instead of being blocked.
        /// </summary>
        protected bool disabled;

        protected float xSpeed;
        protected bool goingLeft;

        protected int turnTimer;

        /// <summary>
        /// Sub-pixel remainder shared by walking and momentum; only its integer part is ever added
        /// to X, the fraction carries to the next frame.
        /// </summary>
        float cumulativeMovement;

        bool canBePiloted;

        /// <summary>
        /// Spotting radius: a hero farther away is not chased, and a flying hero more than this far
        /// below the statue is not shot at.
        /// </summary>
        protected int spotHeroDistanceX = 200;
        /// <summary>
        /// Negative because screen Y grows downward: a flying hero more than 300 px above the
        /// statue is not shot at. BattleMode widens both bounds to 500.
        /// </summary>
        protected int spotHeroDistanceY = -300;

        /// <summary>
        /// Float position used only while launched, so 5-px steps along an arbitrary angle keep
        /// their fractions; null otherwise.
        /// </summary>
        Vector2? pos;

        protected bool battleMode;

        protected bool triggeredEvent;
        protected string deathEvent;

        /// <summary>
        /// Number of counted hits (bulletDamage or HitWithBlade calls) before the battle's second
        /// stage starts.
        /// </summary>
        const int HealthBeforeAirlockChange = 3;

        int healthBeforeAirlockChange;
        /// <summary>
        /// Frames after the second-stage event before an airlock that is open gets closed.
        /// </summary>
        const int TimeBeforeAirlockOpens = 260;
        int timeBeforeAirlockOpens;
        string battleSecondStageEvent;

        /// <summary>
        /// Frames left with the solid white shader switched on; see CheckFlashing.
        /// </summary>
        int flashingDelay;

        /// <summary>
        /// Knockback frames left; the step at 30 chooses the knockback animation.
        /// </summary>
        protected int knockbackDelay;
        protected bool knockBackLeft;
        /// <summary>
        /// Frames left of the block animation 16 after a blocked hero hit.
        /// </summary>
        int blockTimer;

        /// <summary>
        /// Frames of the charged pose (slash 0, step 1) during which a hero hit knocks the statue
        /// back instead of being blocked.
        /// </summary>
        int attackableTimer;
        float baseAngle;
        /// <summary>
        /// Frames left of the reflect tint after a hero hit lands during a swing.
        /// </summary>
        int reflectTimer;

        /// <summary>
        /// Head sprite; once headMove reports it dislodged, IsDead is true and Damageable false.
        /// </summary>
        protected readonly TextureSprite head;
        protected readonly StatueHeadMovement headMove;

        protected readonly ScriptedMovement script;
        /// <summary>
        /// Hazard sprite hidden at the start of every AI frame and shown again only by the swing,
        /// the locked pose and the cutscene swing.
        /// </summary>
        protected TextureSprite blade;
        protected TextureSpriteAnimator anims;
        protected Gravity gravity;

        /// <summary>
        /// currentSlash picks one of three slashes (0, 1, 2), bladeStep the phase inside slash 0,
        /// and bladeRatio the 0..1 progress the tweens turn into an angle.
        /// </summary>
        int bladeStep;
        int currentSlash;
        float bladeRatio;

        /// <summary>
        /// Signed horizontal speed from slash dashes; positive moves right.
        /// </summary>
        protected float momentum;

        /// <summary>
        /// Countdown of 10 frames between deciding to swing and the swing starting, during which
        /// the statue faces the hero.
        /// </summary>
        int bladeTimer;
        protected bool attackingWithBlade;

        /// <summary>
        /// Pause frames held at the end of a slash before the next slash starts or the attack ends.
        /// </summary>
        int bladeDelay;
        /// <summary>
        /// Whether a finished slash chains into the next one.
        /// </summary>
        protected bool swingAgain;

        /// <summary>
        /// Countdown of TurnDelay frames before the lasers start; shooting is true while the laser
        /// animation plays.
        /// </summary>
        protected int shootTimer;
        protected bool shooting;

        /// <summary>
        /// Keeps the laser to one bullet per shot, since the firing frame lasts several updates.
        /// </summary>
        protected bool shotBullet;

        /// <summary>
        /// explodeTimer counts frames of the explosion sequence; a burst happens whenever it is a
        /// multiple of explodeFrequency.
        /// </summary>
        int explodeTimer;
        int explodeFrequency;

        /// <summary>
        /// Frames after an attack ends before a new swing may be primed.
        /// </summary>
        int bladeCooldown;

        /// <summary>
        /// Extra movement run before the AI each frame and dropped once it reports Done; only the
        /// FromNowhere jump-out sets it here.
        /// </summary>
        State currentMovement;

        /// <summary>
        /// Builds the full enemy: an animator with 19 animations, gravity, obstacle collision, and
        /// the head and blade sprites, which are added to the level and stay invisible until used.
        /// </summary>
        public EnemyStatue(Level level, TextureSprite self, string[] args) : base(level, self) {
            self.SetNewTexture(129, 120, "Levels\\Enemies\\spr_StatueIdle_129x120", "Levels\\Enemies\\sprStatue_part2");

            // A sprite whose ID already contains Pilotable gets only its texture, so gravity,
            // anims, head, headMove and blade stay unset; IsDead is true for such an object
            // because headMove is null.
            if (self.spriteID.Contains("Pilotable")) {
                return;
            }

            // This solid white shader is what CheckFlashing switches on to make the body flash; it
            // starts off.
            self.SpriteRenderer.shader = new FullColorShader(_spriteHandler, "solidColor", Color.White);
            self.SpriteRenderer.SetUseEffect(false);

            gravity = MovementCreator.CreateGravityMovement(self, level);

            // Indices this class plays: 0 after each action, 1 while chasing, 2 for swings (11
            // when piloted), 3 to 7 as hit reactions, 8 as the final pose after losing the head, 9
            // and 15 for lasers, 12 for emerging and 16 while blocking.
            anims = new TextureSpriteAnimator(level, self, 19);
            anims.setAnimationDetails(0, 1, -1, 0, 0.12f, -1, "", 0, null);
            anims.setAnimationDetails(1, 8, -1, 0, 0.08f, -1, "", 0, null);
            anims.setAnimationDetails(2, 11, 0, 0, 0.12f, -1, "", 0, null);
            anims.setAnimationDetails(3, 12, 0, 0, 0.09f, -1, "", 0, null);
            anims.setAnimationDetails(4, 8, 0, 0, 0.09f, -1, "", 0, null);
            anims.setAnimationDetails(5, 6, 0, 0, 0.09f, -1, "", 0, null);
            anims.setAnimationDetails(6, 5, 0, 0, 0.09f, -1, "", 0, null);
            anims.setAnimationDetails(7, 3, 0, 0, 0.09f, -1, "", 0, null);
            anims.setAnimationDetails(8, 1, 0, 0, 0.00f, -1, "", 0, null);
            anims.setAnimationDetails(9, 11, 0, 0, 0.09f, -1, "", 0, null);
            anims.setAnimationDetails(10, 7, -1, 0, 0.08f, -1, "", 0, null);
            anims.setAnimationDetails(11, 11, 0, 0, 0.12f, -1, "", 0, null);
            anims.setAnimationDetails(12, 7, 0, 0, 0.13f, -1, "", 0, null);
            anims.setAnimationDetails(13, 5, 0, 0, 0.09f, -1, "", 0, null);
            anims.setAnimationDetails(14, 3, 0, 0, 0.09f, -1, "", 0, null);
            anims.setAnimationDetails(15, 11, 0, 0, 0.06f, -1, "", 0, null);
            anims.setAnimationDetails(16, 3, -1, 2, 0.09f, -1, "", 0, null);
            anims.setAnimationDetails(17, 12, 0, 0, 0.09f, 18, "", 0, null);
            anims.setAnimationDetails(18, 7, 0, 0, 0.09f, -1, "", 0, null);
            anims.active = true;
            self.AddAnimator(anims);

            // FromNowhere as first argument: the statue waits on animation 12 with the animator
            // paused until the hero comes near, a JumpOutMovement runs alongside, and the flag is
            // stripped so the remaining arguments can still form a script.
            if (args != null && args.Length > 0 && args[0] == "FromNowhere") {
                anims.setAnimation(12);
                anims.active = false;

                args = args.Skip(1).ToArray();

                currentMovement = new JumpOutMovement(level, self, anims, gravity);
            }

            // Remaining arguments, unless empty or the literal false, become a ScriptedMovement
            // that is ticked only while the hero is out of spotting range.
            if (args != null && args.Length > 0 && !string.IsNullOrEmpty(args[0]) && args[0] != "false") {
                script = new ScriptedMovement(level.sprites, self, gravity, args, this, true);
            }

            self.AddAnimator(gravity);
            // The 30x55 box sits above the origin and is also registered as the statue's obstacle
            // shape under its own sprite ID.
            self.collisionDefinition = new Rectangle(-15, -90, 30, 55);
            gravity.SetDetectors(self.collisionDefinition);
            self.SetOriginX(53);

            self.SendToFront = true;

            self.ObstacleCollisionList = new[] { self.collisionDefinition };
            self.ObstacleEnabled = true;
            level.obstacleList.Add(self.spriteID, self);

            head = new TextureSprite(_spriteHandler, "Levels\\Enemies\\sprStatueHead_33x32", 33, 32);
            head.SpriteRenderer.loadTexture();
            // Companion IDs are derived from the body's ID as ID+Head and ID+Blade.
            head.spriteID = self.spriteID + "Head";
            head.setOriginMiddle();
            head.collisionDefinition = new Rectangle(-15, -30, 30, 30);
            head.Y = self.Y + HeadOffsetY;
            head.X = self.X;
            head.Alpha = 0;
            level.spriteLayer.AddSprite(head);

            headMove = new StatueHeadMovement(level, head, anims);
            head.AddAnimator(headMove);

            blade = new TextureSprite(_spriteHandler, "Levels\\Enemies\\sprStatueBlade_71x38", 71, 38);
            blade.SpriteRenderer.loadTexture();
            blade.spriteID = self.spriteID + "Blade";
            blade.origin = new Vector2(self.Width, self.Height / 2f);
            blade.setOriginMiddle();
            blade.Alpha = 0;
            blade.AddAnimator(new Blade(level, blade, this));
            blade.zOrder = -100;
            level.spriteLayer.AddSprite(blade);
            // The blade is added to the hazard list under its own ID.
            level.hazardList.Add(blade.spriteID, blade);

            // Base walking speed; CheckStepMovement replaces it while chasing.
            xSpeed = 0.5f;
            healthBeforeAirlockChange = HealthBeforeAirlockChange;
            swingAgain = true;
        }

        /// <summary>
        /// Runs the full constructor, then marks the statue inactive and drops any script it built,
        /// so here the arguments only matter for FromNowhere.
        /// </summary>
        public EnemyStatue(Level level, TextureSprite self, string[] scriptArgs, bool inactive) : this(level, self, scriptArgs) {
            this.inactive = inactive;
            script = null;
        }

        /// <summary>
        /// Turning battle mode on widens spotting to 500 px, raises the base speed, deactivates the
        /// statue until Activate is called, and looks up the NPC named BattleAirlock for the
        /// hit-count event; turning it off only clears the flag.
        /// </summary>
        public bool BattleMode {
            get { return battleMode; }
            set {
                battleMode = value;

                if (value) {
                    spotHeroDistanceX = 500;
                    spotHeroDistanceY = -500;
                    xSpeed = 2;
                    active = false;
                    BattleAirlock = Option.GetMaybe(level.npcList, "BattleAirlock")
                            .Map(spr => spr.GetAnimator<DoorAirlock>())
                            .Value;
                }
            }
        }

        /// <summary>
        /// Virtual so subclasses can change when a statue may be killed; here only while the head
        /// is attached.
        /// </summary>
        public virtual bool Damageable {
            get { return !IsDead(); }
        }

        public DoorAirlock BattleAirlock { get; private set; }

        /// <summary>
        /// Setting either event name also registers it with the sprite handler as a custom event.
        /// </summary>
        public string BattleStageTwoEvent {
            get => battleSecondStageEvent;
            set {
                battleSecondStageEvent = value;
                _spriteHandler.AddCustomEvent(battleSecondStageEvent);
            }
        }

        public string DeathEvent {
            get => deathEvent;
            set {
                deathEvent = value;
                _spriteHandler.AddCustomEvent(deathEvent);
            }
        }

        /// <summary>
        /// When set, lasers aim at this point instead of the centre of the hero's collision box.
        /// </summary>
        public Point? LaserTarget { get; set; }

        /// <summary>
        /// When set, the blade still hits other enemies but never the hero.
        /// </summary>
        public bool DontDamageHero { get; set; }

        public bool SwingBladeForCutscene { get; set; }

        /// <summary>
        /// While true the AI is skipped, CheckBladeLocked holds the blade out in a shaking pose,
        /// and momentum is zeroed.
        /// </summary>
        public bool BladeLocked { get; set; }

        public bool ExplodeSequenceStarted { get; set; }

        /// <summary>
        /// When set, the statue flies along this angle in radians until it hits something; see
        /// CheckLaunched.
        /// </summary>
        public float? LaunchedAngle { get; set; }

        /// <summary>
        /// True only when no statue is piloted; false makes the charged pose of slash 0 end at
        /// once.
        /// </summary>
        public virtual bool ChargeSwing => level.heroMove.PilotedStatue == null;

        /// <summary>
        /// Runs once per frame. The early returns for emerging, pilotable, exploding and launched
        /// states also skip momentum, the reflect tint and the blade cooldown for that frame; an
        /// inactive statue can still play a cutscene swing.
        /// </summary>
        public override void Update(Sprite parent) {
            if (active && level.CheckEnemyEnabled(parent)) {
                CheckFlashing();

                if (currentMovement != null) {
                    currentMovement.Update(parent);
                    if (currentMovement.Done) {
                        currentMovement = null;
                    }
                }

                // CheckKnockback advances any knockback and reports whether movement must be
                // ignored; outside knockback and hit animations the body is an obstacle again.
                if (!CheckKnockback()) {
                    self.ObstacleEnabled = true;
                }

                // Emerging: with the animator paused on 12, nothing else runs until the hero is
                // within 100 px horizontally; once 12 finishes the statue goes idle and joins the
                // normal AI on the next frame.
                if (anims.CurrentAnimation == 12) {
                    if (!anims.active && Geometry.Distance(self.X, level.hero.X) < 100) {
                        anims.PlayAnimation(12);
                    }
                    if (anims.AnimationFinished) {
                        anims.PlayAnimation(0);
                    }
                    return;
                }

                if (canBePiloted) {
                    CheckPilotEntering();
                    CheckAnimationFinished();
                    return;
                }

                if (ExplodeSequenceStarted) {
                    Explode();
                    return;
                }

                if (LaunchedAngle.HasValue) {
                    CheckLaunched();
                    return;
                }

                // A blocked hit keeps animation 16 playing for blockTimer frames, overriding
                // whatever the AI chose.
                if (blockTimer > 0) {
                    anims.PlayAnimation(16);
                    blockTimer--;
                }

                // Hidden every frame so an interrupted swing never leaves the blade visible; the
                // code that swings or locks it shows it again.
                blade.Alpha = 0;

                if (!BladeLocked) {
                    int anim = anims.CurrentAnimation;
                    // Animations 3 to 7 are hit reactions; the AI pauses while they play.
                    var ignoreHead = anim == 3 || anim == 4 || anim == 5 || anim == 6 || anim == 7;

                    if (!disabled && !headMove.Dislodged && !ignoreHead ) {
                        // Nothing pending or running, so the next action is picked from the hero's
                        // position.
                        if (!attackingWithBlade && bladeTimer == 0 && !shooting && shootTimer == 0) {
                            var hero = level.hero;
                            var heroDist = (int)Geometry.PointDistance(self.X, self.Y, hero.X, hero.Y);
                            var distX = Math.Abs(self.X - hero.X);
                            var distY = (hero.Y - self.Y);

                            // Laser trigger: the hero must be flying, within spotHeroDistanceX
                            // horizontally, and between spotHeroDistanceY above and
                            // spotHeroDistanceX below; with defaults that is 300 px above to 200
                            // px below.
                            if (level.heroMove.m_isFlying && distX < spotHeroDistanceX && distY > spotHeroDistanceY && distY < spotHeroDistanceX) {
                                shootTimer = TurnDelay;
                                anims.PlayAnimation(0, false);
                            }

                            // Pushes the body up one pixel at a time until it no longer overlaps
                            // the floor.
                            while (level.col.CheckBottom(self, gravity)) {
                                self.Y--;
                            }

                            // Distance tiers with defaults: beyond 200 px the script ticks or the
                            // statue idles, from 91 to 200 px it chases, and at 90 px or less it
                            // primes a swing if the cooldown allows. An inactive statue skips the
                            // first two tiers and primes a swing anywhere within 150 px.
                            if (heroDist > spotHeroDistanceX && !inactive) {
                                if (script != null) {
                                    script.Tick();
                                } else {
                                    anims.PlayAnimation(0, false);
                                }
                            } else if (heroDist > 90 && !inactive) {
                                ChaseOtus();
                            } else if (heroDist <= 150) {
                                if (bladeCooldown == 0) {
                                    // Ten frames of facing the hero, then the swing starts; see
                                    // the bladeTimer branch below.
                                    bladeTimer = 10;
                                }

                                anims.PlayAnimation(0, false);
                            }
                        } else if (attackingWithBlade) {
                            SwingBlade();
                        } else if (shooting) {
                            ShootLasersFromEyes();
                        } else if (bladeTimer != 0) {
                            bladeTimer--;
                            if (bladeTimer == 0) {
                                ResetBlade();
                                attackingWithBlade = true;
                            }

                            var hero = level.hero;
                            self.flipped = hero.X > self.X ? SpriteEffects.None : SpriteEffects.FlipHorizontally;
                        } else if (shootTimer != 0) {
                            // Laser wind-up of TurnDelay frames, facing the hero throughout.
                            shootTimer--;
                            if (shootTimer == 0) {
                                shooting = true;
                            }

                            var hero = level.hero;
                            self.flipped = hero.X > self.X ? SpriteEffects.None : SpriteEffects.FlipHorizontally;
                        }

                        // Counts down the turn lock that ChaseOtus sets.
                        if (turnTimer > 0) {
                            turnTimer--;
                        }
                    } else if (!headMove.Dislodged) {
                        if (!CheckKnockback()) {
                            anims.PlayAnimation(0, false);
                        }
                    } else {
                        if (!string.IsNullOrEmpty(DeathEvent) && level.gameEvents.isEmpty() && !triggeredEvent) {
                            triggeredEvent = true;
                            StartEvent(DeathEvent);
                        }
                        if (!CheckKnockback()) {
                            anims.setAnimation(8, false, 0);
                            anims.active = false;
                            anims.CurrentFrame = 0;
                            self.ObstacleEnabled = true;
                        }
                    }

                    // Hazard blades only kill statues outside battle mode.
                    if (!BattleMode) {
                        CheckIntersectedWithSpinningBlade();
                    }

                    // The head follows the body until it is knocked off, after which headMove
                    // moves it.
                    if (!headMove.Dislodged) {
                        head.Y = self.Y + HeadOffsetY;
                        head.X = self.X;
                    }

                    // Counts down the timer started by the second-stage hit; at zero an open
                    // airlock is closed.
                    if (BattleAirlock != null && timeBeforeAirlockOpens > 0) {
                        timeBeforeAirlockOpens--;
                        if (timeBeforeAirlockOpens == 0 && BattleAirlock.IsOpen) {
                            BattleAirlock.Close();
                        }
                    }

                    CheckAnimationFinished();
                } else {
                    CheckBladeLocked();
                }
            } else if (SwingBladeForCutscene) {
                SwingBlade();
                if (anims.AnimationFinished) {
                    SwingBladeForCutscene = false;
                    anims.setAnimation(1);
                    blade.Alpha = 0;
                }
            }

            CheckMomentumMovement();
            CheckReflectFlash();
            UpdateTimer();
        }

        /// <summary>
        /// Slides the statue by momentum, faces it in the direction of travel and decays momentum
        /// every frame. Fractions carry in cumulativeMovement: with 0.3 stored and momentum 4 the
        /// statue moves 4 px and keeps 0.3.
        /// </summary>
        protected virtual void CheckMomentumMovement() {
            if (BladeLocked) {
                momentum = 0;
            }

            if (momentum.IsCloseTo(0) == false) {
                if (momentum > 0) {
                    self.flipped = SpriteEffects.None;
                    if (!level.col.CheckRight(self, gravity)) {
                        cumulativeMovement += momentum;
                        var intPart = (int)cumulativeMovement;
                        self.X += intPart;
                        cumulativeMovement -= intPart;
                        // The step ran into a wall, so it is undone; these three lines leave
                        // cumulativeMovement exactly as it was before this frame.
                        if (level.col.CheckRight(self, gravity)) {
                            cumulativeMovement += intPart;
                            self.X -= intPart;
                            cumulativeMovement -= momentum;
                        }
                    }
                } else {
                    self.flipped = SpriteEffects.FlipHorizontally;
                    if (!level.col.CheckLeft(self, gravity)) {
                        cumulativeMovement += momentum;
                        var intPart = (int)cumulativeMovement;
                        self.X += intPart;
                        cumulativeMovement -= intPart;
                        if (level.col.CheckLeft(self, gravity)) {
                            cumulativeMovement += intPart;
                            self.X -= intPart;
                            cumulativeMovement -= momentum;
                        }
                    }
                }
                // Decays toward 0 using CurrentMomentumFriction, which subclasses can override.
                momentum = momentum.StepTowards(CurrentMomentumFriction(), 0);
            }
        }

        protected virtual float CurrentMomentumFriction() => 0.1f;

        void UpdateTimer() {
            if (bladeCooldown > 0) {
                bladeCooldown--;
            }
        }

        /// <summary>
        /// Tints the body with the reflect colour while reflectTimer runs and resets it to white
        /// otherwise, so any other tint is overwritten each frame.
        /// </summary>
        void CheckReflectFlash() {
            if (reflectTimer > 0) {
                reflectTimer--;
                self.Tint = DefinedColors.ReflectColor;
            } else {
                self.Tint = Color.White;
            }
        }

        /// <summary>
        /// Called every frame while BladeLocked: holds swing animation 2 on a random frame, 7 or 8,
        /// and places the blade 45 px ahead and 60 px up at -45 or 225 degrees with random jitter,
        /// so the pose shakes.
        /// </summary>
        void CheckBladeLocked() {
            var random = GameInfo.random.NextDouble();
            anims.PlayAnimation(2);
            anims.CurrentFrame = random > 0.5 ? 7 : 8;
            blade.X = self.flipped == SpriteEffects.None ? self.X + 45 : self.X - 45;
            blade.Y = (self.Y) - 60;
            blade.Alpha = 1;

            if (self.flipped == SpriteEffects.None) {
                blade.angle = MathHelper.ToRadians(-45f) + Utility.Randomize(0.2f);
            } else {
                blade.angle = MathHelper.ToRadians(225f) + Utility.Randomize(0.2f);
            }
        }

        /// <summary>
        /// Switches the solid white shader on for flashingDelay frames, making the body flash.
        /// </summary>
        void CheckFlashing() {
            if (flashingDelay > 0) {
                flashingDelay--;
                self.SpriteRenderer.SetUseEffect(true);
            } else {
                self.SpriteRenderer.SetUseEffect(false);
            }
        }

        public bool IsDead() => headMove == null || headMove.Dislodged;

        /// <summary>
        /// Flies the statue 5 px per frame along LaunchedAngle, spinning 0.1 rad per frame with
        /// gravity off. Hitting a ceiling or a wall restores the last free position, lands it
        /// upright with gravity back on and starts the explosion sequence.
        /// </summary>
        void CheckLaunched() {
            gravity.active = false;
            self.angle += 0.1f;
            BladeLocked = false;
            blade.Alpha = 0;

            // First launch frame: the flight starts from the current position.
            if (!pos.HasValue) {
                pos = new Vector2(self.X, self.Y);
                while (level.col.CheckBottom(self, gravity)) {
                    self.Y--;
                }
            }

            var oldPos = new Point(self.X, self.Y);

            var pos2 = pos.Value;

            Geometry.MoveInDirection(ref pos2, 5f, LaunchedAngle.Value);

            pos = pos2;

            self.X = (int)pos.Value.X;
            self.Y = (int)pos.Value.Y;

            // Only top, left and right are tested, so the floor does not end a launch.
            var colTop = level.col.CheckTop(self, gravity);
            var colLeft = level.col.CheckLeft(self, gravity);
            var colRight = level.col.CheckRight(self, gravity);

            if (colTop || colLeft || colRight) {
                self.SetPosition(oldPos);
                gravity.active = true;
                self.angle = 0;
                LaunchedAngle = null;
                pos = null;
                MakeExplosive();
            } else {
                while (level.col.CheckLeft(self, gravity)) {
                    self.X++;
                }
                while (level.col.CheckRight(self, gravity)) {
                    self.X--;
                }
            }
        }

        public void SetSwingBladeForCutscene(bool value) {
            SwingBladeForCutscene = value;
        }

        public void Activate() {
            active = true;
        }

        public void Deactivate() {
            active = false;
        }

        /// <summary>
        /// Turns the statue into a vehicle: from the next frame Update only waits for the hero to
        /// board, and the blade ID is removed from the enemy list.
        /// </summary>
        public void ActivateControllableMovement() {
            canBePiloted = true;
            level.enemyList.Remove(blade.spriteID);
        }

        public void MakeAllStatuesControllable() {
            StatuesControllableAfterDeath = true;
        }

        /// <summary>
        /// Boards when no statue is piloted, the hero stands on this one and X is pressed. The
        /// statue's own AI stops, it is renamed StatuePilotable, which the Pilotable checks in
        /// SwingBlade and ShootLasersFromEyes key on, and its gravity, animator, blade and original
        /// ID go to a PilotStatueMovement.
        /// </summary>
        void CheckPilotEntering() {
            var buttonState = Input.State;
            if (level.heroMove.PilotedStatue == null && Collisions.StandingOn(level.hero, level.heroMove.PlayerGravity, self)) {
                if (buttonState.XPressed) {
                    active = false;
                    var oldhead = self.spriteID;
                    self.spriteID = "StatuePilotable";

                    self.AddAnimator(new PilotStatueMovement(level, self, level.hero) {
                        Gravity = gravity,
                        Animator = anims,
                        Blade = blade,
                        OldMove = this,
                        OrigSpriteID = oldhead
                    });
                    // The body stops being an obstacle so it no longer blocks the hero now
                    // controlling it.
                    level.RemoveFromObstacleList(self);
                    self.ObstacleEnabled = false;
                    level.heroMove.PilotedStatue = self;
                }
            }
        }

        /// <summary>
        /// Any NPC whose ID starts with bld and carries an uncrashed HazardBlade that touches the
        /// body crashes and kills the statue, which also becomes pilotable when
        /// StatuesControllableAfterDeath is set.
        /// </summary>
        protected void CheckIntersectedWithSpinningBlade() {
            foreach (var spriteItem in level.npcList.Values) {
                if (spriteItem.spriteID.StartsWith("bld")) {
                    var hazardBladeMovement = spriteItem.GetAnimator<HazardBlade>();
                    if (hazardBladeMovement !=null && spriteItem.CollidesWith(self) && !hazardBladeMovement.Crashed) {
                        hazardBladeMovement.Crash();
                        Kill();
                        if (StatuesControllableAfterDeath) {
                            ActivateControllableMovement();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Pops the head off only while it is still attached, so repeated calls do nothing.
        /// </summary>
        public void Kill() {
            if (Damageable) {
                headMove.PopHeadOff();
            }
        }

        /// <summary>
        /// Destroys the head without the Damageable check or the pop-off effect of Kill.
        /// </summary>
        public void KillQuietly() {
            headMove.Destroy();
        }

        /// <summary>
        /// Starts the explosion with bursts every 25 frames; Explode divides by explodeFrequency,
        /// so starting the sequence without this would leave it at 0.
        /// </summary>
        public void MakeExplosive() {
            ExplodeSequenceStarted = true;
            explodeFrequency = 25;
        }

        /// <summary>
        /// Each time explodeTimer is a multiple of explodeFrequency, a burst flashes the body,
        /// plays a sound and spawns an explosion, and the gap shrinks by 4. From a fresh timer,
        /// bursts fall on frames 0, 21, 34, 39, 45 and 50.
        /// </summary>
        void Explode() {
            ExplodeSequenceStarted = true;
            if (explodeTimer % explodeFrequency == 0) {
                flashingDelay = 5;
                AudioManager.PlaySound("EnemyStatueExplode", "explode");
                level.effects.CreateExplosionEffect(self.X + Utility.Randomize(15) - 30, self.Y - TurnDelay - Utility.Randomize(80), level.spriteLayer);
                explodeFrequency -= 4;
                // Reaching exactly 1 needs a start value one more than a multiple of 4; 25 gives
                // gaps 25, 21, 17, 13, 9, 5 and destroys the sprite on the sixth burst.
                if (explodeFrequency == 1) {
                    self.destroy();
                    level.effects.CreateDustEffect(self.X, self.Y - 30, 30, level.spriteLayer, 0.005f, -1, -3, -2f, 2, 1, 1);
                }
            }
            explodeTimer++;
        }

        /// <summary>
        /// Plays the laser animation (keeping 15 if it is already playing), fires one bullet on
        /// frame 8, and returns to idle when the animation ends.
        /// </summary>
        protected virtual void ShootLasersFromEyes() {
            if (anims.CurrentAnimation != 15) {
                anims.PlayAnimation(9, false);
            }

            if (anims.CurrentFrame == 8 && !shotBullet) {
                TextureSprite bullet = new TextureSprite(_spriteHandler, "Bullets\\sprLightningBall_36x36_strip9", 36, 36);
                bullet.SpriteRenderer.loadTexture();
                bullet.X = self.X;

                // The bullet spawns at the eyes, 100 px above the origin, or 70 px above for
                // animation 15.
                var yOffset = -100;
                if (anims.CurrentAnimation == 15) {
                    yOffset = -70;
                }
                bullet.Y = self.Y + yOffset;
                bullet.setOriginMiddle();
                bullet.AddToLayer(level, "frontLayer");

                TextureSpriteAnimator bAnims = new TextureSpriteAnimator(level, bullet, 1);
                bAnims.setAnimationDetails(0, 9, -1, 0, 0.06f, -1, "", 0, null);
                bAnims.active = true;
                bullet.AddAnimator(bAnims);

                var targetPos = level.hero.collisionRect.Center;
                if (LaserTarget.HasValue) {
                    targetPos = LaserTarget.Value;
                }

                // Aimed once at launch; NextGenBulletMovement then carries it straight along that
                // angle at speed 5.
                var angle = Geometry.PointDirection(bullet.X, bullet.Y, targetPos.X, targetPos.Y);

                // Bullets from a piloted statue do not hurt the hero and get an ElectricMovement
                // instead.
                bool hurtPlayer = !self.spriteID.Contains("Pilotable");

                NextGenBulletMovement straightTo = new NextGenBulletMovement(level, bullet) {
                    Angle = angle, Speed = 5, Damage = 10, HurtDistance = 10, HurtsPlayer = hurtPlayer
                };
                bullet.AddAnimator(straightTo);

                if (!hurtPlayer) {
                    bullet.AddAnimator(new ElectricMovement(level, bullet) {ActivateDistance = 10});
                }

                bAnims.PlayAnimation(0, false);
                shotBullet = true;
            }

            // Clearing both shooting and shootTimer returns the statue to the idle branch on the
            // next frame.
            if (anims.AnimationFinished) {
                anims.PlayAnimation(0, false);
                shooting = false;
                shootTimer = 0;
                shotBullet = false;
            }
        }

        /// <summary>
        /// Walks toward the hero, changing direction at most once per TurnDelay frames: a reversal
        /// sets turnTimer to 20, and while it is above zero the old direction is kept.
        /// </summary>
        protected void ChaseOtus() {
            TextureSprite hero = level.hero;

            if (turnTimer == 0) {
                //Turn clock
                if (hero.X > self.X) {
                    if (goingLeft) {
                        turnTimer = TurnDelay;
                    }

                    goingLeft = false;
                } else {
                    if (!goingLeft) {
                        turnTimer = TurnDelay;
                    }

                    goingLeft = true;
                }
            }

            CheckStepMovement();

            if (!goingLeft) {
                RunRight();
            } else {
                RunLeft();
            }

            anims.PlayAnimation(1, false);
        }

        /// <summary>
        /// Sets xSpeed to 1 while the walk animation is on any frame but its last and to 0
        /// otherwise, so the statue moves in steps and any base speed set earlier is replaced while
        /// chasing.
        /// </summary>
        void CheckStepMovement() {
            var toSpeed = 0;
            if (anims.CurrentAnimation == 1 && anims.CurrentFrame != anims.LastFrame) {
                toSpeed = 1;
            }

            xSpeed = toSpeed;
        }

        /// <summary>
        /// Advances the blade attack one frame. Slash 0 charges (step 0 turns the blade out to 135
        /// degrees over about 50 frames, step 1 holds it for up to 40) and swings down over 160
        /// degrees in 20 frames (step 2); slash 1 sweeps back 135 degrees and slash 2 repeats the
        /// downswing. The blade stays 40 px from the body centre along its angle.
        /// </summary>
        protected virtual void SwingBlade() {
            var isPilotable = self.spriteID.Contains("Pilotable");

            if (!isPilotable) {
                anims.PlayAnimation(2, false);
            } else {
                anims.PlayAnimation(11, false);
            }

            blade.Alpha = 1;
            var flipped = self.IsFlipped;
            // A left-facing statue uses angles mirrored around 180 degrees, and the blade texture
            // is flipped vertically to match.
            blade.flipped = self.IsFlipped ? SpriteEffects.FlipVertically : SpriteEffects.None;

            switch (currentSlash) {
                case 0:
                    switch (bladeStep) {
                        case 0:
                            anims.setAnimationSpeed(anims.CurrentAnimation, 0.2f);
                            bladeRatio += 0.02f;
                            blade.TexRenderer.SetUseEffect(false);

                            var finalStepRatio = Tween.ByFunction(0, 1, bladeRatio, Tween.EaseOutSine);

                            var finalAngle = flipped ?
                                Geometry.Rad(180) + finalStepRatio * Geometry.Rad(135) :
                                -finalStepRatio * Geometry.Rad(135);

                            var finalOffset = Geometry.ToVector(40, finalAngle);
                            blade.angle = finalAngle;

                            // The flipped limit uses 133 rather than 135 degrees, so it ends
                            // slightly before the eased angle reaches the full 135.
                            var over0Deg = flipped && blade.angle >= Geometry.Rad(180) + Geometry.Rad(133);
                            var under360Deg = !flipped && blade.angle <= -Geometry.Rad(135);

                            if (under360Deg || over0Deg) {
                                bladeStep = 1;
                                baseAngle = blade.angle;
                                // Entering the hold: 40 frames in which a hero hit knocks the
                                // statue back (see bulletDamage), with a 6-frame white flash as
                                // the cue.
                                attackableTimer = 40;
                                flashingDelay = 6;
                            }

                            blade.SetPosition(self.Center.AsVector2() + finalOffset);
                            break;
                        case 1:
                            anims.setAnimationSpeed(anims.CurrentAnimation, 0.5f);
                            blade.angle = baseAngle + Utility.Randomize(0.1f);

                            var finalStepRatio2 = Tween.ByFunction(0, 1, bladeRatio, Tween.EaseOutSine);

                            var finalAngle2 = flipped ?
                                Geometry.Rad(180) + finalStepRatio2 * Geometry.Rad(135) :
                                -finalStepRatio2 * Geometry.Rad(135);

                            var finalOffset2 = Geometry.ToVector(40, finalAngle2);
                            blade.SetPosition(self.Center.AsVector2() + finalOffset2);

                            // The hold ends when attackableTimer runs out, or at once when
                            // ChargeSwing is false; both paths dash forward with momentum 4.
                            if (attackableTimer <= 0) {
                                bladeStep = 2;
                                bladeRatio = 0;
                                GiveMomentum(4, flipped);
                                CreateTakeOffCloud();
                            }

                            if (!ChargeSwing) {
                                bladeStep = 2;
                                bladeRatio = 0;
                                attackableTimer = 0;
                                GiveMomentum(4, flipped);
                                CreateTakeOffCloud();
                            }

                            if (attackableTimer > 0) {
                                attackableTimer--;
                            }
                            break;
                        case 2:
                            anims.setAnimationSpeed(anims.CurrentAnimation, 0.08f);
                            var baseAngle2 = flipped ? Geometry.Rad(180) + Geometry.Rad(135) : -Geometry.Rad(135);
                            // BounceOut eases the downswing; the angle runs from -135 to +25
                            // degrees, or the mirror, as bladeRatio rises in 20 steps of 0.05.
                            var startBounceRatio = Tween.ByFunction(0, 1, bladeRatio, new BounceOut(0.7f, 0.95f));
                            var angleSpread = flipped ? -Geometry.Rad(160) : Geometry.Rad(160);
                            var finalStepRatio3 = baseAngle2 + startBounceRatio * angleSpread;

                            var finalOffset3 = Geometry.ToVector(40, finalStepRatio3);

                            blade.angle = finalStepRatio3;

                            // Damage and the blade's white shader are active only while bladeRatio
                            // is strictly between 0.4 and 0.8.
                            var displayParticles = bladeRatio > 0.4f && bladeRatio < 0.8f;

                            if (displayParticles) {
                                CheckBladeDamage();
                            }

                            if (blade.Shader == null) {
                                blade.Shader = new FullColorShader(_spriteHandler, Color.White);
                            }

                            blade.TexRenderer.SetUseEffect(displayParticles);

                            blade.SetPosition(self.Center.AsVector2() + finalOffset3);

                            // True only on the frame where the next 0.05 step crosses 0.7, so the
                            // spark burst spawns once.
                            if (bladeRatio < 0.7f && bladeRatio + 0.05f > 0.7f) {
                                var angle1 = flipped ? Geometry.Rad(180) + Geometry.Rad(25) : -Geometry.Rad(25);
                                var spread = flipped ? Geometry.Rad(40) : -Geometry.Rad(40);
                                var colors = new List<Color>() {new Color(255, 255, 255), new Color(255, 255, 100)};
                                level.effects.CreatePixelParticleEffect(blade.CenterX, blade.CenterY + 40, 10,
                                    angle1, spread, 0, colors, 2, 4, 0.025f, 0.025f, 0.05f, 0, 1, 0);
                            }

                            // bladeRatio climbs to 1, then a TurnDelay pause runs before the next
                            // slash or the end.
                            if (bladeDelay == 0) {
                                bladeRatio += 0.05f;
                                if (bladeRatio >= 1) {
                                    bladeDelay = TurnDelay;
                                }
                            } else {
                                bladeDelay--;
                                if (bladeDelay == 0) {
                                    // A piloted statue clears swingAgain here, so if it started
                                    // true it chains only into slash 1 and ends after that; a
                                    // normal statue keeps it true and runs all three slashes, each
                                    // dash stronger (5, then 6).
                                    if (swingAgain) {
                                        bladeDelay = 0;
                                        currentSlash = 1;
                                        bladeStep = 0;
                                        bladeRatio = 0;
                                        GiveMomentum(5, flipped);
                                        CreateTakeOffCloud();
                                        if (isPilotable) {
                                            swingAgain = false;
                                        }
                                    } else {
                                        attackingWithBlade = false;
                                        bladeCooldown = 80;
                                    }
                                }
                            }
                            break;
                        // Stab: over 20 frames the blade moves 40 px along X while Y follows half
                        // a sine wave to 30 px below the start in negative Y and back, checking
                        // for clashes with other statues; it ends with a 60-frame cooldown.
                        case 3: {
                            bladeRatio += 0.05f;
                            blade.angle = 0;
                            var wavePhase = bladeRatio * (float)Rad.Pi + (float)Rad.Pi;
                            var y = (float)Math.Sin(wavePhase) * 30;
                            var x = bladeRatio * 40;
                            var startPoint = new Vector2(self.X, self.Y);
                            var finalPoint = startPoint + new Vector2(x, y);
                            blade.SetPosition(finalPoint);

                            CheckStabCollision();

                            if (bladeRatio >= 1) {
                                attackingWithBlade = false;
                                bladeCooldown = 60;
                            }
                        }
                            break;
                        // Deflected: for 100 frames the statue itself is moved each frame by a
                        // 30-px vector whose angle grows from 20 to 60 degrees, with the blade
                        // held at 30 degrees; the attack then ends without setting a cooldown.
                        case 4: {
                            bladeRatio += 0.01f;

                            var baseAngle = Geometry.Rad(TurnDelay);
                            var distanceAngle = Geometry.Rad(40) * bladeRatio;
                            var bounceAngle = baseAngle + distanceAngle;
                            var bounceMove = Geometry.ToVector(30, bounceAngle);
                            var startPoint = self.Pos;
                            var finalPoint = startPoint + bounceMove;
                            blade.angle = Geometry.Rad(30);
                            self.SetPosition(finalPoint);

                            if (bladeRatio >= 1) {
                                attackingWithBlade = false;
                            }
                        }
                            break;
                    }
                    break;
                // Only step 0 is handled here: the blade flips the other way and sweeps from 25
                // degrees through 135, with damage checked on every frame rather than in a window.
                case 1:
                    if (bladeStep == 0) {
                        blade.flipped = flipped ? SpriteEffects.None : SpriteEffects.FlipVertically;
                        anims.setAnimationSpeed(anims.CurrentAnimation, 0.12f);
                        var startAngle = flipped ? Geometry.Rad(180) - Geometry.Rad(25) : Geometry.Rad(25);
                        var finalStepRatio = Tween.ByFunction(0, 1, bladeRatio, Tween.EaseOutSine);
                        var angleSpread = flipped ? Geometry.Rad(135) : -Geometry.Rad(135);
                        var finalBaseAngle = startAngle + finalStepRatio * angleSpread;
                        var finalOffset = Geometry.ToVector(40, finalBaseAngle);
                        blade.angle = finalBaseAngle;
                        CheckBladeDamage();
                        blade.SetPosition(self.Center.AsVector2() + finalOffset);

                        if (bladeDelay == 0) {
                            bladeRatio += 0.05f;
                            if (bladeRatio >= 1) {
                                bladeDelay = TurnDelay;
                                // Records the end angle of the sweep as it finishes.
                                baseAngle = blade.angle;
                            }
                        } else {
                            bladeDelay--;
                            if (bladeDelay == 0) {
                                if (swingAgain) {
                                    bladeStep = 0;
                                    currentSlash = 2;
                                    bladeRatio = 0;
                                    GiveMomentum(6, flipped);
                                    CreateTakeOffCloud();
                                    if (isPilotable) {
                                        swingAgain = false;
                                    }
                                } else {
                                    attackingWithBlade = false;
                                    bladeCooldown = 80;
                                }
                            }
                        }
                    }
                    break;
                // Final downswing on the same arc as slash 0's step 2, with damage only while
                // bladeRatio is below 0.7 and a 30-frame closing pause; it always ends the attack
                // with an 80-frame cooldown.
                case 2: {
                    anims.setAnimationSpeed(anims.CurrentAnimation, 0.12f);
                    var baseAngle = flipped ? Geometry.Rad(180) + Geometry.Rad(135) : -Geometry.Rad(135);
                    var startBounceRatio = Tween.ByFunction(0, 1, bladeRatio, new BounceOut(0.7f, 0.95f));
                    var angleSpread = flipped ? -Geometry.Rad(160) : Geometry.Rad(160);
                    var finalStepRatio = baseAngle + startBounceRatio * angleSpread;
                    var finalOffset = Geometry.ToVector(40, finalStepRatio);
                    blade.angle = finalStepRatio;

                    if (bladeRatio < 0.7f) {
                        CheckBladeDamage();
                    }

                    blade.SetPosition(self.Center.AsVector2() + finalOffset);

                    if (bladeDelay == 0) {
                        bladeRatio += 0.05f;
                        if (bladeRatio >= 1) {
                            bladeDelay = 30;
                        }
                    } else {
                        bladeDelay--;
                        if (bladeDelay == 0) {
                            bladeCooldown = 80;
                            attackingWithBlade = false;
                        }
                    }
                }
                    break;
            }
        }

        /// <summary>
        /// Switches the current attack to the deflected step of slash 0 and restarts its progress;
        /// slashes 1 and 2 ignore this step, so it only takes effect while currentSlash is 0.
        /// </summary>
        public virtual void DeflectBlade() {
            bladeRatio = 0;
            bladeStep = 4;
        }

        /// <summary>
        /// Looks at nearby statues. When the blades touch and the other statue is also stabbing and
        /// further along, that statue is deflected; if this statue appears in the list, its equal
        /// ratio keeps it from deflecting itself. If the blade touches another statue's body
        /// instead, this attack stops with a 40-frame bladeDelay.
        /// </summary>
        virtual protected void CheckStabCollision() {
            var spriteList = level.enemySearcher.GetCloseSprites(blade.collisionRect);
            foreach (var spriteItem in spriteList) {
                var statue = spriteItem.TryGetAnimator<EnemyStatue>();
                if (statue.HasValue) {
                    var comp = statue.Value;
                    if (comp.blade.CollidesWith(blade)) {
                        if (comp.bladeStep == 3 && comp.bladeRatio > bladeRatio) {
                            comp.DeflectBlade();
                        }
                    } else if (blade.CollidesWith(comp.self)) {
                        attackingWithBlade = false;
                        bladeDelay = 40;
                    }
                }
            }
        }

        /// <summary>
        /// Momentum never shrinks here: the new magnitude is the larger of the current one and
        /// force, with the sign from facing. Example: momentum -6 and GiveMomentum(4, false) gives
        /// 6; momentum 3.5 and GiveMomentum(5, true) gives -5.
        /// </summary>
        protected void GiveMomentum(float force, bool flipped) {
            if (Utility.Abs(momentum) > Utility.Abs(force)) {
                force = Utility.Abs(momentum);
            }
            momentum = flipped ? -force : force;
        }

        protected void CreateTakeOffCloud() {
            TextureSprite takeOffCloud = TextureSprite.CreateSprite("Effects\\sprTakeOffCloud_64x64_strip6", 64, 64, self.X, 
                self.Y - 12, "aboveLayer", level);
            takeOffCloud.setOriginBottom();
            takeOffCloud.IsFlipped = self.IsFlipped;
            takeOffCloud.AddAnimator(new LightweightAnimator(level, takeOffCloud, 6, 0.09f, true, true));
        }

        /// <summary>
        /// Hurts the hero for 25 when the blade's drawn rectangle touches the hero's box, unless
        /// DontDamageHero is set or the hero is still flashing from an earlier hit. Every other
        /// enemy it touches gets bulletDamage of 100, on each frame of overlap, through a
        /// BulletMovement built on the blade sprite.
        /// </summary>
        void CheckBladeDamage() {
            if (!DontDamageHero) {
                if (blade.RealDestRect.Intersects(level.hero.collisionRect) && level.heroMove.flashingDelay == 0) {
                    level.heroMove.HurtPlayer(25, true, false, true, 30, null, 30);
                }
            }

            foreach (var enemyItem in level.enemyList.Values) {
                if (enemyItem != self) {
                    if (blade.RealDestRect.Intersects(enemyItem.collisionRect)) {
                        var baseEnemyMovement = enemyItem.TryGetAnimator<BaseEnemyMovement>();
                        if (baseEnemyMovement.HasValue) {
                            var bulletBurst = new BulletMovement(level, blade, BulletType.None)
                            {
                                explosiveDamage = 10
                            };
                            baseEnemyMovement.Value.bulletDamage(bulletBurst, enemyItem, 100, false);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Handles hits from outside. Only hits whose source sprite is the hero are blocked,
        /// reflected or turned into knockback; a null bullet kills the statue outright; and every
        /// call, whatever its source, counts toward the second stage when a battle airlock is
        /// present.
        /// </summary>
        public override void bulletDamage(BulletMovement bullet, Sprite parent, int damage, bool isProjectile, LightweightBullet newBullet = null) {
            if (bullet != null && bullet.self == level.hero) {
                var anim = anims.CurrentAnimation;
                var ignoreHead = anim == 3 || anim == 4 || anim == 5 || anim == 6 || anim == 7;

                // Vulnerable while charging, already knocked back or in a hit animation: knocked
                // back 30 frames away from the hero, and any charge is cancelled.
                if (attackableTimer > 0 || disabled || ignoreHead) {
                    if (bullet.self.collisionRect.Center.X > self.collisionRect.Center.X) {
                        knockBackLeft = true;
                    } else {
                        knockBackLeft = false;
                    }
                    knockbackDelay = 30;
                    disabled = true;
                    attackableTimer = 0;
                } else {
                    // Not swinging: any wind-up is cancelled, the block animation shows for 30
                    // frames and a reflect spark appears on the hero's side. While swinging, the
                    // hit only tints the body for 7 frames and spawns the same spark.
                    if (!attackingWithBlade) {
                        ResetBlade();
                        blockTimer = 30;
                        if (bullet.self.X < self.X) {
                            var x = self.collisionRect.Left;
                            var y = bullet.self.collisionRect.Center.Y;
                            var sprite = EffectCreator.CreateSpriteAnimationEffect(level,  "Bullets\\sprReflect_36x52_strip4", x, y, 0.06f, level.layerDictionary["frontLayer"]);
                            sprite.setOriginMiddle();
                            sprite.flipped = self.X > bullet.self.X ? SpriteEffects.None : SpriteEffects.FlipHorizontally;
                            sprite.SendToFront = true;
                        } else {
                            var x = self.collisionRect.Right;
                            var y = bullet.self.collisionRect.Center.Y;
                            var sprite = EffectCreator.CreateSpriteAnimationEffect(level, "Bullets\\sprReflect_36x52_strip4", x, y, 0.06f, level.layerDictionary["frontLayer"]);
                            sprite.setOriginMiddle();
                            sprite.flipped = self.X > bullet.self.X ? SpriteEffects.None : SpriteEffects.FlipHorizontally;
                            sprite.SendToFront = true;
                        }
                    } else {
                        reflectTimer = 7;
                        if (bullet.self.X < self.X) {
                            var x = self.collisionRect.Left;
                            var y = bullet.self.collisionRect.Center.Y;
                            var sprite = EffectCreator.CreateSpriteAnimationEffect(level, "Bullets\\sprReflect_36x52_strip4", x, y, 0.06f, level.layerDictionary["frontLayer"]);
                            sprite.setOriginMiddle();
                            sprite.flipped = self.X > bullet.self.X ? SpriteEffects.None : SpriteEffects.FlipHorizontally;
                            sprite.SendToFront = true;
                        } else {
                            var x = self.collisionRect.Right;
                            var y = bullet.self.collisionRect.Center.Y;
                            var sprite = EffectCreator.CreateSpriteAnimationEffect(level, "Bullets\\sprReflect_36x52_strip4", x, y, 0.06f, level.layerDictionary["frontLayer"]);
                            sprite.setOriginMiddle();
                            sprite.flipped = self.X > bullet.self.X ? SpriteEffects.None : SpriteEffects.FlipHorizontally;
                            sprite.SendToFront = true;
                        }
                    }
                }
            }

            // Reached for a null bullet; the landing dust marks the kill at the statue's feet.
            if (bullet == null && Damageable) {
                Kill();
                level.effects.CreateLandingDust(self.X, self.Y, level.layerDictionary["frontLayer"]);
            }

            // With an airlock the counter goes 3, 2, 1, 0; the third counted hit starts
            // BattleStageTwoEvent and a 260-frame timer, and any further hit while the airlock is
            // still closed starts both again.
            if (BattleAirlock != null) {
                if (healthBeforeAirlockChange > 0) {
                    healthBeforeAirlockChange--;
                }

                if (healthBeforeAirlockChange == 0 && !BattleAirlock.IsOpen) {
                    StartEvent(BattleStageTwoEvent);
                    timeBeforeAirlockOpens = TimeBeforeAirlockOpens;
                }
            }
        }

        /// <summary>
        /// Shares healthBeforeAirlockChange with bulletDamage: each call shakes, puffs steam,
        /// flashes for 10 frames and lowers the counter, and once it is 0 every call runs Kill,
        /// which only acts while the head is attached.
        /// </summary>
        public void HitWithBlade() {
            SetShakeAmount(3, 0, true);
            AudioManager.PlaySound("EnemyStatueHitWithBlade", "sndHit");
            for (int i = 0; i < 4; i++) {
                CreateHitSteamEffect(self.X, self.Y - 32, Utility.Randomize((float)Math.PI * 2), 180, 2, 8);
            }
            flashingDelay = 10;

            if (healthBeforeAirlockChange >= 0) {
                if (healthBeforeAirlockChange > 0) {
                    healthBeforeAirlockChange--;
                }
                if (healthBeforeAirlockChange == 0) {
                    Kill();
                }
            }

            anims.PlayAnimation(4);
        }

        public void RestoreAnimation() {
            anims.PlayAnimation(0, false);
        }

        public void PlayWalkingAnimation() {
            anims.PlayAnimation(1, false);
        }

        /// <summary>
        /// Chains hit animations as each finishes: 3 to 4 to 7 to idle with disabled cleared while
        /// the head is attached, and 5 to 6 to the frozen pose 8 after it is lost; 8, 9 and 10 are
        /// left as they are, since ShootLasersFromEyes ends 9 itself.
        /// </summary>
        protected void CheckAnimationFinished() {
            if (anims.AnimationFinished) {
                switch (anims.CurrentAnimation) {
                    case 8:
                    case 9:
                    case 10:
                        break;
                    case 3:
                        anims.PlayAnimation(4, false);
                        break;
                    case 4:
                        anims.PlayAnimation(7, false);
                        break;
                    case 5:
                        anims.PlayAnimation(6, false);
                        break;
                    case 6:
                        anims.setAnimation(8, false, 0);
                        break;
                    case 7:
                        disabled = false;
                        anims.PlayAnimation(0, false);
                        break;
                    case 11:
                        anims.SetAnimationFrame(8, 1);
                        break;
                }
            }
        }

        /// <summary>
        /// Returns true while movement must be ignored: during hit animations 3 to 7, which also
        /// cancel any blade attack and hide the blade, and while knockbackDelay runs. Each call is
        /// one knockback step of up to 2 px away from the hero, so 30 steps move at most 60 px;
        /// Update may call this more than once in a frame.
        /// </summary>
        protected bool CheckKnockback() {
            bool ignoreMovement = false;
            var anim = anims.CurrentAnimation;
            if (anim == 3 || anim == 4 || anim == 5 || anim == 6 || anim == 7) {
                ignoreMovement = true;
                attackingWithBlade = false;
                bladeTimer = 0;
                blade.Alpha = 0;
            }
            if (knockbackDelay > 0) {
                if (knockbackDelay == 30) {
                    if (headMove != null && !headMove.Dislodged) {
                        anims.PlayAnimation(3, true);
                    } else {
                        anims.PlayAnimation(5, true);
                    }
                }
                if (knockBackLeft) {
                    level.col.CheckLeft(self, gravity);

                    // The detector flags are refreshed by the side check just above; index 2 is
                    // the left side and index 0 the right, as in RunLeft and RunRight.
                    if (!gravity.collision[2]) {
                        self.X -= 2;
                    }
                } else {
                    level.col.CheckRight(self, gravity);

                    if (!gravity.collision[0]) {
                        self.X += 2;
                    }
                }
                knockbackDelay--;
                if (knockbackDelay == 0) {
                    disabled = false;
                }

                ignoreMovement = true;
            }
            return ignoreMovement;
        }

        /// <summary>
        /// Prepares a fresh attack from slash 0, step 0; guarded because a sprite built as
        /// Pilotable never gets a blade.
        /// </summary>
        protected virtual void ResetBlade() {
            if (blade != null) {
                blade.Alpha = 0;
                bladeTimer = 0;
                bladeStep = 0;
                currentSlash = 0;
                bladeRatio = 0;
                blade.angle = 0;
            }
        }

        /// <summary>
        /// Moves right by xSpeed with sub-pixel carry, only when no wall is detected and the tile
        /// 16 px past the right edge of the bottom detector, 2 px below its top, is not an obstacle
        /// tile. With xSpeed 1 that is 1 px per frame; a speed of 0.5 would give 1 px every second
        /// frame.
        /// </summary>
        protected virtual void RunRight() {
            level.col.CheckRight(self, gravity);
            self.flipped = SpriteEffects.None;

            var bottomDetector = gravity.detectorBottom;
            if (!gravity.collision[0] && !level.col.IsObstacleTile(bottomDetector.X + bottomDetector.Width + 16, bottomDetector.Y + 2)) {
                cumulativeMovement += xSpeed;

                var intPart = (int)cumulativeMovement;
                self.X += intPart;
                cumulativeMovement -= intPart;
                // The step hit a wall, so it is undone and the carry restored to its value before
                // this frame.
                if (level.col.CheckRight(self, gravity)) {
                    cumulativeMovement += intPart;
                    self.X -= intPart;
                    cumulativeMovement -= xSpeed;
                }
            }
        }

        /// <summary>
        /// Mirror of RunRight: subtracts xSpeed and checks the tile 16 px left of the bottom
        /// detector.
        /// </summary>
        protected virtual void RunLeft() {
            level.col.CheckLeft(self, gravity);
            self.flipped = SpriteEffects.FlipHorizontally;

            var bottomDetector = gravity.detectorBottom;
            if (!gravity.collision[2] && !level.col.IsObstacleTile(bottomDetector.X - 16, bottomDetector.Y + 2)) {
                cumulativeMovement -= xSpeed;

                var intPart = (int)cumulativeMovement;
                self.X += intPart;
                cumulativeMovement -= intPart;
                // Undoes a step into a wall; adding xSpeed back cancels the subtraction above.
                if (level.col.CheckLeft(self, gravity)) {
                    cumulativeMovement += intPart;
                    self.X -= intPart;
                    cumulativeMovement += xSpeed;
                }
            }
        }
    }
}
