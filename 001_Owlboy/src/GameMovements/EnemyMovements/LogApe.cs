/*
 * Controls an enemy that hops between covers and lobs bullets at the hero. After a 120 delay it
 * jumps on a gravity arc to the cover closest to itself. It then throws from that cover on a
 * timer, and whenever the cover closest to the hero changes, it jumps to that one instead. Its
 * ApeCoverManager supplies the covers and is shared with the pooled bullets.
 */
using GamedevUtility;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;
using Owlboy.Shaders;
using Util = GamedevUtility.Utility;

namespace Owlboy.GameMovements.EnemyMovements {
    internal class LogApe : BaseEnemyMovement {
        /// <summary>
        /// Second defined rectangle; the manager whose sprite position lies inside it is the one
        /// this ape uses.
        /// </summary>
        private readonly Rectangle insideRect;
        private Pool<ApeBullet> bullets;

        private ApeCover currentCover;
        private Vector2 velocity;
        private Vector2 pos;
        private int actionDelay;
        private int changeDelay;

        private State m_state;

        public LogApe(Level level, TextureSprite self) : base(level, self) {
            insideRect = self.definedRectangles[1];
            actionDelay = Util.Randomize(120);
            pos = self.Pos;
        }

        public override void LoadAdditionalContent() {
            var coverManager = level.GetInteractiveAnimators<ApeCoverManager>();
            foreach (var manager in coverManager) {
                // Takes the first manager inside insideRect. An ApeCoverManager may also assign
                // itself to every LogApe when its own content loads.
                if (insideRect.Contains(manager.self.Position)) {
                    ApeCoverManager = manager;
                    break;
                }
            }
            
            bullets = new Pool<ApeBullet>(10, CreateApeBullet);
            active = false;
            // Stays inactive until the delayed start. By then ApeCoverManager must be set and hold
            // at least one cover, because Jumping uses currentCover's position.
            Delay(120, () => {
                active = true;
                currentCover = ApeCoverManager.ClosestCover(self);
                CurrentState = State.Jumping;
            });
        }

        private enum State {
            Avoid,
            Jumping,
            Throwing
        }

        private State CurrentState {
            get => m_state;
            set {
                m_state = value;
                switch (m_state) {
                    case State.Jumping:
                        pos = self.Pos;
                        self.angle = 0f;
                        const float gravity = 0.16f;
                        var dx = currentCover.self.X - self.X;
                        var dy = currentCover.self.Y - self.Y;
                        // The gravity of 0.16 here matches the per-frame increase in Update, so
                        // the computed launch velocity arcs onto the cover.
                        velocity = Geometry.NeededJumpHeight(dx, dy, gravity);
                        break;
                    
                    case State.Throwing:
                        self.angle = 0f;
                        self.SetPosition(currentCover.self.Pos);
                        pos = self.Pos;
                        // The first throw comes 60 frames after landing, and cover changes are not
                        // considered until changeDelay counts down from 30.
                        actionDelay = 60;
                        changeDelay = 30;
                        break;
                    
                    case State.Avoid:
                        changeDelay = 40;
                        break;
                }
            }
        }

        public ApeCoverManager ApeCoverManager { get; set; }

        public override void Update(Sprite parent) {
            base.Update(parent);
            if (!active) {
                return;
            }
            
            switch (CurrentState) {
                case State.Avoid:
                    var rotationTo = RadExtensions.Direction(currentCover.self, hero);
                    var currentRotation = self.angle.AsRad();
                    currentRotation = currentRotation.StepTowards(0.2f.AsRad(), rotationTo);
                    self.angle = (float) currentRotation;
                    changeDelay--;
                    if (changeDelay <= 0) {
                        var newCoverOption = CheckNeedCoverChange(ref changeDelay);
                        if (newCoverOption) {
                            currentCover = newCoverOption.Value;
                            CurrentState = State.Jumping;
                        } else {
                            CurrentState = State.Throwing;
                        }
                        
                    }
                    break;

                case State.Throwing:
                    actionDelay--;
                    // Only a successful placement resets the timer to 120, so when the pool yields
                    // nothing the ape retries every frame.
                    if (actionDelay <= 0) {
                        var maybeBullet = bullets.PlaceParticle(self.X, self.Y, self.Layer);
                        if (maybeBullet) {
                            var bullet = maybeBullet.Value;
                            bullet.Velocity = VelocityTowards(bullet.self, hero);
                            actionDelay = 120;
                        }
                    } else {
                        // Between throws it watches for the hero to get closer to another cover
                        // and jumps there.
                        var newCoverOption = CheckNeedCoverChange(ref changeDelay);
                        if (newCoverOption) {
                            currentCover = newCoverOption.Value;
                            CurrentState = State.Jumping;
                        }
                    }
                    break;

                case State.Jumping:
                    var target = currentCover.self;
                    var potentialMovement = Util.Abs(self.X - target.X);
                    // Lands once the horizontal gap is smaller than one frame's horizontal step,
                    // snapping X onto the cover. For example, 4 away with velocity.X at 6 lands
                    // now, while 10 away keeps flying.
                    if (potentialMovement < Util.Abs(velocity.X)) {
                        self.X = target.X;
                        CurrentState = State.Throwing;
                    } else {
                        pos += velocity;
                        velocity.Y += 0.16f;
                    }
                    break;
            }
            self.SetPosition(pos);
        }

        /// <summary>
        /// Decrements the caller's counter through ref, so repeated calls count it down. Once the
        /// counter reaches zero, every call compares the hero's closest cover with the current one
        /// and returns it only if it differs; otherwise it returns an empty Option.
        /// </summary>
        private Option<ApeCover> CheckNeedCoverChange(ref int delay) {
            delay--;
            if (delay <= 0) {
                var nextCover = ApeCoverManager.ClosestCover(level.hero);
                if (nextCover != currentCover) {
                    return nextCover;
                }
            }
            return (ApeCover) null;
        }

        /// <summary>
        /// Aims at the hero's X and vertical centre, using the same 0.16 gravity as ApeBullet's
        /// flight.
        /// </summary>
        private Vector2 VelocityTowards(Sprite bullet, Sprite target) {
            target = level.hero;
            var tx = target.X;
            var ty = target.Center.Y;
            const float g = -7f;
            var dx = tx - bullet.X;
            var dy = ty - bullet.Y;
            const float gravity = 0.16f;
            return Geometry.ThrowTowards(dx, dy, gravity, g);
        }

        private ApeBullet CreateApeBullet(Pool<ApeBullet> pool) {
            var bulletSprite = TextureSprite.CreateSprite(level, "black", 32, 32, self.X, self.Y, self.Layer);
            // The bullet keeps the manager that is assigned when this factory runs and uses it for
            // cover collision checks.
            var apeBullet = new ApeBullet(level, bulletSprite, pool, ApeCoverManager);
            bulletSprite.AddAnimator(apeBullet);
            return apeBullet;
        }
    }
}
