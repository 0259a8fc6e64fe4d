/*
 * Runs a flying bomb enemy as a state machine. It patrols the edges of a rectangle, spots the
 * hero, hovers briefly, then chases. It explodes on touching the hero, when a knockback or throw
 * ends against terrain, or when it hits another shootable sprite while thrown. The CurrentState
 * setter does every state's entry work (animation, timers, sounds, velocity resets), and Update
 * runs the matching per-frame step each tick; the patrol and chase steps set velocity, and
 * UpdatePos adds it to pos and moves the sprite. A web hit tangles the bomb, after which its
 * ChaseBombPickup can carry, throw or launch it using the shared Gravity movement. Managers found
 * by name in LoadAdditionalContent change how it spots the hero, how fast it patrols, where it may
 * crash and the tension music.
 */
using System;
using System.Collections.Generic;
using GamedevUtility;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Owlboy.GameMovements.BulletMovements;
using Owlboy.GameMovements.ItemMovements;
using Owlboy.GameMovements.Movements;
using Owlboy.GameMovements.PlayerMovements;
using Owlboy.Shaders;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;
using Owlboy.ScreenManagement.SpriteClasses;
using BulletMovement = Owlboy.GameMovements.BulletMovements.BulletMovement;

namespace Owlboy.GameMovements.EnemyMovements
{
    /// <summary>
    /// Implements the reuse interfaces; Place simply calls Reset, which restores health, flags and
    /// list registration and leaves the bomb in Chasing.
    /// </summary>
    public class ChaseBomb : BaseEnemyMovement, IResettable, IRecycler
    {
        /// <summary>
        /// Each value's entry work lives in the CurrentState setter and its per-frame work in
        /// Update's switch. Appearing and Carried are assigned in this class only through
        /// SetState's name parsing.
        /// </summary>
        protected enum State
        {
            Appearing, Patroling, PatrollingFast, Opening, KnockedBack, Chasing, Tangled, Carried, Thrown, SpottedHero,
            Launched
        }

        /// <summary>
        /// The numeric values matter: UpdatePatrol turns them into a heading of 90 * value degrees
        /// (Right 0, Down 90, Left 180, Up 270, with +Y moving down) and uses value + 1 to pick the
        /// view rectangle for that heading from definedRectangles.
        /// </summary>
        protected enum Direction
        {
            Right,
            Down,
            Left,
            Up
        }

        /// <summary>
        /// Pool of a single explosion sprite, so only one explosion effect from this bomb can be
        /// placed at a time.
        /// </summary>
        protected readonly Pool<ReuseSprite> explosions;

        /// <summary>
        /// Downward acceleration added to velocity.Y each KnockedBack frame; the anneWhack hit sets
        /// it to 0 for a flat flight, and Reset restores 0.35.
        /// </summary>
        protected float grav;
        protected float maxMoveSpeed;
        /// <summary>
        /// definedRectangles[0] (or Empty). While Target is something other than the hero, the hero
        /// entering this rectangle makes the bomb switch to the hero and spot it.
        /// </summary>
        protected readonly Rectangle startChaseRect;
        /// <summary>
        /// Name of a stored sprite from the "target" argument; it is looked up in
        /// LoadAdditionalContent because stored sprites may not exist yet at construction.
        /// </summary>
        protected readonly Option<string> target;
        /// <summary>
        /// Cubic Bezier built by UnfoldAt and followed during Appearing.
        /// </summary>
        protected BezierPath emergePath;
        /// <summary>
        /// Float position that drives the sprite. UpdatePos adds velocity to it and writes it back,
        /// so anything that moves the sprite directly must copy self.Pos into it, or the next
        /// UpdatePos snaps the sprite back.
        /// </summary>
        protected Vector2 pos;
        protected Vector2 velocity;
        /// <summary>
        /// Random offset around the target, re-rolled in UpdateChaseFluid so that several bombs do
        /// not converge on one point.
        /// </summary>
        protected Vector2 targetOffset;

        /// <summary>
        /// Frames left before the next patrol leg or chase re-aim; turning and corner hits reload
        /// it.
        /// </summary>
        protected int speedDelay;
        /// <summary>
        /// Countdown shared by several states: Opening and KnockedBack end at zero, Tangled replays
        /// its trapped sound at zero, and SpottedHero starts the chase at zero.
        /// </summary>
        protected int timer;
        /// <summary>
        /// Hysteresis counter clamped to -4..4 that UpdateChaseFluid pushes toward the side the
        /// target is on; the sprite flips only near the ends of that range.
        /// </summary>
        protected int direction;
        protected int soundDelay;
        /// <summary>
        /// Frames until UpdateChaseFluid first re-rolls targetOffset; later rolls wait about 180
        /// frames plus a random amount.
        /// </summary>
        private int targetOffsetRandomizeDelay = 60;
        /// <summary>
        /// Frames spent in Launched before switching to Opening; Shoot and ShootTowardsTarget set
        /// it to 45.
        /// </summary>
        private int unfoldDelay;

        protected float propellerSpeed;
        /// <summary>
        /// Phase of a movement leg: 0 to 1 eases speed up to targetSpeed, 1 to 2 eases it back
        /// down, and at 2 or above the bomb rests. The constructor's value of 2 makes patrol wait
        /// for speedDelay before its first leg.
        /// </summary>
        protected float speedFactor;
        /// <summary>
        /// Progress along emergePath during Appearing; it rises by 0.05 per frame, so the emerge
        /// takes 20 frames.
        /// </summary>
        protected float ratio;
        protected float targetAngle;
        protected float targetSpeed;

        protected GameCue sndCopter;

        /// <summary>
        /// Patrol loop taken from definedRectangles[0] and traced clockwise: Right along the top,
        /// Down along the right edge, Left along the bottom, Up along the left edge.
        /// </summary>
        private Rectangle patrolRect;
        /// <summary>
        /// Rectangles from index 5 onward; if the target touches one, patrol will not spot it. The
        /// list stays null when there are five or fewer defined rectangles.
        /// </summary>
        protected List<Rectangle> blindspotRects;
        /// <summary>
        /// When set, Opening returns to patrol instead of chasing, and the flag is cleared as soon
        /// as it is used.
        /// </summary>
        private bool patrolAfterRoll;
        /// <summary>
        /// Squash-and-stretch progress. While it is below 1, Update advances it by 0.04 per frame
        /// and reshapes the sprite.
        /// </summary>
        protected float surpriseRatio = 1f;

        protected Direction directionState;
        protected TextureSprite sprWeb;

        public ChaseBombPickup pickup { get; private set; }
        protected float tangleFactor;

        protected Gravity gravity;
        protected TextureSpriteAnimator Anim => self.Animator;
        /// <summary>
        /// Guards Explode so its effects and destroy run once, even when several checks in one
        /// frame call it.
        /// </summary>
        private bool isExploded;

        protected PoisoningAlarmManager alarmManager;
        protected CrateAreaManager hideManager;
        protected ChaseBombIgnoreArea ignoreManager;
        private LevelManagerPirateAttack pirateAttackManager;

        /// <summary>
        /// While true, the Chasing and SpottedHero steps hold the bomb in place; it is cleared when
        /// a running chaseDelay reaches zero, or by SetWaitingToChase.
        /// </summary>
        protected bool isWaitingToChase;
        private int chaseDelay;
        /// <summary>
        /// Event name from the second constructor argument, started when the hero is spotted.
        /// </summary>
        protected string eventOnSpot;
        private Pool<ReuseSprite> surprisePool;
        /// <summary>
        /// Set by Tangle and cleared only by Reset; while true, hero contact does not hurt and
        /// Tangle does nothing.
        /// </summary>
        protected bool isTangled;
        /// <summary>
        /// Backing field; assign through CurrentState so the entry actions run.
        /// </summary>
        protected State m_state;

        public ChaseBomb(Level level, TextureSprite self) : base(level, self)
        {
            speedFactor = 2;
            pos = self.Pos;
            // One pooled explosion effect is created per bomb.
            explosions = Pool.Populate<NonTimeStoppingSteambombExplosion>(level, 1, "Effects\\explosionCloud_104x128_strip18", 104, 128);
            emergePath = BezierPath.None;
            if (self.definedRectangles != null)
            {
                startChaseRect = self.definedRectangles.GetMaybe(0).OrElse(Rectangle.Empty);
                // Indices 1 to 4 are kept for the per-direction view rectangles, so blindspots
                // start at index 5 and exist only when there are more than five rectangles.
                if (self.definedRectangles.Count > 5)
                {
                    blindspotRects = new List<Rectangle>();
                    for (int i = 5; i < self.definedRectangles.Count; i++)
                    {
                        blindspotRects.Add(self.definedRectangles[i]);
                    }
                }
            }

            self.CreateAnimations(level, 4, true, null);
            self.DefineAnimation(4, -1, 0, 0.02f, -1, "roll", null);
            self.DefineAnimation(4, 0, 0, 0.06f, 2, "unfold", null);
            self.DefineAnimation(7, -1, 0, 0.08f, -1, "fly", null);
            self.DefineAnimation(2, 0, 0, 0.1f, 2, "turn", null);
            self.setOriginMiddle();
            // 40x40 collision box centred on the origin, which setOriginMiddle placed at the
            // sprite centre.
            self.SetCollisionDefinition(-20, -20, 40, 40);
            self.UpdateOffscreen = false;
            flashEffect = new FullColorShader(_spriteHandler, Color.White);
            self.Shader = flashEffect;
            // Contact damage is not applied through enemyDamage; Update hurts the hero directly
            // for 35 and then explodes.
            enemyDamage = 0;
            maxMoveSpeed = 2.5f + Utility.Randomize(2f);
            propellerSpeed = 0.12f;
            canBeTangled = true;
            grav = 0.35f;
            Target = level.hero;
            speedDelay = 150;
            // The pickup list is keyed by spriteID (Reset checks it), so each bomb needs its own
            // id.
            if (Utility.IsNull(self.spriteID))
            {
                self.spriteID = "ChaseBomb" + GameInfo.UniqueSpriteId;
            }

            // Reset runs before gravity and pickup exist, which is why it null-checks both. Its
            // Chasing entry also adds the bomb to the enemy list. The patrol setup below then
            // overrides that state when rectangles are defined.
            Reset();
            self.Animator.setAnimation("fly");
            sndCopter = new GameCue("copterBlade");

            if (self.definedRectangles != null)
            {
                // With defined rectangles the bomb starts patrolling at the top-right corner
                // heading Down. This needs at least one rectangle whenever the list is non-null.
                CurrentState = State.Patroling;
                patrolRect = self.definedRectangles[0];
                directionState = Direction.Down;
                self.SetPosition(patrolRect.Right, patrolRect.Top);
                pos = self.Pos;
            }

            // Gravity stays inactive until a tangle with gravity or the pickup enables it. It is
            // shared with the pickup so thrown bombs fall and collide.
            gravity = MovementCreator.CreateGravityMovement(self, level);
            gravity.active = false;
            gravity.MaxFallSpeed = 12;
            gravity.MaxPull = gravity.PullDelay = 0.25f;
            gravity.AddTo(self);
            pickup = new ChaseBombPickup(level, self, this, gravity);
            self.AddAnimator(pickup);
            level.AddToPickupList(self);
            // The surprise effect pool is shared by name ("surprise") among sprites that request
            // it, with five particles.
            surprisePool = Pool.SharedSprites<SurpriseEffect>("surprise", level, 5, "Effects\\surpriseEffect_39x30_strip5", 39, 30);
        }

        /// <summary>
        /// args[0] picks the starting corner and heading along the clockwise loop: 1 starts
        /// bottom-right heading Left, 2 starts bottom-left heading Up, 3 starts top-left heading
        /// Right, and any other value starts top-right heading Down. The two leftward-facing starts
        /// are flipped.
        /// </summary>
        public ChaseBomb(Level level, TextureSprite self, Arguments args) : this(level, self)
        {
            switch (args[0].AsInt())
            {
                default:
                    directionState = Direction.Down;
                    self.SetPosition(patrolRect.Right, patrolRect.Top);
                    break;
                case 1:
                    directionState = Direction.Left;
                    self.SetPosition(patrolRect.Right, patrolRect.Bottom);
                    self.IsFlipped = true;
                    break;
                case 2:
                    directionState = Direction.Up;
                    self.SetPosition(patrolRect.Left, patrolRect.Bottom);
                    self.IsFlipped = true;
                    break;
                case 3:
                    directionState = Direction.Right;
                    self.SetPosition(patrolRect.Left, patrolRect.Top);
                    break;
            }

            // Re-syncs pos after the new SetPosition; without this the first UpdatePos would move
            // the sprite back to the corner the base constructor chose.
            pos = self.Pos;
            if (args.Count > 1)
            {
                eventOnSpot = args[1];
                AddEvent(eventOnSpot);
            }

            target = args.GetMaybe<string>("target");
        }

        public void SetWaitingToChase(bool wait)
        {
            isWaitingToChase = wait;
        }

        /// <summary>
        /// Looks up optional level managers by their NPC names. The crate and ignore-area entries
        /// must carry their animator (MustGetAnimator), while the alarm and level-manager entries
        /// are used only if the animator is present.
        /// </summary>
        public override void LoadAdditionalContent()
        {
            if (target.HasValue)
            {
                Target = level.storedSprites[target.Value];
            }

            if (level.npcList.ContainsKey("AlarmManager"))
            {
                Option<PoisoningAlarmManager> mgr = (level.npcList["AlarmManager"].TryGetAnimator<PoisoningAlarmManager>());
                if (mgr.HasValue)
                {
                    alarmManager = mgr.Value;
                }
            }

            if (level.npcList.ContainsKey("CrateAreaManager"))
            {
                hideManager = level.npcList["CrateAreaManager"].MustGetAnimator<CrateAreaManager>();
            }
            if (level.npcList.ContainsKey("ChaseBombIgnoreArea"))
            {
                ignoreManager = level.npcList["ChaseBombIgnoreArea"].MustGetAnimator<ChaseBombIgnoreArea>();
            }
            if (level.npcList.ContainsKey("LevelManager"))
            {
                Option<LevelManagerPirateAttack> mgr = (level.npcList["LevelManager"].TryGetAnimator<LevelManagerPirateAttack>());
                if (mgr.HasValue)
                {
                    pirateAttackManager = mgr.Value;
                }
            }
        }

        /// <summary>
        /// Every assignment, including one to the current state, reruns that state's entry actions;
        /// states without a case here only change m_state.
        /// </summary>
        protected State CurrentState
        {
            get => m_state;
            set
            {
                m_state = value;
                switch (m_state)
                {
                    case State.Appearing:
                        ratio = 0;
                        self.Animator.PlayAnimation("roll");
                        timer = 30;
                        break;
                    // Opening stops the bomb, shakes it and faces it toward Target. When health is
                    // already 0, it explodes right away instead, so a lethal hit whose knockback
                    // ends slower than 10 px/frame still explodes here.
                    case State.Opening:
                        velocity = Vector2.Zero;
                        self.Animator.PlayAnimation("unfold");
                        SetShakeAmount(3, 3);
                        AudioManager.PlaySound("chaseBombOpening", "sndEnemyDeath");
                        timer = 30;
                        // Delay before the first chase re-aim: 45 plus a random amount.
                        speedDelay = 45 + Utility.Randomize(15);
                        self.IsFlipped = Target.X < self.X;
                        if (health <= 0)
                        {
                            Explode();
                        }

                        break;
                    case State.KnockedBack:
                        self.Animator.PlayAnimation("roll");
                        timer = 30;
                        break;
                    // Chasing resets timer and velocity and adds the bomb to the enemy list on
                    // each entry.
                    case State.Chasing:
                        timer = 0;
                        velocity = Vector2.Zero;
                        level.AddToEnemyList(self);
                        break;
                    // Tangled freezes the animator on the fly frames and turns on pickup and
                    // grappling. It does not reset timer, so the first trapped-sound tick comes
                    // from whatever value timer held.
                    case State.Tangled:
                        self.Animator.PlayAnimation("fly");
                        self.Animator.active = false;
                        pickup.CanBePickedUp = true;
                        pickup.CanBeGrappled = true;
                        IgnoreCollision = true;
                        break;
                    case State.Carried:
                        self.Animator.active = false;
                        webController?.UntangleEnemy();

                        canBeTangled = false;
                        stunned = false;
                        break;
                    // The surprise particle is placed 22 px ahead of the current facing, before
                    // the bomb turns toward the hero. Example: facing left at X 100 places it at X
                    // 78 and Y - 12. The bomb then hovers for timer = 60 frames.
                    case State.SpottedHero:
                        int d = self.X - 22;
                        if (!self.IsFlipped)
                        {
                            d = self.X + 22;
                        }

                        if (self.Layer != null)
                        {
                            Option<ReuseSprite> sp = surprisePool.PlaceParticle(d, self.Y - 12, self.Layer);
                            if (sp.HasValue)
                            {
                                sp.Value.IsFlipped = self.IsFlipped;
                                sp.Value.zOrder = self.zOrder + 1;
                            }
                        }

                        AudioManager.PlaySound("chaseBombSpotHero", "spot");
                        self.IsFlipped = level.hero.X < self.X;
                        self.Animator.PlayAnimation("fly");
                        self.Animator.setAnimationSpeed("fly", 0.08f);
                        self.angle = 0;
                        velocity = Vector2.Zero;
                        timer = 60;
                        if (Utility.IsNotNull(eventOnSpot))
                        {
                            StartEvent(eventOnSpot);
                        }

                        break;
                }
            }
        }

        /// <summary>
        /// Parses a state name without regard to case; a name that matches no State value makes
        /// Enum.Parse throw.
        /// </summary>
        public void SetState(string state)
        {
            CurrentState = (State)Enum.Parse(typeof(State), state, true);
        }

        /// <summary>
        /// Besides spotting, this stops the copter loop and asks the pirate-attack manager, if
        /// present, to fade in the tension track over 400.
        /// </summary>
        public void SpotHero()
        {
            CurrentState = State.SpottedHero;
            sndCopter.Stop();
            if (pirateAttackManager != null)
            {
                pirateAttackManager.FadeInTensionTrack(400);
            }
        }

        /// <summary>
        /// Each hit flashes the bomb for 7 frames, shakes it and resets speedFactor to 0.75, which
        /// puts patrol and chase speed curves back in their accelerating half. A patrolling bomb
        /// that is hit spots at once: timer 1 ends the SpottedHero hover on the next update.
        /// </summary>
        public override void bulletDamage(BulletMovement bullet, Sprite parent, int damage, bool isProjectile, LightweightBullet newBullet = null)
        {
            base.bulletDamage(bullet, parent, damage, isProjectile, newBullet);
            flashDelay = 7;
            CreateHurtEffect(self.X, self.Y, 2, 0, Rad.Random);
            AudioManager.PlaySound("chaseBombHit", "sndHit");
            SetShakeAmount(3, 3);
            speedFactor = 0.75f;
            self.angle = 0;
            if (CurrentState == State.Patroling)
            {
                CurrentState = State.SpottedHero;
                timer = 1;
                if (Utility.IsNotNull(eventOnSpot))
                {
                    StartEvent(eventOnSpot);
                }
            }

            switch (bullet.bulletType)
            {
                default:
                    break;
                // A tangled bomb hit by the spin attack is thrown away from the attacker, at 210
                // degrees (up-left) or 330 degrees (up-right). An untangled bomb is knocked back
                // more steeply, at 235 or 305 degrees, with a speed just under 9, so the knockback
                // ends in Opening unless it crashes.
                case BulletType.HeroSpinAttack:
                    if (isTangled)
                    {
                        Rad angle = Rad.FromDeg(210);
                        if (self.X > bullet.self.X)
                        {
                            angle = Rad.FromDeg(330);
                        }

                        CurrentState = State.Thrown;
                        self.Y--;
                        pickup.Launch(angle, 1);
                        level.effects.CreateHitSteamEffect(self.X, self.CenterY, 0, 180, 3, 8, self.Layer);
                        SetShakeAmount(3, 0);
                        AudioManager.PlaySound("chaseBombHitWall", "hitWall1");
                        AudioManager.PlaySoundPitched("chaseBombHitWall", "spot2", 0.7f + Utility.Randomize(0.2f), 4f, true);
                    }
                    else
                    {
                        Rad angle = Rad.FromDeg(235);
                        if (self.X > bullet.self.X)
                        {
                            angle = Rad.FromDeg(305);
                        }

                        KnockBack(9f - Utility.Randomize(2f), angle);
                    }

                    break;
                // The crutch kills outright: knockback along the line from the bullet, then an
                // explosion after 30 frames.
                case BulletType.SurvivorCrutch:
                    KnockBack(8, bullet.self.RadDirTo(self));
                    health = 0;
                    Delay(30, Explode);
                    break;
                // Costs one health per hit along the bullet's angle at speed 8, and does nothing
                // while the bomb is already knocked back. At 8 the knockback ends in Opening
                // rather than exploding, unless health has run out.
                case BulletType.GeddyBullet:
                    if (CurrentState != State.KnockedBack)
                    {
                        health--;
                        float bulletVel = 8;
                        Rad angle = new Rad(bullet.Angle);
                        KnockBack(bulletVel, angle);
                    }

                    break;
                // Lethal hits knock the bomb away from the hero at speed 12. At 205 or 335 degrees
                // the horizontal part is about 12 * cos 25° ≈ 10.9. That is below 12, so drag
                // applies: after 30 frames of 0.2 drag it is about 4.9, which is under 10, so
                // KnockedBack ends in Opening, which explodes because health is 0, unless a
                // terrain hit explodes it earlier.
                case BulletType.AlphonseShotgunBlast:
                case BulletType.GeddyHammer:
                case BulletType.AlphonseLighter:
                case BulletType.WilkFireball:
                    health = 0;
                    targetSpeed = 10 + Utility.Randomize(2);
                    if (CurrentState != State.KnockedBack)
                    {
                        Rad knockBackAngle = Rad.FromDeg(205);
                        if (level.hero.X < self.X)
                        {
                            knockBackAngle = Rad.FromDeg(335);
                        }

                        KnockBack(12, knockBackAngle);
                    }

                    break;
            }
        }

        /// <summary>
        /// Only a visible bomb reacts specially. "twigWeb" tangles it, with gravity and an upward
        /// launch only on the level whose file name is "mesosVillage". "anneWhack" kills it and
        /// sends it level at speed 16 in the attacker's facing direction. Anything else, or a
        /// hidden bomb, falls through to the base handling.
        /// </summary>
        public override bool HurtEnemy(int damage, string action, SpriteAnimator otherMovement)
        {
            if (self.Visible)
            {
                if (action == "twigWeb")
                {
                    if (level.fileName == "mesosVillage")
                    {
                        Tangle(true);
                    }
                    else
                    {
                        Tangle(false);
                    }

                    return true;
                }

                if (action == "anneWhack")
                {
                    health = 0;
                    grav = 0;
                    targetSpeed = 16;
                    enemyDamage = 0;
                    if (CurrentState != State.KnockedBack)
                    {
                        // With grav at 0 and a horizontal speed of 16, which is 12 or more so no
                        // drag applies, the bomb keeps flying straight until the 30-frame
                        // knockback ends with |velocity.X| >= 10 and explodes, or until it hits
                        // terrain.
                        float bulletAngle = 0;
                        if (otherMovement.self.IsFlipped)
                        {
                            bulletAngle = Geometry.Rad(180);
                        }

                        KnockBack(targetSpeed, new Rad(bulletAngle));
                    }

                    return true;
                }
            }

            return base.HurtEnemy(damage, action, otherMovement);
        }

        /// <summary>
        /// Runs once per life because of isTangled. It stops the copter, attaches a web sprite
        /// drawn just above the bomb and plays hit effects. With activateGravity it also enables
        /// falling through platforms and launches the bomb upward at 255 degrees plus a random
        /// amount with a 0.5 factor.
        /// </summary>
        public void Tangle(bool activateGravity)
        {
            if (!isTangled)
            {
                isTangled = true;
                CurrentState = State.Tangled;
                sndCopter.Stop();
                sprWeb = TextureSprite.CreateSprite(level, "levels\\level1\\web3", 41, 32, self.Layer);
                sprWeb.zOrder = self.zOrder + 1;
                sprWeb.setOriginMiddle();
                SetShakeAmount(3, 3);
                flashDelay = 7;
                CreateHitSteamEffect(self.CenterX, self.CenterY, 0, 180, 3, 8, self.Layer);
                AudioManager.PlaySound("chaseBombTangle", "hitWall1");
                level.effects.CreateHitLines(self.CenterX, self.CenterY, 4);
                if (activateGravity)
                {
                    gravity.active = true;
                    gravity.IgnorePlatforms = true;
                    float launchAngle = 255 + Utility.Randomize(30);
                    pickup.Launch(Geometry.Rad(launchAngle), 0.5f);
                }

                self.angle = 0;
            }
        }

        /// <summary>
        /// Velocity is set before the state change because the KnockedBack entry keeps velocity,
        /// while the Opening and Chasing entries zero it. The entry also starts the roll animation
        /// and a 30-frame timer.
        /// </summary>
        protected void KnockBack(float speed, Rad angle)
        {
            velocity = Geometry.ToVector(speed, angle);
            CurrentState = State.KnockedBack;
        }

        public Sprite Target { get; set; }

        /// <summary>
        /// Builds a curve from pos to unfoldSpot whose control points lie one third and two thirds
        /// of the way across and 50 px above the start. Example: pos (0,0) and spot (90,30) give
        /// control points (30,-50) and (60,-50). It only prepares the path; Appearing must be
        /// entered for the bomb to follow it.
        /// </summary>
        public void UnfoldAt(Vector2 unfoldSpot)
        {
            Vector2 diff = unfoldSpot - pos;
            Vector2 Q2 = pos.WithOffset(diff.X / 3, -50);
            Vector2 Q3 = pos.WithOffset(diff.X / 3 * 2, -50);
            emergePath.Q1 = pos;
            emergePath.Q2 = Q2;
            emergePath.Q3 = Q3;
            emergePath.Q4 = unfoldSpot;
            self.IsFlipped = diff.X < 0;
        }


        /// <summary>
        /// Order per frame: fade-in and squash, carried facing, thrown detection, target
        /// acquisition, the per-state step, hero contact damage, web sync, low-health blinking,
        /// then threat registration. Nothing past the active and enemy-enabled check runs when it
        /// fails.
        /// </summary>
        public override void Update(Sprite parent)
        {
            base.Update(parent);
            if (!active || !level.CheckEnemyEnabled(parent))
            {
                return;
            }

            if (self.Alpha < 1.0f)
            {
                // Raises alpha by 0.05 per frame, so a fully transparent bomb fades in over 20
                // frames.
                self.Alpha += 0.05f;
            }

            if (surpriseRatio < 1)
            {
                surpriseRatio += 0.04f;
                surpriseRatio = Math.Min(surpriseRatio, 1);
                // Width hops toward 10 px narrower on a 1.2x faster, clamped curve while height
                // hops toward 10 px taller.
                int w = (int)Tween.ByFunction(self.Width, self.Width - 10, (surpriseRatio * 1.2f).Clamp(0, 1),
                    Tween.Hop);
                int h = (int)Tween.ByFunction(self.Height, self.Height + 10, surpriseRatio,
                    Tween.Hop);
                self.SetDestinationRectBounds(w, h);
            }

            if (pickup.isPickedUp)
            {
                self.IsFlipped = level.hero.IsFlipped;
            }

            // The pickup reports a player throw, and the state switches to Thrown once so that the
            // entry is not rerun.
            if (CurrentState != State.Thrown && pickup.PlayerThrown)
            {
                CurrentState = State.Thrown;
            }

            // Once Target is the hero, the sprite keeps updating off screen, so a chasing bomb
            // follows the hero anywhere.
            if (Target != level.hero)
            {
                if (level.hero.CollidesWith(startChaseRect))
                {
                    Target = level.hero;
                    CurrentState = State.SpottedHero;
                }
            }
            else
            {
                self.UpdateOffscreen = true;
            }

            switch (CurrentState)
            {
                case State.Patroling:
                    UpdatePatrol();
                    break;
                case State.PatrollingFast:
                    UpdatePatrolFast();
                    break;
                // Follows emergePath for 20 frames and then opens.
                case State.Appearing:
                    ratio += 0.05f;
                    pos = emergePath.PositionAt(ratio);
                    self.SetPosition(pos);
                    if (ratio >= 1)
                    {
                        CurrentState = State.Opening;
                    }

                    break;
                // Counts down the 30-frame timer from the Opening entry, then resumes patrol if
                // patrolAfterRoll was set and otherwise starts chasing.
                case State.Opening:
                    timer--;
                    if (timer <= 0)
                    {
                        if (patrolAfterRoll)
                        {
                            CurrentState = State.Patroling;
                            patrolAfterRoll = false;
                        }
                        else
                        {
                            CurrentState = State.Chasing;
                        }
                    }

                    UpdatePos();
                    break;
                // Horizontal drag of 0.2 per frame applies only below 12 px/frame, so faster
                // launches keep their speed. Vertical speed gains grav until it reaches 6 and is
                // then eased back, which keeps the fall near 6. Example: a knockback at 8 loses 6
                // px/frame over 30 frames, ends at about 2, and opens.
                case State.KnockedBack:
                    if (velocity.X.Abs() < 12)
                    {
                        velocity.X = Utility.StepTowards(velocity.X, 0.2f, 0);
                    }

                    if (velocity.Y < 6)
                    {
                        velocity.Y += grav;
                    }
                    else
                    {
                        velocity.Y = Utility.StepTowards(velocity.Y, 0.2f, 0);
                    }

                    UpdatePos();
                    timer--;
                    if (timer <= 0)
                    {
                        // At 10 px/frame or faster when the timer ends, only lethal launches are
                        // still that fast, so the bomb explodes instead of opening.
                        if (velocity.X.Abs() >= 10)
                        {
                            Explode();
                        }
                        else
                        {
                            CurrentState = State.Opening;
                        }
                    }

                    // While the collision box lies wholly inside an ignore-area rectangle, the
                    // gravity collision check is skipped, so a knocked-back bomb does not crash on
                    // terrain there.
                    bool normalGrav = IsInIgnoreArea();
                    if (!normalGrav && gravity.CheckAll(self))
                    {
                        Explode();
                    }

                    break;
                // Every 120 ticks while chasing, the pirate-attack manager, if present, fades in
                // the tension track. A running chaseDelay holds the bomb still and clears
                // isWaitingToChase on the frame it reaches zero. With chaseDelay at 0 but still
                // waiting, the bomb holds until SetWaitingToChase(false).
                case State.Chasing:
                    if (pirateAttackManager != null && level.ticks % 120 == 0)
                    {
                        pirateAttackManager.FadeInTensionTrack(180);
                    }
                    if (chaseDelay > 0)
                    {
                        chaseDelay--;
                        if (chaseDelay <= 0)
                        {
                            isWaitingToChase = false;
                        }
                    }
                    else
                    if (!isWaitingToChase)
                    {
                        UpdateChaseFluid();
                        UpdatePos();
                    }

                    break;
                // Keeps the web on the bomb. Every 180 frames it shakes, and plays a randomly
                // pitched trapped sound when on screen.
                case State.Tangled:
                    if (sprWeb != null)
                    {
                        sprWeb.SetPosition(self.Pos);
                        sprWeb.angle = self.angle;
                    }

                    timer--;
                    if (timer <= 0)
                    {
                        timer = 180;
                        SetShakeAmount(3, 3);
                        if (self.IsInsideView(level))
                        {
                            AudioManager.PlaySoundPitched("ChaseBombTrapped", "chaintimer05",
                                Utility.Randomize(0.25f), 0, true);
                        }
                    }

                    break;
                // The pickup moves the sprite, so pos is copied from it. The bomb spins 0.05 per
                // frame in the direction of its facing. It explodes on touching any other visible
                // sprite that has an IShootable animator, on a gravity collision, or when the
                // pickup reports hitting a wall.
                case State.Thrown:
                    pos = self.Pos;
                    if (self.IsFlipped)
                    {
                        self.angle -= 0.05f;
                    }
                    else
                    {
                        self.angle += 0.05f;
                    }

                    FastClearList<Sprite> closeSprites = level.enemySearcher.GetCloseSprites(self.collisionRect);
                    foreach (Sprite s in closeSprites)
                    {
                        if (s != self)
                            if (s.CollidesWith(self) && s.Visible)
                            {
                                if (s.TryGetAnimator<IShootable>().HasValue)
                                {
                                    Explode();
                                }
                            }
                    }

                    if (gravity.CheckAll(null) || pickup.collisionWithWall)
                    {
                        Explode();
                    }

                    break;
                // After the 60-frame hover the bomb targets the hero. If an alarm manager exists
                // it raises the alarm and switches to fast patrol; otherwise it chases. While
                // waiting to chase, the frames count chaseDelay down instead of timer.
                case State.SpottedHero:
                    if (!isWaitingToChase)
                    {
                        timer--;
                        if (timer <= 0)
                        {
                            Target = level.hero;
                            if (alarmManager != null)
                            {
                                alarmManager.ActivateAlarm();
                                CurrentState = State.PatrollingFast;
                            }
                            else
                            {
                                CurrentState = State.Chasing;
                            }
                        }
                    }
                    else
                    {
                        if (chaseDelay > 0)
                        {
                            chaseDelay--;
                            if (chaseDelay <= 0)
                            {
                                isWaitingToChase = false;
                            }
                        }
                    }

                    break;
                // Ballistic flight: gravity of 0.25 per frame, falling speed capped at 12, then
                // Opening after unfoldDelay frames.
                case State.Launched:
                    velocity.Y += 0.25f;
                    if (velocity.Y > 12)
                    {
                        velocity.Y = 12;
                    }

                    UpdatePos();
                    unfoldDelay--;
                    if (unfoldDelay <= 0)
                    {
                        CurrentState = State.Opening;
                    }

                    break;
            }

            // Contact hurts the hero for 35 and explodes the bomb only when the bomb is untangled,
            // was not thrown by the player, overlaps the hero and the hero is not flashing.
            // Neither roll nor unfold may be playing either; animPlaying is true exactly when both
            // are idle.
            if (!isTangled)
            {
                if (!pickup.PlayerThrown)
                {
                    if (self.collisionRect.Intersects(level.hero.collisionRect))
                    {
                        if (level.heroMove.flashingDelay <= 0)
                        {
                            bool animPlaying = !Anim.IsAnimationPlaying("roll", "unfold");
                            if (animPlaying)
                            {
                                level.heroMove.HurtPlayer(35, true, false, true, 30, self, 30, 0, 0);
                                Explode();
                            }
                        }
                    }
                }
            }

            if (sprWeb != null)
            {
                sprWeb.SetPosition(self.Pos);
                sprWeb.angle = self.angle;
                sprWeb.Layer = self.Layer;
                sprWeb.zOrder = self.zOrder + 1;
                sprWeb.Offset = self.Offset;
            }

            // When not flashing from a hit, the bomb blinks faster as health drops: one frame in
            // 30 at health 3, one in 15 at 2, one in 7 at 1. Health starts at 6, so the first
            // three hits do not blink, and other values leave UseEffect unchanged.
            if (flashDelay > 0)
            {
                UpdateFlashEffect();
            }
            else
            {
                if (health == 3)
                {
                    self.UseEffect = level.ticks % 30 == 0;
                }

                if (health == 2)
                {
                    self.UseEffect = level.ticks % 15 == 0;
                }

                if (health == 1)
                {
                    self.UseEffect = level.ticks % 7 == 0;
                }
            }

            // Registers a threat radius of 50 each frame; Explode registers 0.
            level.enemySearcher.RegisterThreat(self, 50, false);
        }

        /// <summary>
        /// Sets velocity.X so that the horizontal distance is covered in the 45 unfold frames.
        /// Example: targetX 450 from X 0 gives 10 px/frame. After landing and opening, the bomb
        /// waits a further 60 chaseDelay frames in Chasing before it moves.
        /// </summary>
        public void ShootTowardsTarget(int targetX, float ySpeed)
        {
            unfoldDelay = 45;
            chaseDelay = 60;
            isWaitingToChase = true;
            velocity.X = (targetX - self.X) / (float)(unfoldDelay);
            velocity.Y = ySpeed;
            CurrentState = State.Launched;
        }

        /// <summary>
        /// Same launch as ShootTowardsTarget but along a given angle and speed; it first copies the
        /// sprite position into pos so the flight starts where the sprite is.
        /// </summary>
        public void Shoot(float angle, float speed)
        {
            pos = self.Pos;
            unfoldDelay = 45;
            chaseDelay = 60;
            isWaitingToChase = true;
            velocity = Geometry.ToVector(speed, angle);
            CurrentState = State.Launched;
        }

        /// <summary>
        /// Shoot and ShootTowardsTarget set unfoldDelay to 45, so call this afterwards to change
        /// the flight time.
        /// </summary>
        public void SetUnfoldDelay(int d)
        {
            unfoldDelay = d;
        }

        protected void UpdatePos()
        {
            pos += velocity;
            self.SetPosition(pos);
        }

        /// <summary>
        /// Only true when an ignore manager exists and one of its rectangles fully contains the
        /// collision box; partial overlap does not count.
        /// </summary>
        bool IsInIgnoreArea()
        {
            if (ignoreManager != null)
            {
                foreach (Rectangle r in ignoreManager.self.definedRectangles)
                {
                    if (r.Contains(self.collisionRect))
                        return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Each cycle waits out speedDelay. If the heading is Left or Right and the facing is
        /// wrong, the bomb flips, plays "turn" and waits 15 more frames; otherwise it starts a leg
        /// at speed 4. speedFactor rises by 0.05 per frame, so speeding up takes 20 frames and
        /// slowing down 20 more, then it rests 5 frames. Legs repeat in the same direction until
        /// the bomb passes the rectangle edge.
        /// </summary>
        protected virtual void UpdatePatrol()
        {
            if (speedDelay > 0)
            {
                speedDelay--;
                if (speedDelay <= 0)
                {
                    bool animSet = false;
                    if (directionState == Direction.Left)
                    {
                        if (!self.IsFlipped)
                        {
                            self.IsFlipped = true;
                            self.Animator.setAnimation("turn");
                            animSet = true;
                            speedDelay = 15;
                        }
                    }

                    if (directionState == Direction.Right)
                    {
                        if (self.IsFlipped)
                        {
                            self.IsFlipped = false;
                            self.Animator.setAnimation("turn");
                            animSet = true;
                            speedDelay = 15;
                        }
                    }

                    if (!animSet)
                    {
                        targetSpeed = 4;
                        // Heading from the enum value: for example Left (2) gives 180 degrees.
                        targetAngle = Geometry.Rad(90 * (int)directionState);
                        speedFactor = 0;
                    }
                }
            }

            if (speedFactor < 2)
            {
                speedFactor += 0.05f;
                float currentSpeed = 0;
                if (speedFactor < 1)
                {
                    currentSpeed = Tween.ByFunction(0, targetSpeed, speedFactor, Tween.EaseInSine);
                }
                else
                {
                    currentSpeed = Tween.ByFunction(targetSpeed, 0, speedFactor - 1, Tween.EaseOutSine);
                }

                velocity = Geometry.ToVector(currentSpeed, targetAngle);
                if (speedFactor >= 2)
                {
                    speedDelay = 5;
                    velocity = Vector2.Zero;
                }

                // Passing an edge snaps pos to the exact corner and turns clockwise, so small
                // overshoots do not pile up around the loop.
                switch (directionState)
                {
                    case Direction.Right:
                        if (self.X > patrolRect.Right)
                        {
                            directionState = Direction.Down;
                            pos = new Vector2(patrolRect.Right, patrolRect.Top);
                            HitPatrolCorner();
                        }

                        break;
                    case Direction.Down:
                        if (self.Y > patrolRect.Bottom)
                        {
                            directionState = Direction.Left;
                            pos = new Vector2(patrolRect.Right, patrolRect.Bottom);
                            HitPatrolCorner();
                        }

                        break;
                    case Direction.Left:
                        if (self.X < patrolRect.Left)
                        {
                            directionState = Direction.Up;
                            pos = new Vector2(patrolRect.Left, patrolRect.Bottom);
                            HitPatrolCorner();
                        }

                        break;
                    case Direction.Up:
                        if (self.Y < patrolRect.Top)
                        {
                            directionState = Direction.Right;
                            pos = new Vector2(patrolRect.Left, patrolRect.Top);
                            HitPatrolCorner();
                        }

                        break;
                }

                if (speedFactor < 2)
                {
                    // Animation speed runs opposite to travel speed: 0.08 at rest, falling to 0 at
                    // full speed, clamped to that range.
                    float animSpeed = 0.08f - 0.08f * (currentSpeed / targetSpeed);
                    animSpeed = Utility.Clamp(animSpeed, 0f, 0.08f);
                    self.Animator.setAnimationSpeed(2, animSpeed);
                }

                // The copter loop plays only while the bomb is on screen, pitched from 0.1 at rest
                // to 1.0 at full speed; off screen it fades and stops once below -96.
                if (self.IsInsideView(level))
                {
                    if (!sndCopter.IsPlaying())
                    {
                        sndCopter.Play();
                        sndCopter.SetVolume(-32);
                    }
                    else
                    {
                        float sndPitch = 0.1f + (currentSpeed / targetSpeed) * 0.9f;
                        sndCopter.SetPitch(sndPitch);
                        sndCopter.IncreaseVolume(1, -32);
                    }
                }
                else if (sndCopter.IsPlaying())
                {
                    sndCopter.DecreaseVolume(0.5f, -96);
                    if (sndCopter.GetVolume() < -96)
                    {
                        sndCopter.Stop();
                    }
                }

                // Tilts 6 degrees per px/frame of speed, leaning in the facing direction.
                if (self.IsFlipped)
                {
                    self.angle = -Geometry.Rad(velocity.Length() * 6);
                }
                else
                {
                    self.angle = Geometry.Rad(velocity.Length() * 6);
                }

                // The hero can be spotted only while the bomb is on screen, the crate manager does
                // not report the hero hidden, and the target touches no blindspot rectangle.
                bool isVisible = self.IsInsideView(level);
                bool isHidden = false;
                if (hideManager != null)
                {
                    isHidden = hideManager.IsHidden(level.hero);
                }

                bool isInBlindspot = false;
                if (!isHidden && blindspotRects != null) 
                {
                    foreach (Rectangle r in blindspotRects)
                    {
                        if (Target.CollidesWith(r))
                        {
                            isInBlindspot = true;
                            break;
                        }
                    }
                }

                if (isVisible && !isHidden && !isInBlindspot)
                {
                    // Uses the view rectangle for the current heading when one is defined (heading
                    // Left checks definedRectangles[3]); otherwise it uses a 400 px radius. Either
                    // way the target must also be on the side the bomb faces.
                    if (self.definedRectangles.Count > (int)directionState + 1)
                    {
                        Rectangle heroRect = self.definedRectangles[(int)directionState + 1];
                        if (Target.collisionRect.Intersects(heroRect))
                        {
                            if (!self.IsFlipped)
                            {
                                if (Target.X > self.X)
                                {
                                    CurrentState = State.SpottedHero;
                                }
                            }
                            else
                            {
                                if (Target.X < self.X)
                                {
                                    CurrentState = State.SpottedHero;
                                }
                            }
                        }
                    }
                    else
                    {
                        int chaseBombDist = 400;
                        float dist = Geometry.PointDistance(self.Pos, Target.Pos);
                        if (dist < chaseBombDist)
                        {
                            if (!self.IsFlipped)
                            {
                                if (Target.X > self.X)
                                {
                                    CurrentState = State.SpottedHero;
                                }
                            }
                            else
                            {
                                if (Target.X < self.X)
                                {
                                    CurrentState = State.SpottedHero;
                                }
                            }
                        }
                    }
                }
            }

            // Runs every frame, even while resting, so any velocity set elsewhere is applied.
            UpdatePos();
        }
        /// <summary>
        /// Alarmed variant of the patrol loop: turns and rests take 1 frame, legs reach speed 6,
        /// and speedFactor steps by 0.1 so each half of a leg lasts 10 frames. It is louder and
        /// never checks for the hero.
        /// </summary>
        protected virtual void UpdatePatrolFast()
        {
            if (speedDelay > 0)
            {
                speedDelay--;
                if (speedDelay <= 0)
                {
                    bool animSet = false;
                    if (directionState == Direction.Left)
                    {
                        if (!self.IsFlipped)
                        {
                            self.IsFlipped = true;
                            self.Animator.setAnimation("turn");
                            animSet = true;
                            speedDelay = 1;
                        }
                    }

                    if (directionState == Direction.Right)
                    {
                        if (self.IsFlipped)
                        {
                            self.IsFlipped = false;
                            self.Animator.setAnimation("turn");
                            animSet = true;
                            speedDelay = 1;
                        }
                    }

                    if (!animSet)
                    {
                        targetSpeed = 6;
                        targetAngle = Geometry.Rad(90 * (int)directionState);
                        speedFactor = 0;
                    }
                }
            }

            if (speedFactor < 2)
            {
                speedFactor += 0.1f;
                float currentSpeed = 0;
                if (speedFactor < 1)
                {
                    currentSpeed = Tween.ByFunction(0, targetSpeed, speedFactor, Tween.EaseInSine);
                }
                else
                {
                    currentSpeed = Tween.ByFunction(targetSpeed, 0, speedFactor - 1, Tween.EaseOutSine);
                }

                velocity = Geometry.ToVector(currentSpeed, targetAngle);
                if (speedFactor >= 2)
                {
                    speedDelay = 1;
                    velocity = Vector2.Zero;
                }

                switch (directionState)
                {
                    case Direction.Right:
                        if (self.X > patrolRect.Right)
                        {
                            directionState = Direction.Down;
                            pos = new Vector2(patrolRect.Right, patrolRect.Top);
                            HitPatrolCorner();
                        }

                        break;
                    case Direction.Down:
                        if (self.Y > patrolRect.Bottom)
                        {
                            directionState = Direction.Left;
                            pos = new Vector2(patrolRect.Right, patrolRect.Bottom);
                            HitPatrolCorner();
                        }

                        break;
                    case Direction.Left:
                        if (self.X < patrolRect.Left)
                        {
                            directionState = Direction.Up;
                            pos = new Vector2(patrolRect.Left, patrolRect.Bottom);
                            HitPatrolCorner();
                        }

                        break;
                    case Direction.Up:
                        if (self.Y < patrolRect.Top)
                        {
                            directionState = Direction.Right;
                            pos = new Vector2(patrolRect.Left, patrolRect.Top);
                            HitPatrolCorner();
                        }

                        break;
                }

                if (speedFactor < 2)
                {
                    float animSpeed = 0.08f - 0.08f * (currentSpeed / targetSpeed);
                    animSpeed = Utility.Clamp(animSpeed, 0f, 0.08f);
                    self.Animator.setAnimationSpeed(2, animSpeed);
                }

                if (self.IsInsideView(level))
                {
                    if (!sndCopter.IsPlaying())
                    {
                        sndCopter.Play();
                        sndCopter.SetVolume(-16);
                    }
                    else
                    {
                        float sndPitch = 0.1f + (currentSpeed / targetSpeed) * 0.9f;
                        sndCopter.SetPitch(sndPitch);
                        sndCopter.IncreaseVolume(1, 5);
                    }
                }
                else if (sndCopter.IsPlaying())
                {
                    sndCopter.DecreaseVolume(0.05f, -32);
                    if (sndCopter.GetVolume() < -32)
                    {
                        sndCopter.Stop();
                    }
                }

                if (self.IsFlipped)
                {
                    self.angle = -Geometry.Rad(velocity.Length() * 6);
                }
                else
                {
                    self.angle = Geometry.Rad(velocity.Length() * 6);
                }
            }
            UpdatePos();
        }

        /// <summary>
        /// Ends the current leg at a corner: a rest state with zero velocity, a 15-frame pause (1
        /// frame while the alarm is active), a small shake and the animation speed reset to its
        /// resting value.
        /// </summary>
        protected void HitPatrolCorner()
        {
            if (self.IsInsideView(level))
            {
                AudioManager.PlaySound("chaseBombHitPatrolCorner", "turn2");
            }

            speedFactor = 2;
            velocity = Vector2.Zero;
            SetShakeAmount(2, 2);
            speedDelay = 15;
            if (alarmManager != null && alarmManager.AlarmActive)
            {
                speedDelay = 1;
            }

            self.Animator.setAnimationSpeed(2, 0.08f);
        }

        /// <summary>
        /// Direct homing that re-aims at the target's centre every frame; Update in this class
        /// calls UpdateChaseFluid instead. speedFactor is clamped to 1, so once the 50-frame
        /// ease-in is over the bomb holds targetSpeed and never takes the slowing branch.
        /// </summary>
        protected virtual void UpdateChase()
        {
            if (speedDelay > 0)
            {
                speedDelay--;
                if (speedDelay <= 0)
                {
                    if (self.IsFlipped)
                    {
                        if (self.X < Target.X)
                        {
                            self.Animator.setAnimation("turn");
                            speedDelay = 15;
                            self.IsFlipped = false;
                        }
                    }
                    else
                    {
                        if (self.X > Target.X)
                        {
                            self.Animator.setAnimation("turn");
                            speedDelay = 15;
                            self.IsFlipped = true;
                        }
                    }

                    if (speedDelay <= 0)
                    {
                        speedFactor = 0;
                        targetSpeed = 3 + Utility.Randomize(1);
                        float dist = Geometry.PointDistance(self.Pos, Target.Pos);
                        targetAngle = Geometry.PointDirection(self.Pos, Target.CenterPos);
                    }
                }
            }

            if (speedFactor < 2)
            {
                speedFactor += 0.02f;
                speedFactor = Utility.Clamp(speedFactor, 0, 1);
                targetAngle = Geometry.PointDirection(self.Pos, Target.CenterPos);
                float currentSpeed = 0;
                if (speedFactor < 1)
                {
                    currentSpeed = Tween.ByFunction(0, targetSpeed, speedFactor, Tween.EaseInSine);
                }
                else
                {
                    currentSpeed = Tween.ByFunction(targetSpeed, 0, speedFactor - 1, Tween.EaseOutSine);
                }

                if (self.IsFlipped)
                {
                    if (self.X < Target.X)
                    {
                        self.Animator.setAnimation("turn");
                        self.IsFlipped = false;
                    }
                }
                else
                {
                    if (self.X > Target.X)
                    {
                        self.Animator.setAnimation("turn");
                        self.IsFlipped = true;
                    }
                }

                velocity = Geometry.ToVector(currentSpeed, targetAngle);

                if (speedFactor >= 2)
                {
                    velocity = Vector2.Zero;
                }

                float animSpeed = 0.1f - 0.06f * (currentSpeed / targetSpeed);
                animSpeed = Utility.Clamp(animSpeed, 0f, 0.1f);
                self.Animator.setAnimationSpeed(2, animSpeed);
                if (self.IsInsideView(level))
                {
                    if (!sndCopter.IsPlaying())
                    {
                        sndCopter.Play();
                    }
                    else
                    {
                        float sndPitch = 0.1f + (currentSpeed / targetSpeed) * 0.9f;
                        sndCopter.SetPitch(sndPitch);
                        sndCopter.SetVolume(5);
                    }
                }
            }

            self.angle = Geometry.Rad(velocity.X) * 6;
        }

        /// <summary>
        /// Steers toward the target plus targetOffset with a small random acceleration on each
        /// axis. Horizontal speed is capped at ±maxMoveSpeed; vertical speed at 5 downward and 4
        /// upward. The offset is 32 px plus a random amount in a random direction, re-rolled about
        /// every 180 frames plus a random amount.
        /// </summary>
        protected virtual void UpdateChaseFluid()
        {
            if (level.ticks % 180 == 0)
            {
                if (pirateAttackManager != null)
                {
                    pirateAttackManager.FadeInTensionTrack(240);
                }
            }
            targetOffsetRandomizeDelay--;
            if (targetOffsetRandomizeDelay <= 0)
            {
                targetOffsetRandomizeDelay = (180) + Utility.Randomize(60);
                targetOffset = Geometry.ToVector(32 + (Utility.Randomize(64)), Geometry.Rad(Utility.Randomize(360)));
            }

            float heroX = Target.X + targetOffset.X;
            float heroY = Target.Y + targetOffset.Y;
            float accelX = 0.025f + Utility.Randomize(0.075f);
            if (self.X < heroX)
            {
                velocity.X = Utility.StepTowards(velocity.X, accelX, maxMoveSpeed);
            }
            else
            {
                velocity.X = Utility.StepTowards(velocity.X, accelX, -maxMoveSpeed);
            }

            float accelY = 0.05f + Utility.Randomize(0.05f);
            if (self.Y < heroY)
            {
                velocity.Y = Utility.StepTowards(velocity.Y, accelY, 5f);
            }
            else
            {
                velocity.Y = Utility.StepTowards(velocity.Y, accelY, -4);
            }

            AdjustPropellerSpeed(Utility.Abs(velocity.X) * 4);
            // Flipping uses hysteresis. After a flip, direction sits near one end of -4..4, and
            // the target must stay on the other side for about 8 frames before direction passes ±3
            // and the bomb turns again. No flip starts while "turn" is playing.
            bool dirRight = heroX > self.X;
            if (dirRight)
            {
                direction++;
            }
            else
            {
                direction--;
            }

            direction = Utility.Clamp(direction, -4, 4);
            if (self.Animator.AnimationPlaying != "turn")
            {
                bool flip = (direction > 3 && self.IsFlipped) || (direction < -3 && !self.IsFlipped);
                if (flip)
                {
                    self.Animator.PlayAnimation("turn");
                    self.IsFlipped = !self.IsFlipped;
                }
            }

            // Propeller ticks come faster with speed: 12 - 1.5 * speed frames apart, at least 3
            // (speed 4 gives 6). Volume is 5 within 200 px of the hero and drops 1 per further 50
            // px (400 px gives 1). Nothing plays from 600 px away.
            soundDelay--;
            if (soundDelay <= 0)
            {
                soundDelay = 12 - (int)(Utility.Abs(velocity.Length()) * 1.5f);
                if (soundDelay < 3)
                {
                    soundDelay = 3;
                }

                float propellerVolume = 5;
                float distToHero = Geometry.PointDistance(self.Pos, level.hero.Pos);
                if (distToHero > 200)
                {
                    propellerVolume = 5 - (distToHero - 200) / 50;
                }

                if (distToHero < 600)
                {
                    float pitch = velocity.Length() / 4;
                    AudioManager.PlaySoundPitched("chaseBombPropeller", "turn1", pitch, propellerVolume);
                }
            }

            self.angle = Geometry.Rad(velocity.X) * 6;
        }

        /// <summary>
        /// Only acts while "fly" plays: above 2 the propeller animation speed steps by 0.01 toward
        /// 0.04, otherwise toward 0.12. UpdateChaseFluid passes 4 * |velocity.X|, so the switch
        /// happens at 0.5 px/frame.
        /// </summary>
        protected void AdjustPropellerSpeed(float verticalAccel)
        {
            if (Anim.AnimationPlaying == "fly")
            {
                if (verticalAccel > 2)
                {
                    propellerSpeed = Utility.StepTowards(propellerSpeed, 0.01f, 0.04f);
                }
                else
                {
                    propellerSpeed = Utility.StepTowards(propellerSpeed, 0.01f, 0.12f);
                }

                Anim.setCustomSpeed(propellerSpeed);
            }
        }

        public override void OnDestroy(Sprite parent)
        {
            base.OnDestroy(parent);
            Requeue();
        }

        /// <summary>
        /// Runs once. It stops the copter, shakes the camera and places the pooled explosion at pos
        /// when the bomb has a layer; the effect's second flag is false for a tangled bomb. It then
        /// scatters ten small explosions 32 px plus a random amount from the centre, clears the
        /// threat, and destroys the web and the bomb.
        /// </summary>
        public virtual void Explode()
        {
            if (!isExploded)
            {
                isExploded = true;
                sndCopter.Stop();
                level.cam.SetWildShake(12, 0.3f);
                Vector2 explosionSpot = pos.WithOffset(0, 0);
                if (self.Layer != null)
                {
                    Option<ReuseSprite> effect = explosions.PlaceParticle(explosionSpot, self.Layer);
                    if (effect.HasValue)
                    {
                        ReuseSprite explosion = effect.Value;
                        explosion.MustGetAnimator<SteambombExplosionMovement>().Explode(true, !isTangled); 
                    }
                }

                Vector2 explosionCenter = self.Pos + new Vector2(0, 0);
                for (int i = 0; i < 10; i++)
                {
                    Vector2 offset = explosionCenter + Geometry.ToVector(32 + Utility.Randomize(16), Geometry.Rad(Utility.Randomize(360)));
                    level.effects.CreateSmallExplosion(offset, self.Layer);
                }

                AudioManager.PlaySound("chaseBombDie", "sndExplosionSmall");
                level.enemySearcher.RegisterThreat(self, 0, false);
                if (sprWeb != null)
                {
                    sprWeb.destroy();
                }

                self.destroy();
            }
        }

        /// <summary>
        /// The timer is assigned after the state change because the KnockedBack entry sets it to
        /// 30; this lets the caller choose how long the throw lasts before it opens or explodes.
        /// </summary>
        public void Throw(Vector2 move, int unfoldTimer)
        {
            Anim.setAnimation("roll");
            CurrentState = State.KnockedBack;
            timer = unfoldTimer;
            SetVelocity(move);
            self.IsFlipped = velocity.X > 0;
        }

        public void SetVelocity(Vector2 move)
        {
            velocity = move;
        }

        public Vector2 GetVelocity()
        {
            return velocity;
        }

        public void Requeue()
        {
        }

        /// <summary>
        /// Restores a fresh bomb: six health, untangled, gravity off and re-registered in the NPC
        /// and pickup lists (pickup only if not already present). It ends in Chasing, whose entry
        /// resets timer to 0 and velocity to zero and adds the bomb to the enemy list.
        /// </summary>
        public virtual void Reset()
        {
            canBeTangled = true;
            isTangled = false;
            stunned = false;
            isExploded = false;
            health = 6;
            flashDelay = 0;
            self.UseEffect = false;
            if (gravity != null)
            {
                gravity.active = false;
                gravity.CheckAll(self);
            }

            if (pickup != null)
            {
                pickup.ResetThrow();
                if (!level.pickUpObjectList.ContainsKey(self.spriteID))
                {
                    level.AddToPickupList(self);
                }
            }

            ratio = 0;
            pos = self.Pos;
            self.angle = 0;
            grav = 0.35f;
            self.Animator.PlayAnimation("roll");
            timer = 20;
            IgnoreCollision = false;
            level.AddToNpcList(self);
            CurrentState = State.Chasing;
        }

        public void Place()
        {
            Reset();
        }

        /// <summary>
        /// Makes the next Opening return to patrol instead of chasing.
        /// </summary>
        public void SetPatrolAfterRoll(bool t)
        {
            patrolAfterRoll = t;
        }

        /// <summary>
        /// Replaces the ignore area found in LoadAdditionalContent; whichever assignment runs last
        /// is used by IsInIgnoreArea.
        /// </summary>
        public void SetIgnoreManager(ChaseBombIgnoreArea chaseBombIgnoreArea)
        {
            ignoreManager = chaseBombIgnoreArea;
        }
    }
}
