/*
 * Moves a sprite by turning its heading toward a target angle and stepping its speed toward a
 * target speed on each update, then shifting it by whole pixels while carrying fractions over to
 * the next update. Angles are stored in radians but read and written in degrees, and the current
 * and target angles are reported in the range 0 to 360. Tick runs updates at a fractional rate set
 * by SpeedMultiplier and switches the mover on only while those updates run.
 */
using GamedevUtility;
using Microsoft.Xna.Framework;
using Owlboy.ScreenManagement.Animators;

namespace Owlboy.GameMovements.Movements
{
    public class RoamMovement : SpriteAnimator
    {
        protected float currentAngle;
        /// <summary>
        /// Sub-pixel remainders of movement, carried over from one update to the next.
        /// </summary>
        protected float cumulativeX;
        protected float cumulativeY;
        protected float targetAngle;
        protected float angleTurned;
        /// <summary>
        /// speedCounter sums SpeedMultiplier on every Tick, and timesTicked counts the updates
        /// already run; the gap between them decides how many updates a Tick performs.
        /// </summary>
        float speedCounter;
        int timesTicked;
        public TurnDirection Turning;

        public RoamMovement(Level level, TextureSprite self, int initialSpeed, int initialAngle) : this(level, self)
        {
            CurrentSpeed = initialSpeed;
            CurrentAngle = initialAngle;
        }

        /// <summary>
        /// Dead zone in radians: a turn distance within ±Epsilon stops turning and reports
        /// TurnDirection.None.
        /// </summary>
        public float Epsilon = 0.01f;
        public RoamMovement(Level level, TextureSprite self) : base(level, self)
        {
            TargetSpeed = 3f;
            Acceleration = 0.01f;
            TurnSpeed = 0.01f;
            SpeedMultiplier = 1f;
            Turning = TurnDirection.None;
        }

        /// <summary>
        /// Reads back in degrees wrapped into [0, 360), so -90 degrees returns 270; the setter also
        /// takes degrees.
        /// </summary>
        public float TargetAngle
        {
            get
            {
                float angle = Geometry.ToDegrees(targetAngle) % 360f;
                if (angle < 0f)
                {
                    angle += 360f;
                }
                return angle;
            }
            set => targetAngle = Utility.ToRadians(value);
        }

        public float CurrentAngle
        {
            get
            {
                float angle = Geometry.ToDegrees(currentAngle) % 360;
                if (angle < 0)
                {
                    angle += 360;
                }
                return angle;
            }
            set => currentAngle = Utility.ToRadians(value);
        }

        /// <summary>
        /// Not wrapped, so it can exceed 360 across several turns; StartAngleMeasure zeroes it.
        /// </summary>
        public float AngleTurned
        {
            get => Geometry.ToDegrees(angleTurned);
            set => angleTurned = Utility.ToRadians(value);
        }

        public float CurrentSpeed {get; set;}
        public float TargetSpeed { get; set; }
        public float Acceleration { get; set; }
        public float TurnSpeed { get; set; }
        /// <summary>
        /// Grows by CurrentSpeed on each update, not by the whole pixels the sprite actually moved.
        /// </summary>
        public float DistanceCovered { get; protected set; }

        public float SpeedMultiplier { get; set; }

        public void SetSpeedInstant(float value)
        {
            CurrentSpeed = value;
            TargetSpeed = value;
        }

        public void SetAngleInstant(float value)
        {
            CurrentAngle = value;
            TargetAngle = value;
        }

        public void StartAngleMeasure()
        {
            angleTurned = 0;
        }

        public void ResetDistanceMeasure()
        {
            DistanceCovered = 0;
        }

        public override void Update(Sprite parent)
        {
            if (!active)
                return;
            // A positive turn distance counts as turning Left and a negative one as turning Right.
            float angleRun = Geometry.TurnDistance(currentAngle, targetAngle);
            if (angleRun > Epsilon)
            {
                currentAngle += Utility.Max(TurnSpeed, angleRun);
                angleTurned += Utility.Max(TurnSpeed, angleRun);
                Turning = TurnDirection.Left;
            }
            else if (angleRun < -Epsilon)
            {
                currentAngle -= Utility.Min(TurnSpeed, angleRun);
                angleTurned -= Utility.Min(TurnSpeed, angleRun);
                Turning = TurnDirection.Right;
            }
            else
            {
                Turning = TurnDirection.None;
            }
            CurrentSpeed = Utility.StepTowards(CurrentSpeed, Acceleration, TargetSpeed);
            Vector2 moveVector = Geometry.ToVector(CurrentSpeed, currentAngle);
            cumulativeX += moveVector.X;
            cumulativeY += moveVector.Y;
            // Only whole pixels move the sprite, and the cast truncates toward zero. At 0.4 per
            // update the sprite moves 0, 0, then 1 and keeps 0.2; a value of -1.3 moves -1 and
            // keeps -0.3.
            int horizontalMovement = (int)cumulativeX;
            int verticalMovement = (int)cumulativeY;
            cumulativeX -= horizontalMovement;
            cumulativeY -= verticalMovement;
            self.X += horizontalMovement;
            self.Y += verticalMovement;
            DistanceCovered += CurrentSpeed;
        }

        /// <summary>
        /// With SpeedMultiplier 1.5, successive Ticks bring speedCounter to 1.5, 3 and 4.5 and run
        /// 1, 2 and 1 updates. active is left false afterwards, so a plain Update call returns at
        /// once.
        /// </summary>
        public void Tick()
        {
            speedCounter += SpeedMultiplier;
            active = true;
            while (timesTicked < Utility.Floor(speedCounter))
            {
                timesTicked++;
                Update(self);
            }
            active = false;
        }

        public enum TurnDirection
        {
            Left,
            None,
            Right
        }
    }
}
