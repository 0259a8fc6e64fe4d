/*
 * Runs a pirate gunner enemy as a per-frame state machine. It patrols between the edges of its
 * first defined rectangle, spots the hero or the gunner through sight rectangles and a vision-cone
 * test, raises an alarm that cues the other pirates one at a time, then chases and fires
 * three-bullet volleys. Assigning the State property does the entry work for each Move value,
 * while Update does the per-state work and then a fixed series of helpers every frame. The nested
 * RectangleBasedPatrol moves the sprite from its own float position with idle timers, and
 * HeroFinder checks a target against cone lines and smoke curtains. Hits, webs, chest pickups and
 * contact with the hero change the state from outside Update, and LoadAdditionalContent must run
 * once every pirate is registered so the alarm chain can find them.
 */
using Microsoft.Xna.Framework;
using Owlboy.GameMovements.BulletMovements;
using Owlboy.GameMovements.EnemyMovements;
using Owlboy.GameMovements.Movements;
using Owlboy.Shaders;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Microsoft.Xna.Framework.Graphics;
using GamedevUtility;

namespace Owlboy.GameMovements.EnemyMovements
{
    /// <summary>
    /// Each instance owns its animator, gravity mover, gun-arm sprite, patrol mover and sight
    /// tester. Every place that aims the arm sets its angle and its vertical flip together, and
    /// IsFlipped true means facing right throughout, as the many "IsFlipped = hero.X &gt; self.X"
    /// assignments show.
    /// </summary>
    public class PirateMinionMovement : BaseEnemyMovement, IAnimationController, IPirateStealthBreaker
    {
        /// <summary>
        /// The value lives in m_state. Assigning through State runs the entry logic, while a few
        /// paths write m_state directly to switch without it. SetState parses these names from
        /// strings, so renaming a value breaks any caller that passes the old name.
        /// </summary>
        public enum Move
        {
            SeenPlayer,
            Patrolling,
            Turreting,
            Shooting,
            Dying,
            ActivatingAlarm,
            Stunned,
            Webbed,
            SearchForOtus,
            Slashing,
            Suspicious
        }

        /// <summary>
        /// Nineteen animation slots, referred to both by index (0 idle, 1 walk, 3 run, 5 and 6
        /// jumping, 7 aim up, 8 brake, 9 registered as "idleNoArm") and by the names given to some
        /// of them in the constructor.
        /// </summary>
        protected readonly TextureSpriteAnimator anims;
        /// <summary>
        /// Created here and shared with the patrol mover. CheckAnimations reads its ground check
        /// and force to pick the jump animations, and the Turreting entry switches it off.
        /// </summary>
        protected readonly Gravity gravity;
        private readonly RectangleBasedPatrol patrolMover;
        /// <summary>
        /// Every pirate in the level takes bullets from the same "superBullets" pool of 20 sprites.
        /// When PlaceParticle finds no free sprite, CreateBullet fires nothing.
        /// </summary>
        private readonly Pool<ReuseSprite> bullets;
        private AlarmManager alarmManager;
        /// <summary>
        /// The areas where the pirate can spot targets: every defined rectangle after the first,
        /// plus any added through AddVisibleRects. The first rectangle is kept apart as the bound
        /// for patrol and chase movement.
        /// </summary>
        private readonly List<Rectangle> visibleAreas;
        /// <summary>
        /// While the hero overlaps any of these rectangles, DoShootingAndFighting treats the hero
        /// as out of reach and holds fire.
        /// </summary>
        private readonly List<Rectangle> dontShootAreas;
        /// <summary>
        /// Filled once in LoadAdditionalContent, in the order the interactor query returned. The
        /// alarm chain walks this list by index through currentPirate, so that order decides which
        /// pirate reacts first.
        /// </summary>
        private readonly List<PirateMinionMovement> otherPirates;
        private readonly bool distanceBasedStepSound;
        private readonly bool standStill;
        /// <summary>
        /// Sight tester with its own cone vectors and smoke list. CheckForTarget calls it only
        /// after the cheaper rectangle and distance checks pass.
        /// </summary>
        private readonly HeroFinder heroFinder;
        protected readonly TextureSprite sprArm;
        /// <summary>
        /// Shaker on the arm. DoShootingAndFighting kicks it 15 frames before each volley as a
        /// visible wind-up.
        /// </summary>
        protected readonly ShakerMovement armShake;
#pragma warning disable 414
        private TwigWebAnchor _grabbedWebAnchor; // Used to destroy the webs upon taking Otus hostage
#pragma warning restore 414
        /// <summary>
        /// Spawn position, state and facing, captured in the constructor for Reset. The stationary
        /// patrol also uses origPos.X as its home and origFlipped as its resting facing.
        /// </summary>
        private readonly Point origPos;
        private readonly Move origState;
        private readonly bool origFlipped;
        /// <summary>
        /// Index into otherPirates of the next pirate to cue. Entering ActivatingAlarm resets it to
        /// 0, so each alarm starts the chain from the first pirate again.
        /// </summary>
        private int currentPirate;
        /// <summary>
        /// Read only by the debug sight visualisation. The constructor sets it to true, which keeps
        /// that visualisation off.
        /// </summary>
        public bool DontShowSightCone { get; set; }
        /// <summary>
        /// Set when ActivatingAlarm is entered, so other code can tell that this pirate has raised
        /// an alarm.
        /// </summary>
        public bool HeroSpotted { get; set; }
        /// <summary>
        /// When true, PlayWalkingAnimation uses the run animation in place of the walk animation.
        /// </summary>
        public bool RunForCutscene { get; set; }

        protected bool canBeWebbed = true;
        /// <summary>
        /// When false, touching the hero does not start a slash or an alarm, and only the base
        /// contact handling runs.
        /// </summary>
        protected bool canMeleeHero = true;
        /// <summary>
        /// Frames before a chasing pirate faces the hero again and decides whether to run. Chase
        /// steps set it to 30 or 60, and slashes and blocked runs set it to 60.
        /// </summary>
        private int turnCooldown;
        /// <summary>
        /// Counts restarts of the aim-up animation while Turreting. Frame 6 grants at most two
        /// restarts.
        /// </summary>
        private int numberShotsTurret;
        private int deathTimer;
        private int balanceTimer;
        /// <summary>
        /// A countdown used in several ways: frames before a spotting pirate checks for targets
        /// again, and frames before the alarm chain cues the next pirate. A negative value is
        /// counted up toward 0 and then starts the chase.
        /// </summary>
        private int chaseDelay;
        /// <summary>
        /// Frames before SeenPlayer or Suspicious gives up and returns to Patrolling. The value 120
        /// is set by every entry that starts a sighting.
        /// </summary>
        private int gotoIdleDelay;
        /// <summary>
        /// Countdown of the firing cycle. At 0 the cycle is idle, and DoShootingAndFighting
        /// restarts it at 30 as soon as the hero is reachable.
        /// </summary>
        protected int shootTimer;
        protected int qn;
        private int grabWebCooldown;
        /// <summary>
        /// Edge guard so that FireBullets runs once per pass through arm frame 2 rather than on
        /// every update that frame stays on screen.
        /// </summary>
        protected bool bulletHasBeenShot;
        /// <summary>
        /// Progress from 0 to 1 of the squash-and-stretch played after a sighting. 1 means nothing
        /// is playing.
        /// </summary>
        private float surpriseRatio;
        private Move m_state;
        private float xSpeed;
        /// <summary>
        /// Frames the webBreak animation is held before the pirate either resumes running or raises
        /// the alarm. It is set when webCharge finishes, in CheckAnimations.
        /// </summary>
        private int activateAlarmTimer;
        /// <summary>
        /// Set only by the two side-facing bands in Spot. While it is non-null, Suspicious walks
        /// over to this movement instead of looking for targets.
        /// </summary>
        private SpriteAnimator movementOfInterest;
        private Vector2 posOfInterest;

        /// <summary>
        /// Statement order matters here. The arm must exist before any State assignment, because
        /// the setter hides it. The patrol mover must exist before State = Patrolling, whose entry
        /// sets its idle timer. The patrol mover in turn reads anims, gravity and standStill, so
        /// those are built first.
        /// </summary>
        public PirateMinionMovement(Level level, TextureSprite self, Arguments args)
            : base(level.sprites, self)
        {
            IgnoreLockOn = true;
            Option<float> walkSpeedOption = args.GetMaybe<float>("walkSpeed");

            // A stationary pirate keeps walking back to its spawn X and stays there.
            // RectangleBasedPatrol copies this flag when it is built.
            this.standStill = args.GetMaybe<bool>("stationary").OrElse(false);

            if (walkSpeedOption.HasValue)
            {
                this.CustomWalkSpeed = walkSpeedOption.Value;
            }

            this.bullets = Pool.SharedSprites<PirateBullet>("superBullets", level, 20, Sprites.SuperBullet);

            self.SetCollisionDefinition(-10, -70, 20, 34);
            // This solid white colour shader is the effect CheckFlashing switches on while
            // flashDelay counts down. Kill changes its colour to red.
            self.SpriteRenderer.shader = new FullColorShader(_spriteHandler, "solidColor", Color.White);
            self.SpriteRenderer.shader.LoadEffect();

            this.gravity = MovementCreator.CreateGravityMovement(level.sprites, self, level.collisions, level.obstacleList);
            this.gravity.ShadowRender = level.shadowRender;
            self.AddAnimator(this.gravity);

            // The frame counts given to setAnimationDetails below match these strips in order (16,
            // 8, 2, 8 and so on). Index N therefore refers to the Nth name here, and reordering
            // the list shifts every numeric PlayAnimation and CurrentAnimation check in this
            // class.
            self.SetNewTexture("Enemies\\PirateMinionGunner\\", 100, 100, new string[] {
                "sprIdle_strip16", "sprWalk_strip8", "sprStop_strip2", "sprRun_strip8", "sprClimb_strip8", "sprJumpUp_strip2", "sprJumpDown_strip3", "sprAimUp", "sprBrake_strip4", "spr_PirateMinionGunner_100x100", "trip_strip9", "dazed_strip4", "startDazeRecover_strip3", "recoverFromDaze_strip4", "webTrapped_strip3", "webCharge_strip7", "webBreak_strip5", "slash1_strip12", "slide_strip3"});
            self.Shader = new FullColorShader(_spriteHandler, "solidColor", Color.White);
            self.Shader.LoadEffect();

            // One slot for each of the 19 textures listed above.
            this.anims = new TextureSpriteAnimator(level, self, 19)
            {
                active = true
            };

            this.anims.setAnimationDetails(0, 16, -1, 0, 0.12f, -1, "", 0);
            this.anims.setAnimationDetails(1, 8, -1, 0, 0.12f, -1, "", 0);
            this.anims.setAnimationDetails(2, 2, 0, 0, 0.12f);
            this.anims.setAnimationDetails(3, 8, -1, 0, 0.12f, -1, "", 0);
            this.anims.setAnimationDetails(4, 8, -1, 0, 0.04f, -1, "", 0);
            this.anims.setAnimationDetails(5, 2, 1, 0, 0.12f);
            this.anims.setAnimationDetails(6, 3, 1, 0, 0.12f);
            this.anims.setAnimationDetails(7, 1, -1, 0, 0.12f, -1, "", 0);
            this.anims.setAnimationDetails(8, 4, -1, 0, 0.12f, -1, "", 0);
            this.anims.setAnimationDetails(9, 1, -1, 0, 0.12f, -1, "idleNoArm", 0);
            // Entries 10 to 12 pass 11, 12 and 13 as their sixth argument, which links trip, dazed
            // and the two recovery steps. Entry 13 carries a callback that sets health back to 5,
            // and CheckAnimations restores contact damage when that animation finishes.
            this.anims.setAnimationDetails(10, 9, 0, 0, 0.12f, 11, "trip", 0);
            this.anims.setAnimationDetails(11, 4, -1, 0, 0.12f, 12, "dazed", 0);
            this.anims.setAnimationDetails(12, 3, 0, 0, 0.12f, 13, "startRecover", 0);
            this.anims.setAnimationDetails(13, 4, 0, 0, 0.12f, -1, "recover", 0, delegate { this.health = 5; });
            // Entries 14 to 16 are the web escape sequence. Both the Webbed branch of Update and
            // cases 14 to 16 of CheckAnimations react to them, by name and by index respectively.
            this.anims.setAnimationDetails(14, 3, 2, 0, 0.12f, "webTrapped");
            this.anims.setAnimationDetails(15, 7, 3, 5, 0.1f, "webCharge");
            this.anims.setAnimationDetails(16, 5, 0, 0, 0.12f, -1, "webBreak", 0);
            this.anims.setAnimationDetails(17, 12, 0, 0, 0.1f, -1, "slash", 0);
            this.anims.setAnimationDetails(18, 3, 0, 0, 0.06f, -1, "slide", 0);

            self.AddAnimator(this.anims);

            // Used only by CheckFlashing while reflectDelay is above 0.
            this.reflectShader = new ReflectShader(_spriteHandler, self, 0.04f);
            this.RestoreAnimation();

            this.health = 5;

            // The gun arm is a separate sprite linked to the body, with a zOrder one lower than
            // the body's, and hidden until a state shows it. PlaceArm positions it every frame,
            // and reaching frame 2 of its 6-frame animation is what releases bullets.
            this.sprArm = TextureSprite.CreateSprite(_spriteHandler, "Enemies\\PirateMinionGunner\\spr_PirateMinionGunnerGun_61x40_strip6", 61, 40, self.X, self.Y, self.Layer, true);
            // The arm rotates about this pivot. CreateBullet starts its spawn search from the arm
            // position that PlaceArm sets.
            this.sprArm.origin = new Vector2(58f, 25f);
            this.sprArm.CreateAnimations(level, 1, false);
            this.sprArm.DefineAnimation(6, 0, 0, 0.12f);
            this.sprArm.zOrder = self.zOrder - 1;
            this.sprArm.Visible = false;
            this.sprArm.Layer = self.Layer;
            self.addLinkedSprite(this.sprArm);
            this.armShake = new ShakerMovement(level, this.sprArm);
            this.sprArm.AddAnimator(this.armShake);

            this.distanceBasedStepSound = false;

            this.otherPirates = new List<PirateMinionMovement>();
            this.xSpeed = 2;
            this.health = 10;

            this.bulletCollision = BulletCollisionType.Reflect;

            this.enemyDamage = 15;
            this.KnockOutHero = true;
            // Captured before State is set to Patrolling below, so Reset returns to whatever
            // m_state held at this point.
            this.origState = this.State;
            this.origPos = self.Position;
            this.origFlipped = self.IsFlipped;

            this.RestoreAnimation();
            this.DontShowSightCone = true;
            this.turnCooldown = 60;
            // The first defined rectangle bounds patrol and chase movement, and all later ones are
            // sight areas. A level object therefore needs at least two rectangles, or the check
            // below throws.
            this.visibleAreas = self.definedRectangles.Skip(1).ToList();
            this.dontShootAreas = new List<Rectangle>();

            if (this.visibleAreas.Count < 1)
            {
                throw new ArgumentException("Please give one or more rectangles specifying where the pirate should be able to see.");
            }

            // The patrol mover reads anims, gravity and standStill from this object, so it must be
            // built after them.
            this.patrolMover = new RectangleBasedPatrol(level, self, this);
            this.heroFinder = new HeroFinder(level, self);
            // Entering Patrolling here makes the patrol mover idle 120 frames before its first
            // walk.
            this.State = Move.Patrolling;
            // Registering as an interactor lets other pirates find this one when they run
            // LoadAdditionalContent.
            level.interactiveObjectList.Add(this);
            level.AddToInteractors(this);
            level.effects.PrepareMetalDebris(50);
        }

        /// <summary>
        /// Needs every pirate already registered through AddToInteractors. The list of other
        /// pirates is copied once, so pirates added later are not part of this one's alarm chain.
        /// The alarm manager is fetched only when the level's npc list has that key. Without it,
        /// the alarm paths skip the chain and chase at once, and Shooting never returns to patrol
        /// by itself.
        /// </summary>
        public override void LoadAdditionalContent()
        {
            base.LoadAdditionalContent();
            
            IEnumerable<PirateMinionMovement> otherPirates = level.Interactors.Are<PirateMinionMovement>()
                .Where(p => p != this);

            if(level.npcList.ContainsKey("AlarmManager"))
            {
                this.alarmManager = level.Interactors.Is<AlarmManager>();
            }

            this.otherPirates.AddRange(otherPirates);
            this.patrolMover.LoadAdditionalContent();
        }

        /// <summary>
        /// Special actions are handled here and report true. Any other action falls through to the
        /// base damage handling.
        /// </summary>
        public override bool HurtEnemy(int damage, string action, SpriteAnimator otherMovement)
        {
            // A chest pickup trips the pirate unless it is already stunned. FallOver itself also
            // ignores the trip while the pirate is in ActivatingAlarm.
            if (action == "chestPickup" && this.State != Move.Stunned)
            {
                this.FallOver();
                return true;
            }

            if (action == "twigWeb")
            {
                // Webs bounce off with a reflection while the pirate is Shooting or SeenPlayer, or
                // when canBeWebbed is false. A pirate that is already stunned or webbed still gets
                // the hit sound and shake but keeps its state, so the web sequence does not
                // restart halfway through.
                var ignoringMove = this.State == Move.Shooting || this.State == Move.SeenPlayer;
                var ignorePlayer = this.State == Move.Stunned || this.State == Move.Webbed;

                if (canBeWebbed && !ignoringMove)
                {
                    AudioManager.PlaySound("HitChest", "break");
                    this.SetShakeAmount(2, 2, true);
                    if (!ignorePlayer)
                    {
                        this.State = Move.Webbed;
                    }
                }
                else
                {
                    BaseEnemyMovement.CreateReflection(this.sndReflect, this);
                }

                return true;
            }

            if ( action == "explode" )
            {
                this.Explode();
                return true;
            }

            return base.HurtEnemy(damage, action, otherMovement);
        }

        /// <summary>
        /// Destroys the sprite at once with explosion and debris effects. Kill, by contrast, waits
        /// 60 frames in Dying.
        /// </summary>
        private void Explode()
        {
            this.level.effects.CreateSmallExplosion( this.self.CenterPos, this.self.Layer, 0, -1 );
            this.level.effects.CreateMetalDebris( this.self.CenterX, this.self.CenterY, this.self.Layer, Rad.Random, 25, 25, 0, 4, 4, false );

            self.destroy();
        }

        /// <summary>
        /// Enters Stunned with contact damage off and the stunned flag set. The trip animation
        /// chain ends in the recovery step, where CheckAnimations restores damage to 15 and clears
        /// the flag. Nothing happens during ActivatingAlarm, so an alarm already under way cannot
        /// be interrupted by a trip.
        /// </summary>
        private void FallOver()
        {
            if (this.State != Move.ActivatingAlarm)
            {
                AudioManager.PlaySound("PirateMinionFallOver", "pirateStep2");
                this.anims.setAnimation("trip", false);
                this.anims.active = true;
                this.State = Move.Stunned;
                this.EnemyDamage = 0;
                this.stunned = true;
                this.flashDelay = 7;
                CreateHitSteamEffect(this.self.X, this.self.CenterY, 0f, 180f, 5, 8, this.self.Layer);
            }
        }

        /// <summary>
        /// Adds sight areas after construction. CheckForTarget tests every one of them.
        /// </summary>
        public void AddVisibleRects(List<Rectangle> rects)
        {
            this.visibleAreas.AddRange(rects);
        }

        /// <summary>
        /// Adds a rectangle in which a hero is never shot at, checked each frame in
        /// DoShootingAndFighting.
        /// </summary>
        public void AddDontShootRect(Rectangle rect)
        {
            this.dontShootAreas.Add(rect);
        }

        /// <summary>
        /// Sets the speed of walk animation 1. Patrol movement comes from GetMovementByFrame, which
        /// moves the pirate only when a walk frame changes, so this value also sets the walking
        /// pace.
        /// </summary>
        public float CustomWalkSpeed
        {
            set { this.anims.setAnimationSpeed(1, value); }
        }

        public TextureSprite Self
        {
            get { return this.self; }
        }

        /// <summary>
        /// Touching the hero while Shooting switches to Slashing, and in any other state it raises
        /// the alarm. Both play the slash animation, hide the arm and face the hero. The base
        /// handler then runs, except for a stunned pirate, which returns early without it.
        /// </summary>
        public override void CollisionWithPlayer(TextureSprite sprHero)
        {
            if (this.canMeleeHero)
            {
                if (this.m_state == Move.Stunned)
                    return;

                // Slashing falls back into Shooting once the slash animation finishes, in Update.
                this.State = this.m_state == Move.Shooting ?
                    Move.Slashing :
                    Move.ActivatingAlarm;
                
                this.anims.setAnimation("slash", false, 5);

                if (this.sprArm != null)
                {
                    this.sprArm.Visible = false;
                }

                this.turnCooldown = 60;
                this.self.IsFlipped = sprHero.X > this.self.X;
            }


            base.CollisionWithPlayer(sprHero);
        }

        /// <summary>
        /// Lets outside code jump straight into the fight state, with the full Shooting entry
        /// (facing the hero, arm out).
        /// </summary>
        public void EnterShootingMode()
        {
            this.State = Move.Shooting;
        }

        /// <summary>
        /// Enum.Parse is case sensitive and throws on a name that is not a Move value.
        /// </summary>
        public void SetState(string state)
        {
            this.State = (Move)Enum.Parse(typeof(Move), state);
        }

        /// <summary>
        /// Called by other objects to report a point of interest. State is assigned first on
        /// purpose: its Suspicious entry sets chaseDelay to 30 and gotoIdleDelay to 120 and faces
        /// the hero, and the bands below then overwrite those delays with 60 and 120. A stunned
        /// pirate ignores the report entirely.
        /// </summary>
        public virtual void Spot(Vector2 spotPos, SpriteAnimator movement)
        {
            if (this.State == Move.Stunned)
                return;

            this.posOfInterest = spotPos;

            // The three bands are tested one after another. (225°, 315°) is the arc the code calls
            // upward. (135°, 225°) faces left. (315°, 405°) faces right. A direction outside all
            // three leaves the pirate Suspicious with the entry's delays and facing.
            var posAngle = Rad.Direction(this.self.Pos, spotPos);
            var upwardArcStart = Rad.FromDeg(225);
            var upwardArcEnd = Rad.FromDeg(315);

            this.State = Move.Suspicious;

            if (posAngle > upwardArcStart && posAngle < upwardArcEnd)
            {
                // Aims up. Animation 7 also makes CheckForTarget accept a 128 by 250 zone straight
                // above the pirate.
                this.anims.setAnimation(7);
                this.chaseDelay = 60;
                this.gotoIdleDelay = 120;
                this.self.IsFlipped = spotPos.X > this.self.X;
                this.sprArm.Visible = true;

                // Example: facing left gives the arm 45°, and facing right gives 135°. 135 lies in
                // (90, 270), so that arm is flipped vertically, the same rule AimStraightAhead and
                // the Shooting entry apply.
                this.sprArm.angle = Geometry.Rad(45);

                if (self.IsFlipped)
                {
                    this.sprArm.angle = Geometry.Rad(135);
                }

                if (this.sprArm.angle > Geometry.Rad(90) && this.sprArm.angle < Geometry.Rad(270))
                {
                    this.sprArm.flipped = SpriteEffects.FlipVertically;
                }
                else
                {
                    this.sprArm.flipped = SpriteEffects.None;
                }
            }
            // A side band faces the pirate toward the point and stores the reporting movement,
            // which sends Suspicious into its walk-over branch.
            if (posAngle > Rad.FromDeg(135) && posAngle < Rad.FromDeg(225))
            {
                this.self.IsFlipped = false;
                this.anims.setAnimation(0);
                this.chaseDelay = 60;
                this.gotoIdleDelay = 120;
                this.movementOfInterest = movement;
            }
            if (posAngle > Rad.FromDeg(315) && posAngle < Rad.FromDeg(405))
            {
                this.self.IsFlipped = true;
                this.anims.setAnimation(0);
                this.chaseDelay = 60;
                this.gotoIdleDelay = 120;
                this.movementOfInterest = movement;
            }
        }

        /// <summary>
        /// The setter is the entry action of each state and always hides the arm first; Shooting
        /// shows it again. Writing m_state directly, as at the end of Slashing and in stun
        /// recovery, switches state without any of this work.
        /// </summary>
        protected Move State
        {
            get { return this.m_state; }
            set
            {
                
                m_state = value;
                this.sprArm.Visible = false;
                
                switch (m_state)
                {
                    // Patrolling entry: the patrol mover idles 120 frames before it walks again.
                    case Move.Patrolling:
                        this.anims.setAnimation(0);
                        this.gravity.active = true;
                        this.patrolMover.SetIdleTimer(120);
                        break;

                    // Entering SeenPlayer or Suspicious restarts the surprise squash, plays the
                    // spot effect and faces the hero. It skips the idle animation and the turn
                    // while webBreak plays, so the escape animation is not cut short.
                    case Move.SeenPlayer:
                    case Move.Suspicious:
                        this.surpriseRatio = 0;
                        this.gravity.active = true;
                        this.chaseDelay = 30;
                        this.gotoIdleDelay = 120;
                        
                        this.CreateSpotEffect();

                        if( this.anims.AnimationPlaying != "webBreak" )
                        {
                            this.anims.PlayAnimation(0);
                            this.self.IsFlipped = hero.X > this.self.X;
                        }
                        break;

                    // Alarm entry. chaseDelay 60 is the wait before the first other pirate is
                    // cued. Coming out of webBreak it is 1, so the chain starts on the next
                    // update. The alarm manager, when present, is triggered on every entry.
                    case Move.ActivatingAlarm:
                        this.HeroSpotted = true;
                        this.chaseDelay = 60;
                        this.gotoIdleDelay = 120;
                        this.currentPirate = 0;

                        if (this.anims.AnimationPlaying != "webBreak")
                        {
                            this.anims.PlayAnimation(0);
                        }
                        else
                        {
                            this.chaseDelay = 1;
                            this.gotoIdleDelay = 1;
                        }

                        if (this.alarmManager != null)
                        {
                            this.alarmManager.ActivateAlarm();
                        }

                        break;

                    // Shooting entry: patrol speed is zeroed and the pirate faces the hero with
                    // the arm level. That is 180° and flipped vertically when the hero is to the
                    // right, and 0° when it is not.
                    case Move.Shooting:
                        this.xSpeed = 0;
                        this.sprArm.Visible = true;
                        this.gravity.active = true;

                        if (this.level.hero.X > this.self.X)
                        {
                            this.sprArm.angle = Geometry.Rad(180);
                            this.self.IsFlipped = true;
                        }
                        else
                        {
                            this.sprArm.angle = Geometry.Rad(0);
                            this.self.IsFlipped = false;
                        }

                        if (this.sprArm.angle > Geometry.Rad(90) && this.sprArm.angle < Geometry.Rad(270))
                        {
                            this.sprArm.flipped = SpriteEffects.FlipVertically;
                        }
                        else
                        {
                            this.sprArm.flipped = SpriteEffects.None;
                        }

                        this.sprArm.Visible = true;
                        this.anims.PlayAnimation(9);

                        break;

                    // Only starts the trapped animation. The Webbed branch of Update carries the
                    // escape forward from there.
                    case Move.Webbed:
                        this.anims.PlayAnimation("webTrapped", false);
                        break;

                    // Turreting turns gravity off. Only the Patrolling, SeenPlayer, Suspicious and
                    // Shooting entries turn it back on.
                    case Move.Turreting:
                        this.gravity.active = false;
                        break;

                    // Update counts this down and explodes the pirate when it reaches 0.
                    case Move.Dying:
                        this.deathTimer = 60;

                        break;

                    // Stunned needs no entry work, because FallOver sets the animation, damage and
                    // flags itself before assigning the state.
                    case Move.Stunned:
                        break;

                    case Move.SearchForOtus:
                        break;
                    case Move.Slashing:
                        break;
                }
            }
        }

        /// <summary>
        /// Places the surprise mark 22 px to the side the pirate faces and 80 px above its
        /// position. It plays 5 frames, then fades out through FadeOutAndDestroy, and is drawn one
        /// zOrder above the body.
        /// </summary>
        private void CreateSpotEffect()
        {
            AudioManager.PlaySound("PirateMinionCreateSpotEffect", "spot");
            var posX = self.X - 22;
            if ( this.self.IsFlipped)
            {
                posX = self.X + 22;
            }

            var surprise= TextureSprite.CreateSprite(this.level, "Effects\\surpriseEffect_39x30_strip5", 39, 30, posX, self.Y - 80, this.self.Layer, true);
            surprise.AddAnimator(new LightweightAnimator(level, surprise, 5, 0.1f, false, false));
            surprise.AddAnimator(new FadeOutAndDestroy( level, surprise, 0.05f, 30, false ));
            surprise.IsFlipped = !this.self.IsFlipped;
            surprise.setOriginMiddle();
            surprise.zOrder = this.self.zOrder + 1;
        }

        /// <summary>
        /// A projectile hit trips the pirate, flashing for 3 frames. Other bullets, except the
        /// GeddyHammer type, raise the alarm and stop patrol speed. flashDelay doubles as a
        /// cooldown here: while it is above 0 further bullets are ignored, so a burst counts once
        /// per 15 frames.
        /// </summary>
        public override void bulletDamage(BulletMovements.BulletMovement bullet, Sprite parent, int damage, bool isProjectile, LightweightBullet newBullet = null)
        {
            if (isProjectile)
            {
                this.FallOver();
                this.flashDelay = 3;
                return;
            }

            BulletType bulletType = bullet.bulletType;
            if (bulletType != BulletType.GeddyHammer && this.flashDelay == 0)
            {
                this.State = Move.ActivatingAlarm;
                this.xSpeed = 0f;
                this.flashDelay = 15;
            }
        }

        /// <summary>
        /// Tints the body shader red, removes contact damage and enters Dying, which explodes and
        /// destroys the sprite 60 frames later.
        /// </summary>
        public void Kill()
        {
            AudioManager.PlaySound("PirateMinionKill", "sndEnemyDeath");
            this.SetShakeAmount(6, 0, true);
            CreateWhiteCircleEffect(this.self.CenterX, this.self.CenterY, 1f);
            CreateHitSteamEffect(this.self.CenterX, this.self.CenterY, Utility.ToRadians(360));
            var colShader = this.self.SpriteRenderer.shader as FullColorShader;
            if (colShader != null)
            {
                colShader.SetColor(Color.Red);
            }
            this.enemyDamage = 0;
            this.State = Move.Dying;
        }

        /// <summary>
        /// Nothing runs for a pirate the level reports as disabled. The state switch runs only
        /// while active. The helpers after it (surprise squash, gunner chasing, arm placement,
        /// collisions, animations, flashing) run on every enabled frame in this fixed order, so
        /// PlaceArm sees the arm angle set earlier in the same frame.
        /// </summary>
        public override void Update(Sprite parent)
        {
            if (!this.level.CheckEnemyEnabled(this.self))
            {
                return;
            }
            
            if (this.active)
            {
                // Refreshes xSpeed from the walk animation before the Patrolling branch hands it
                // to the patrol mover.
                this.CheckFootMovement();

                switch (this.State)
                {
                    case Move.Patrolling:
                        // Hearing range is 100 px. Any change in whether the hero can be heard
                        // makes the patrol mover stop and wait, facing the hero.
                        float distToHero = this.self.DistanceTo(this.level.hero);

                        bool canHear = distToHero < 100;
                        this.patrolMover.CanHearHero = canHear;
                        this.patrolMover.XSpeed = xSpeed;
                        this.patrolMover.Update(parent);
                        // Seeing the hero inside CheckForTarget switches the pirate to SeenPlayer.
                        this.CheckForTarget(hero);
                        var gunner = level.sprGunner;
                        float distToGunner = gunner.DistanceTo(this.level.hero);

                        // A gunner that the hero is not carrying and that the pirate can see is
                        // teleported away, but only when it stands within 100 px of the hero.
                        if (level.heroMove.CarryingSprite != gunner)
                        {
                            if (this.CheckForTarget(gunner))
                            {
                                if (distToGunner < 100)
                                    this.level.callGunners.TeleportAwayCurrentGunner();
                            }
                        }

                        break;

                    // Replays aim animation 7. On frame 6 it restarts at most twice, and on frames
                    // 8 to 10 a hero up to 200 px to the right starts the chase.
                    case Move.Turreting:
                        this.anims.PlayAnimation(7);
                        switch (this.anims.CurrentFrame)
                        {
                            case 6:
                                if (this.numberShotsTurret < 2)
                                {
                                    this.numberShotsTurret++;
                                    this.anims.PlayAnimation(7, true);
                                }
                                break;
                            case 8:
                            case 9:
                            case 10:
                                if (hero.X > this.self.X
                                && hero.X - self.X < 200)
                                {
                                    this.StartChasing();
                                }
                                break;
                        }

                        if (this.anims.AnimationFinished)
                        {
                            this.anims.PlayAnimation(7, true);
                        }

                        break;

                    // Alarm chain. When chaseDelay reaches 0 the next other pirate plays jump-down
                    // animation 6, unless it is mid-slash. If the pirate after it is on screen,
                    // the next cue follows in 40 frames. Otherwise chaseDelay goes to -5 and
                    // counts up, and the chase starts 5 frames later. Example with three pirates
                    // all on screen: cues at 60, 100 and 140 frames, chase at 145. Without an
                    // alarm manager or other pirates, the chase starts as soon as the first delay
                    // ends.
                    case Move.ActivatingAlarm:
                    {
                            if (this.chaseDelay > 0)
                            {
                                this.chaseDelay--;
                                if (this.chaseDelay == 0)
                                {
                                    var pirateList = this.otherPirates;

                                    if (pirateList != null && this.currentPirate < pirateList.Count)
                                    {
                                        if (this.alarmManager != null)
                                        {
                                            var pirate = pirateList[this.currentPirate];
                                            if (pirate.anims.AnimationPlaying != "slash")
                                            {
                                                pirate.anims.PlayAnimation(6);
                                            }
                                            this.currentPirate++;
                                            // Only a pirate that is on screen extends the chain.
                                            // The first one off screen ends it, even if later ones
                                            // in the list are visible.
                                            if (this.currentPirate < pirateList.Count
                                            && pirateList[this.currentPirate].self.IsInsideView(level))
                                            {
                                                this.chaseDelay = 40;
                                                this.gotoIdleDelay = 90;
                                            }
                                            else
                                            {
                                                this.chaseDelay = -5;
                                                this.gotoIdleDelay = -30;
                                            }
                                        }
                                        else
                                        {
                                            this.StartChasing();
                                        }
                                    }
                                    else
                                    {
                                        this.StartChasing();
                                    }
                                }
                            }
                            else if (this.chaseDelay < 0)
                            {
                                this.chaseDelay++;
                                if (this.chaseDelay == 0)
                                {
                                    this.StartChasing();
                                }
                            }

                        }
                        break;
                    // For chaseDelay frames (30 from the entry) targets are not checked. After
                    // that, a hero or gunner still in sight raises the alarm. If gotoIdleDelay,
                    // 120 from the entry, runs out first, the pirate goes back to patrolling.
                    case Move.SeenPlayer:
                        this.chaseDelay--;
                        if (this.chaseDelay <= 0)
                        {
                            bool foundTarget = false;
                            // Both calls always run because of |=. While in SeenPlayer,
                            // CheckForTarget returns true for any target it finds.
                            foundTarget |= this.CheckForTarget(level.hero);
                            foundTarget |= this.CheckForTarget(level.sprGunner);
                            if (foundTarget)
                            {
                                this.State = Move.ActivatingAlarm;
                            }
                        }
                        this.gotoIdleDelay--;
                        if (this.gotoIdleDelay <= 0)
                        {
                            this.State = Move.Patrolling;
                            this.anims.setAnimation(0);
                        }
                        break;
                    // With a movement to investigate, the pirate waits chaseDelay frames, then
                    // walks at speed 2 to 48 px right of that movement with random turns off. It
                    // returns to Patrolling once the patrol mover reports Waiting. Without one, it
                    // waits and then raises the alarm on seeing the hero or gunner. In both cases
                    // gotoIdleDelay ends the suspicion.
                    case Move.Suspicious:
                        if (this.movementOfInterest != null)
                        {
                            if (this.chaseDelay > 0)
                            {
                                this.chaseDelay--;
                                if (this.chaseDelay <= 0)
                                {
                                    this.patrolMover.EnableRandomTurn(false);
                                    this.patrolMover.SetTargetX(this.movementOfInterest.self.X + 48);
                                    this.patrolMover.XSpeed = 2;
                                }
                            }
                            else
                            {
                                // The patrol mover is stepped only after the delay, so during the
                                // wait the pirate stands still.
                                this.patrolMover.Update(parent);

                                if (this.patrolMover.IsWaiting())
                                {
                                    this.State = Move.Patrolling;
                                }
                            }
                        }
                        else
                        {
                            if (this.chaseDelay > 0)
                                this.chaseDelay--;
                            else
                            {
                                bool foundTarget = false;
                                foundTarget |= this.CheckForTarget(level.hero);
                                foundTarget |= this.CheckForTarget(level.sprGunner);
                                if (foundTarget)
                                {
                                    this.State = Move.ActivatingAlarm;
                                }
                            }
                        }

                        if (this.gotoIdleDelay > 0)
                        {
                            this.gotoIdleDelay--;

                            if (this.gotoIdleDelay <= 0)
                            {
                                this.State = Move.Patrolling;
                            }
                        }
                        break;

                        // After the slash the pirate goes back to the aiming stance. Writing
                        // m_state skips the Shooting entry, so facing and arm angle stay as the
                        // slash left them until the chase logic turns the pirate.
                        case Move.Slashing:
                        {
                        if (this.anims.AnimationFinished)
                        {
                            this.anims.setAnimation(9);
                            this.turnCooldown = 60;
                            this.sprArm.Visible = true;
                            this.m_state = Move.Shooting;
                        }
                        break;

                        }
                    // Runs one frame of fighting, then checks whether the alarm has ended. With
                    // the base CheckBackToPatrolling and no alarm manager, the pirate stays in
                    // this state.
                    case Move.Shooting:
                        this.DoShootingAndFighting();
                        this.CheckBackToPatrolling();

                        break;

                    // Steps the web escape by animation name: trapped, then charge, then break
                    // (which also triggers the alarm manager), then ActivatingAlarm.
                    // CheckAnimations reacts to the same animations, numbered 14 to 16, later in
                    // the frame.
                    case Move.Webbed:
                        switch( this.anims.AnimationPlaying )
                        {
                            case "webTrapped":
                                if( this.anims.AnimationFinished )
                                {
                                    this.anims.PlayAnimation( "webCharge", false );
                                }
                                break;

                            case "webCharge":
                                if( this.anims.AnimationFinished )
                                {
                                    if( this.alarmManager != null )
                                    {
                                        this.alarmManager.ActivateAlarm();
                                    }
                                    this.anims.PlayAnimation( "webBreak", false );
                                }
                                break;

                            case "webBreak":
                                if( this.anims.AnimationFinished )
                                {
                                    this.State = Move.ActivatingAlarm;
                                }
                                break;
                        }
                        break;

                    // Explodes and destroys the sprite when the 60-frame timer set by the Dying
                    // entry reaches exactly 0.
                    case Move.Dying:
                        this.deathTimer--;

                        if (this.deathTimer == 0)
                        {
                            AudioManager.PlaySound( "PirateMinionExplode", "sndExplosionSmall2" );
                            this.level.effects.CreateExplosionEffect( this.self.CenterX, this.self.CenterY, this.level.spriteLayer );
                            this.self.destroy();
                        }
                        break;
                }
            }

            this.UpdateSurpriseEffect();
            this.ChaseAwayGunners();
            this.PlaceArm();
            this.UpdateBalance();
            this.CheckTurn();
            this.CheckCollisions();
            this.CheckAnimations();
            this.CheckFlashing();
            base.Update(parent);
        }

        /// <summary>
        /// In every state but Dying, Stunned and Webbed, it teleports away any gunner that is
        /// standing on ground inside the pirate's rectangle inflated by 100 and 40 and not carried
        /// by the hero. This happens only while the level's game event queue is empty.
        /// </summary>
        private void ChaseAwayGunners()
        {
            switch(this.State)
            {
                case Move.SeenPlayer:
                case Move.Patrolling:
                case Move.Turreting:
                case Move.Shooting:
                case Move.ActivatingAlarm:
                case Move.SearchForOtus:
                case Move.Slashing:
                case Move.Suspicious:
                    var gunners = level.gunnerList;

                    foreach (var gunner in gunners)
                    {
                        if (level.gameEvents.isEmpty() && level.heroMove.CarryingSprite != gunner)
                        {
                            if (self.DestinationRect.WithInflate(100, 40)
                                .Intersects(gunner.collisionRect))
                            {
                                var gunner_grav = gunner.GetAnimator<Gravity>();

                                if (gunner_grav != null && gunner_grav.CheckBottom())
                                {
                                    this.level.callGunners.TeleportAway(gunner);
                                }
                            }
                        }
                    }

                    break;
            }
        }

        /// <summary>
        /// surpriseRatio climbs 0.08 per frame, so the effect lasts 13 frames (0.08 × 13 = 1.04,
        /// clamped to 1). Width tweens on the ratio times 1.2 and finishes its Hop by frame 11,
        /// while height takes all 13. The exact sprite size is restored on the last frame. A new
        /// pirate starts at 0, so the effect also plays once after spawning.
        /// </summary>
        private void UpdateSurpriseEffect()
        {
            if (this.surpriseRatio < 1)
            {
                this.surpriseRatio += 0.08f;
                this.surpriseRatio = this.surpriseRatio.Clamp(0, 1);
                int currWidth = (int)Tween.ByFunction(self.Width, self.Width-10, (this.surpriseRatio * 1.2f).Clamp(0, 1), Tween.Hop);
                int currHeight = (int)Tween.ByFunction(self.Height, self.Height+10, this.surpriseRatio, Tween.Hop);
                self.SetDestinationRectBounds(currWidth, currHeight);
                if (this.surpriseRatio >= 1)
                    self.SetDestinationRectBounds(self.Width, self.Height);
            }
        }

        /// <summary>
        /// Returns to Patrolling once an alarm manager exists and its alarm is off. The patrol
        /// mover's float X is synced first because the mover places the sprite from its own
        /// accumulator; without this the pirate would jump back to where it stopped patrolling.
        /// </summary>
        protected virtual void CheckBackToPatrolling()
        {
            if( this.alarmManager != null
            && !this.alarmManager.AlarmActive)
            {
                this.patrolMover.X = this.self.X;
                this.State = Move.Patrolling;
            }
        }

        /// <summary>
        /// One frame of combat. First the aim-and-fire timer, then, unless stunned, either holding
        /// the aiming stance (ShouldSlowDown) or running at the hero, and last the bullet release
        /// timed to the arm animation.
        /// </summary>
        protected void DoShootingAndFighting()
        {
            var distance = Geometry.PointDistance(
                new Vector2(this.self.X, this.self.Y),
                new Vector2(this.hero.X, this.hero.Y));

            var camRect = this.level.cam.GetViewRect();
            int rectHorzInflate = (camRect.Width - 400) / 2;
            int rectVertInflate = (camRect.Height - 300) / 2;
            camRect.Inflate(-rectHorzInflate, -rectVertInflate);

            // The hero counts as in the firing cone when its direction is within 120° of -90°. It
            // is reachable only when the pirate is on screen, the hero is within 450 px and the
            // hero is in no don't-shoot rectangle.
            var angleToHero = this.self.PointDirection(hero);
            var angleDistanceHero = Geometry.AngleDistance(angleToHero, -Geometry.Rad(90));
            var heroInTargetCone = Utility.Abs(angleDistanceHero) < Geometry.Rad(120);

            var isReachable = self.IsInsideView(this.level) && heroInTargetCone && (distance < 450);

            foreach (var rect in this.dontShootAreas)
            {
                isReachable &= !this.level.hero.CollidesWith(rect);
            }

            // Timer cycle. When idle it restarts at 30 with the arm level. At 15 the arm swings
            // toward the hero's centre, shakes and plays the reload sound. At 0 StartShooting
            // plays the arm animation and reloads the timer from GetShootDelay. The first volley
            // therefore comes 30 frames after the hero becomes reachable and later ones every 90,
            // and losing reach at any point resets the cycle.
            if ( isReachable )
            {
                if( shootTimer > 0 )
                {
                    shootTimer--;

                    if(shootTimer == 15)
                    {
                        Rad angleToFireAt = Rad.Direction(this.sprArm.Pos, this.hero.Center.AsVector2());

                        SetArmAngle(angleToFireAt);
                        // The body turns to match the side the arm now points to, so the pirate
                        // never fires over its shoulder.
                        self.IsFlipped = this.sprArm.flipped == SpriteEffects.FlipVertically;
                        this.armShake.SetShakeAmount(3, 3, true);
                        AudioManager.PlaySoundPitched("PirateMinionStartShoot", "reload", 0.75f, 0f, true);
                    }
                    if(shootTimer <= 0 )
                    {
                        this.StartShooting();
                    }

                }
                else
                {
                    this.shootTimer = 30;
                    this.AimStraightAhead();
                }
            }
            else
            {
                this.shootTimer = 0;
                this.AimStraightAhead();
            }

            // A stunned pirate keeps its timer running but skips movement and the bullet release
            // at the end of this method.
            if (this.stunned)
            {
                return;
            }

            if( this.grabWebCooldown > 0 )
            {
                this.heroMovement.InputDisabled.AddRequest( "grabbedbypirate" );
                this.heroMovement.animator.setAnimation( 18 );
                if (this.grabWebCooldown == 2)
                    this.level.heroMove.HurtPlayer(1, true, true, true, 30, null, 30, 0, 0, 30, false);
                this.grabWebCooldown--;
                if(this.grabWebCooldown <= 0 )
                {
                    AudioManager.PlaySound( "PirateMinionGrabWeb", "sndEnemyDeath2" );
                    this.anims.setAnimation(0);
                    this.turnCooldown = 120;

                    this.sprArm.Y = this.hero.Y;
                    if( this.hero.X < this.self.X )
                    {
                        this.sprArm.X = this.hero.X - 8;
                    }
                    else
                    {
                        this.sprArm.X = this.hero.X + 8;
                    }


                    this.heroMovement.HurtPlayer(1, true, true, false, 30, this.sprArm, 30, 0, 0, 0, false);
                    this.heroMovement.InputDisabled.CancelRequest("grabbedbypirate");

                    this.heroMovement.TeleportGunnerOut();

                    if (this._grabbedWebAnchor != null)
                    {
                        this._grabbedWebAnchor.DestroyWebs();
                        this._grabbedWebAnchor = null;
                    }
                }
                return;
            }

            // While slowing down, the pirate stands in animation 9 with the arm out. Each time
            // turnCooldown runs out, it faces the hero, levels the arm if it points the wrong way
            // and checks the path ahead before deciding whether to run.
            bool shouldSlowDown = this.ShouldSlowDown();
            if (shouldSlowDown)
            {
                if (this.anims.CurrentAnimation != 9)
                {
                    this.anims.PlayAnimation(9);
                    this.sprArm.Visible = true;
                    this.turnCooldown = 60;
                }
                else if (this.turnCooldown > 0)
                {
                    this.turnCooldown--;

                    if (this.turnCooldown <= 0)
                    {
                        this.self.IsFlipped = this.hero.X > this.self.X;

                        bool isArmPointingLeft = this.sprArm.flipped != SpriteEffects.FlipVertically;
                        bool isFacingLeft = !this.self.IsFlipped;
                        
                        if( isArmPointingLeft != isFacingLeft )
                        {
                            this.AimStraightAhead();
                        }

                        bool isHittingObstacle = false;

                        // X is nudged one pixel and then put back, so that CheckRight or CheckLeft
                        // and the tile check test the position the pirate would take next. Going
                        // past the first rectangle's edge also counts as blocked.
                        if (this.self.IsFlipped)
                        {
                            this.self.X++;
                            if (this.level.col.CheckRight(self, this.gravity) || !this.level.col.IsRightTileNotEmpty(self, this.gravity, 0))
                            {
                                isHittingObstacle = true;
                            }
                            isHittingObstacle |= this.self.definedRectangles[0].Right < this.self.X;
                            this.self.X--;
                        }
                        else
                        {
                            this.self.X--;
                            if (this.level.col.CheckLeft(self, this.gravity) || !this.level.col.IsLeftTileNotEmpty(self, this.gravity, 0))
                            {
                                isHittingObstacle = true;
                            }
                            isHittingObstacle |= this.self.X < this.self.definedRectangles[0].Left;
                            this.self.X++;
                        }

                        var horzDistanceToHero = Geometry.Distance( this.self.X, this.hero.X );
                        // It starts running again only with a clear path, more than 128 px from
                        // the hero and more than 16 px from it horizontally. Either way it decides
                        // again 30 frames later.
                        if( !isHittingObstacle && distance > 128 && horzDistanceToHero > 16 )
                        {
                            this.anims.setAnimation(3);
                            this.anims.setAnimationSpeed(3, 0.12f);
                            this.sprArm.Visible = true;
                            this.turnCooldown = 30;
                        }
                        else
                        {
                            this.turnCooldown = 30;
                        }

                        // The subclass hook runs whenever the check ahead finds a block, whether
                        // or not the pirate would have run.
                        if(isHittingObstacle)
                        {
                            this.OnCollisionDuringChase();
                        }
                    }
                }
            }
            else
            {
                // Running: the aiming stance switches to run animation 3. Its speed value then
                // falls by 0.002 per frame from the 0.12 set when running starts, down to about
                // 0.05, which takes about 35 frames.
                if (this.anims.CurrentAnimation == 9)
                {
                    this.anims.PlayAnimation(3);
                }

                if (this.anims.CurrentAnimation == 3)
                {
                    var change = 0;
                    var frame = anims.CurrentFrame;

                    var _curSpeed = anims.GetAnimationSpeed(3);
                    if (_curSpeed > 0.05f)
                    {
                        _curSpeed -= 0.002f;
                        anims.setAnimationSpeed(3, _curSpeed);
                    }

                    // Movement happens only on the update where a new run frame appears: 9, 8, 8,
                    // 7, 8, 8, 7 and 6 px for frames 0 to 7, 61 px per cycle. Step sounds play on
                    // frames 2 and 6, and the distance is negated when facing left.
                    if (frame != anims.LastFrame)
                    {
                        switch (frame)
                        {
                            case 0:
                                change = 9;
                                break;
                            case 1:
                                change = 8;
                                break;
                            case 2:
                                change = 8;
                                AudioManager.PlaySound("PirateMinionStep", "pirateStep2");
                                break;
                            case 3:
                                change = 7;
                                break;
                            case 4:
                                change = 8;
                                break;
                            case 5:
                                change = 8;
                                break;
                            case 6:
                                change = 7;
                                AudioManager.PlaySound("PirateMinionStep", "pirateStep2");
                                break;
                            case 7:
                                change = 6;
                                break;
                        }
                    }

                    if (!this.self.IsFlipped)
                    {
                        change = -change;
                    }

                    var hitSomething = false;

                    // The move is applied one pixel at a time so the pirate stops flush at a wall
                    // or edge. The blocked pixel is undone, the pirate drops back to the aiming
                    // stance with a 60-frame cooldown, and the chase hook runs.
                    while (change != 0)
                    {
                        if (change > 0)
                        {
                            this.self.X++;
                            change--;
                            if (this.level.col.CheckRight(this.self, this.gravity) || !this.level.col.IsRightTileNotEmpty(this.self, this.gravity, 0))
                            {
                                this.self.X--;
                                change = 0;
                                this.anims.PlayAnimation(9);
                                this.turnCooldown = 60;
                                hitSomething = true;
                            }
                        }
                        else
                        {
                            this.self.X--;
                            change++;
                            if ( this.level.col.CheckLeft(self, this.gravity) || !this.level.col.IsLeftTileNotEmpty(self, this.gravity, 0))
                            {
                                this.self.X++;
                                change = 0;
                                this.anims.PlayAnimation(9);
                                this.turnCooldown = 60;
                                hitSomething = true;
                            }
                        }
                    }

                    if (hitSomething)
                    {
                        this.OnCollisionDuringChase();
                    }
                }
            }

            // Bullets leave on arm frame 2, once per pass through that frame. bulletHasBeenShot
            // resets on any other frame.
            if (this.sprArm.Animator.CurrentFrame == 2)
            {
                if (!this.bulletHasBeenShot)
                {
                    this.bulletHasBeenShot = true;

                    this.FireBullets();
                }
            }
            else
            {
                this.bulletHasBeenShot = false;
            }
        }

        /// <summary>
        /// Hook for subclasses, called when the check ahead or a run step is blocked. It does
        /// nothing here.
        /// </summary>
        protected virtual void OnCollisionDuringChase()
        {
            
        }

        /// <summary>
        /// True when the way ahead in the facing direction is blocked by a wall, an empty tile or
        /// the first rectangle's edge. It is also true when the hero is more than 60 px away
        /// vertically and at the same time within 16 px horizontally or within 128 px in a straight
        /// line. Example: a hero 100 px up and 50 px to the side is about 112 px away, so the
        /// pirate stops and aims instead of running underneath.
        /// </summary>
        protected virtual bool ShouldSlowDown()
        {
            var distance = Geometry.PointDistance(
                new Vector2(this.self.X, this.self.Y),
                new Vector2(this.hero.X, this.hero.Y));

            var horzDistanceToHero = Geometry.Distance(this.self.X, this.hero.X);
            var vertDistanceToHero = Geometry.Distance(this.self.Y, this.hero.Y);

            var isHittingObstacle = false;
            if (this.self.IsFlipped)
            {
                if (this.level.col.CheckRight(self, this.gravity) || !this.level.col.IsRightTileNotEmpty(self, this.gravity, 0))
                {
                    isHittingObstacle = true;
                }
                isHittingObstacle |= this.self.definedRectangles[0].Right < this.self.X;
            }
            else
            {
                if (this.level.col.CheckLeft(self, this.gravity) || !this.level.col.IsLeftTileNotEmpty(self, this.gravity, 0))
                {
                    isHittingObstacle = true;
                }
                isHittingObstacle |= this.self.X < this.self.definedRectangles[0].Left;
            }

            // spottedHero here only means the vertical gap is above 60 px. A hero at roughly the
            // same height never triggers the too-close rule.
            var spottedHero = vertDistanceToHero > 60;
            var tooCloseToShoot = spottedHero && (horzDistanceToHero <= 16 || Utility.Abs(distance) <= 128);

            return tooCloseToShoot || isHittingObstacle;
        }

        /// <summary>
        /// Fires three bullets, at 20° either side of the arm's aim and straight along it.
        /// Subclasses can override the pattern.
        /// </summary>
        protected virtual void FireBullets()
        {
            CreateBullet(Rad.FromDeg(-20));
            CreateBullet(Rad.FromDeg(0));
            CreateBullet(Rad.FromDeg(20));
        }

        private void UpdateBalance()
        {
            if (this.balanceTimer > 0)
            {
                this.balanceTimer--;

                if (this.balanceTimer <= 0)
                {
                    this.health = 5;
                }
            }
        }

        /// <summary>
        /// Facing right (IsFlipped), the arm angle is 180° and the arm is flipped vertically;
        /// facing left, it is 0°. CreateBullet adds 180° to get the firing direction, so both cases
        /// fire forward.
        /// </summary>
        protected void AimStraightAhead()
        {
            this.sprArm.angle = this.self.IsFlipped ? Geometry.Rad(180) : Geometry.Rad(0);
            if (this.sprArm.angle > Geometry.Rad(90) && this.sprArm.angle < Geometry.Rad(270))
            {
                this.sprArm.flipped = SpriteEffects.FlipVertically;
            }
            else
            {
                this.sprArm.flipped = SpriteEffects.None;
            }
        }

        /// <summary>
        /// Frames between volleys. Subclasses change the rate of fire by overriding this.
        /// </summary>
        protected virtual int GetShootDelay()
        {
            return 90;
        }

        /// <summary>
        /// Restarting arm animation 0 is what actually fires, because DoShootingAndFighting
        /// releases bullets when that animation reaches frame 2.
        /// </summary>
        protected void StartShooting()
        {
            this.shootTimer = GetShootDelay();
            this.sprArm.Animator.PlayAnimation(0, true);
        }

        /// <summary>
        /// Aims at the hero only when the hero is on the side the pirate faces; otherwise the arm
        /// is levelled. The local isEnemyLeft holds IsFlipped, which is true when facing right.
        /// </summary>
        private void PointGunTowardsHero()
        {
            bool isEnemyLeft = this.self.IsFlipped;

            Rad angleToHero = Rad.Direction(this.sprArm.Pos, this.hero.Pos);
            bool isHeroLeft = angleToHero > Rad.FromDeg(90) && angleToHero < Rad.FromDeg(270);
            bool isHeroRight = !isHeroLeft;

            if( isEnemyLeft != isHeroRight )
            {
                this.AimStraightAhead();
            }
            else
            {
                this.SetArmAngle(angleToHero);
            }
        }

        /// <summary>
        /// Takes a firing direction and stores its opposite, because the arm's angle points away
        /// from where CreateBullet fires, and CreateBullet adds 180° back. The vertical flip
        /// follows whether the stored angle lies within [-90°, 90°].
        /// </summary>
        protected void SetArmAngle(Rad angle)
        {
            angle += Rad.Pi;
            this.sprArm.angle = angle;
            bool isArmRightSide = angle >= Rad.FromDeg(-90) && angle <= Rad.FromDeg(90);
            this.sprArm.flipped = isArmRightSide ? SpriteEffects.None : SpriteEffects.FlipVertically;
        }

        /// <summary>
        /// Debug-only visualisation, present only in DEBUG builds and switched off by
        /// DontShowSightCone. On odd ticks it drops a tiny sprite at a random point in a 300 by 220
        /// box in front of the pirate. The sprite stays and animates only when it lies inside the
        /// second defined rectangle and passes the precise cone test.
        /// </summary>
        [Conditional("DEBUG")]
        private void SpawnSightShower()
        {
            if (this.DontShowSightCone)
                return;

            if( this.level.ticks % 2 == 0 )
            {
                return;
            }
            var mod_left = this.self.IsFlipped ? 0 : -300;
            var mod_right = this.self.IsFlipped ? 300 : 0;
            var x1 = self.X + mod_left;
            var x2 = self.X + mod_right;
            var y1 = self.Y - 200;
            var y2 = self.Y + 20;

            int xDist = x2 - x1;
            int yDist = y2 - y1;

            var x = x1 + Utility.Randomize(xDist);
            var y = y1 + Utility.Randomize(yDist);

            var sprite = TextureSprite.CreateSprite(level, "Effects\\flair_35x37_strip13", 35, 37, x, y, this.self.Layer, true);
            sprite.setOriginMiddle();
            sprite.SetCollisionDefinition(-1, -1, 2, 2);

            var isCovered = sprite.collisionRect.Intersects(
                this.self.definedRectangles[1]);

            isCovered = isCovered
                && this.heroFinder.CheckForTarget(sprite, precise: true);

            if (isCovered)
            {
                sprite.Alpha = 0.8f;
                sprite.AddAnimator(new LightweightAnimator(level, sprite, 13, 0.12f, true));
            }
            else
            {
                sprite.Alpha = 0;
                sprite.destroy();
            }
        }

        /// <summary>
        /// Virtual so that subclasses can chase differently. Here, chasing simply means entering
        /// Shooting.
        /// </summary>
        public virtual void StartChasing()
        {
            this.State = Move.Shooting;
        }

        public void SetTargetDoor(string target)
        {
        }


        private void PlayJumpingUpAnimation()
        { 
            this.anims.PlayAnimation(5, false);
        }

        private void PlayJumpingDownAnimation()
        {
            this.anims.PlayAnimation(6, false);
        }

        /// <summary>
        /// The brake animation 8 suppresses every check. With gravity on, an airborne pirate shows
        /// jump-up while the force is negative and jump-down otherwise, and landing from either
        /// restores idle or the aiming stance. After that, per-animation follow-ups run: footsteps,
        /// stun recovery and the web escape.
        /// </summary>
        private void CheckAnimations()
        {
            if (this.anims.CurrentAnimation == 8)
            {
                return;
            }
            if (this.gravity.active)
            {
                if (!this.gravity.CheckBottom())
                {
                    if (this.gravity.force < 0)
                        this.PlayJumpingUpAnimation();
                    else
                        this.PlayJumpingDownAnimation();
                }
                else
                {
                    var isJumping = this.anims.CurrentAnimation == 5 || this.anims.CurrentAnimation == 6;
                    if (isJumping)
                    {
                        this.RestoreAnimation();
                    }
                }
            }

            switch (this.anims.CurrentAnimation)
            {
                //check walk animation
                case 1:
                    // Walk steps sound on frames 1 and 5, and run steps on frames 1 and 6.
                    this.CheckFootStep(1);
                    this.CheckFootStep(5);
                    break;

                    //check run animation
                case 3:
                    this.CheckFootStep(1, 2);
                    this.CheckFootStep(6, 2);
                    break;

                // End of stun recovery: contact damage returns. A pirate in Shooting goes straight
                // back to running at the hero. Otherwise m_state is set to SeenPlayer directly,
                // skipping the spot effect, with 40 frames before it checks for targets and 120
                // before it gives up.
                case 13:
                    if (anims.AnimationFinished == true)
                    {
                        this.EnemyDamage = 15;

                        if (this.m_state == Move.Shooting)
                        {
                            this.self.IsFlipped = this.level.hero.X > this.self.X;
                            this.anims.setAnimation(3);
                            this.stunned = false;
                            break;
                        }

                        this.m_state = Move.SeenPlayer;
                        this.chaseDelay = 40;
                        this.gotoIdleDelay = 120;
                        this.RestoreAnimation();
                        this.stunned = false;
                    }
                    break;
                // When the trapped animation ends, the charge starts with a lowered buildup sound.
                case 14:
                {
                        if (this.anims.AnimationFinished == true)
                        {
                            this.anims.setAnimation("webCharge", false);
                            AudioManager.PlaySound("PirateMinionWebCharge", "buildup", -3f);
                        }
                }
                break;
                case 15:
                {
                        if (this.anims.AnimationFinished == true)
                        {
                        AudioManager.PlaySound("PirateMinionSpottedBrokenWeb", "crush2");
                        AudioManager.PlaySound("PirateMinionSpottedBrokenWeb2", "sndEnemyDeath2");
                        AudioManager.PlaySound("PirateMinionSpottedBrokenWeb3", "disturbance");
                        this.SetShakeAmount(3, 0, true);
                        // Break is held 45 frames when the pirate is already Shooting and 60
                        // otherwise, before case 16 acts.
                        this.activateAlarmTimer = this.State == Move.Shooting ? 45 : 60;
                        this.anims.setAnimation("webBreak", false);

                        }
                }
                break;
                case 16:
                {
                    if (this.activateAlarmTimer > 0)
                    {
                        this.activateAlarmTimer--;
                        if (this.activateAlarmTimer <= 0)
                        {

                            // A shooting pirate just resumes running. Others raise the alarm with
                            // short delays, 15 frames before the chain and 30 before giving up.
                            // These overwrite the 1 that the alarm entry sets while webBreak
                            // plays.
                            if (this.State == Move.Shooting)
                            {
                                this.self.IsFlipped = this.level.hero.X > this.self.X;
                                this.anims.setAnimation(3);
                                this.stunned = false;
                                break;
                            }

                            this.State = Move.ActivatingAlarm;
                            this.chaseDelay = 15;
                            this.gotoIdleDelay = 30;
                            this.stunned = false;

                        }
                    }
                }
                break;
            }
        }


        public void CreatePathFollower(List<Point> points)
        {
        }

        /// <summary>
        /// Walk distance per new walk frame: 3 px, except 6 on frames 4 and 7, for 30 px per
        /// 8-frame cycle. It is 0 on updates where the walk frame did not change and whenever
        /// another animation plays. Patrolling passes this to the patrol mover as its XSpeed, so
        /// walking advances in steps timed to the feet.
        /// </summary>
        protected int GetMovementByFrame()
        {
            if (this.anims.CurrentAnimation != 1)
            {
                return 0;
            }

            if (this.anims.CurrentFrame != anims.LastFrame)
            {
                int change = 0;

                switch (this.anims.CurrentFrame)
                {
                    case 0:
                        change = 3;
                        break;
                    case 1:
                        change = 3;
                        break;
                    case 2:
                        change = 3;
                        break;
                    case 3:
                        change = 3;
                        break;
                    case 4:
                        change = 6;
                        break;
                    case 5:
                        change = 3;
                        break;
                    case 6:
                        change = 3;
                        break;
                    case 7:
                        change = 6;
                        break;
                    default:
                        change = 0;
                        break;
                }

                return change;
            }

            return 0;
        }

        private void CheckFootMovement()
        {
            this.xSpeed = this.GetMovementByFrame();
        }

        /// <summary>
        /// Acts once, on the update where the animation enters frameNum. An on-screen pirate plays
        /// a step cue picked by 2 + Utility.Randomize(2). A dark dust puff is spawned 20 px to the
        /// side away from the one the pirate faces and 38 px up, flipped to match.
        /// </summary>
        private void CheckFootStep(int frameNum, float additionalVolume = 0)
        {
            if (this.anims.CurrentFrame == frameNum && this.anims.LastFrame != frameNum)
            {
                if (distanceBasedStepSound)
                {
                    float distance = Geometry.PointDistance(this.self.Position, this.level.hero.Position);
                    float distAlpha = (108900 / (distance * distance)).Clamp(0, 1);

                    float minVol = -10 + additionalVolume;
                    float maxVol = 2 + additionalVolume;
                    float volume = minVol + ((maxVol - minVol) * distAlpha);

                    if (volume > -9)
                    {
                        var r = 2 + Utility.Randomize(2);
                        var cue = AudioManager.GetCue("pirateStep" + r);
                        cue.Play(volume);
                    }
                }
                else if (self.IsInsideView(this.level))
                {
                    var r = 2 + Utility.Randomize(2);

                    AudioManager.PlaySound("PirateMinionStep", "pirateStep" + r);
                }

                var shift = self.IsFlipped ? -20 : 20;
                TextureSprite sprite = TextureSprite.CreateSprite(this.level, "Effects\\feetDust_21x12_strip9", this.self, shift, -38);
                sprite.AddAnimator(new LightweightAnimator(level, sprite, 9, 0.09f, true, false));
                sprite.IsFlipped = !self.IsFlipped;
                sprite.Layer = this.level.layerDictionary.GetMaybe( "wallLayer","spirteLayer","spriteLayer").Value;
                sprite.Tint = new Color( 38, 32, 28 );
            }
        }

        /// <summary>
        /// Pins the arm 50 px above the body's position each frame, 10 px higher again when the arm
        /// is flipped vertically, as it is when aiming toward the right.
        /// </summary>
        protected void PlaceArm()
        {
            if (this.sprArm != null)
            {
                this.sprArm.SetPosition(this.self.X, this.self.Y - 50);
                if (this.sprArm.flipped == SpriteEffects.FlipVertically)
                {
                    this.sprArm.Y -= 10;
                }
            }
        }
        private void CheckTurn()
        {
        }

        /// <summary>
        /// While flashDelay counts down, the solid colour effect (white, or red after Kill) stays
        /// on, and it turns off on the frame the counter reaches 0. reflectDelay swaps the body
        /// shader to the reflection shader and advances its offset by its Speed, or by 1/52 when it
        /// has none, each frame.
        /// </summary>
        private void CheckFlashing()
        {
            if (this.flashDelay > 0)
            {
                this.flashDelay--;

                this.self.SpriteRenderer.SetUseEffect( this.flashDelay > 0 );
            }

            if( this.reflectDelay > 0
            && this.reflectShader != null )
            {
                this.self.Shader = this.reflectShader;
                this.reflectShader.Offset += this.reflectShader.Speed.OrElse( 1.0f / 52 );
                --this.reflectDelay;

                this.self.TexRenderer.SetUseEffect( this.reflectDelay > 0 );
            }
        }

        /// <summary>
        /// Touching the current gunner teleports it away, unless the hero is carrying it.
        /// </summary>
        private void CheckCollisions()
        {
            if( this.level.heroMove.CarryingSprite != this.level.sprGunner
            && this.self.CollidesWith(level.sprGunner) )
            {
                this.level.callGunners.TeleportAwayCurrentGunner();
            }
        }

        private void ImprisonHero()
        {
            if (self.CollidesWith(level.hero))
            {
            }
        }

        /// <summary>
        /// Restores the spawn position, the captured state and the facing. State runs its entry
        /// action before idle is forced, and the facing is set last, so it wins over any turn that
        /// entry made.
        /// </summary>
        public void Reset()
        {
            this.self.SetPosition(this.origPos);
            this.State = this.origState;
            this.anims.PlayAnimation(0);
            this.self.IsFlipped = this.origFlipped;
        }

        /// <summary>
        /// Idle is slot 0, except in Shooting, where slot 9 keeps the body posed for the separate
        /// visible arm.
        /// </summary>
        public void RestoreAnimation()
        {
            var newAnim = this.State != Move.Shooting ? 0 : 9;
            this.anims.PlayAnimation(newAnim, false);
        }

        /// <summary>
        /// Called by the patrol mover on each frame it walks. Cutscenes use run animation 3 in
        /// place of walk animation 1.
        /// </summary>
        public void PlayWalkingAnimation()
        {
            if (this.RunForCutscene)
            {
                anims.setAnimation(3, false);
            }
            else
                this.anims.PlayAnimation(1, false);
        }

        #region Bullets
        /// <summary>
        /// Builds a SuperBullet at speed 22 on a new 56 by 10 sprite at the pirate's position, tied
        /// to the given pool, and registers it as the sprite's animator.
        /// </summary>
        protected SuperBullet PremakeBullet(Pool<SuperBullet> pool)
        {
            var sprite = TextureSprite.CreateSprite(this.level, "Bullets\\backgroundHyperBeam_56x10", 56, 10, this.self.X, this.self.Y, this.self.Layer, false);
            var bullet = new SuperBullet(this.level, sprite, pool)
            {
                Speed = 22,
            };
            sprite.AddAnimator(bullet);
            return bullet;
        }
        /// <summary>
        /// The firing direction is the arm angle plus 180°. The spawn point steps 8 px at a time
        /// from the arm position along that direction, up to 40 px, and stops at the first obstacle
        /// tile. A bullet placed on an obstacle is launched and then destroyed at once. Example:
        /// with a clear path, the spawn lands 40 px out after five steps. If the pool has no free
        /// sprite, nothing is fired.
        /// </summary>
        public void CreateBullet(Rad angleOffset)
        {
            float angle = this.sprArm.angle;
            angle += Utility.ToRadians(180);
            Vector2 target = this.sprArm.Pos;
            int distance = 40;
            int step = 8;
            int currentDistance = 0;
            Vector2 projectileStep = Geometry.ToVector(step, angle);
            bool collision = false;

            while (currentDistance < distance)
            {
                target += projectileStep;
                currentDistance += step;

                if (this.level.col.HasObstacleTile((int)target.X, (int)target.Y))
                {
					collision = true;
                    break;
                }
            }

            Option<ReuseSprite> placedBullet = this.bullets.PlaceParticle(target, this.level.spriteLayer);
            if (placedBullet.HasValue)
            {
                var shot = placedBullet.Value;
                PirateBullet movement = shot.MustGetAnimator<PirateBullet>();
                // Bullets fly at speed 14 along the firing direction plus the spread offset passed
                // in by FireBullets.
                movement.SetAngle(14, new Rad(angle) + angleOffset);

                if( collision )
                {
                    shot.destroy();
                }
            }

        }

        #endregion

        /// <summary>
        /// While aiming up (animation 7), a target touching the 128 by 250 zone directly above the
        /// pirate counts at once, with no state change. Otherwise the target must touch a sight
        /// area, be within reach horizontally, be no more than 160 px above or 35 px below, and
        /// pass the HeroFinder cone and smoke test.
        /// </summary>
        public bool CheckForTarget(TextureSprite target, bool precise = true)
        {
            if (this.anims.CurrentAnimation == 7)
            {
                var vertReach = this.self.Y - 250;
                var vertHeight = 250;
                var widthReach = this.self.X - 64;
                var totalWidth = 128;

                Rectangle dangerZone = new Rectangle(
                    widthReach, vertReach, totalWidth, vertHeight);

                if (target.CollidesWith(dangerZone))
                {
                    return true;
                }
            }

            bool foundTarget = false;
            foreach (var visibleArea in this.visibleAreas)
            {
                var isVisible = target.CollidesWith(visibleArea);
                foundTarget |= isVisible;
            }

            if( !foundTarget )
            {
                return false;
            }

            // Reach is 260 px on the side the pirate faces and 20 px behind; flipped None means
            // facing left. Example, facing left at X 500: a target at 300 is 200 px ahead and
            // passes, one at 510 is 10 px behind and passes, and one at 530 fails.
            var hx = target.X;
            var hy = target.Y;
            var xDistance = Geometry.Distance(self.X, hx);
            var rightFacingSpotDistance = xDistance < 20;
            var leftFacingSpotDistance = xDistance < 260;

            if (target.X > self.X)
            {
                foundTarget &= (this.self.flipped == SpriteEffects.None ?
                    rightFacingSpotDistance :
                    leftFacingSpotDistance);
            }
            else
            {
                foundTarget &= (this.self.flipped == SpriteEffects.None ?
                    leftFacingSpotDistance :
                    rightFacingSpotDistance);
            }

            foundTarget &= hy - this.self.Y > -160;
            foundTarget &= this.self.Y - hy > -35;

            // The costly line-of-sight test runs only when every cheaper check has passed.
            if (foundTarget)
                foundTarget &= this.heroFinder.CheckForTarget(target, precise);

            // Seeing the hero outside SeenPlayer switches to SeenPlayer, with its spot effect and
            // surprise squash. In SeenPlayer, any target found returns true before the cone lines
            // are refreshed. Finding the gunner in any other state only returns true.
            if (foundTarget)
            {
                if (target == this.level.hero && this.State != Move.SeenPlayer)
                {
                    this.State = Move.SeenPlayer;
                }
                else if (this.State == Move.SeenPlayer)
                {
                    return true;
                }
            }

            // Keeps HeroFinder's cone vectors in step with the current facing.
            this.heroFinder.PositionLines();

            return foundTarget;
        }

        /// <summary>
        /// Base class for patrol movers. XSpeed is the distance per update, X is a position the
        /// mover may track apart from the sprite, and CanHearHero is a flag the owner sets each
        /// frame.
        /// </summary>
        public abstract class PatrolMover : SpriteAnimator
        {
            protected PatrolMover(Level level, TextureSprite self)
                : base(level, self)
            {
            }

            public float XSpeed
            {
                get; set;
            }

            public virtual float X
            {
                get; set;
            }

            public virtual bool CanHearHero
            {
                get; set;
            }
        }

        /// <summary>
        /// Walks back and forth between the Left and Right of the first defined rectangle. Each leg
        /// walks toward targetX; on arrival it idles 140 frames, moves to a Walked state with the
        /// target cleared, and the next update aims at the opposite edge. Position builds up in the
        /// float posX, and the sprite X is its floor or ceiling, so fractional speeds add up over
        /// frames.
        /// </summary>
        public class RectangleBasedPatrol : PatrolMover
        {
            private enum State
            {
                WalkingRight,
                WalkingLeft,
                WalkedRight,
                WalkedLeft,
                Waiting
            }
            private readonly PirateMinionMovement pirateMove;
            private readonly IAnimationController controller;
            private readonly Gravity gravity;
            /// <summary>
            /// -1 means there is no target, in which case Update advances to the next state instead
            /// of moving.
            /// </summary>
            private int targetX;
            private int idleTimer;
            private int randomTurnTimer;
            /// <summary>
            /// The walk speed to restore after the slowed 0.04 used while the hero can be heard.
            /// </summary>
            private float origAnimSpeed;
            private bool enableRandomTurn = true;
            private float posX;
            /// <summary>
            /// The state a wait interrupted. After the wait, NextState resumes from it with
            /// randomize on.
            /// </summary>
            private State stateBeforeWaiting;
            private readonly bool stationary;
            
            /// <summary>
            /// Takes gravity, walk speed and the stationary flag from the owner, so the owner must
            /// have built them first. A stationary pirate starts with its own X as its target.
            /// </summary>
            public RectangleBasedPatrol(Level level, TextureSprite self, PirateMinionMovement controller)
                : base(level, self)
            {
                this.controller = controller;
                this.targetX = -1;
                this.posX = self.X;
                this.origAnimSpeed = controller.anims.GetAnimationSpeed(1);
                this.gravity = controller.gravity;
                pirateMove = controller;
                stationary = this.pirateMove.standStill;
                controller.RestoreAnimation();

                if( this.stationary )
                {
                    this.targetX = self.X;
                }
            }

            private State m_state;
            /// <summary>
            /// Any change of the flag, whether the hero comes into hearing or goes out of it,
            /// interrupts the patrol with a 60-frame wait facing the hero. Setting the same value
            /// again does nothing.
            /// </summary>
            public override bool CanHearHero
            {
                get
                {
                    return this.m_canHear;
                }
                set
                {
                    if (value && !this.m_canHear)
                    {
                        this.CurrentState = State.Waiting;
                    }
                    else
                    {
                        if (this.m_canHear && !value)
                        {
                            this.CurrentState = State.Waiting;
                        }
                    }
                    this.m_canHear = value;
                }
            }

            public override float X
            {
                get { return this.posX; }
                set { this.posX = value; }
            }

            /// <summary>
            /// Entering Waiting faces the hero, restores idle, remembers the interrupted state
            /// (unless it was already waiting) and sets a 60-frame idle. Entering any other state
            /// slows the walk animation to 0.04 while the hero can be heard, saving the previous
            /// speed first, and restores the saved speed otherwise.
            /// </summary>
            private State CurrentState
            {
                get { return this.m_state; }
                set
                {
                    if (value == State.Waiting)
                    {
                        this.self.IsFlipped = this.level.hero.X > this.self.X;
                        this.controller.RestoreAnimation();

                        if (this.m_state != State.Waiting)
                        {
                            this.stateBeforeWaiting = this.m_state;
                        }

                        this.idleTimer = 60;
                    }
                    else
                    {
                        if (this.CanHearHero)
                        {
                            var origSpeed = pirateMove.anims.GetAnimationSpeed(1);
                            if (origSpeed != 0.04f)
                            {
                                this.origAnimSpeed = origSpeed;
                                pirateMove.anims.setAnimationSpeed(1, 0.04f);
                            }
                        }
                        else
                        {
                            pirateMove.anims.setAnimationSpeed(1, this.origAnimSpeed);
                        }
                    }

                    this.m_state = value;
                }
            }

            public void SetIdleTimer(int idleTime)
            {
                this.idleTimer = idleTime;
            }

            public void SetTargetX(int newTargetX)
            {
                this.targetX = newTargetX;
            }

            public void EnableRandomTurn(bool turn)
            {
                this.enableRandomTurn = turn;
            }

            public bool IsWaiting()
            {
                return this.CurrentState == State.Waiting;
            }

            /// <summary>
            /// Advances from the given state. Finishing a walk clears the target and speed and
            /// moves to the matching Walked state; after a wait (randomize), it picks either end at
            /// 50/50. A Walked state then sets a target at the opposite edge of the first
            /// rectangle. While the hero can be heard, each finished walk faces the hero and, with
            /// random turns enabled, arms a wait 20 + Utility.Randomize(60) frames into the next
            /// leg.
            /// </summary>
            private void NextState(State state, bool randomize = false)
            {
                switch (state)
                {
                    case State.WalkingLeft:
                        if (this.CanHearHero)
                        {
                            this.self.IsFlipped = this.level.hero.X > this.self.X;
                            if (this.enableRandomTurn)
                            {
                                this.randomTurnTimer = 20 + Utility.Randomize(60);
                            }
                        }

                        if (randomize)
                        {
                            this.CurrentState = Utility.Randomize(1f) < 0.5f ? State.WalkedLeft : State.WalkedRight;
                        }
                        else
                        {
                            this.CurrentState = State.WalkedLeft;
                        }

                        this.XSpeed = 0;
                        this.targetX = -1;
                        break;

                    case State.WalkingRight:
                        if (this.CanHearHero)
                        {
                            this.self.IsFlipped = this.level.hero.X > this.self.X;
                            if (this.enableRandomTurn)
                            {
                                this.randomTurnTimer = 20 + Utility.Randomize(60);
                            }
                        }

                        if (randomize)
                        {
                            this.CurrentState = Utility.Randomize(1f) < 0.5f ? State.WalkedLeft : State.WalkedRight;
                        }
                        else
                        {
                            this.CurrentState = State.WalkedRight;
                        }

                        this.XSpeed = 0;
                        this.targetX = -1;
                        break;
                    case State.WalkedLeft:
                        this.CurrentState = State.WalkingRight;
                        this.targetX = self.definedRectangles[0].Right;
                        break;
                    case State.WalkedRight:
                        this.CurrentState = State.WalkingLeft;
                        this.targetX = self.definedRectangles[0].Left;
                        break;
                }
            }

            private bool m_canHear;
            /// <summary>
            /// A stationary pirate does nothing while at its spawn X and otherwise walks back to
            /// it. idleTimer gates everything else: it ends a wait, and outside a wait it holds the
            /// pirate still, for example 140 frames after each arrival or 120 when the owner enters
            /// Patrolling.
            /// </summary>
            public override void Update(Sprite parent)
            {
                base.Update(parent);

                if( this.stationary )
                {
                    if (self.X == pirateMove.origPos.X)
                    {
                        this.controller.RestoreAnimation();
                        return;
                    }
                    else
                    {
                        this.targetX = pirateMove.origPos.X;
                    }
                }

                if (this.idleTimer > 0)
                {
                    this.idleTimer--;
                }
                if (this.CurrentState == State.Waiting)
                {
                    if (this.idleTimer <= 0)
                    {
                        this.NextState(this.stateBeforeWaiting, true);
                    }
                }
                else
                {
                    if (this.idleTimer <= 0)
                    {
                        if (this.targetX == -1)
                        {
                            NextState(this.CurrentState);
                        }
                        else
                        {
                            // The random turn, armed by NextState while the hero can be heard,
                            // interrupts the walk with a wait partway along the leg.
                            if (this.randomTurnTimer > 0)
                            {
                                this.randomTurnTimer--;

                                if (this.randomTurnTimer == 0)
                                {
                                    this.CurrentState = State.Waiting;
                                    return;
                                }
                            }
                            this.controller.PlayWalkingAnimation();

                            // Moving left, the sprite is unflipped, and a point 20 px beyond the
                            // left of the collision rectangle, at centre height, is tested for an
                            // obstacle. Arrival is when the next step reaches the target or that
                            // point is blocked. The final step is still taken from posX, and then
                            // the pirate idles 140 frames.
                            if (self.X > this.targetX)
                            {
                                self.flipped = SpriteEffects.None;
                                bool collisionLeft = this.level.col.IsObstacle(self.collisionRect.Left - 20, self.Center.Y, self, this.gravity);
                                if (this.self.X - XSpeed <= this.targetX || collisionLeft)
                                {
                                    self.X = this.targetX;
                                    this.posX -= XSpeed;
                                    self.X = this.posX.Floor();
                                    this.controller.RestoreAnimation();
                                    this.idleTimer = 140;

                                    if (!this.stationary)
                                    {
                                        NextState(this.CurrentState);
                                    }
                                    else
                                    {
                                        // A stationary pirate, once back home, takes its spawn
                                        // facing again and keeps no target, so the next update
                                        // finds it at origPos and stops.
                                        this.targetX = -1;
                                        self.IsFlipped = pirateMove.origFlipped;
                                    }
                                }
                                else
                                {
                                    self.X = this.targetX;
                                    this.posX -= XSpeed;
                                    self.X = this.posX.Floor();
                                }
                            }
                            else if (self.X < this.targetX)
                            {
                                // Mirror of the leftward case, with the sprite flipped
                                // horizontally and the probe 20 px beyond the right edge. Arrival
                                // rounds posX up rather than down.
                                this.self.flipped = SpriteEffects.FlipHorizontally;
                                bool collisionRight = this.level.col.IsObstacle(self.collisionRect.Right + 20, self.Center.Y, self, this.gravity);
                                if (this.self.X + XSpeed >= this.targetX || collisionRight)
                                {
                                    self.X = this.targetX;
                                    this.posX += XSpeed;
                                    self.X = this.posX.Ceil();
                                    this.controller.RestoreAnimation();
                                    this.idleTimer = 140;


                                    if (!this.stationary)
                                    {
                                        NextState(this.CurrentState);
                                    }
                                    else
                                    {
                                        this.targetX = -1;
                                        self.IsFlipped = this.pirateMove.origFlipped;
                                    }
                                }
                                else
                                {
                                    self.X = this.targetX;
                                    this.posX += XSpeed;
                                    self.X = this.posX.Floor();
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Line-of-sight test used by CheckForTarget. It uses three direction vectors from the
        /// pirate's centre (an upper cone edge, a lower cone edge and a line at 90°) and the smoke
        /// spawners registered in the level when the pirate was built; spawners added later are not
        /// considered.
        /// </summary>
        public class HeroFinder
        {
            public HeroFinder(Level level, TextureSprite self)
            {
                this.self = self;
                // Facing left picks 315° and 45° (the fields named Right), and facing right picks
                // 225° and 135°. The same mapping is repeated in PositionLines and CheckForTarget.
                bool facingLeft = !self.IsFlipped;
                if (facingLeft)
                {
                    this.coneTop = Geometry.ToVector(1, this.coneTopRight);
                    this.coneBottom = Geometry.ToVector(1, this.coneBottomRight);
                }
                if (!facingLeft)
                {
                    this.coneTop = Geometry.ToVector(1, this.coneTopLeft);
                    this.coneBottom = Geometry.ToVector(1, this.coneBottomLeft);
                }
                this.behind = Geometry.ToVector(1, Geometry.Rad(90));
                this.smokeEmitters = level.interactiveObjectList.OfType<ISmokeSpawner>().ToList<ISmokeSpawner>();
                this.ray = default(Ray);
                this.box = default(BoundingBox);
                // The box spans Z from 0 to int.MaxValue, and the ray keeps Z at 0, so the 3D ray
                // test against it behaves as a 2D test in the XY plane.
                this.box.Max.Z = int.MaxValue;
            }

            /// <summary>
            /// Recomputes the cone vectors only when the facing has changed since the last call. It
            /// is the only place facedLeftLastStep is updated; CheckForTarget does the same swap
            /// without recording it.
            /// </summary>
            public void PositionLines()
            {
                bool facingLeft = !self.IsFlipped;
                if (facingLeft && !this.facedLeftLastStep)
                {
                    this.coneTop = Geometry.ToVector(1, this.coneTopRight);
                    this.coneBottom = Geometry.ToVector(1, this.coneBottomRight);
                }
                if (!facingLeft && this.facedLeftLastStep)
                {
                    this.coneTop = Geometry.ToVector(1, this.coneTopLeft);
                    this.coneBottom = Geometry.ToVector(1, this.coneBottomLeft);
                }
                this.facedLeftLastStep = facingLeft;
            }

            /// <summary>
            /// In precise mode, the target rectangle must have a corner on the required side of all
            /// three lines: left of them when facing left, right of them when facing right. Without
            /// precise, only the smoke tests apply. Each smoking spawner whose area overlaps the
            /// first defined rectangle can then hide the target.
            /// </summary>
            public bool CheckForTarget(TextureSprite target, bool precise)
            {
                bool facingLeft = !self.IsFlipped;
                if (facingLeft && !this.facedLeftLastStep)
                {
                    this.coneTop = Geometry.ToVector(1, this.coneTopRight);
                    this.coneBottom = Geometry.ToVector(1, this.coneBottomRight);
                }
                if (!facingLeft && this.facedLeftLastStep)
                {
                    this.coneTop = Geometry.ToVector(1, this.coneTopLeft);
                    this.coneBottom = Geometry.ToVector(1, this.coneBottomLeft);
                }
                bool canSee = true;
                int centerX = self.CenterX;
                int centerY = self.CenterY;
                int centerY2 = self.CenterY;
                Point startPoint = new Point(centerX, centerY);
                Point startPoint2 = new Point(centerX, centerY2);
                if (precise)
                {
                    if (facingLeft)
                    {
                        canSee &= this.IsPartlyLeftOfSlope(target.collisionRect, startPoint.AsVector2(), this.coneTop);
                        canSee &= this.IsPartlyLeftOfSlope(target.collisionRect, startPoint2.AsVector2(), this.coneBottom);
                        canSee &= this.IsPartlyLeftOfSlope(target.collisionRect, startPoint.AsVector2(), this.behind);
                    }
                    else
                    {
                        canSee &= this.IsPartlyRightOfSlope(target.collisionRect, startPoint.AsVector2(), this.coneTop);
                        canSee &= this.IsPartlyRightOfSlope(target.collisionRect, startPoint2.AsVector2(), this.coneBottom);
                        canSee &= this.IsPartlyRightOfSlope(target.collisionRect, startPoint.AsVector2(), this.behind);
                    }
                }
                // The target is behind smoke when the pirate lies entirely on one side of the
                // curtain line (through SmokePoint along SmokeCurtainVector) and the target is
                // partly on the other side. A true cut-off result cancels this. A cut-off
                // direction whose absolute angle, modulo 360°, is under 45° counts as horizontal
                // and is tested above or below; others are tested left or right. The side comes
                // from where SmokePoint lies relative to the cut-off start.
                bool hiddenBySmoke = false;
                foreach (ISmokeSpawner smokeSpawner in this.smokeEmitters)
                {
                    bool behindSmoke = false;
                    if (smokeSpawner.Smoking)
                    {
                        bool smokeNearby = smokeSpawner.SmokeArea.Intersects(self.definedRectangles[0]);
                        if (smokeNearby)
                        {
                            if (facingLeft)
                            {
                                bool cutOff = false;
                                if (canSee && smokeSpawner.CutOffVector != null)
                                {
                                    Vector2 cutOffStart = smokeSpawner.CutOffVector.Item1;
                                    Vector2 cutOffSlope = smokeSpawner.CutOffVector.Item2;
                                    float cutOffAngle = Geometry.ToAngle(cutOffSlope);
                                    bool isHorizontal = Utility.Abs(cutOffAngle) % Geometry.Rad(360) < Geometry.Rad(45);
                                    if (isHorizontal)
                                    {
                                        int vertOffset = (int)(smokeSpawner.SmokePoint.Y - smokeSpawner.CutOffVector.Item1.Y);
                                        if (vertOffset > 0)
                                        {
                                            cutOff = this.IsPartlyAboveSlope(target.collisionRect, cutOffStart, cutOffSlope);
                                        }
                                        else
                                        {
                                            cutOff = this.IsPartlyBelowSlope(target.collisionRect, cutOffStart, cutOffSlope);
                                        }
                                    }
                                    else
                                    {
                                        int horzOffset = (int)(smokeSpawner.SmokePoint.X - smokeSpawner.CutOffVector.Item1.X);
                                        if (horzOffset > 0)
                                        {
                                            cutOff = this.IsPartlyLeftOfSlope(target.collisionRect, cutOffStart, cutOffSlope);
                                        }
                                        else
                                        {
                                            cutOff = this.IsPartlyRightOfSlope(target.collisionRect, cutOffStart, cutOffSlope);
                                        }
                                    }
                                }
                                bool selfBeyondCurtain = this.IsEntirelyRightOfSlope(self.collisionRect, smokeSpawner.SmokePoint.AsVector2(), smokeSpawner.SmokeCurtainVector) && !cutOff;
                                if (selfBeyondCurtain)
                                {
                                    behindSmoke |= this.IsPartlyLeftOfSlope(target.collisionRect, smokeSpawner.SmokePoint.AsVector2(), smokeSpawner.SmokeCurtainVector);
                                }
                            }
                            else
                            {
                                bool cutOff = false;
                                if (canSee && smokeSpawner.CutOffVector != null)
                                {
                                    Vector2 cutOffStart = smokeSpawner.CutOffVector.Item1;
                                    Vector2 cutOffSlope = smokeSpawner.CutOffVector.Item2;
                                    float cutOffAngle = Geometry.ToAngle(cutOffSlope);
                                    bool isHorizontal = Utility.Abs(cutOffAngle) % Geometry.Rad(360) < Geometry.Rad(45);
                                    if (isHorizontal)
                                    {
                                        int vertOffset = (int)(smokeSpawner.SmokePoint.Y - smokeSpawner.CutOffVector.Item1.Y);
                                        if (vertOffset > 0)
                                        {
                                            cutOff = this.IsPartlyAboveSlope(target.collisionRect, cutOffStart, cutOffSlope);
                                        }
                                        else
                                        {
                                            cutOff = this.IsPartlyBelowSlope(target.collisionRect, cutOffStart, cutOffSlope);
                                        }
                                    }
                                    else
                                    {
                                        int horzOffset = (int)(smokeSpawner.SmokePoint.X - smokeSpawner.CutOffVector.Item1.X);
                                        // For a right-facing pirate the steep cut-off picks its
                                        // side with the opposite sign test from the left-facing
                                        // case above.
                                        if (horzOffset < 0)
                                        {
                                            cutOff = this.IsPartlyLeftOfSlope(target.collisionRect, cutOffStart, cutOffSlope);
                                        }
                                        else
                                        {
                                            cutOff = this.IsPartlyRightOfSlope(target.collisionRect, cutOffStart, cutOffSlope);
                                        }
                                    }
                                }
                                bool selfBeyondCurtain = this.IsEntirelyLeftOfSlope(self.collisionRect, smokeSpawner.SmokePoint.AsVector2(), smokeSpawner.SmokeCurtainVector) && !cutOff;
                                if (selfBeyondCurtain)
                                {
                                    behindSmoke |= this.IsPartlyRightOfSlope(target.collisionRect, smokeSpawner.SmokePoint.AsVector2(), smokeSpawner.SmokeCurtainVector);
                                }
                            }
                            // If the curtain ray from SmokePoint crosses the pirate's own
                            // collision box, the pirate is inside the smoke and sees nothing. The
                            // method returns false at once, before any later spawner is checked.
                            Rectangle selfRect = self.collisionRect;
                            Point smokePoint = smokeSpawner.SmokePoint;
                            Vector2 smokeCurtainVector = smokeSpawner.SmokeCurtainVector;
                            this.ray.Position.X = smokePoint.X;
                            this.ray.Position.Y = smokePoint.Y;
                            this.ray.Direction.X = smokeCurtainVector.X;
                            this.ray.Direction.Y = smokeCurtainVector.Y;
                            this.box.Min.X = selfRect.X;
                            this.box.Min.Y = selfRect.Y;
                            this.box.Max.X = selfRect.X + selfRect.Width;
                            this.box.Max.Y = selfRect.Y + selfRect.Height;
                            float? curtainHit = this.ray.Intersects(this.box);
                            if (curtainHit != null)
                            {
                                return false;
                            }
                        }
                    }
                    hiddenBySmoke |= behindSmoke;
                }
                // One spawner hiding the target is enough to block sight, even when others do not.
                canSee &= !hiddenBySmoke;
                return canSee;
            }

            /// <summary>
            /// Each Partly helper is true when any of the rectangle's four corners lies on the
            /// named side of the line through startPoint along slope.
            /// </summary>
            private bool IsPartlyBelowSlope(Rectangle rect, Vector2 startPoint, Vector2 slope)
            {
                bool result = false;
                Point topLeft = new Point(rect.Left, rect.Top);
                Point topRight = new Point(rect.Right, rect.Top);
                Point bottomRight = new Point(rect.Right, rect.Bottom);
                Point bottomLeft = new Point(rect.Left, rect.Bottom);
                result |= Geometry.IsBelowSlope(startPoint, slope, topLeft);
                result |= Geometry.IsBelowSlope(startPoint, slope, topRight);
                result |= Geometry.IsBelowSlope(startPoint, slope, bottomRight);
                return result | Geometry.IsBelowSlope(startPoint, slope, bottomLeft);
            }

            private bool IsPartlyAboveSlope(Rectangle rect, Vector2 startPoint, Vector2 slope)
            {
                bool result = false;
                Point topLeft = new Point(rect.Left, rect.Top);
                Point topRight = new Point(rect.Right, rect.Top);
                Point bottomRight = new Point(rect.Right, rect.Bottom);
                Point bottomLeft = new Point(rect.Left, rect.Bottom);
                result |= Geometry.IsAboveSlope(startPoint, slope, topLeft);
                result |= Geometry.IsAboveSlope(startPoint, slope, topRight);
                result |= Geometry.IsAboveSlope(startPoint, slope, bottomRight);
                return result | Geometry.IsAboveSlope(startPoint, slope, bottomLeft);
            }

            private bool IsPartlyLeftOfSlope(Rectangle destinationRect, Vector2 startPoint, Vector2 slope)
            {
                bool result = false;
                Point topLeft = new Point(destinationRect.Left, destinationRect.Top);
                Point topRight = new Point(destinationRect.Right, destinationRect.Top);
                Point bottomRight = new Point(destinationRect.Right, destinationRect.Bottom);
                Point bottomLeft = new Point(destinationRect.Left, destinationRect.Bottom);
                result |= Geometry.IsLeftOfSlope(startPoint, slope, topLeft);
                result |= Geometry.IsLeftOfSlope(startPoint, slope, topRight);
                result |= Geometry.IsLeftOfSlope(startPoint, slope, bottomRight);
                return result | Geometry.IsLeftOfSlope(startPoint, slope, bottomLeft);
            }

            /// <summary>
            /// The Entirely helpers need all four corners on the named side. That is how the pirate
            /// is judged to stand wholly beyond a smoke curtain.
            /// </summary>
            private bool IsEntirelyLeftOfSlope(Rectangle destinationRect, Vector2 startPoint, Vector2 slope)
            {
                bool result = true;
                Point topLeft = new Point(destinationRect.Left, destinationRect.Top);
                Point topRight = new Point(destinationRect.Right, destinationRect.Top);
                Point bottomRight = new Point(destinationRect.Right, destinationRect.Bottom);
                Point bottomLeft = new Point(destinationRect.Left, destinationRect.Bottom);
                result &= Geometry.IsLeftOfSlope(startPoint, slope, topLeft);
                result &= Geometry.IsLeftOfSlope(startPoint, slope, topRight);
                result &= Geometry.IsLeftOfSlope(startPoint, slope, bottomRight);
                return result & Geometry.IsLeftOfSlope(startPoint, slope, bottomLeft);
            }

            private bool IsPartlyRightOfSlope(Rectangle destinationRect, Vector2 startPoint, Vector2 slope)
            {
                bool result = false;
                Point topLeft = new Point(destinationRect.Left, destinationRect.Top);
                Point topRight = new Point(destinationRect.Right, destinationRect.Top);
                Point bottomRight = new Point(destinationRect.Right, destinationRect.Bottom);
                Point bottomLeft = new Point(destinationRect.Left, destinationRect.Bottom);
                result |= Geometry.IsRightOfSlope(startPoint, slope, topLeft);
                result |= Geometry.IsRightOfSlope(startPoint, slope, topRight);
                result |= Geometry.IsRightOfSlope(startPoint, slope, bottomRight);
                return result | Geometry.IsRightOfSlope(startPoint, slope, bottomLeft);
            }

            private bool IsEntirelyRightOfSlope(Rectangle destinationRect, Vector2 startPoint, Vector2 slope)
            {
                bool result = true;
                Point topLeft = new Point(destinationRect.Left, destinationRect.Top);
                Point topRight = new Point(destinationRect.Right, destinationRect.Top);
                Point bottomRight = new Point(destinationRect.Right, destinationRect.Bottom);
                Point bottomLeft = new Point(destinationRect.Left, destinationRect.Bottom);
                result &= Geometry.IsRightOfSlope(startPoint, slope, topLeft);
                result &= Geometry.IsRightOfSlope(startPoint, slope, topRight);
                result &= Geometry.IsRightOfSlope(startPoint, slope, bottomRight);
                return result & Geometry.IsRightOfSlope(startPoint, slope, bottomLeft);
            }

            /// <summary>
            /// Snapshot of the level's smoke spawners, taken in the constructor.
            /// </summary>
            private readonly List<ISmokeSpawner> smokeEmitters;
            private readonly float coneTopLeft = Geometry.Rad(225);
            private readonly float coneBottomLeft = Geometry.Rad(135);
            private readonly float coneTopRight = Geometry.Rad(315);
            private readonly float coneBottomRight = Geometry.Rad(45);
            /// <summary>
            /// Unit vectors for the current cone edges, swapped whenever the facing changes.
            /// </summary>
            private Vector2 coneTop;
            private Vector2 coneBottom;
            private Vector2 behind;
            /// <summary>
            /// Starts false, so the first facing-left call to PositionLines or CheckForTarget sets
            /// the left-facing vectors again.
            /// </summary>
            private bool facedLeftLastStep;
            private TextureSprite self;
            private Ray ray;
            private BoundingBox box;
        }
    }
}
