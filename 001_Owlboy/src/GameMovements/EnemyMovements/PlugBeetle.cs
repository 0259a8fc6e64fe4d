/*
 * Drives a pushable, liftable beetle that walks and pauses inside its first defined rectangle,
 * flees the hero after a spin attack, and can become a plug for an air hole. A private State value
 * picks the branch Update runs, and assigning CurrentState first does that state's entry work
 * (start the walk timer, launch and scare, plug pose, or pick a flee direction) and only then
 * stores the new state. Each Update first turns currentMoveSpeed into momentum for the base
 * pushable physics, then runs the state branch, whose flags feed SetAnimation's priority chain.
 * GetPluggedSprite builds a second beetle, created with isPlug, that stays Stuck in the hole.
 */
using System;
using Microsoft.Xna.Framework;
using GamedevUtility;
using Owlboy.GameMovements.BulletMovements;
using Owlboy.GameMovements.Movements;
using Owlboy.ScreenManagement.Animators;
using Owlboy.ScreenManagement.SpriteClasses;

namespace Owlboy.GameMovements.EnemyMovements
{
    public class PlugBeetle : PushableObject
    {
        private readonly float moveSpeed;
        private int scaredTime;
        private bool onGroundLast;
        private bool stoodOnLast;
        /// <summary>
        /// Remembers the walking speed, including its sign, from the last pause, so a resumed walk
        /// keeps the direction the patrol had reached.
        /// </summary>
        private Option<float> lastWalkSpeed;
        /// <summary>
        /// None means the beetle is not driving itself. Update then sets momentum to 0 in Chilling,
        /// and in other states leaves momentum to the pushable physics.
        /// </summary>
        private Option<float> m_currentMoveSpeed;
        private State m_state;
        public PlugBeetle(Level level, TextureSprite self, Arguments args) : this(level, self, args, false)
        {
        }
        public PlugBeetle(Level level, TextureSprite self, Arguments args, bool isPlug) : base(level, self, args, isPlug)
        {
            // Uses the moveSpeed argument when it is given, otherwise 2.5. Fleeing uses the full
            // value and the first patrol walk uses half of it.
            moveSpeed = args.GetMaybe<float>("moveSpeed").OrElse(2.5f);
            self.spriteID = self.spriteID ?? "PlugBeetle" + GameInfo.UniqueSpriteId;
            weight = -2f;
            FrictionConstant = 0.05f;
            CanBeLifted = true;
            self.SetCollisionDefinition(-15, -30, 30, 30);
            gravity.SetDetectorsNoSillyOffset(self.collisionDefinition);
            self.CreateAnimations(level, 10);
            self.DefineAnimation(18, -1, 0, .06f, -1, "walk");
            self.DefineAnimation(8, -1, 0, .06f, -1, "run");
            self.DefineAnimation(5, 0, 0, .12f, 3, "lifted");
            self.DefineAnimation(8, -1, 0, .06f, -1, "levitate");
            self.DefineAnimation(2, 0, 0, .06f, -1, "land");
            self.DefineAnimation(6, 0, 0, .06f, -1, "plugged");
            self.DefineAnimation(1, -1, 0, .06f, 0, "smacked");
            self.DefineAnimation(4, -1, 3, .06f, -1, "steppedon");
            self.DefineAnimation(3, 0, 0, .06f, -1, "steppedoff");
            self.DefineAnimation(7, 0, 0, .06f, 1, "scared");
            self.ObstacleEnabled = true;
            self.IsPlatform = true;
            self.ObstacleCollisionList = new[] { self.collisionDefinition, };
            // Plug copies made by GetPluggedSprite pass isPlug, so they skip the enemy and
            // obstacle lists and need no rectangle. A normal beetle needs at least one rectangle,
            // because the Chilling patrol reads definedRectangles[0] on every update.
            if (!isPlug)
            {
                level.AddToEnemyList(self);
                level.AddToObstacleList(self);
                if (self.definedRectangles.Count == 0) throw new ArgumentException("Needs a rectangle to determine where the beetle should be allowed to move.");
            }
            // m_state already defaults to Chilling, the first enum member, so StartOrStopWalking
            // sees Chilling here and starts the walk and pause loop.
            CurrentState = State.Chilling;
        }
        public override void bulletDamage(BulletMovements.BulletMovement bullet, Sprite parent, int damage, bool isProjectile, LightweightBullet newBullet = null)
        {
            base.bulletDamage(bullet, parent, damage, isProjectile, newBullet);
            if (bullet.bulletType == BulletType.HeroSpinAttack)
            {
                // The launch angle depends on which way the hero faces: -155° when flipped, -25°
                // otherwise. The vector's X becomes momentum and its Y becomes the gravity force,
                // and Smacked keeps Update from overwriting that momentum until the beetle lands.
                Rad bulletAngle = hero.IsFlipped ? Rad.FromDeg(-155) : Rad.FromDeg(-25);
                Vector2 launchVelocity = Geometry.ToVector(5, bulletAngle);
                momentum = launchVelocity.X;
                gravity.force = launchVelocity.Y;
                CurrentState = State.Smacked;
            }
        }
        protected Option<float> currentMoveSpeed
        {
            get => m_currentMoveSpeed;
            set => m_currentMoveSpeed = value;
        }
        private State CurrentState
        {
            get => m_state;
            // Each case's work runs before m_state is assigned at the end, so inside the cases
            // m_state still holds the previous state. The Other case uses this to tell whether it
            // came from Smacked.
            set
            {
                switch (value)
                {
                    case State.Chilling:
                        StartOrStopWalking();
                        break;
                    case State.Smacked:
                        ScaredByOtus = true;
                        self.Animator.PlayAnimation("smacked");
                        currentMoveSpeed = Option<float>.None;
                        // 3 * 60 is 180 updates of fear that the Other branch counts down once the
                        // hero is no longer nearby.
                        scaredTime = 3 * 60;
                        break;
                    case State.Stuck:
                        self.Animator.PlayAnimation("plugged");
                        self.setOriginMidLeft();
                        self.ObstacleEnabled = false;
                        break;
                    case State.Other:
                        if (m_state == State.Smacked) //Don't run away until we've hit the ground
                        {
                            // A hero to the left (hero.X < self.X) gives a positive speed, so the
                            // beetle runs off to the right, away from the hero.
                            currentMoveSpeed = hero.X < self.X ? moveSpeed : -moveSpeed;
                        }
                        break;
                }
                m_state = value;
            }
        }
        public bool ScaredByOtus { get; set; }
        public Option<bool> ForcedLeftOrRight { get; set; }
        public Option<float> Movement => currentMoveSpeed;
        /// <summary>
        /// Makes a fresh copy of this sprite driven by a new isPlug beetle, calls Plug on this
        /// beetle for the hole, and puts the copy in Stuck, which plays "plugged", sets a mid-left
        /// origin and turns off obstacle collision. The copy is rotated to the given direction and
        /// returned as the plugged object.
        /// </summary>
        public override PushableObject GetPluggedSprite(EscapingAirHole hole, Rad direction)
        {
            TextureSprite otherSprite = TextureSprite.FromSameTexturedSprite(level, self);
            var other = new PlugBeetle(level, otherSprite, new Arguments(), true);
            Plug(hole);
            other.CurrentState = State.Stuck;
            otherSprite.Animator.PlayAnimation("plugged");
            otherSprite.angle = (float) direction;
            otherSprite.AddAnimator(other);
            return other;
        }

        protected override bool Stuck
        {
            get => CurrentState == State.Stuck;
            // Clearing Stuck moves the beetle to Other rather than back to Chilling, so an
            // unplugged beetle goes through the falling and fleeing logic.
            set => CurrentState = value ? State.Stuck : State.Other;
        }

        /// <summary>
        /// The hero counts as nearby when Geometry.Distance is under 100 on both the X and Y axes
        /// and hero.Y is no more than 20 greater than the beetle's Y.
        /// </summary>
        private bool HeroNearby => Geometry.Distance(self.X, hero.X) < 100 && Geometry.Distance(self.Y, hero.Y) < 100 && hero.Y <= self.Y + 20;

        protected override string PlugID()
        {
            return self.spriteID;
        }

        private bool HeroOnRightSide => hero.X > self.X;
        public void Kill()
        {
            self.destroy();
            level.effects.CreateExplosionCentered(self.Pos, self.Layer, null, self);
        }

        public override void Update(Sprite parent)
        {
            // In Chilling a None speed still counts as movable, so momentum is forced to 0 and the
            // pause really stops the beetle. Smacked is excluded so the launch momentum from
            // bulletDamage survives until landing.
            bool canMove = currentMoveSpeed.HasValue || CurrentState == State.Chilling;
            if (canMove && !IsFlying && CurrentState != State.Smacked)
            {
                momentum = currentMoveSpeed.OrElse(0);
            }
            // Tells the base physics not to move while the "scared" or "steppedoff" animation is
            // playing.
            moving = self.Animator.AnimationPlaying.Isnt("scared", "steppedoff");
            base.Update(parent);
            // Stops here when the base Update leaves the movement inactive, so none of the state
            // branches run.
            if (!active) return;
            switch (CurrentState)
            {
                case State.Chilling:
                {
                    if (currentMoveSpeed.HasValue)
                    {
                        var move = currentMoveSpeed.Value;
                        // Patrol bounds come from the first defined rectangle. For example, with X
                        // = 100 and Right = 300, a beetle at X 301 moving +1.25 turns to -1.25 and
                        // faces left; at X 99 moving left it turns back to the right.
                        Rectangle rect = self.definedRectangles[0];
                        if (move > 0)
                        {
                            if (self.X > rect.Right)
                            {
                                currentMoveSpeed = -move;
                                self.IsFlipped = true;
                                
                            }
                        }
                        else if(move < 0)
                        {
                            if (self.X < rect.X)
                            {
                                currentMoveSpeed = -move;
                                self.IsFlipped = false;
                            }
                        }
                    }
                    bool stoodOn = CheckStoodOn();
                    var steppedOff = !stoodOn && stoodOnLast;
                    // Chilling always reports being on the ground, so SetAnimation never picks
                    // "levitate" or "land" while patrolling.
                    SetAnimation(landed: false, stoodOn: stoodOn, steppedOff: steppedOff, scaredThisStep: false, cornered: false, onGround: true);
                    stoodOnLast = stoodOn;
                    break;
                }
                case State.Smacked:
                    // Stays in Smacked until the bottom detector touches ground. The switch to
                    // Other then sets the flee direction.
                    if (gravity.CheckBottom())
                    {
                        CurrentState = State.Other;
                    }
                    break;
                case State.Other:
                {
                    var landed = false;
                    bool newOnGround = gravity.CheckBottom();
                    // landed is true only on the first update with ground after an update without
                    // it, which triggers a single "land" animation.
                    if (newOnGround && !onGroundLast)
                    {
                        landed = true;
                    }
                    bool cornered = false;
                    bool scaredThisStep = false;
                    if (ForcedLeftOrRight.HasValue)
                    {
                        bool left = ForcedLeftOrRight.Value;
                        // A forced value of true gives +moveSpeed and false gives -moveSpeed, and
                        // this overrides the scared logic completely.
                        currentMoveSpeed = left ? moveSpeed : -moveSpeed;
                    }
                    else if(ScaredByOtus)
                    {
                        if (HeroNearby)
                        {
                            if (newOnGround)
                            {
                                // scaredThisStep marks the update where a stopped beetle first
                                // starts to flee, so SetAnimation plays "scared" before it runs.
                                if (!currentMoveSpeed.HasValue)
                                {
                                    scaredThisStep = true;
                                }
                                currentMoveSpeed = HeroOnRightSide ? -moveSpeed : moveSpeed;
                                float move = currentMoveSpeed.Value;
                                if (move < 0)
                                {
                                    // A fleeing beetle with a wall within 8 pixels on its escape
                                    // side stops with a speed of 0 rather than None. It still
                                    // counts as self-driven, but it is stationary and flagged as
                                    // cornered.
                                    if (WallCloseLeft())
                                    {
                                        currentMoveSpeed = new Option<float>(0);
                                        cornered = true;
                                    }
                                }
                                else if (move > 0)
                                {
                                    if (WallCloseRight())
                                    {
                                        currentMoveSpeed = new Option<float>(0);
                                        cornered = true;
                                    }
                                }
                            }

                            // While the hero stays near, the fear timer is held at 180. It only
                            // counts down after the hero leaves, and at 0 the speed goes to None
                            // and the beetle stops.
                            scaredTime = 3 * 60;
                        }
                        else if (scaredTime > 0)
                        {
                            scaredTime--;
                            if (scaredTime == 0)
                            {
                                currentMoveSpeed = Option<float>.None;
                            }
                        }
                    }

                    var stoodOn = CheckStoodOn();

                    // A collision on the ground reverses both momentum and the chosen speed, so
                    // the beetle bounces back. In the air, momentum and any speed are zeroed so it
                    // drops straight down.
                    if (CrashLeft || CrashRight)
                    {
                        if (newOnGround)
                        {
                            momentum = -momentum;
                            if (currentMoveSpeed.HasValue)
                            {
                                currentMoveSpeed = -currentMoveSpeed.Value;
                            }
                        }
                        else
                        {
                            momentum = 0;
                            if (currentMoveSpeed.HasValue)
                            {
                                currentMoveSpeed = 0f;
                            }
                        }
                    }

                    var steppedOff = stoodOnLast && !stoodOn;
                    SetAnimation(landed, stoodOn, steppedOff, scaredThisStep, cornered, newOnGround);
                    onGroundLast = newOnGround;
                    stoodOnLast = stoodOn;
                    break;
                }
                case State.Stuck:
                    // Bobs the plug once every 100 ticks: pulse 0 and 1 shift it up by 2, pulse
                    // values within the range 3 to 5 shift it down by 2, and every other pulse,
                    // including 2, resets the offset to 0.
                    int pulse = (int) (level.ticks % 100);
                    if (pulse < 2)
                    {
                        self.offsetY = -2;
                    }
                    else if (pulse.IsWithinRange(3, 5))
                    {
                        self.offsetY = 2;
                    }
                    else
                    {
                        self.offsetY = 0;
                    }
                    break;
            }
        }

        /// <summary>
        /// Uses the hero's gravity to test whether the hero stands on this beetle. If so it stops
        /// the beetle and flips every FlippingPlatformMovement sprite that touches the beetle's
        /// bottom detector. It is called on each Chilling and Other update, so this happens again
        /// on every update the hero stays on top.
        /// </summary>
        private bool CheckStoodOn()
        {
            Gravity gravity = level.heroMove.PlayerGravity;
            bool stoodOn = Collisions.StandingOn(hero, gravity, self);
            if (stoodOn)
            {
                currentMoveSpeed = Option<float>.None;
                momentum = 0;
                var bottomDetector = this.gravity.detectorBottom;
                // Turns the gravity's bottom detector into a detector for this sprite before
                // asking the level which sprites it might collide with.
                bottomDetector = Collisions.CreateDetector(self, bottomDetector);
                FastClearList<Sprite> collidableSprites = level.col.GetCollidableSprites(bottomDetector);
                foreach (var sprite in collidableSprites)
                {
                    if (sprite.CollidesWith(bottomDetector))
                    {
                        Option<FlippingPlatformMovement> movement = sprite.TryGetAnimator<FlippingPlatformMovement>();
                        if (movement.HasValue)
                        {
                            FlippingPlatformMovement platform = movement.Value;
                            platform.Flip();
                        }
                    }
                }
            }
            return stoodOn;
        }

        /// <summary>
        /// Toggles between walking and pausing, then schedules itself again after 40 frames plus a
        /// random amount. The loop only continues while the state is Chilling, so it ends on the
        /// first call after the beetle leaves Chilling.
        /// </summary>
        private void StartOrStopWalking()
        {
            switch (CurrentState)
            {
                case State.Chilling: 
                    // The toggle is skipped while a "steppedon" or "steppedoff" animation plays,
                    // but the next call is still scheduled.
                    if (self.Animator.AnimationPlaying.Isnt("steppedon", "steppedoff"))
                    {
                        if (currentMoveSpeed.HasValue)
                        {
                            lastWalkSpeed = currentMoveSpeed.Value;
                            currentMoveSpeed = Option<float>.None;
                            self.Animator.FreezeFrame = 0;
                        }
                        else
                        {
                            // After a pause the beetle resumes at its remembered speed. If there
                            // is none yet, it walks at half of moveSpeed in the positive
                            // direction, for example 1.25 with the default 2.5.
                            currentMoveSpeed = lastWalkSpeed.OrElse(moveSpeed / 2);
                            self.Animator.PlayAnimation("walk");
                        }
                    }
                    Delay(40 + Utility.Randomize(40), () => StartOrStopWalking());
                    break;
            }
        }

        private bool WallCloseLeft()
        {
            // Probes at the collision rectangle's left edge and 8 pixels further out, both at the
            // sprite's centre height. WallCloseRight probes the right side the same way.
            int y = self.Center.Y;
            bool result = level.col.HasObstacle(self.collisionRect.X, y, self, gravity) ||
                          level.col.HasObstacle(self.collisionRect.X - 8, y, self, gravity);
            return result;
        }

        private bool WallCloseRight()
        {
            int y = self.Center.Y;
            bool result = level.col.HasObstacle(self.collisionRect.Right, y, self, gravity) ||
                          level.col.HasObstacle(self.collisionRect.Right + 8, y, self, gravity);
            return result;
        }

        /// <summary>
        /// Picks one animation by priority: cornered beats everything except Stuck, then carried
        /// ("lifted" followed by "levitate"), plugged, airborne, just landed, and then, once "land"
        /// has finished, being stood on or stepped off. Only after those animations finish does it
        /// choose between scared, run or walk, and a walk paused on its frame.
        /// </summary>
        private void SetAnimation(bool landed, bool stoodOn, bool steppedOff, bool scaredThisStep, bool cornered, bool onGround)
        {
            TextureSpriteAnimator animator = self.Animator;
            if (cornered && CurrentState != State.Stuck)
            {
                // Plays "scared" cut off at frame 2, so a cornered beetle repeats the start of its
                // fright.
                animator.PlayCutOffAnimation("scared", maxFrame: 2);
            }
            else
            {
                if (IsFlying)
                {
                    if (animator.AnimationPlaying == "lifted" && animator.AnimationFinished)
                    {
                        animator.PlayAnimation("levitate");
                    }
                    else if (animator.AnimationPlaying != "levitate")
                    {
                        animator.PlayAnimation("lifted");
                    }
                }
                else
                {
                    if (CurrentState == State.Stuck)
                    {
                        self.setOriginMidLeft();
                        animator.PlayAnimation("plugged");
                        // Reapplies the plug pose and angle on each update so it stays lined up
                        // with the hole.
                        self.angle = (float) plugDirection;
                        self.IsFlipped = false;
                    }
                    else if (!onGround)
                    {
                        animator.PlayAnimation("levitate");
                    }
                    else if (landed)
                    {
                        animator.PlayAnimation("land");
                    }
                    else if (animator.AnimationPlaying != "land" || animator.AnimationFinished)
                    {
                        if (stoodOn)
                        {
                            animator.PlayAnimation("steppedon");
                        }
                        else if (steppedOff)
                        {
                            animator.PlayAnimation("steppedoff");
                        }
                        else if (animator.AnimationPlaying.Isnt("steppedon", "steppedoff") || animator.AnimationFinished)
                        {
                            if (animator.AnimationPlaying != "reactivate" || animator.AnimationFinished)
                            {
                                if (currentMoveSpeed.HasValue)
                                {
                                    if (scaredThisStep || animator.AnimationPlaying == "scared" && !animator.AnimationFinished)
                                    {
                                        animator.PlayAnimation("scared");
                                        // While scared, the beetle faces the hero rather than its
                                        // direction of travel.
                                        self.IsFlipped = hero.X < self.X;
                                    }
                                    else
                                    {
                                        self.IsFlipped = currentMoveSpeed.Value < 0;
                                        // Faces its direction of travel and runs while scared by
                                        // the hero, otherwise walks.
                                        animator.PlayAnimation(ScaredByOtus ? "run" : "walk");
                                    }
                                }
                                else
                                {
                                    // Keeps "walk" set but stops the animator, so a paused beetle
                                    // holds a still walking frame.
                                    animator.setAnimation("walk");
                                    animator.active = false;
                                }
                            }
                        }
                    }
                }
            }
        }

        private enum State
        {
            /// <summary>
            /// Chilling is the first member and therefore the default of m_state.
            /// </summary>
            Chilling,
            Smacked,
            /// <summary>
            /// Other covers falling, pushing and fleeing after leaving Chilling or Stuck.
            /// </summary>
            Other,
            Stuck,
        }
    }
}
