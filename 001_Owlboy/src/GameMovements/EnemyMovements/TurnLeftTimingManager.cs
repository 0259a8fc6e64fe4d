/*
 * Steers the chase guardian through a timed series of turns, fed an outside tick count through
 * UpdateAtTime. Stages fire once each, in enum order. At tick 20 the guardian turns toward π/4 and
 * speeds up, and at 60 it turns toward π/2 with a shake and a sound. At 100 it turns toward π with
 * a faster turn rate and a higher target speed. At 140 its speed is set to 16 with a very slow
 * turn.
 */
namespace Owlboy.GameMovements.EnemyMovements
{
    using Owlboy.ScreenManagement;
    using Owlboy.ScreenManagement.Animators;
    using Owlboy.Screens;

    public class TurnLeftTimingManager : SpriteAnimator
    {
        private enum Progress
        {
            None,
            TurnedRight,
            TurnedDown,
            TurnedLeft,
            Crashed,
        }

        private readonly GuardianInChaseScene guardian;

        private const int Second = 60;
        private const int TurnRight = 20;
        private const int TurnDown = 60;
        private const int TurnLeft = 100;
        private const int Crash = 140;

        private Progress progress;

        public TurnLeftTimingManager(
            Level level,
            TextureSprite self,
            GuardianInChaseScene guardian) : base(level, self)
        {
            this.guardian = guardian;
        }

        public void UpdateAtTime(uint time)
        {
            if (!this.active)
            {
                return;
            }

            // For the first 20 ticks, the bar request and centering repeat on every call.
            if (time < 20)
            {
                this.level.CutsceneManager.RequestCutsceneBars("guardian2chase");
                guardian.CenterGuardian = true;
            }

            if (this.IsCloseTo(time, TurnRight, Progress.TurnedRight))
            {
                this.guardian.Accel = 0.1f;
                this.guardian.TargetSpeed = 10f;
                this.guardian.TargetAngle = GamedevUtility.Rad.Pi / 4f;
                this.progress = Progress.TurnedRight;
            }
            else if (this.IsCloseTo(time, TurnDown, Progress.TurnedDown))
            {
                this.guardian.TargetAngle = GamedevUtility.Rad.Pi / 2f;
                this.progress = Progress.TurnedDown;
                this.guardian.CameraManager.Shake(20f);
                AudioManager.PlaySound("GuardianTurn", "sndExplosionSmall", -32f);
            }
            else if (this.IsCloseTo(time, TurnLeft, Progress.TurnedLeft))
            {
                this.guardian.Accel = 0.5f;
                this.guardian.TurnSpeed = new GamedevUtility.Rad(0.1f);
                this.guardian.TargetAngle = GamedevUtility.Rad.Pi;
                this.guardian.TargetSpeed = 22f;
                this.progress = Progress.TurnedLeft;
            }
            else if (this.IsCloseTo(time, Crash, Progress.Crashed))
            {
                // Sets Speed outright instead of a target, and slows further turning to 0.005 per
                // tick.
                this.guardian.Speed = 16f;
                this.guardian.TurnSpeed = new GamedevUtility.Rad(0.005f);

                // The key must match the earlier request; the bars are released 60 updates after
                // this stage.
                this.Delay(60, () =>
                {
                    this.level.CutsceneManager.CancelCutsceneBarRequest("guardian2chase");
                });
                this.progress = Progress.Crashed;
            }
        }

        /// <summary>
        /// Same rule as the crash sequence. It returns false once wanted is reached, and true when
        /// the tick is past target with an earlier stage recorded. Otherwise it is true only within
        /// one tick of target. Example: target 60 fires at ticks 59 to 61, or at 75 if only
        /// TurnedRight was recorded.
        /// </summary>
        private bool IsCloseTo(uint ticks, int target, Progress wanted)
        {
            if (this.progress == wanted)
            {
                return false;
            }

            if (ticks > target && this.progress < wanted)
            {
                return true;
            }

            return ticks >= target - 1 && ticks <= target + 1;
        }
    }
}
