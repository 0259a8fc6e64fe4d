/*
 * Drives the whole screen's draw angle by writing its current angle to MainGameFrame.DrawAngle on
 * every active update. Callers pick one of three modes. ManualControl pushes whatever CurrentAngle
 * was set to, EaseToAngle tweens from the present angle to a target, and RotateWithSpeed spins at
 * a speed that ramps toward a target.
 */
namespace Owlboy.GameMovements.EnemyMovements
{
    using Owlboy.GameMovements.Movements;
    using Owlboy.ScreenManagement;
    using Owlboy.ScreenManagement.Animators;

    public class GuardianRotationManager : SpriteAnimator
    {
        private enum State
        {
            ManualControl,
            EaseToAngle,
            Rotate,
        }

        private GamedevUtility.Rad currentAngle;
        private GamedevUtility.Rad targetAngle;
        private GamedevUtility.Rad startAngle;
        private GamedevUtility.Rad moveSpeed;
        private GamedevUtility.Rad targetMoveSpeed;
        private GamedevUtility.Rad moveAccel;
        private State state;
        /// <summary>
        /// Tween progress from 0 to 1, advanced by easeSpeed each update.
        /// </summary>
        private float rotateToTargetRatio;
        private float easeSpeed;

        public GuardianRotationManager(
            Level level,
            TextureSprite self) : base(level, self)
        {
            this.currentAngle = this.targetAngle = new GamedevUtility.Rad(0f);
            this.state = State.ManualControl;
        }

        public GamedevUtility.Rad CurrentAngle
        {
            get
            {
                return this.currentAngle;
            }

            set
            {
                this.currentAngle = value;
            }
        }

        public void EaseToAngle(GamedevUtility.Rad newTargetAngle, float newEaseSpeed)
        {
            // Easing starts from the present angle, so a call made mid-rotation carries on without
            // a jump.
            this.startAngle = this.currentAngle;
            this.targetAngle = newTargetAngle;
            this.easeSpeed = newEaseSpeed;
            this.rotateToTargetRatio = 0f;
            this.state = State.EaseToAngle;
        }

        public void RotateWithSpeed(GamedevUtility.Rad speed, GamedevUtility.Rad accel)
        {
            // moveSpeed is not reset, so the spin ramps from whatever speed it already had toward
            // the new target.
            this.targetMoveSpeed = speed;
            this.moveAccel = accel;
            this.state = State.Rotate;
        }

        public override void Update(Sprite parent)
        {
            base.Update(parent);

            if (!this.active)
            {
                return;
            }

            switch (this.state)
            {
                default:
                    return;
                case State.ManualControl:
                    this.level.MainGameFrame.DrawAngle = (float)this.currentAngle;
                    return;
                case State.EaseToAngle:
                    // The ratio is used before it grows, so the first update gives startAngle. For
                    // example, easeSpeed 0.02 reaches the target after 50 more updates and then
                    // holds it, because the ratio is clamped at 1.
                    this.currentAngle = Tween.ByFunction(this.startAngle, this.targetAngle, this.rotateToTargetRatio, Tween.EaseOutSine);
                    this.rotateToTargetRatio += this.easeSpeed;
                    this.rotateToTargetRatio = GamedevUtility.Utility.Clamp(this.rotateToTargetRatio, 0f, 1f);
                    this.level.MainGameFrame.DrawAngle = (float)this.currentAngle;
                    return;
                case State.Rotate:
                    // Changes the speed by at most moveAccel per update toward targetMoveSpeed.
                    this.moveSpeed = this.moveSpeed.StepTowards(this.moveAccel, this.targetMoveSpeed);
                    this.currentAngle += this.moveSpeed;
                    this.level.MainGameFrame.DrawAngle = (float)this.currentAngle;
                    return;
            }
        }
    }
}
