/*
 * Runs a boss head that the hero carries through a scrolling chase. Each Update moves a base
 * position along a heading that turns and accelerates toward its targets. It then adds a
 * player-steered on-screen offset that is pulled toward one of five lanes set across that heading,
 * places the head, and ticks the neck wave and chain so the neck follows. Neck parts are tested
 * against walls supplied by the timing manager stored in level.vars, and a head hit flashes the
 * head, knocks the offset, shifts the lane and hurts the hero. CameraManager is not set by the
 * constructor and must be assigned before a lane change finishes or Knockback runs, because both
 * shake the camera through it.
 */
using Owlboy.GameMovements.Movements;
using Microsoft.Xna.Framework;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.SpriteClasses;
using System.Collections.Generic;
using System;
using GamedevUtility;
using Enumerable = System.Linq.Enumerable;
using Owlboy.ScreenManagement.Animators;
using Owlboy.GameMovements.ItemMovements;

namespace Owlboy.GameMovements.EnemyMovements
{
    public class GuardianInChaseScene : PickUpItem, IVelocity
    {
        /// <summary>
        /// Passed as both delay arguments of every HurtPlayer call made from head wall hits and
        /// from Knockback.
        /// </summary>
        private const int HurtDelay = 180;

        /// <summary>
        /// Left null by the constructor. The countdown that ends a lane change and Knockback both
        /// call Shake on it.
        /// </summary>
        public ChaseCameraManager CameraManager { get; set; }
        /// <summary>
        /// Distance of the outer lanes A and E from the centre lane, measured across the heading. B
        /// and D use half of it, so with the constructor's 200 they sit 100 units to either side.
        /// </summary>
        public float LaneWidth;

        public ChaseBoulderManager BoulderManager { private get; set; }

        /// <summary>
        /// Angle is stepped toward this each update with TurnSpeed as the step. Both start from the
        /// "angle" argument, so there is no turn until something changes the target.
        /// </summary>
        public GamedevUtility.Rad TargetAngle;
        /// <summary>
        /// Speed is stepped toward this by Accel each update. Both start from the "speed" argument.
        /// </summary>
        public float TargetSpeed;

        public GamedevUtility.Rad Angle;
        public float Speed;


        /// <summary>
        /// Per-update step given to Angle.StepTowards. The constructor sets it to 0.005 rad.
        /// </summary>
        public GamedevUtility.Rad TurnSpeed;
        public float Accel;
        public float HeroAccel;

        /// <summary>
        /// While true, GetLane ignores input, the camera lane offset eases to zero, and lane
        /// steering is replaced by a return to the centre offset when MoveTowardsCenter is set.
        /// </summary>
        public bool CenterGuardian;
        /// <summary>
        /// When set, ClampToScreen pushes the offset diagonally away from the lower clamp corner
        /// before the edge clamps run.
        /// </summary>
        public bool ClampedToBotRight;

        /// <summary>
        /// Cast from level.vars in the constructor, so the level must hold a
        /// GuardianChaseTimingManager there or construction throws. It supplies the music time and
        /// wall collision tests.
        /// </summary>
        private GuardianChaseTimingManager timingManager;
        /// <summary>
        /// Update checks each of these against the walls. Head-only reactions run for the element
        /// that is the same object as self.
        /// </summary>
        private TextureSprite[] neckParts;

        /// <summary>
        /// Ordinals run from 0 to 4, with C at 2 as the centre. Code subtracts 2 to get a signed
        /// lane index, and wall hits clamp the ordinal back into 0..4.
        /// </summary>
        private enum Lane { A, B, C, D, E };
        public bool AngleBasedControl = true;
        private Lane lane = Lane.C;

        /// <summary>
        /// Set true by the constructor. It matters only while CenterGuardian is set.
        /// </summary>
        public bool MoveTowardsCenter;

        /// <summary>
        /// Ticked after the wave each update so the neck links follow the head's freshly set
        /// position.
        /// </summary>
        private ChainMovement chain;
        private Guardian2Wave wave;

        public TextureSprite Head { get { return self; } }

        /// <summary>
        /// Fifty WallSmoke sprites reused for the puffs where the head or hero scrapes a wall.
        /// </summary>
        private Pool<ReuseSprite> smoke;
        private Pool<ReuseSprite> hitSteams;

        /// <summary>
        /// Advances by baseVel each update. The steerable offset is added on top of it to get the
        /// drawn position.
        /// </summary>
        private Vector2 basePos;
        /// <summary>
        /// Forward motion only, from Speed and Angle. It is exposed as Velocity and also carries
        /// smoke puffs along.
        /// </summary>
        private Vector2 baseVel;


        /// <summary>
        /// Lane-seeking velocity in offset space. It is damped by 10% per update and cleared when
        /// going amok.
        /// </summary>
        private Vector2 onScreenVel;
        private Vector2 pos;
        /// <summary>
        /// Displacement of the head from basePos, kept inside the box ClampToScreen enforces.
        /// </summary>
        private Vector2 offset;
        /// <summary>
        /// Knock velocity from wall hits, damped by 5% per update. ClampToScreen zeroes or sets it
        /// at the box edges.
        /// </summary>
        private Vector2 heroVel;

        /// <summary>
        /// Amok sway target, recomputed from sinstep.
        /// </summary>
        private Vector2 targetOffset;

        /// <summary>
        /// Counts down every update, and the head uses its effect while it is positive. Flash keeps
        /// the larger value, so a short flash never cuts a longer one short.
        /// </summary>
        private int flashDelay;
        /// <summary>
        /// Set to 40 when Start opens the gunner menu. Back and Start are ignored until it runs
        /// out.
        /// </summary>
        private int menuCooldown;

        /// <summary>
        /// Lane-change cooldown shared with the amok sway. GetLane decrements it every update and
        /// the amok branch decrements it again, so in amok it falls by two per update.
        /// </summary>
        private int delay;
        /// <summary>
        /// Countdown started by a lane change: 5 updates for moves toward E, 10 for moves toward A.
        /// The pull sounds and camera shake fire once, on the update it reaches zero.
        /// </summary>
        private int laneDelay;
        private Rad swerveAngle;

        private SpriteList aboveLayer;

        /// <summary>
        /// Camera offset derived from the current lane, stepped or eased each update in Update.
        /// </summary>
        public Vector2 laneCamOffset;

        private ShakerMovement shaker;

        private float targetAmplitude;
        /// <summary>
        /// The wave amplitude eases toward this each update instead of jumping to it.
        /// </summary>
        public float TargetAmplitude
        {
            get => targetAmplitude;
            set => targetAmplitude = value;
        }

        /// <summary>
        /// Eased toward in the same way as targetAmplitude, but for the wave speed.
        /// </summary>
        private float targetWaveSpeed;

        /// <summary>
        /// Only the forward base motion. The steered offset's motion is not included.
        /// </summary>
        public Vector2 Velocity { get { return baseVel; } }

        public Vector2 BasePosition { get { return basePos; } }

        /// <summary>
        /// Phase of the amok sway. Each active amok update adds 0.02 plus Utility.Randomize(0.04f)
        /// to it.
        /// </summary>
        private float sinstep;

        private bool amok;

        /// <summary>
        /// Count and the indexer expose the neck parts as a read-only sequence of sprites.
        /// </summary>
        public int Count { get { return neckParts.Length; } }

        public Sprite this[int index] { get { return neckParts[index]; } }

        /// <summary>
        /// Every neck part must carry a DepthMovement animator, because MustGetAnimator is used.
        /// Each part's zOrder shifts by change, so relative order is kept.
        /// </summary>
        public void ChangeZOrderBy(int change)
        {
            foreach (var part in neckParts)
            {
                var a = part.MustGetAnimator<DepthMovement>();
                a.zOrder += change;
            }
        }

        /// <summary>
        /// Setting true starts amok through GoAmok. Setting false only clears the flag and leaves
        /// the wave targets where GoAmok put them.
        /// </summary>
        public bool Amok
        {
            get => amok;
            set
            {
                amok = value;
                if (value)
                {
                    GoAmok();
                }
            }
        }
        /// <summary>
        /// Doubles the wave's current speed rather than the stored target. If the wave is still
        /// easing toward its target, the new target is twice that intermediate value, and a second
        /// call doubles again. Clearing onScreenVel stops lane momentum from leaking into the sway.
        /// </summary>
        private void GoAmok()
        {
            targetAmplitude = 100;
            targetWaveSpeed = wave.WaveSpeed * 2;
            onScreenVel = new Vector2();
            amok = true;
        }

        /// <summary>
        /// Order matters here: neck parts are fetched before the chain and wave that take them,
        /// wave values are read after the wave exists, and PickUpByHero runs last, after the carry
        /// offsets it reads are set. The head animator starts paused on the first frame of
        /// "roarStart".
        /// </summary>
        public GuardianInChaseScene(Level level, TextureSprite self, Arguments args)
            : base(level, self, null, 0, 0, -1, false, 0)
        {
            self.SetNewTexture(145, 127, "levels\\dungeon2\\sprGuardianHead_145x127");
            aboveLayer = level.layerDictionary["aboveLayer"];
            timingManager = (GuardianChaseTimingManager)level.vars;

            // Fifty pooled puffs built from the strip sheet with frames 61 by 54.
            smoke = Pool.Populate<WallSmoke>(level, 50, "Effects\\Explosions\\smallGrey_61x54_strip18", 61, 54);
            hitSteams = new Pool<ReuseSprite>(PremakeHitSteam);

            // The argument is in degrees and is converted to radians. Current and target start
            // equal so there is no initial turn.
            this.TargetAngle = this.Angle = args.Get<float>("angle").AsDeg().Rad;
            this.TargetSpeed = this.Speed = args.Get<float>("speed");

            this.TurnSpeed = new Rad(0.005f);
            this.Accel = 0.1f;
            neckParts = Guardian2Movement.GetNeckParts(level, self);

            chain = Guardian2Movement.GetGuardianChain(neckParts, self);

            wave = Guardian2Movement.GetWaveMove(level, neckParts);


            shaker = new ShakerMovement(level, self);
            self.AddAnimator(shaker);
            // The shaker is added first, then Animator is replaced with the guardian animation
            // set.
            self.Animator = AnimationCreator.CreateGuardian2Anims(level.sprites, self);
            self.Animator.PlayAnimation("roarStart", false);
            self.Animator.CurrentFrame = 0;
            self.Animator.active = false;

            var col = self.collisionDefinition;

            // Two obstacle boxes. Slot 0 is the head's collision definition, and slot 1 starts as
            // a copy that Update replaces every frame.
            self.ObstacleCollisionList = new Rectangle[2];
            self.ObstacleCollisionList[0] = col;
            self.ObstacleCollisionList[1] = col;

            targetAmplitude = wave.Amplitude;
            targetWaveSpeed = wave.WaveSpeed;

            LaneWidth = 200;

            // Used by PickUpByHero to narrow the carried item's detector span by 16 on each side.
            CarryOffsetX = -16;
            CarryOffsetY = -6;

            SpriteIsBackwards = false;
            MoveTowardsCenter = true;

            basePos = pos = self.Pos;
            HeroAccel = 0.75f;
            MoveWithHero = false;
            // Called from the constructor so the hero is carrying the head from the first frame.
            PickUpByHero();
            level.AddToInteractors(this);
        }

        public override void Update(Sprite parent)
        {
            // Slot 1 is rebuilt each update because the head rotates. Its point lies 30 units from
            // the collision centre along self.angle plus 90 degrees, inflated by 20 each way.
            Vector2 attachedLocalOffset = self.collisionDefinition.Center.AsVector2() + Geometry.ToVector(30f, self.angle + Geometry.Rad(90));
            self.ObstacleCollisionList[1] = attachedLocalOffset.WithInflate(20f, 20f);

            // Update animations
            wave.Amplitude = Utility.EaseTowards(wave.Amplitude, 0.1f, targetAmplitude);
            // Together with the line above, both wave values ease toward their targets with factor
            // 0.1 each update, so GoAmok's changes fade in.
            wave.WaveSpeed = Utility.EaseTowards(wave.WaveSpeed, 0.1f, targetWaveSpeed);


            // TURNING
            Angle = Angle.StepTowards(TurnSpeed, TargetAngle);

            // where we're going relative to the axis of the guardian
            // we're always going forward. Base velocity doesn't fluctuate.
            Speed = Utility.StepTowards(Speed, Accel, TargetSpeed);
            // Built after the turn and speed steps so base motion uses this update's angle and
            // speed.
            baseVel = Geometry.ToVector(Speed, Angle);

            // Called every update, even in amok, so lane input and the delay countdown keep
            // running.
            lane = GetLane();

            // The effects fire only on the update the countdown reaches zero, not while it is
            // already zero.
            if (laneDelay > 0)
            {
                laneDelay--;
                if (laneDelay <= 0)
                {
                    AudioManager.PlaySound("GuardianPull", "crush2", -16);
                    AudioManager.PlaySoundPitched("GuardianPull2", "guardianPullAway", 0.5f, -32f);
                    CameraManager.Shake(8);
                }
            }

            // Three camera modes: centred, diagonal once the music time reaches 2100, or
            // horizontal before that.
            if (CenterGuardian)
            {
                // Ease towards offset of 0, 0
                laneCamOffset = Utility.EaseTowards(laneCamOffset, 0.1f, Vector2.Zero);

            }
            else if (timingManager.TimeInMusic >= 2100)
            {
                // The signed lane index times 64 gives the target. Lane A (index -2) aims at X 128
                // and Y -128, and lane E at X -128 and Y 128. At 4 per update, reaching 128 from 0
                // takes 32 updates.
                laneCamOffset.X = Utility.StepTowards(laneCamOffset.X, 4.0f, ((int)lane - 2) * -64);
                laneCamOffset.Y = Utility.StepTowards(laneCamOffset.Y, 4.0f, ((int)lane - 2) * 64);
            }
            else
            {
                // Horizontal only, 48 per lane. Lane B (index -1) aims at X -48 and lane D at X
                // 48.
                laneCamOffset.X = Utility.StepTowards(laneCamOffset.X, 4.0f, ((int)lane - 2) * 48);
            }

            // BASE POSITION
            basePos += baseVel;

            // actual position
            if (!amok)
            {

                // Tooltips show only outside cutscenes and when enabled. They name keys under
                // mouse control and directions otherwise.
                if (level.CutsceneIsPlaying == false && DebugInfo.TooltipsEnabled)
                {
                    if (Input.mouseControl)
                    {
                        level.guiUpdater.SetTooltipRight("move up", "key", "w", true, false, true);
                        level.guiUpdater.SetTooltipLeft("move down", "key", "s", true, false, true);
                    }
                    else
                    {
                        level.guiUpdater.SetTooltipRight("move up", "up", "", true, false, true);
                        level.guiUpdater.SetTooltipLeft("move down", "down", "", true, false, true);
                    }
                }

                if (!CenterGuardian)
                {
                    // Both velocities decay geometrically. Without input or hits, heroVel keeps
                    // 95% and onScreenVel 90% each update.
                    heroVel *= 0.95f;
                    onScreenVel *= 0.9f;

                    offset += heroVel;
                    offset += onScreenVel;

                    // ClampToScreen may also hurt the hero and overwrite heroVel at the box edges.
                    offset = ClampToScreen(offset);

                    var guardOffset = GetLaneOffset();
                    // Ten percent of the gap to the lane target. It sets a minimum speed, so a
                    // 200-unit gap gives at least 20 units per update.
                    var guardToCenter = (guardOffset - offset) * 0.10f;
                    float toHero = guardToCenter.Length();

                    var angleToHero = Rad.Direction(offset, guardOffset);
                    // Adds a constant 0.6 push toward the lane target before the speed floor is
                    // applied.
                    onScreenVel += Geometry.ToVector(0.6f, angleToHero);

                    var velMag = Utility.Max(onScreenVel.Length(), toHero);
                    // Keeps onScreenVel's direction but raises its length to the floor when it is
                    // smaller. Far targets are therefore closed quickly and near ones slowly.
                    onScreenVel = Geometry.ToVector(velMag, onScreenVel.GetAngle());
                    offset += onScreenVel;

                }
                else if (MoveTowardsCenter)
                {
                    // when roaring, we need to do different stuff
                    lane = Lane.C;
                    // While centring, the lane is forced to C so lane steering resumes from the
                    // middle once CenterGuardian clears.
                    offset = Utility.StepTowards(offset, 2f, 2, Vector2.Zero);
                }

            }
            else
            {
                // The sway waits until the delay shared with GetLane has run out.
                delay--;
                if (delay <= 0)
                {
                    sinstep += 0.02f + Utility.Randomize(0.04f);

                    // Sway target up to 100 units across the heading. For example, sinstep at a
                    // quarter turn gives the full 100 toward the lane-A side.
                    targetOffset = Geometry.ToVector(100 * (float)Geometry.Sin(sinstep), Angle + Rad.FromDeg(90));
                    // Each axis moves at most 3 units per update, so the head lags behind fast
                    // swings of the target.
                    offset.X = Utility.StepTowards(offset.X, 3.0f, targetOffset.X);
                    offset.Y = Utility.StepTowards(offset.Y, 3.0f, targetOffset.Y);
                }
            }


            // The drawn position is always base plus offset, recomputed from scratch each update.
            pos = basePos + offset;
            self.SetPosition(pos);

            // The wave offsets are reset before ticking, then the chain is ticked, so the neck
            // follows the head position set just above.
            wave.ResetOffsets();
            wave.Tick();
            chain.Tick();

            // check collisions with walls
            foreach (var part in neckParts)
            {
                // Each part is tested with its collision rectangle. Only the head triggers
                // flashes, knocks, lane shifts and damage.
                var collisionSide = CollidingWithWalls(part);

                bool isHead = (part == self);

                // Every fourth tick the head box inflated by 30 and the hero box inflated by 10
                // are tested for smoke only. Smoke needs near-contact, not a hit.
                if (isHead && level.ticks % 4 == 0)
                {
                    var bigger = CollidingWithWalls(part.collisionRect.WithInflate(30, 30));
                    var heroCollisionSide = CollidingWithWalls(level.hero.RealDestRect.WithInflate(10, 10));

                    if (bigger.HasValue && bigger.Value == Side.Below)
                    {
                        SpawnSmoke(part, bigger.Value, new Vector2(0, 0));
                    }
                    if (heroCollisionSide.HasValue && heroCollisionSide.Value == Side.Above)
                    {
                        // The hero's puff is shifted 50 units right of its top-right corner.
                        SpawnSmoke(level.hero, heroCollisionSide.Value, new Vector2(50, 0));
                    }
                }

                if (collisionSide.HasValue)
                {
                    var side = collisionSide.Value;

                    if (isHead)
                    {
                        // A head hit flashes for at least 15 updates, because Flash keeps the
                        // longer value.
                        Flash(15);
                    }

                    bool hurtPlayer = false;
                    switch (side)
                    {
                        case Side.Above:
                            if (isHead)
                            {
                                // Clears any knock already pointing the wrong way before adding
                                // the fixed kick. For example, heroVel (3, -1) stays (3, -1), then
                                // becomes (1, 1).
                                heroVel.X = Utility.Max(heroVel.X, 0);
                                heroVel.Y = Utility.Min(heroVel.Y, 0);
                                heroVel += new Vector2(-2f, 2f);
                                hurtPlayer = true;
                                // An Above hit moves one lane toward E, and at E the clamp keeps
                                // it there.
                                lane = (Lane)Utility.Clamp((int)lane + 1, 0, 4);
                            }
                            break;
                        case Side.Below:
                            if (isHead)
                            {
                                // Mirror of the Above case. For example, (-3, 1) stays, then
                                // becomes (-1, -1).
                                heroVel.X = Utility.Min(heroVel.X, 0);
                                heroVel.Y = Utility.Max(heroVel.Y, 0);
                                heroVel += new Vector2(2f, -2f);
                                hurtPlayer = true;
                                // A Below hit moves one lane toward A, clamped at A.
                                lane = (Lane)Utility.Clamp((int)lane - 1, 0, 4);
                            }
                            break;

                        // kaboom
                        case Side.Both:
                            // A collision on both sides makes no change and does no damage.
                            break;
                    }
                    if (hurtPlayer)
                    {
                        AudioManager.PlaySoundPitched("Guardian2Col2", "rockBlam", 0.1f, 0);
                        AudioManager.PlaySoundPitched("Guardian2Col3", "guardianPullAway", 0.25f, 0);
                        // The same damage, screen flash and delays as Knockback's hero hit.
                        level.heroMove.HurtPlayer(20, false, false, false, HurtDelay, null, HurtDelay);
                        level.MainGameFrame.SetScreenFlashEffect(Color.Red, 0.6f, .05f);
                    }
                }

            }

            // The head shows its effect for exactly the value Flash stored. Flash(15) lights 15
            // updates before the counter drops to zero.
            self.UseEffect = flashDelay > 0;
            flashDelay--;
            // Runs after movement and collisions, before the base pickup update.
            CheckAnimationFinished();
            CheckPauseScreenOpened();
            level.heroMove.UpdateFlashing();
            base.Update(parent);
        }

        private Lane GetLane()
        {
            // The delay is decremented on every call. A lane change is possible only once it is no
            // longer positive and CenterGuardian is off.
            delay--;
            if (delay > 0 || CenterGuardian)
            {
                return lane;
            }

            // After a change, the next change is accepted 11 calls later.
            int delayDelta = 11;
            var input = Input.State;

            // With both pressed, the up switch runs second from the original lane and wins where
            // it has a case. From C both give B, and from A both give B because up has no A case.
            bool down = input.DownPressed;
            bool up = input.UpPressed;

            var targetLane = lane;
            if (down)
            {
                switch (lane)
                {
                    case Lane.A:
                        delay = delayDelta;
                        targetLane = Lane.B;
                        break;
                    case Lane.B:
                        delay = delayDelta;
                        targetLane = Lane.C;
                        break;
                    case Lane.C:
                        delay = delayDelta;
                        targetLane = Lane.D;
                        break;
                    case Lane.D:
                        delay = delayDelta;
                        targetLane = Lane.E;
                        break;
                }
            }

            if (up)
            {
                switch (lane)
                {
                    case Lane.B:
                        delay = delayDelta;
                        targetLane = Lane.A;
                        break;
                    case Lane.C:
                        delay = delayDelta;
                        targetLane = Lane.B;
                        break;
                    case Lane.D:
                        delay = delayDelta;
                        targetLane = Lane.C;
                        break;
                    case Lane.E:
                        delay = delayDelta;
                        targetLane = Lane.D;
                        break;
                }
            }

            // A real change plays the hero's carry animation slowly, shakes the head and starts
            // laneDelay. A smaller ordinal means a move toward A and uses the fly-up animation
            // with 10 updates.
            var isLaned = targetLane != lane;
            if (isLaned)
            {
                string animString = "startDescendCarry";
                laneDelay = 5;
                if (targetLane < lane)
                {
                    laneDelay = 10;
                    animString = "startFlyUpCarry";
                }
                level.hero.Animator.PlayAnimation(animString, true);
                level.hero.Animator.setCustomSpeed(0.04f);
                shaker.SetShakeAmount(2, 4, true);
            }

            return targetLane;
        }

        /// <summary>
        /// The lane target lies across the heading: A at LaneWidth along Angle plus 90 degrees, E
        /// at minus that, B and D at half. It then sits 90 units back along the heading; with
        /// LaneWidth 200, lane B is 100 across and 90 back.
        /// </summary>
        private Vector2 GetLaneOffset()
        {
            var angle = this.Angle + Rad.FromDeg(90);
            var leftRightOffset = Vector2.Zero;
            switch (lane)
            {
                case Lane.A:
                    leftRightOffset = Geometry.ToVector(LaneWidth, angle);
                    break;
                case Lane.B:
                    leftRightOffset = Geometry.ToVector(LaneWidth / 2, angle);
                    break;
                case Lane.C:
                    leftRightOffset = Vector2.Zero;
                    break;
                case Lane.D:
                    leftRightOffset = Geometry.ToVector(-LaneWidth / 2, angle);
                    break;
                case Lane.E:
                    leftRightOffset = Geometry.ToVector(-LaneWidth, angle);
                    break;
            }

            var swerveOffset = Geometry.ToVector(-90, this.Angle);
            var posOffset = leftRightOffset + swerveOffset;
            return posOffset;
        }

        private Vector2 GetOnScreenVelocity()
        {
            Vector2 t_target = Vector2.Zero; // Target
            uint time = timingManager.TimeInMusic; // Time in music

            var swayTiming = 60;

            // Determine how far away from swaying we are
            var timeTarget = (float)swayTiming;
            var timeInMusic = (float)time;
            var distance = Geometry.Distance(timeTarget, timeInMusic);

            // If we're close enough, sway!
            if (distance < 60f)
            {
                // Start swaying 
                var swayT = Utility.Clamp((60f - distance) / 30f, 0, 1);
                float swayAmount = Geometry.Sin(timeInMusic * 0.25f) * 0.5f;

                swerveAngle = new Rad(swayAmount) + Rad.FromDeg(90);
                t_target = Geometry.ToVector(12 * swayT, swerveAngle);
                t_target.Y = 0;
            }

            if (distance < 10f && !AudioManager.isSoundPlaying("guardian3Roar"))
            {
                AudioManager.PlaySound("D2ChaseRoar", "guardian3Roar");
                Head.Animator.PlayAnimation("roarStart", false);
            }

            return t_target;
        }

        /// <summary>
        /// Back opens the quit screen without starting the cooldown. Start opens the gunner menu
        /// and blocks both keys for 40 updates.
        /// </summary>
        private void CheckPauseScreenOpened()
        {
            Input input = Input.State;
            ScreenManager screenManager = GameInfo.ScreenManager;

            if (menuCooldown > 0)
            {
                menuCooldown--;
            }

            if (menuCooldown <= 0)
            {
                if (input.BackPressed)
                {
                    level.heroMove.OpenQuitScreen();
                }

                // puts up the pause menu screen
                if (input.StartPressed)
                {
                    level.heroMove.OpenGunnerMenu();
                    menuCooldown = 40;
                }

            }
        }

        /// <summary>
        /// Runs the head animations 0, 1 and 2 in sequence once each finishes. After 2 it rewinds
        /// to 0 and stops the animator, back in the paused state the constructor set up.
        /// </summary>
        private void CheckAnimationFinished()
        {
            if (self.Animator.AnimationFinished == true)
            {
                switch (self.Animator.CurrentAnimation)
                {
                    case 0:
                        self.Animator.PlayAnimation(1);
                        break;

                    case 1:
                        self.Animator.PlayAnimation(2);
                        break;

                    case 2:
                        self.Animator.PlayAnimation(0);
                        self.Animator.active = false;
                        break;
                }
            }
        }

        public void Roar()
        {
            AudioManager.PlaySound("D2ChaseRoar", "sndGuardianRoar", -16);
            self.Animator.PlayAnimation("roarStart", false);
        }

        /// <summary>
        /// Takes the larger value, so overlapping flashes last as long as the longest one.
        /// </summary>
        public void Flash(int ticks)
        {
            flashDelay = Utility.Max(ticks, flashDelay);
        }

        /// <summary>
        /// Places one pooled puff at a corner of the part's collision box: top-right when topRight
        /// is set, bottom-left otherwise. The point is shifted by one update of base motion plus
        /// the optional offset.
        /// </summary>
        private void CreateSmoke(Sprite part, bool topRight, Vector2? offset)
        {

            var colRect = part.collisionRect;
            var x = topRight ? colRect.Right : colRect.Left;
            var y = topRight ? colRect.Top : colRect.Bottom;

            var pt = new Vector2(x, y) + baseVel;
            var off = offset ?? Vector2.Zero;
            var finalPt = pt + off;
            smoke.PlaceSeveral(finalPt, 1, aboveLayer, GiveVelocity);
        }

        /// <summary>
        /// Only Above and Below make smoke, top-right for Above and bottom-left for Below.
        /// </summary>
        private void SpawnSmoke(Sprite part, Side side, Vector2? offset = null)
        {
            switch (side)
            {
                case Side.Below:
                    CreateSmoke(part, false, offset);
                    break;
                case Side.Above:
                    CreateSmoke(part, true, offset);
                    break;
                default:
                    break;

            }
        }

        /// <summary>
        /// Puffs move 20% faster than the guardian's base motion, so they drift ahead along the
        /// heading.
        /// </summary>
        private void GiveVelocity(ReuseSprite sprite)
        {
            var anim = sprite.MustGetAnimator<BaseParticle>();
            anim.Velocity = baseVel * 1.2f;
        }

        /// <summary>
        /// Wall geometry comes from the set-piece manager reached through the timing manager.
        /// </summary>
        public Option<Side> CollidingWithWalls(Rectangle rect)
        {
            return timingManager.SetPieceManager.CollidingWithWalls(rect);
        }

        public Option<Side> CollidingWithWalls(Sprite part)
        {
            return CollidingWithWalls(part.collisionRect);
        }

        /// <summary>
        /// Tests the rectangle against two 20 by 20 boxes placed 40 units behind the head along its
        /// angle. They are then shifted 60 and 50 units along the angle minus a right angle. Either
        /// overlap counts.
        /// </summary>
        public bool IntersectsHero(Rectangle rect)
        {
            var spot = self.Pos;
            var bottomOffset = Geometry.ToVector(40, self.angle + (float)Rad.Pi);
            var bottomOffset2 = Geometry.ToVector(60, self.angle - (float)Rad.PiOverTwo);
            var bottomOffset3 = Geometry.ToVector(50, self.angle - (float)Rad.PiOverTwo);
            var attachedRect = new Rectangle(-10, -10, 20, 20).WithOffset(spot + bottomOffset + bottomOffset2);
            var attachedRect2 = new Rectangle(-10, -10, 20, 20).WithOffset(spot + bottomOffset + bottomOffset3);

            return rect.Intersects(attachedRect) || rect.Intersects(attachedRect2);
        }

        public bool IntersectsHero(Sprite sprite)
        {
            return IntersectsHero(sprite.collisionRect);
        }

        /// <summary>
        /// When the hero is hit, the head flashes for 12 updates and the hero takes the same hurt
        /// and red flash as a wall hit. The camera shakes by 20 in every case.
        /// </summary>
        public void Knockback(Sprite boulder, bool hitHero, float forceCoefficient = 1f)
        {
            if (hitHero)
            {
                flashDelay = 12;
                level.heroMove.HurtPlayer(20, false, false, false, HurtDelay, null, HurtDelay);
                level.MainGameFrame.SetScreenFlashEffect(Color.Red, 0.6f, .05f);
            }

            CameraManager.Shake(20);
        }

        private Vector2 ClampToScreen(Vector2 pt)
        {
            // The box spans a quarter of the resolution on each side of zero. At 1280 by 720, X
            // runs from -270 to 320 and Y from -180 to 180.
            int halfWidth = (int)(GameInfo.GameResolution.X / 2 * 0.50f);
            int halfHeight = (int)(GameInfo.GameResolution.Y / 2 * 0.50f);

            // The left limit is pulled 50 units in from the half-width.
            int botLeft = -halfWidth + 50;
            int topLeft = -halfHeight;

            if (ClampedToBotRight)
            {
                var target = new Vector2(botLeft, topLeft);
                var dist = (pt - target);
                // Measures closeness to the lower corner as the sum of the axis differences. If
                // that sum is under 500, both axes get a tenth of the shortfall; the corner itself
                // gives 0, so each axis is pushed by 50.
                var distHolder = dist.X + dist.Y;

                var moreAwayness = 500f - distHolder;

                if (moreAwayness > 0)
                {
                    pt.X += moreAwayness / 10;
                    pt.Y += moreAwayness / 10;
                }
            }

            // Only the left edge hurts. Every update spent pressed against it deals 30 and kicks
            // heroVel.X to 2.
            if (pt.X < botLeft)
            {
                level.heroMove.HurtPlayer(30, true, false);
                heroVel.X = 2;
                pt.X = botLeft;
            }

            if (pt.X > halfWidth)
            {
                heroVel.X = 0;
                pt.X = halfWidth;
            }

            if (pt.Y < topLeft)
            {
                heroVel.Y = 0;
                pt.Y = topLeft;
            }

            if (pt.Y > halfHeight)
            {
                heroVel.Y = 0;
                pt.Y = halfHeight;
            }

            return pt;
        }

        private Vector2 GetGuardianVelocity()
        {
            return Vector2.Zero;
        }

        private Vector2 GetHeroVelocity()
        {
            var toScreen = heroVel;

            var input = Input.State;

            bool move = false;
            
            var fastHeroAccel = MoveTowardsCenter 
                                ? HeroAccel * 6 
                                : HeroAccel * 3;

            int heroMaxSpeed = 6;
            if (input.UpPressed)
            {
                toScreen.Y = Utility.StepTowards(heroVel.Y, fastHeroAccel / 2, -heroMaxSpeed);
                move = true;
            }
            if (input.DownPressed)
            {
                toScreen.Y = Utility.StepTowards(heroVel.Y, fastHeroAccel / 2, heroMaxSpeed);
                move = true;
            }
            
            if (input.RightPressed)
            {
                toScreen.X = Utility.StepTowards(heroVel.X, fastHeroAccel, heroMaxSpeed * 2);
                move = true;
            }

            if (input.LeftPressed)
            {
                toScreen.X = Utility.StepTowards(heroVel.X, fastHeroAccel, -heroMaxSpeed * 2);
                move = true;
            }

            if (move)
            {
                level.hero.Animator.PlayAnimation("flyCarry", true);
                level.hero.Animator.CurrentFrame = 2;
            }
            else
            {
                toScreen.X = Utility.EaseTowards(toScreen.X, .02f, 0);
                toScreen.Y = Utility.EaseTowards(toScreen.Y, .02f, 0);
            }

            return toScreen;
        }

        /// <summary>
        /// An iterator used as the hitSteams pool's generator. It yields 20 premade steam sprites,
        /// each with a LeapingParticle animator attached.
        /// </summary>
        private IEnumerable<ReuseSprite> PremakeHitSteam(Pool<ReuseSprite> pool)
        {
            const int steamCount = 20;
            for (int i = 0; i < steamCount; i++)
            {
                var steam = level.effects.PremakeHitSteam(pool);
                var smoke = new LeapingParticle(level, steam);
                steam.AddAnimator(smoke);

                yield return steam;
            }
        }

        /// <summary>
        /// Smoke puff with an 18-frame animation that keeps updating offscreen.
        /// </summary>
        private class WallSmoke : BaseParticle
        {
            public WallSmoke(Level level, TextureSprite self) : base(level, self)
            {
                var anim = new LightweightAnimator(level, self, 18, 0.03f, true);
                self.AddAnimator(anim);
                self.UpdateOffscreen = true;
                self.SetScale(0.5f);
            }

            public override void Update(Sprite parent)
            {
                base.Update(parent);

                // Damped 5% per update after the base particle update, then moved.
                velocity *= 0.95f;
                UpdatePos();
            }

            public override void Reset()
            {
                base.Reset();

                self.Alpha = 0.8f;
                // The zOrder is the current tick, so later puffs get higher zOrder than earlier
                // ones.
                self.zOrder = (int)level.ticks;
                // Reset scale 0.7 replaces the constructor's 0.5 each time a puff is reused.
                self.SetScale(0.7f);
            }
        }

        /// <summary>
        /// Resets the throw and overlap flags, registers this as the hero's grabbed item and pins
        /// the head to the hero. Afterwards the hero's collision detectors are grown around it, and
        /// the pickup is abandoned if the hero is pinned both above and below.
        /// </summary>
        public override bool PickUpByHero(Rectangle[] origCollisions = null, bool? origIsCarrying = null)
        {
            throwCooldown = 2;

            PlayerThrown = false;
            EnemyThrown = false;
            overlappedPlayer = false;
            overlappedEnemy = false;

            AudioManager.PlaySound("PickUpItemPickUpByHero", "hero_choice");

            level.heroMove.itemGrabbed = this;

            isPickedUp = true;
            if (!level.heroMove.IsFlying)
            {
                //Begin pick up procedure - lifts player up as item is lifted
                playerMovement.BounceUp();
            }
            Gravity heroGrav = playerMovement.PlayerGravity;

            playerMovement.CarryingSprite = self; //record the pickup sprite

            TextureSprite heroSprite = level.hero;

            bool removeFromLayer = false;

            level.col.CheckBottom(heroSprite, playerMovement.PlayerGravity);
            level.col.CheckTop(heroSprite, playerMovement.PlayerGravity);
            // While the bottom is blocked, the hero is nudged up one pixel at a time. If the top
            // is blocked too, the pickup is abandoned and the loop ends.
            while (playerMovement.PlayerGravity.collision[3] == true)
            {
                if (playerMovement.PlayerGravity.collision[1] == false)
                {
                    heroSprite.Y--;
                }
                else
                {
                    removeFromLayer = true;

                    isPickedUp = false;
                    playerMovement.CarryingSprite = null;
                    playerMovement.isCarrying = false;
                    break;
                }
                level.col.CheckBottom(heroSprite, playerMovement.PlayerGravity);
                level.col.CheckTop(heroSprite, playerMovement.PlayerGravity);
            }

            if (ResizeCollisions)
            {
                // Grows the bottom detector and side detectors one pixel at a time up to the
                // pickup height. The loop ends early once the pickup is abandoned.
                while (heroGrav.detectorBottom.Y < yOffsetOnPickup + AddedHeightOnPickup && !removeFromLayer)
                {
                    heroGrav.detectorBottom.Y++;
                    heroGrav.detectorLeft.Height++;
                    heroGrav.detectorRight.Height++;

                    //Check top
                    var origPlayerGravity= level.heroMove.PlayerGravity;

                    level.col.CheckBottom(heroSprite, heroGrav);
                    level.col.CheckTop(heroSprite, heroGrav);
                    if (heroGrav.collision[3] == true)
                    {
                        // Bump the hero up.
                        if (origPlayerGravity.collision[1] == false)
                        {
                            heroSprite.Y--;
                        }
                        else
                        {
                            removeFromLayer = true;
                            playerMovement.RestoreOriginalCollision();
                            isPickedUp = false;
                            playerMovement.CarryingSprite = null;
                            playerMovement.isCarrying = false;
                        }
                    }
                }

                // The carried item's detector span is narrowed by 16 on each side (CarryOffsetX is
                // -16). The result is compared against the hero's own, and the wider bound on each
                // side is the target.
                int gravLeft = Math.Min(level.heroMove.PlayerGravity.detectorLeft.Left, grav.detectorLeft.Left - CarryOffsetX);
                int gravRight = Math.Max(level.heroMove.PlayerGravity.detectorRight.Right, grav.detectorRight.Right + CarryOffsetX);

                //Checks from left and right, Pushes player away if they are within the X range, to allow for the item to not be covering them awkwardly
                while (heroGrav.CheckLeft(heroSprite))
                {
                    heroSprite.X++;
                }
                // Widens the left, bottom and top detectors leftward one pixel at a time until
                // they reach gravLeft. The hero is nudged right when only the left side is
                // blocked.
                while (gravLeft < heroGrav.detectorLeft.Left + 1)
                {
                    heroGrav.detectorBottom.X--;
                    heroGrav.detectorBottom.Width++;

                    heroGrav.detectorLeft.X--;

                    heroGrav.detectorTop.X--;
                    heroGrav.detectorTop.Width++;

                    level.col.CheckLeft(heroSprite, heroGrav);
                    level.col.CheckRight(heroSprite, heroGrav);

                    if (heroGrav.collision[2] == true && heroGrav.collision[0] == false)
                    {
                        heroSprite.X++;
                    }
                }

                while (heroGrav.CheckRight(heroSprite))
                {
                    heroSprite.X--;
                }
                // Mirror of the left widening, extending the right side until gravRight is
                // reached.
                while (gravRight > heroGrav.detectorRight.Right)
                {
                    heroGrav.detectorBottom.Width++;

                    heroGrav.detectorRight.X++;

                    heroGrav.detectorTop.Width++;

                    level.col.CheckLeft(heroSprite, heroGrav);
                    level.col.CheckRight(heroSprite, heroGrav);

                    if (heroGrav.CheckRight(heroSprite) && heroGrav.CheckLeft(heroSprite) == false)
                    {
                        heroSprite.X--;
                    }
                }

                int safetyCheck = 0;// This safety check keeps the player from being pushed too far into a wall

                level.col.CheckRight(heroSprite, heroGrav);
                // Each direction's nudge is capped at 20 pixels.
                while (heroGrav.collision[0] && safetyCheck < 20)
                {
                    heroSprite.X--;
                    safetyCheck++;
                    level.col.CheckRight(heroSprite, heroGrav);
                }

                safetyCheck = 0;
                level.col.CheckLeft(heroSprite, heroGrav);
                while (heroGrav.collision[2] && safetyCheck < 20)
                {
                    heroSprite.X++;
                    safetyCheck++;
                    level.col.CheckLeft(heroSprite, heroGrav);
                }
            }

            // Carrying state and the zoom delay are set only when the pickup was not abandoned.
            if (!removeFromLayer)
            {
                playerMovement.isCarrying = true;
                heroPickedUp = true;              
                playerMovement.DelayZoom = 60;
            }

            // The pickup effect is spawned 32 units above the hero in both cases, with a very high
            // zOrder.
            TextureSprite sprite = EffectCreator.CreateSpriteAnimationEffect(level, "Effects\\sprPickupEffect_67x26_strip7", level.hero.X, level.hero.Y - 32, 0.08f, level.spriteLayer);
            sprite.zOrder = 100000000;
            sprite.setOriginMiddle();

            //Disables the grav for the carried sprite
            grav.active = false;

            // Returns true whether or not the pickup was abandoned.
            return true;
        }
    }
}
