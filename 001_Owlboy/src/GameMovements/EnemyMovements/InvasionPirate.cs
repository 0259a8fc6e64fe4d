/*
 * Controls a pirate minion through a state machine. The CurrentState setter does each state's
 * one-time setup, and Update runs the per-frame work for the current state. The pirate runs until
 * the ground ends, jumps, then floats under a parachute sprite it owns and moves with every frame.
 * While parachuting or chasing, touching a free hero switches it to FallingWithHero, which carries
 * the hero 180 pixels below, drops both until they land or have fallen far enough, hurts the hero
 * on impact and releases them under a grab cooldown. In the floating states the position lives in
 * the float field pos, and HorizontalMovement writes it to the sprite.
 */
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using GamedevUtility;
using Owlboy.GameMovements.BulletMovements;
using Owlboy.GameMovements.Movements;
using Owlboy.ScreenManagement.Animators;

namespace Owlboy.GameMovements.EnemyMovements
{
    public class InvasionPirate : BaseEnemyMovement, IAnimationController
    {
        public enum State
        {
            Running,
            Jumping,
            Parachuting,
            ChasingHero,
            FallingWithHero,
            PoppedParachute,
        }

        /// <summary>
        /// A jump starts with gravity force -4 and a sideways speed of 2.5 plus a random share of
        /// 1, in the current direction.
        /// </summary>
        private const float BaseJumpSpeed = 2.5f;
        private const float JumpSpeedVariance = 1f;
        private const float JumpHeight = 4f;
        private const int OffsetX = 0;
        private const int OffsetY = 0;

        /// <summary>
        /// Horizontal speed cap used by HorizontalMovement: 3 pixels per frame.
        /// </summary>
        private readonly float maxSpeed;

        private TextureSprite parachute;
        /// <summary>
        /// Float position followed in the parachute, chase, carry and popped states. Vector2.Zero
        /// doubles as "not set", which HasJumped reads.
        /// </summary>
        private Vector2 pos;

        private float vspeed;
        private float accel;
        private float hspeed;
        /// <summary>
        /// Pixels descended while carrying the hero. A grab needs it at 0, and after a release it
        /// only drops by 2 on frames where the gravity cap below applies.
        /// </summary>
        private int distanceFallen;
        /// <summary>
        /// Frames during which CheckGrabHero does nothing: set to 120 on release and counted down
        /// at the end of every Update.
        /// </summary>
        private int grabCooldown;

        /// <summary>
        /// Swing velocity in degrees per frame and its acceleration, both used by
        /// AccelerateTowardsX.
        /// </summary>
        private float sVel;
        private float sAccel;
        private float extraAccel;
        private float extraVelocity;

        private Gravity gravity;
        public InvasionParachute paraMove;
        private ScriptedMovement script;

        private Rectangle checkRect;
        private bool left;
        private State currentState;

        public InvasionPirate(Level level, TextureSprite self, string[] scriptArgs, bool left) : base(level, self)
        {
            // The pirate origin moves up 150 and the parachute origin is bottom-anchored with a
            // further -150. This lets both sprites share the one position that MoveParachute
            // copies.
            self.SetOriginY((int)self.origin.Y - 150);
            this.left = left;
            checkRect = new Rectangle(-150, 50, 300, 300);
            this.script = new ScriptedMovement(level, self, scriptArgs);

            maxSpeed = 3f;
            // The starting direction follows the flip: a flipped sprite moves right.
            this.hspeed = self.IsFlipped ? 2 : -2;

            // Eleven animations; the Play helpers below use indices 0, 3, 9 and 10.
            var anim = new TextureSpriteAnimator(level, self, 11);
            anim.setAnimationDetails(0, 1, -1, 0, 0, -1, "");
            anim.setAnimationDetails(1, 8, -1, 0, 0.12f, -1, "");
            anim.setAnimationDetails(2, 6, -1, 0, 0.12f, -1, "");
            anim.setAnimationDetails(3, 8, -1, 0, 0.12f, -1, "");
            anim.setAnimationDetails(4, 8, -1, 0, 0.12f, -1, "");
            anim.setAnimationDetails(5, 2, -1, 0, 0.12f, -1, "");
            anim.setAnimationDetails(6, 6, -1, 0, 0.12f, -1, "");
            anim.setAnimationDetails(7, 11, 1, 0, 0.12f, -1, "");
            anim.setAnimationDetails(8, 2, -1, 0, 0.12f, -1, "");
            anim.setAnimationDetails(9, 2, -1, 1, 0.12f, -1, ""); // Jump anim 1
            anim.setAnimationDetails(10, 3, -1, 1, 0.12f, -1, ""); // Jump anim 2
            self.Animator = anim;
            self.AddAnimator(anim);

            // A temporary box; PlaceCollisions replaces it every frame.
            self.SetCollisionDefinition(new Rectangle(-5, -5, 10, 10));

            // The parachute is a separate sprite on the pirate's layer, drawn one z step behind,
            // with one animation per texture.
            var textureNames = new[] {
                "Enemies\\Parachuter\\sprParachute_178x185",
                "Enemies\\Parachuter\\sprParachuteOpen_178x185_strip8",
                "Enemies\\Parachuter\\sprParachutePopped_178x185_strip9"
            };

            this.parachute = TextureSprite.CreateSprite(level, textureNames,
                178, 185, self.X, self.Y, self.Layer, true);

            this.parachute.CreateAnimations(level, 3, true);
            this.parachute.DefineAnimation(1, -1);
            this.parachute.DefineAnimation(8, 0, 0, 0.08f);
            this.parachute.DefineAnimation(9, 0, 0, 0.12f);

            this.parachute.spriteID = self.spriteID + "Parachute";
            this.parachute.zOrder = self.zOrder - 1;

            // The parachute gets its own InvasionParachute movement so it is an NPC that can be
            // shot on its own. It keeps a reference back to this pirate so it can call
            // FallInstantly.
            paraMove = new InvasionParachute(level, parachute, this);
            parachute.AddAnimator(paraMove);
            parachute.setOriginBottom();
            parachute.AddOriginY(-150);
            gravity = MovementCreator.CreateGravityMovement(self, level);
            gravity.ShadowRender = level.shadowRender;
            self.AddAnimator(gravity);
            // Assigned through the property so the Parachuting setup runs. The setter's release
            // check reads currentState, which still holds the enum default Running here.
            CurrentState = State.Parachuting;

        }

        /// <summary>
        /// Counted down in Jumping only while the parachute is visible and its animation 1 has
        /// finished; at zero the state moves to Parachuting.
        /// </summary>
        public int OpenParachuteTimer { get; set; }
        /// <summary>
        /// Picks the constant parachute fall speed: 2 when true, 1 when false.
        /// </summary>
        public bool StableDescent { get; set; }

        public State CurrentState
        {
            get
            {
                return currentState;
            }
            set
            {
                // Leaving FallingWithHero for any other state clears the hero's grab flag; setting
                // the same state again does not.
                if (currentState == State.FallingWithHero && value != currentState)
                {
                    level.hero.AlterableValues["grabbedByPirate"] = 0;
                }

                currentState = value;
                // Every state change resets pos, hides the parachute and restores hero collisions;
                // each case below turns back on only what it needs. HasJumped reads pos, so it is
                // false after entering Running or Jumping.
                pos = Vector2.Zero;
                parachute.Visible = false;
                level.heroMove.PlayerGravity.IgnoreCollisions = false;
                switch (currentState)
                {
                    case State.Running:
                        PlayWalkingAnimation();
                        gravity.active = true;
                        // Direction comes from the left flag, not from the previous speed; the
                        // sprite is flipped when moving right.
                        this.hspeed = left ? -2.2f : 2.2f;
                        this.self.IsFlipped = this.hspeed >= 0;
                        break;
                    case State.Jumping:
                        PlayJumpingAnimation();
                        gravity.force = -JumpHeight;
                        // The jump keeps the previous direction; e.g. hspeed -2.2 becomes -2.5
                        // minus Randomize(1).
                        if (hspeed < 0)
                        {
                            this.hspeed = -BaseJumpSpeed - Utility.Randomize(JumpSpeedVariance);
                        }
                        else
                        {
                            this.hspeed = BaseJumpSpeed + Utility.Randomize(JumpSpeedVariance);
                        }

                        break;
                    case State.Parachuting:
                    // Parachuting and ChasingHero share their setup. Animation 1 is forced to
                    // restart, and pos is taken from the sprite so movement continues from the
                    // current spot.
                    case State.ChasingHero:
                        parachute.Visible = true;
                        parachute.Animator.PlayAnimation(1, true);
                        PlayFallingAnimation();
                        pos = self.Position.AsVector2();
                        gravity.active = true;
                        break;
                    case State.FallingWithHero:
                        {
                            // The pirate is snapped 180 pixels above the hero, and the hero's
                            // gravity ignores collisions while carried. The grabbedByPirate flag
                            // is set to 1 so CheckGrabHero in other pirates treats the hero as
                            // taken.
                            var hero = level.hero;
                            parachute.Animator.PlayAnimation(0);
                            gravity.active = true;
                            level.heroMove.PlayerGravity.IgnoreCollisions = true;
                            pos = hero.Position.AsVector2();
                            pos.Y -= 180;
                            self.SetPosition(pos);
                            var alterableValues = level.hero.AlterableValues;
                            if (alterableValues.ContainsKey("grabbedByPirate"))
                            {
                                alterableValues["grabbedByPirate"] = 1;
                            }
                            else
                            {
                                alterableValues.Add("grabbedByPirate", 1);
                            }
                           
                            distanceFallen = 0;
                            this.self.angle = 0;
                            parachute.Animator.PlayAnimation(0);
                        }
                        break;
                    case State.PoppedParachute:
                        parachute.Animator.PlayAnimation(2);
                        // pos is captured from the sprite so the drift starts from the current
                        // spot.
                        pos = self.Position.AsVector2();
                        gravity.active = true;
                        break;
                }
            }
        }

        public bool HasJumped { get { return pos != Vector2.Zero; } }

        public override void Update(Sprite parent)
        {
            base.Update(parent);
            if (!active)
            {
                return;
            }
            switch (CurrentState)
            {
                case State.Running:
                    PlayWalkingAnimation();
                    // Running moves by the truncated speed directly on the sprite, bypassing pos;
                    // e.g. 2.2 moves 2 pixels per frame.
                    self.X += (int)hspeed;
                    CheckJump();
                    RecalculateDetectors();
                    break;
                case State.Jumping:
                    self.X += (int)hspeed;
                    // Once gravity force turns positive with the parachute hidden, the pirate is
                    // past the peak of its jump and switches to Parachuting.
                    if (gravity.force > 0 && !parachute.Visible)
                    {
                        CurrentState = State.Parachuting;
                    }
                    else
                    {
                        DestroyUnderScreen();
                        if (parachute.Visible && parachute.Animator.CurrentAnimation == 1 && parachute.Animator.AnimationFinished)
                        {
                            if (OpenParachuteTimer <= 0)
                            {
                                CurrentState = State.Parachuting;
                            }
                            else
                            {
                                OpenParachuteTimer--;
                            }
                        }
                    }
                    break;
                case State.Parachuting:
                    // The script only ticks in this state.
                    script.Tick();

                    DestroyUnderScreen();

                    // On the frame the parachute animation first reaches frame 5, gravity is
                    // turned off and a constant fall speed of 1 (or 2 with StableDescent) takes
                    // over. Before frame 5, vspeed copies the gravity force.
                    if (parachute.Animator.CurrentFrame == 5 && parachute.Animator.LastFrame != 5)
                    {
                        gravity.active = false;
                        if (!StableDescent)
                        {
                            vspeed = 1;
                        }
                        else
                        {
                            vspeed = 2;
                        }
                    }

                    if (parachute.Animator.CurrentFrame >= 5)
                    {
                        AccelerateTowardsX();
                    }

                    LookForHero();
                    CheckGrabHero();

                    // accel keeps its last value on frames before frame 5: it is 0 for a new
                    // pirate, but it can carry over after a release.
                    hspeed += accel;
                    if (parachute.Animator.CurrentFrame < 5)
                    {
                        vspeed = gravity.force;
                    }

                    HorizontalMovement();
                    break;
                case State.ChasingHero:
                    DestroyUnderScreen();
                    // Sways and moves like Parachuting, but never runs the script and leaves
                    // vspeed as it is.
                    AccelerateTowardsX();
                    hspeed += accel;
                    HorizontalMovement();
                    CheckGrabHero();
                    break;
                case State.FallingWithHero:
                    var hero = level.hero;

                    //The hero gets repeatedly collided with while falling...
                    hero.SetPosition(self.Position.AsVector2());
                    //Nudge it further down
                    hero.Y += 180;

                    // distanceFallen adds up, each frame, the difference between the sprite's Y
                    // and its EarlierY.
                    int distThisFrame = self.EarlierY;
                    var dif = self.Y - distThisFrame;
                    distanceFallen += dif;

                    // Release triggers: more than 800 pixels fallen, or the pirate within 400
                    // pixels of the map's bottom edge.
                    var nearBottomOfMap = self.Y > GameInfo.mapSize.Y - 400;

                    // Fall speed grows by 0.16 per frame up to 7, while sideways speed decays by
                    // 0.1 to 0; e.g. from vspeed 1 it reaches 7 after about 38 frames.
                    vspeed = Utility.StepTowards(vspeed, .16f, 7);
                    hspeed = Utility.StepTowards(hspeed, .1f, 0);

                    HorizontalMovement();
                    var grav = level.heroMove.gravity;
                    // Ground is checked with the hero's gravity detectors, since the hero hangs
                    // below the pirate.
                    bool hitGround = grav.CheckBottom();

                    bool falledFarEnough = distanceFallen > 800 || nearBottomOfMap;

                    if (hitGround)
                    {
                        // On a hit, this frame's drop is undone and replayed one pixel at a time;
                        // e.g. with vspeed 5, both are lifted 5 and lowered in five 1-pixel steps.
                        // At each step, while only one end of the hero's bottom detector is over
                        // an obstacle tile, hero and pirate slide toward the open end.
                        pos.Y -= vspeed;
                        self.Y = pos.Y.Floor();
                        hero.Y -= vspeed.Floor();
                        var amount = vspeed.Floor();
                        for (var i = 0; i < amount; i++)
                        {
                            hero.Y++;
                            pos.Y++;
                            self.Y = pos.Y.Floor();
                            var from = hero.Position.AsVector2() + new Vector2(grav.detectorBottom.X, grav.detectorBottom.Y);
                            var to = hero.Position.AsVector2() + new Vector2(grav.detectorBottom.X + grav.detectorBottom.Width, grav.detectorBottom.Y);
                            int fromX = from.X.Floor(), toX = to.X.Floor(), y = from.Y.Floor();
                            while (level.col.IsObstacleTile(fromX, y) && !level.col.IsObstacleTile(toX, y))
                            {
                                hero.X++;
                                self.X++;
                                pos.X = self.X;
                                from = hero.Position.AsVector2() + new Vector2(grav.detectorBottom.X, grav.detectorBottom.Y);
                                to = hero.Position.AsVector2() + new Vector2(grav.detectorBottom.X + grav.detectorBottom.Width, grav.detectorBottom.Y);
                                fromX = from.X.Floor();
                                toX = to.X.Floor();
                                y = from.Y.Floor();
                            }

                            while (!level.col.IsObstacleTile(fromX, y) && level.col.IsObstacleTile(toX, y))
                            {
                                hero.X--;
                                self.X--;
                                pos.X = self.X;
                                from = hero.Position.AsVector2() + new Vector2(grav.detectorBottom.X, grav.detectorBottom.Y);
                                to = hero.Position.AsVector2() + new Vector2(grav.detectorBottom.X + grav.detectorBottom.Width, grav.detectorBottom.Y);
                                fromX = from.X.Floor();
                                toX = to.X.Floor();
                                y = to.Y.Floor();
                            }
                        }

                        // hitGround is read again after the sliding, so a hero pushed off a ledge
                        // keeps falling instead of being hurt.
                        hitGround = grav.CheckBottom();//Recheck
                    }

                    if (falledFarEnough || hitGround)
                    {
                        // Damage of 20 applies only on a ground impact; a release by distance or
                        // near the map bottom does not hurt.
                        if (hitGround)//Hurt if impact
                        {
                          level.heroMove.HurtPlayer(20, true, false, true);
                        }

                        var player = level.hero;
                        var pirate = self;
                        var heroGrav = level.heroMove.PlayerGravity;
                        var pirateGrav = gravity;
                        //Shift him up non-stop. Should be blocked by the ground or our gravity.
                        while (heroGrav.CheckBottom() || pirateGrav.CheckBottom())
                        {
                            player.Y--;
                            pirate.Y--;
                        }

                        // The hero is released flying, with zero gravity force and collisions back
                        // on. The 120-frame cooldown stops an immediate re-grab, and returning to
                        // Parachuting clears the grab flag through the setter.
                        level.heroMove.IsFlying = true;
                        level.heroMove.PlayerGravity.force = 0;
                        level.heroMove.PlayerGravity.IgnoreCollisions = false;
                        grabCooldown = 120;
                        CurrentState = State.Parachuting;
                    }
                    break;
                case State.PoppedParachute:
                    hspeed = Utility.StepTowards(hspeed, .1f, 0);
                    HorizontalMovement();
                    DestroyUnderScreen();
                    break;
            }

            //Limit gravity after jumping
            if (gravity.force > 1 && CurrentState != State.FallingWithHero)
            {
                gravity.force = 1;
                if (distanceFallen > 0)
                {
                    distanceFallen = distanceFallen.StepTowards(2, 0);
                }
            }

            // These run in every state after the state step: the parachute follows the pirate, the
            // collision box follows the angle, and the cooldown ticks.
            MoveParachute();
            PlaceCollisions();
            UpdateTimers();
        }

        private void UpdateTimers()
        {
            if (grabCooldown > 0)
            {
                this.grabCooldown--;
            }
        }

        private void CheckGrabHero()
        {
            // A grab needs the cooldown at zero, an overlap with the hero, distanceFallen back at
            // 0, and the hero's grabbedByPirate flag absent or 0.
            if (grabCooldown > 0)
            {
                return;
            }

            if (self.CollidesWith(level.hero) && distanceFallen == 0)
            {
                Dictionary<string, int> alterableValues = level.hero.AlterableValues;
                bool heroIsFree = false;
                if (alterableValues.ContainsKey("grabbedByPirate"))
                {
                    if (alterableValues["grabbedByPirate"] == 0)
                    {
                        heroIsFree = true;
                    }
                }
                else
                {
                    heroIsFree = true;
                }

                if (heroIsFree)
                {
                    CurrentState = State.FallingWithHero;
                }
                   
            }
        }

        /// <summary>
        /// With placeCollisions true, the collision box is refreshed before the gravity detectors
        /// are recalculated.
        /// </summary>
        public void RecalculateDetectors(bool placeCollisions = false)
        {
            if (placeCollisions)
            {
                PlaceCollisions();
            }
            gravity.RecalculateDetectors(self);
        }

        private void PlaceCollisions()
        {
            // The box sits at the end of a 160-pixel arm set at four fifths of the angle plus 90
            // degrees, so it moves as the pirate swings; e.g. angle 0.5 rad gives an arm at 0.4
            // rad plus 90 degrees.
            var scale = self.angle - self.angle / 5f;
            var p = Geometry.ToVector(160, scale + Geometry.Rad(90));
            self.SetCollisionDefinition(-15 + p.X.Floor(), -30 + p.Y.Floor(), 30, 40);
        }

        private void LookForHero()
        {
        }

        private void HorizontalMovement(bool ignorePos = false)
        {
            // Clamps hspeed to ±3, moves pos by both speeds and writes the result to the sprite.
            this.hspeed = Utility.Clamp(hspeed, -maxSpeed, maxSpeed);
            this.pos = new Vector2(pos.X + hspeed, pos.Y + vspeed);
            self.SetPosition(pos);
        }

        /// <summary>
        /// Works as a pendulum: sAccel of ±0.02 always pushes the angle back toward 0, sVel adds it
        /// up, and the angle adds sVel in radians. At exactly angle 0 with sVel 0, sVel is kicked
        /// to 1 to start the swing.
        /// </summary>
        private void AccelerateTowardsX()
        {
            if (self.angle < 0)
            {
                sAccel = 0.02f;
            }
            else if (self.angle > 0)
            {
                sAccel = -0.02f;
            }
            else if (sVel == 0)
            {
                sVel = 1;
            }

            sVel += sAccel;
            self.angle += Utility.ToRadians(sVel);
            // The angle is mapped from [-1, 1] radians onto [0, 1], then onto an acceleration in
            // [-0.2, 0.2]. For example, angle 0.5 gives 0.75 and accel 0.1, and angle 0 gives
            // accel 0.
            var sin = (self.angle - -1) / 2;
            sin = Utility.Clamp(sin, 0.0f, 1.0f);
            accel = -.2f + .4f * sin;
        }

        /// <summary>
        /// Both sprites are destroyed together, only once the tops of both lie below the camera's
        /// bottom edge.
        /// </summary>
        private void DestroyUnderScreen()
        {
            var pRect = this.parachute.RealDestRect;
            var sRect = self.RealDestRect;
            if (pRect.Top > this.level.cam.Bottom() && sRect.Top > this.level.cam.Bottom())
            {
                self.destroy();
                this.parachute.destroy();
            }
        }

        /// <summary>
        /// Jumps only when standing on ground with no tile 50 pixels ahead in the facing direction:
        /// an unflipped sprite checks left, a flipped one checks right.
        /// </summary>
        private void CheckJump()
        {
            bool bottom = level.col.CheckBottom(self, gravity);
            bool leftJump = !self.IsFlipped && bottom && !level.col.IsLeftTileNotEmpty(self, gravity, -50);
            bool rightJump = self.IsFlipped && bottom && !level.col.IsRightTileNotEmpty(self, gravity, 50);

            if (leftJump || rightJump)
            {
                CurrentState = State.Jumping;
            }
        }

        /// <summary>
        /// Sets up a drop without changing CurrentState: no sideways speed, gravity force 3, vspeed
        /// 1, and the parachute shown on the last frame of animation 1. pos is taken from the
        /// sprite so later moves start there.
        /// </summary>
        public void FallInstantly()
        {
            this.hspeed = 0;
            this.gravity.force = 3;
            this.vspeed = 1;
            PlayFallingAnimation();
            parachute.Visible = true;
            parachute.Animator.PlayAnimation(1);
            parachute.Animator.CurrentFrame = parachute.Animator.CurrentMaxFrame - 1;
            pos = new Vector2(self.X, self.Y);
        }

        private void MoveParachute()
        {
            var flipOffset = self.IsFlipped ? 0 : 0;
            parachute.SetPosition(new Point(self.X + flipOffset, self.Y));
            parachute.IsFlipped = self.IsFlipped;
            parachute.zOrder = self.zOrder - 1;
            parachute.angle = self.angle;
        }

        public void RestoreAnimation()
        {
            self.Animator.PlayAnimation(0);
        }

        public void PlayWalkingAnimation()
        {
            self.Animator.PlayAnimation(3);
        }

        public void PlayJumpingAnimation()
        {
            self.Animator.PlayAnimation(9);
        }

        public void PlayFallingAnimation()
        {
            self.Animator.PlayAnimation(10);
        }
    }
}
