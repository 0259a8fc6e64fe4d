/*
 * Runs a ceiling ambush enemy as a state machine. It hides until the hero enters its inner
 * rectangle, crawls along the ceiling, lines up above the hero and drops. It then rolls toward the
 * hero and back, sits dizzy, and jumps back up to its start. A hit while dizzy knocks it away, and
 * destruction resets it to hidden. The CurrentState setter performs each state's one-time setup,
 * and Update advances timers and picks the next state. Every frame ends by adding velocity to pos
 * and placing the sprite there.
 */
using GamedevUtility;
using Microsoft.Xna.Framework;
using Owlboy.GameMovements.BulletMovements;
using Owlboy.GameMovements.Movements;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;
using Owlboy.Shaders;
using Util = GamedevUtility.Utility;
using BulletMovement = Owlboy.GameMovements.BulletMovements.BulletMovement;

namespace Owlboy.GameMovements.EnemyMovements {
    internal class CeilingApe : BaseEnemyMovement {
        private const float MoveSpeed = 3f;
        private readonly TextureSpriteAnimator animations;
        private readonly Gravity gravity;
        /// <summary>
        /// moveRect, the first defined rectangle, bounds where the hero may be before the ape hides
        /// again. insideRect, the second, both wakes the ape and limits its ceiling crawl.
        /// </summary>
        private Rectangle insideRect;
        private Rectangle moveRect;

        private Vector2 velocity;
        private Vector2 pos;
        private Vector2 origPos;
        /// <summary>
        /// X where the drop landed, recorded at the start of Rolling so that RollingBack can return
        /// there.
        /// </summary>
        private float returnToCeilingX;

        private int turnTimer;
        /// <summary>
        /// Shared countdown used by Hanging, Pouncing, Returning, Rolling and Dizzy; each sets its
        /// own length on entry.
        /// </summary>
        private int pounceTimer;

        private State m_state;

        public CeilingApe(Level level, TextureSprite self, Arguments args) : base(level, self) {
            moveRect = self.definedRectangles[0];
            insideRect = self.definedRectangles[1];

            self.SetNewTexture("Enemies\\Kaboon\\", 120, 120,
                               "climbCeiling_strip8",
                               "grab_strip5",
                               "hurt_strip2",
                               "fall",
                               "land_strip3",
                               "appear_strip7",
                               "grabWall",
                               "chargeJump_strip3",
                               "grabCeiling_strip2",
                               "climb_strip6",
                               "climbDown_strip6",
                               "fallBlock_strip2",
                               "idleBlock_strip2");

            animations = self.CreateAnimations(level, 13, true);
            self.DefineAnimation(8, -1, 0, 0.15f, -1, "climbCeiling");
            self.DefineAnimation(5, 0, 0, 0.05f, -1, "grab");
            self.DefineAnimation(2, 5, 0, 0.1f, -1, "hurt");
            self.DefineAnimation(1, 0, 0, 0f, -1, "fall");
            self.DefineAnimation(3, -1, 2, 0.1f, -1, "land");
            
            self.DefineAnimation(7, 0, 0, 0.12f, -1, "appear");
            self.DefineAnimation(1, 0, 0, 0f, -1, "grabWall");
            self.DefineAnimation(3, 0, 0, 0.08f, -1, "chargeJump");
            self.DefineAnimation(2, 0, 0, 0.1f, -1, "grabCeiling");
            
            self.DefineAnimation(6, -1, 0, 0.08f + Util.Randomize(0.02f), -1, "climb");
            self.DefineAnimation(6, -1, 0, 0.08f + Util.Randomize(0.02f), -1, "climbDown");
            self.DefineAnimation(2, 0, 0, 0.06f, -1, "fallBlock");
            self.DefineAnimation(2, 0, 0, 0.06f, -1, "idleBlock");
            self.SetCollisionDefinition(-18, -81, 26, 45);
            self.Shader = new FullColorShader(_spriteHandler, Color.White);
            
            enemyDamage = 20;
            gravity = MovementCreator.CreateGravityMovement(level, self, 0);
            pos = self.Pos;
            origPos = pos;
            // Must come after the gravity and origPos assignments, because entering Hidden uses
            // both.
            CurrentState = State.Hidden;
            level.AddToEnemyList(self);
        }

        private enum State {
            Hidden,
            Hanging,
            PrepareToPounce,
            Pouncing,
            Returning,
            Rolling,
            RollingBack,
            Dizzy,
            Punched
        }

        private State CurrentState {
            get => m_state;
            set {
                var oldState = m_state;
                m_state = value;
                switch (m_state) {
                    case State.Hidden:
                        pos = origPos;
                        velocity = Vector2.Zero;
                        self.SetPosition(pos);
                        gravity.active = false;
                        self.Alpha = 0f;
                        break;

                    case State.Hanging:
                        // The crawl lasts 180 frames before the ape lines up on the hero;
                        // direction changes run on the separate turnTimer.
                        pounceTimer = 180;
                        turnTimer = 40 + Util.Randomize(40);
                        velocity = Vector2.Zero;
                        velocity.X = RandomXSpeed;
                        self.IsFlipped = FlippedAtVelocity;
                        self.Alpha = 1f;
                        // Appearing from hiding plays the appear animation, while coming back from
                        // the floor resumes the ceiling crawl.
                        switch (oldState) {
                            case State.Hidden:
                                animations.PlayAnimation("appear");
                                break;

                            case State.Returning:
                                animations.PlayAnimation("climbCeiling");
                                break;
                        }
                        break;

                    case State.Returning:
                        animations.PlayAnimation("land");
                        velocity = Vector2.Zero;
                        pounceTimer = 20;
                        break;

                    case State.Pouncing:
                        animations.PlayAnimation("grabCeiling");
                        pounceTimer = 20;
                        break;

                    case State.Rolling:
                        // Moves the origin to the rolling pivot and shifts the collision box 60
                        // down to match. Dizzy shifts it back by the same 60, so the two must stay
                        // paired.
                        self.SafeChangeOrigin(55, 60);
                        ShiftCollisionDefinition(0, 60);
                        // Re-reads pos so the final SetPosition in Update starts from the sprite's
                        // current Pos after the origin change.
                        pos = self.Pos;
                        animations.PlayAnimation("grab");
                        animations.CurrentFrame = 3;
                        returnToCeilingX = self.X;
                        velocity = Vector2.Zero;
                        velocity.X = self.X < hero.X ? 5 : -5;
                        self.IsFlipped = FlippedAtVelocity;
                        pounceTimer = 50;
                        break;

                    case State.RollingBack:
                        // This velocity only sets the facing. Update zeroes velocity.X each frame
                        // and steps pos.X directly.
                        velocity.X = self.X < returnToCeilingX ? 5 : -5;
                        self.IsFlipped = FlippedAtVelocity;
                        break;

                    case State.Dizzy:
                        ShiftCollisionDefinition(0, -60);
                        self.angle = 0f;
                        self.SafeSetOriginBottom();
                        pos = self.Pos;
                        animations.PlayAnimation("land");
                        velocity = Vector2.Zero;
                        pounceTimer = 40;
                        break;

                    case State.Punched:
                        self.AddUniqueAnimator(new DeleteOffScreen(level, self));
                        animations.PlayAnimation("hurt");
                        break;
                }
            }
        }

        public override void bulletDamage(BulletMovement bullet, Sprite parent, int damage, bool isProjectile,
            LightweightBullet newBullet = null) {
            base.bulletDamage(bullet, parent, damage, isProjectile, newBullet);
            if (CurrentState == State.Dizzy) {
                // The launch direction depends on the hero's side: -45° when the hero is to the
                // left, -135° otherwise, at speed 4. Only a hit while Dizzy does this.
                var direction = hero.X < self.X ? Rad.FromDeg(-45f) : Rad.FromDeg(-135f);
                var bulletVelocity = Geometry.ToVector(4f, direction);
                velocity = bulletVelocity;
                CurrentState = State.Punched;
            }
        }

        public override void Update(Sprite parent) {
            base.Update(parent);
            bool flipped;
            switch (CurrentState) {
                case State.Hidden:
                    if (hero.CollidesWith(insideRect)) {
                        CurrentState = State.Hanging;
                    }

                    break;

                case State.Hanging:
                    turnTimer--;
                    if (turnTimer <= 0) {
                        turnTimer = 40 + Util.Randomize(40);
                        velocity.X = RandomXSpeed;
                        self.IsFlipped = velocity.X > 0f;
                        animations.PlayAnimation("climbCeiling");
                        animations.restoreAnimationSpeed();
                    }

                    flipped = self.IsFlipped;
                    // Works on a local flag so the helper can flip it by ref, then writes it back.
                    ReverseIfOutOfBounds(ref velocity, ref flipped);
                    self.IsFlipped = flipped;

                    pounceTimer--;
                    if (pounceTimer <= 0) {
                        CurrentState = State.PrepareToPounce;
                    }

                    if (HeroOutOfRange()) {
                        CurrentState = State.Hidden;
                    }

                    break;

                case State.PrepareToPounce:
                    // Moves 3 per frame toward the hero's X until within 3, then snaps onto it and
                    // starts the drop. For example, from 10 away it closes to 7, then 4, then 1
                    // before switching to Pouncing.
                    var heroXDifference = pos.X - hero.X;
                    var absoluteDifference = Util.Abs(heroXDifference);
                    const float maxSpeed = 3f;
                    if (absoluteDifference > maxSpeed) {
                        velocity.X = heroXDifference > 0f ? -maxSpeed : maxSpeed;
                        self.IsFlipped = FlippedAtVelocity;
                    } else {
                        pos.X = hero.X;
                        CurrentState = State.Pouncing;
                    }

                    flipped = self.IsFlipped;
                    ReverseIfOutOfBounds(ref velocity, ref flipped);
                    self.IsFlipped = flipped;
                    
                    // Leaving moveRect horizontally sends the ape back into hiding only from
                    // Hanging or PrepareToPounce; later states ignore the hero's position.
                    if (HeroOutOfRange()) {
                        CurrentState = State.Hidden;
                    }
                    break;

                case State.Pouncing:
                    velocity.X = 0f;
                    pounceTimer--;

                    // After the 20-frame hang, fall speed grows by 0.16 per frame up to 7. The
                    // timer keeps going negative, so the check for zero below fires only once for
                    // the flash, the shake and the fall animation.
                    if (pounceTimer <= 0) {
                        velocity.Y = Util.StepTowards(velocity.Y, 0.16f, 7f);
                    }

                    if (pounceTimer == 0) {
                        flashDelay = 7;
                        SetShakeAmount(2f, 0f, true);
                        animations.PlayAnimation("fall");
                    }

                    var collision = gravity.CheckBottom();
                    if (collision) {
                        CurrentState = State.Rolling;
                    }

                    break;

                case State.Returning:
                    // After 20 landing frames it raises dust and leaps at -7 per frame. No gravity
                    // is applied here, so it rises steadily until it is above origPos and then
                    // resumes Hanging.
                    if (pounceTimer > 0) {
                        pounceTimer--;
                        if (pounceTimer <= 0) {
                            level.effects.CreateLandingDust(self.X, self.Y, self.Layer);
                            animations.PlayAnimation("fall");
                            velocity.Y = -7f;
                        }
                    }
                    if (pos.Y < origPos.Y) {
                        CurrentState = State.Hanging;
                    }
                    break;

                case State.Rolling:
                    // Spins 0.3 per frame in the direction of travel for 50 frames while moving at
                    // 5.
                    var speed = velocity.X > 0f ? 0.3f : -0.3f;
                    self.angle += speed;
                    pounceTimer--;
                    if (pounceTimer <= 0) {
                        CurrentState = State.RollingBack;
                    }
                    break;

                case State.RollingBack:
                    var speedBack = self.X < returnToCeilingX ? 0.3f : -0.3f;
                    self.angle += speedBack;
                    // Zeroes velocity.X so that only the StepTowards call moves the ape
                    // horizontally, at most 5 per frame, back to the landing X.
                    pos.X = Util.StepTowards(pos.X, 5f, returnToCeilingX);
                    velocity.X = 0f;
                    if (Util.IsCloseTo(pos.X, returnToCeilingX)) {
                        CurrentState = State.Dizzy;
                    }
                    break;

                case State.Dizzy:
                    pounceTimer--;
                    if (pounceTimer <= 0) {
                        CurrentState = State.Returning;
                    }
                    break;

                case State.Punched:
                    // Falls under 0.16 gravity while its horizontal speed decays by 0.01 per
                    // frame; OnDestroy later resets it.
                    velocity.Y += 0.16f;
                    velocity.X = Util.StepTowards(velocity.X, 0.01f, 0f);
                    break;
            }

            // Every state's movement happens here; states that must stay still keep velocity at
            // zero.
            pos += velocity;
            self.SetPosition(pos);
        }

        private void ShiftCollisionDefinition(int x, int y) {
            var col = self.collisionDefinition;
            self.SetCollisionDefinition(col.X + x, col.Y + y, col.Width, col.Height);
        }

        /// <summary>
        /// Tests the position after this frame's step against insideRect's left and right edges and
        /// reverses before crossing. For example, with pos.X at 98, speed 3 and a right edge of
        /// 100, the next position of 101 is out, so the speed becomes -3.
        /// </summary>
        private void ReverseIfOutOfBounds(ref Vector2 vel, ref bool flipped) {
            var checkPosition = pos.X + vel.X;
            if (checkPosition < Min || checkPosition > Max) {
                flipped = !flipped;
                vel.X = -vel.X;
            }
        }

        /// <summary>
        /// Calls Recover on the sprite, removes the DeleteOffScreen animator added when punched,
        /// and re-enters Hidden, which puts the ape back at origPos so it can ambush again.
        /// </summary>
        public override void OnDestroy(Sprite parent) {
            base.OnDestroy(parent);
            self.Recover();
            self.SpriteAnimators.RemoveAll(sa => sa is DeleteOffScreen);
            CurrentState = State.Hidden;
        }

        private bool HeroOutOfRange() {
            var deadZone = hero.X < moveRect.Left || hero.X > moveRect.Right;
            return deadZone;
        }

        /// <summary>
        /// Reading this also sets IsFlipped, which is flipped when moving right; callers then
        /// assign the same value again.
        /// </summary>
        private bool FlippedAtVelocity => self.IsFlipped = velocity.X > 0;

        /// <summary>
        /// Chooses 3 when the random value exceeds 0.5, and -3 otherwise.
        /// </summary>
        private float RandomXSpeed => Util.Randomize(1f) > 0.5f ? 3f : -3f;

        private int Min => insideRect.Left;

        private int Max => insideRect.Right;
    }
}
