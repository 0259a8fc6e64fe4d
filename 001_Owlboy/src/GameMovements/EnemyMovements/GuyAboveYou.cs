/*
 * Enemy that steers toward a point offset from the hero and repeatedly throws a ball that falls,
 * lands, rests, then drifts back up to it. GuyAboveYou throws the ball again each time the ball
 * has been inactive for a full throw interval. GuysBall is a three-state machine that moves the
 * ball sprite by calling either a Ball movement or a RisingBall movement itself, never both in one
 * tick. RisingBall homes in on the guy with a sideways sine sway and reports arrival, at which
 * point the ball deactivates and the countdown resumes.
 */
using GamedevUtility;
using Microsoft.Xna.Framework;

namespace Owlboy.GameMovements.EnemyMovements
{
    public class GuyAboveYou : BaseEnemyMovement
    {
        private readonly GuysBall ball;
        private int throwFrequency;
        private int throwBallTimer;
        private Vector2 pos;
        private Vector2 velocity;

        public GuyAboveYou(Level level, TextureSprite self) : base(level, self)
        {
            self.SetNewTexture(32, 32, "black");
            self.Visible = true;
            self.Tint = Color.Black;
            self.setOriginMiddle();
            self.SetCollisionDefinition(-16, -16, 32, 32);
            
            var ballSprite =
                TextureSprite.CreateSprite(level, "white", 32, 32, self.X, self.Y, self.Layer, true);
            ballSprite.spriteID = GameInfo.UniqueSpriteId;
            ball = new GuysBall(level, ballSprite, this);
            ballSprite.AddAnimator(ball);
            throwFrequency = 90;
            throwBallTimer = throwFrequency;
            pos = self.Pos;
        }

        public override void Update(Sprite parent)
        {
            base.Update(parent);
            if (!active)
                return;
            // The target is 200 units left of and above the hero. Each tick adds 0.1 of
            // acceleration toward it and Clamp limits the velocity with 3.5, so the guy swings
            // around the target rather than settling on it.
            var target = hero.Pos - new Vector2(200, 200);
            var angle = Rad.Direction(pos, target);
            var vel = Geometry.ToVector(0.1f, angle);
            velocity += vel;
            velocity = Utility.Clamp(velocity, 3.5f);
            pos += velocity;
            self.SetPosition(pos);
            // The countdown only runs while the ball is inactive: 90 ticks after the ball
            // deactivates (or after creation), the ball is thrown and the timer is reset to 90.
            if (!ball.self.Active)
            {
                if (throwBallTimer > 0)
                {
                    throwBallTimer--;
                    if (throwBallTimer == 0)
                    {
                        ThrowBall();
                        throwBallTimer = throwFrequency;
                    }
                }
            }
        }

        private void ThrowBall()
        {
            // Throw does not move the ball, so it is repositioned onto the guy afterwards, before
            // its first fall update.
            ball.Throw();
            ball.self.SetPosition(self.Pos);
        }
    }

    public class GuysBall : BaseEnemyMovement
    {
        private readonly RisingBall risingMove;
        private readonly Ball ballMove;
        private State m_currentState;
        private int riseCooldown;

        /// <summary>
        /// Assigning a state runs that state's entry action: Falling calls GiveVelocity(0, 0 rad),
        /// Crashed sets a 60-tick rest and spawns landing dust at the ball, and Rising recenters
        /// RisingBall on the ball's current position.
        /// </summary>
        private State CurrentState
        {
            get => m_currentState;
            set
            {
                m_currentState = value;
                switch (m_currentState)
                {
                    case State.Falling:
                        ballMove.GiveVelocity(0, new Rad(0));
                        break;
                    case State.Crashed:
                        riseCooldown = 60;
                            level.effects.CreateLandingDust(self.X, self.Y, self.Layer);
                        break;
                    case State.Rising:
                        risingMove.Center();
                        break;
                }
            }
        }

        public GuysBall(Level level, TextureSprite self, GuyAboveYou theGuy) : base(level, self)
        {
            // Neither movement is added to the sprite; Update calls whichever one matches the
            // current state.
            ballMove = new Ball(level, self, new Arguments())
            {
                GravityForce = 0.5f
            };
            risingMove = new RisingBall(level, self, theGuy);
        }
        
        public void Throw()
        {
            // Ignored while a throw is in flight; otherwise the ball launches at speed 5 along -45
            // degrees, is activated and enters Falling.
            if (!self.Active)
            {
                ballMove.GiveVelocity(5, Rad.FromDeg(-45));
                self.Active = true;
                CurrentState = State.Falling;
            }
        }

        public override void Update(Sprite parent)
        {
            base.Update(parent);
            if (!active)
                return;
            switch (CurrentState)
            {
                case State.Falling:
                    ballMove.Update(self);
                    // Only a bottom collision reported this tick ends the fall; any other result
                    // keeps the ball in Falling.
                    var collision = ballMove.CollisionThisTick;
                    if (collision == Ball.Collision.Bottom)
                    {
                        CurrentState = State.Crashed;
                    }
                    break;
                case State.Crashed:
                    // Counts down the 60 set on entering Crashed, so the ball rests 60 ticks
                    // before rising.
                    riseCooldown--;
                    if (riseCooldown <= 0)
                    {
                        CurrentState = State.Rising;
                    }
                    break;
                case State.Rising:
                    risingMove.Update(self);
                    if (risingMove.ReachedTarget)
                    {
                        // Deactivating the sprite ends the cycle and lets GuyAboveYou's throw
                        // countdown run again.
                        self.Active = false;
                    }
                    break;
            }
        }

        enum State
        {
            Falling,
            Crashed,
            Rising
        }
    }

    public class RisingBall : Owlboy.ScreenManagement.Animators.SpriteAnimator
    {
        private float sinStep;
        private float offsetX;
        private Vector2 basePos;
        private Vector2 velocity;
        private GuyAboveYou theGuy;
        public RisingBall(Level level, TextureSprite self, GuyAboveYou theGuy) : base(level, self)
        {
            this.theGuy = theGuy;
            basePos = self.Pos;
        }

        public void Center()
        {
            sinStep = 0;
            offsetX = 0;
            velocity = Vector2.Zero;
            basePos = self.Pos;
        }

        /// <summary>
        /// Arrival means the ball's position, sway included, is within 20 units of the guy.
        /// </summary>
        public bool ReachedTarget => Geometry.PointDistance(self.Pos, theGuy.self.Pos) < 20;

        public override void Update(Sprite parent)
        {
            base.Update(parent);
            // sinStep grows by 0.02 per tick, so it reaches about pi/2 after 79 ticks, where a
            // sine gives the full 50-unit sideways offset.
            sinStep += 0.02f;
            offsetX = Geometry.Sin(sinStep) * 50;
            // Direction is measured from the drawn, swayed position. The steering acceleration of
            // 0.1 per tick, clamped with 2, is integrated into basePos only, so the sway is added
            // fresh each tick and never accumulates into the path.
            var angle = self.Direction(theGuy.self);
            var vel = Geometry.ToVector(0.1f, angle);
            velocity += vel;
            velocity = Utility.Clamp(velocity, 2);
            basePos += velocity;
            var pos = basePos;
            pos.X += offsetX;
            self.SetPosition(pos);
        }
    }
}
