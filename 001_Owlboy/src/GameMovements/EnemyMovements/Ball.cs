/*
 * Runs a ball-shaped enemy that is also a solid platform. The constructor builds a black 32-pixel
 * circle and a small white marker sprite, then adds the ball to the level's enemy and obstacle
 * lists. Each Update adds gravity and moves the ball along its velocity, probing tiles at a
 * look-ahead point and bouncing with lost speed on contact. It then spins the sprite and places
 * the marker. Bullet hits push the ball away from the shooter, and after a countdown the ball
 * switches to a floating state that slows it and moves it without tile checks.
 */
using GamedevUtility;
using Microsoft.Xna.Framework;
using Owlboy.GameMovements.BulletMovements;

namespace Owlboy.GameMovements.EnemyMovements
{
    public class Ball : BaseEnemyMovement
    {
        private enum Action { Floating, Ball, Carried }
        public enum Collision { None, Top, Left, Right, Bottom, TopLeft, BottomLeft, TopRight, BottomRight }

        /// <summary>
        /// Per-tick displacement in pixels; gravity is added to Y only in the Ball state.
        /// </summary>
        Vector2 velocity;
        /// <summary>
        /// Logical position, written back to the sprite at the end of every Update.
        /// </summary>
        Vector2 pos;
        float radius;
        /// <summary>
        /// Added to the sprite angle on each Ball tick and eased toward zero while floating.
        /// </summary>
        float rotateSpeed;
        /// <summary>
        /// Ball-state ticks left before switching to Floating; 300 is set in the constructor.
        /// </summary>
        int floatingDelay;
        TextureSprite rotationIndicator;
        private Action m_state;

        public Ball(Level level, TextureSprite self, Arguments args)
            : base(level, self)
        {
            self.SetNewTexture(64, 64, "sprWhiteCircle_64x64");

            self.SetDestinationRectBounds(32, 32);
            self.Tint = Color.Black;
            self.Visible = true;
            self.setOriginMiddle();
            // A box from -16 to 16 around the centered origin matches the 16-pixel radius used by
            // the tile probes.
            self.SetCollisionDefinition(-16, -16, 32, 32);

            // The marker shares the ball's texture; Update keeps it 8 pixels from the center along
            // the sprite angle so the spin is visible.
            this.rotationIndicator = TextureSprite.FromSameTexturedSprite(level, self, true);
            rotationIndicator.SetDestinationRectBounds(8, 8);
            rotationIndicator.setOriginMiddle();
            rotationIndicator.Tint = Color.White;

            self.SetObstacleRect(self.collisionDefinition);
            self.IsPlatform = true;

            this.FloatingEnabled = true;
            this.GravityForce = 0.1f;
            this.radius = 16;
            this.floatingDelay = 300;
            this.CurrentState = Action.Ball;
            // Copied after setup so the first Update writes back the spawn position rather than
            // zero.
            this.pos = self.Pos;

            level.AddToEnemyList(self);
            level.AddToObstacleList(self);
        }

        private Action CurrentState
        {
            get { return m_state; }
            set 
            { 
                m_state = value;
            }
        }

        public bool FloatingEnabled { get; set; }
        public float GravityForce { get; set; }
        public Collision CollisionThisTick { get; private set; }

        public override void bulletDamage
            (BulletMovement bullet, Sprite parent, int damage, bool isProjectile, LightweightBullet newBullet = null)
        {
            base.bulletDamage(bullet, parent, damage, isProjectile, newBullet);

            // The push goes away from the bullet's parent sprite, not from the bullet.
            Kick(parent);
        }

        private void Kick(Sprite kicker)
        {
            Rad angle = Rad.Direction(kicker.Center.AsVector2(), pos);
            // A fixed impulse of 9 (2.5 × 3.6) is added to the current velocity, so repeated hits
            // stack.
            float force = 2.5f * 3.6f;
            velocity += Geometry.ToVector(force, angle);
        }

        public void GiveVelocity(float force, Rad angle)
        {
            // Resyncs pos from the sprite, then replaces the velocity outright, unlike Kick, which
            // adds to it.
            pos = self.Pos;
            velocity = Geometry.ToVector(force, angle);
        }

        public override void Update(Sprite parent)
        {
            base.Update(parent);

            switch (CurrentState)
            {
                case Action.Ball:
                    level.hero.CollidesWith(self);

                    float distanceDone = 0;

                    velocity.Y += GravityForce;
                    Rad previousAngle = Geometry.GetAngle(velocity).AsRad();
                    float force = velocity.Length();

                    // The loop runs while distance covered is below the current speed; at zero
                    // speed it does not run. Each step moves at least 1 pixel: at velocity (0.3,
                    // 0.4), speed 0.5, the ball moves 1 pixel that way and the loop ends.
                    while (distanceDone < velocity.Length())
                    {
                        force = Utility.Max(1, velocity.Length());
                        previousAngle = Geometry.GetAngle(velocity).AsRad();
                        Vector2 forceVector = Geometry.ToVector(force, previousAngle);

                        Vector2 pointInTheWay = pos + velocity;
                        // All corners are probed at the look-ahead point, and only the first hit
                        // is returned, so bottom contacts win over top and sides.
                        Collision collision = Collide(pointInTheWay);
                        if (collision != Collision.None)
                        {
                            velocity = BounceVelocity(collision, velocity);
                        }
                        // Only the last step's result is kept.
                        this.CollisionThisTick = collision;
                        pos += forceVector;
                        distanceDone += force;
                    }

                    self.angle += rotateSpeed;

                    if (FloatingEnabled)
                    {
                        floatingDelay--;
                        // Equality fires on one tick only; once floating, this branch is no longer
                        // reached.
                        if (floatingDelay == 0)
                        {
                            CurrentState = Action.Floating;
                        }
                    }
                    break;
                case Action.Floating:
                    self.ObstacleEnabled = !IsCeilingClose(); // See if it's still ok for the ball to have no hitbox

                    rotateSpeed = Utility.EaseTowards(rotateSpeed, .04f, 0f);
                    velocity.X = Utility.EaseTowards(velocity.X, .04f, 0f);
                    velocity.Y = Utility.StepTowards(velocity.Y, 0.05f, -1);
                    // Moves without probing tiles, unlike the Ball state.
                    pos += velocity;
                    break;
                case Action.Carried:

                    break;
                default:
                    break;
            }
            rotationIndicator.SetPosition(pos + Geometry.ToVector(8, self.angle));

            self.SetPosition(pos);
        }

        /// <summary>
        /// Samples the column above the center every 16 pixels for radius plus 60 pixels; at pos.Y
        /// 200 it checks Y 200, 184, 168, 152 and 136.
        /// </summary>
        private bool IsCeilingClose()
        {
            for (float i = pos.Y; i > pos.Y - this.radius - 60; i -= 16f)
                if (Col(pos.X, i)) return true;
            return false;
        }

        /// <summary>
        /// Keeps the incoming speed, picks an outgoing angle for the hit side, scales the speed by
        /// 0.6, then adds a small push out of the floor. For example, (3, 4) hitting Bottom is
        /// mirrored to (3, -4), scaled to (1.8, -2.4), then pushed to (1.8, -2.5).
        /// </summary>
        private Vector2 BounceVelocity(Collision collision, Vector2 velocity)
        {
            if (collision == Collision.None) return velocity;

            float previousForce = velocity.Length();
            Rad previousAngle = new Rad(Geometry.GetAngle(velocity));

            switch (collision)
            {
                // Top-corner hits ignore the incoming angle: TopLeft sends the ball along 45°
                // (down-right in Collide's angles) and TopRight along 135° (down-left).
                case Collision.TopLeft:
                    previousAngle = Rad.FromDeg(45);
                    break;
                case Collision.TopRight:
                    previousAngle = Rad.FromDeg(135);
                    break;
                case Collision.BottomRight:
                    // Mirrors about 135° only when heading within about 90° of the corner's 45°
                    // direction; a 45° heading becomes 225°, up-left.
                    if (previousAngle.CloseTo(Rad.FromDeg(45), 1.57f)) previousAngle = Rad.FromDeg(135) - (previousAngle - Rad.FromDeg(135));
                    break;
                case Collision.BottomLeft:
                    if (previousAngle.CloseTo(Rad.FromDeg(135), 1.57f)) previousAngle = Rad.FromDeg(45) - (previousAngle - Rad.FromDeg(45));
                    break;
                case Collision.Bottom:
                    if (velocity.Y > 0) previousAngle = new Rad(-(float)previousAngle);
                    break;
                case Collision.Top:
                    if (velocity.Y < 0) previousAngle = new Rad(-(float)previousAngle);
                    break;
                case Collision.Left:
                    // Subtracting from 180° flips the horizontal component and keeps the vertical
                    // one.
                    previousAngle = Rad.FromDeg(180) - new Rad((float)previousAngle);
                    break;
                case Collision.Right:
                    previousAngle = Rad.FromDeg(180) - new Rad((float)previousAngle);
                    break;
                default:
                    break;
            }

            Vector2 newVelocity = Geometry.ToVector(previousForce * .6f, previousAngle);

            if (collision == Collision.Bottom) newVelocity.Y -= 0.1f;
            else if (collision == Collision.BottomRight) newVelocity += Geometry.ToVector(.1f, -Geometry.Rad(135));
            else if (collision == Collision.BottomLeft) newVelocity += Geometry.ToVector(.1f, -Geometry.Rad(45));

            return newVelocity;
        }

        private Collision Collide(Vector2 at)
        {
            // In this code, 45° and 135° point to the lower diagonals and 315° and 225° to the
            // upper ones, each one radius from the center.
            Vector2 bottomRight = at + Geometry.ToVector(radius, Geometry.Rad(45));
            Vector2 bottomLeft = at + Geometry.ToVector(radius, Geometry.Rad(135));

            bool colBottomRight = Col(bottomRight);
            bool colBottomLeft = Col(bottomLeft);

            if (colBottomRight && colBottomLeft) return Collision.Bottom;
            if (colBottomRight) return Collision.BottomRight;
            if (colBottomLeft) return Collision.BottomLeft;

            Vector2 topRight = at + Geometry.ToVector(radius, Geometry.Rad(315));
            if (Col(topRight)) return Collision.TopRight;

            Vector2 topLeft = at + Geometry.ToVector(radius, Geometry.Rad(225));
            if (Col(topLeft)) return Collision.TopLeft;

            // Cardinal points are checked only when no diagonal hits.
            if (Col(at, 0, radius)) return Collision.Bottom;
            if (Col(at, -radius, 0)) return Collision.Left;
            if (Col(at, radius, 0)) return Collision.Right;
            if (Col(at, 0, -radius)) return Collision.Top;

            return Collision.None;
        }

        private bool Col(Vector2 at, float offsetX = 0, float offsetY = 0)
        {
            // Casting to int truncates toward zero, so negative fractional coordinates move toward
            // zero.
            return level.col.IsObstacleTile((int)(at.X + offsetX), (int)(at.Y + offsetY));
        }
        private bool Col(float x, float y, float offsetX = 0, float offsetY = 0)
        {
            return level.col.IsObstacleTile((int)(x + offsetX), (int)(y + offsetY));
        }
    }
}
