/*
 * Frame-counting timers that run an action when the count hits zero. They advance in Update while
 * active, or one step per Tick call, which switches active on only for that step. An AutoTimer
 * reloads its original delay on every expiry and so repeats indefinitely. A RepeatTimer starts
 * idle at zero and reloads only while repeats remain, or forever when the count is negative.
 */
using Microsoft.Xna.Framework;
using GamedevUtility;
using static GamedevUtility.Parse;
using static GamedevUtility.Geometry;
using static GamedevUtility.Option;
using static GamedevUtility.Utility;
using Owlboy;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;
using Owlboy.GameMovements.BulletMovements;
using Owlboy.GameMovements.Movements;

namespace Owlboy.GameMovements.EnemyMovements
{
    public class AutoTimer : SpriteAnimator, ITickable, IResettable
    {
        protected int origDelay;
        protected int delay;
        private Action action;

        public AutoTimer(Level level, int delay, Action action) : base(level)
        {
            this.delay = delay;
            this.action = action;
            this.origDelay = delay;
        }

        public bool Done => delay == 0;

        public void Reset()
        {
            delay = origDelay;
        }

        public void ResetToDelay(int delay)
        {
            origDelay = delay;
            this.delay = delay;
        }

        /// <summary>
        /// Raises the current count up to the given value and makes it the new reload value.
        /// Example: delay 10 with argument 30 gives delay 30 and reload 30; delay 50 stays 50 but
        /// reloads to 30 afterwards.
        /// </summary>
        public void SetDelayAtLeast(int max)
        {
            if (delay < max)
            {
                delay = max;
            }
            origDelay = max;
        }

        /// <summary>
        /// Lowers the current count if it is larger, and always makes the argument the reload
        /// value.
        /// </summary>
        public void SetDelayAtMost(int min)
        {
            if (min < delay) delay = min;
            origDelay = min;
        }

        public void SetAction(Action newAction)
        {
            action = newAction;
        }

        public override void Update(Sprite parent)
        {
            base.Update(parent);

            if (!active) return;

            if (delay > 0)
            {
                delay -= 1;
                if (delay == 0)
                {
                    // The reload runs before the action, so an action that calls ResetToDelay or
                    // SetRepeatTimes has the last word on the next delay.
                    OnTimeZero();
                    action();
                }
            }
        }

        protected virtual void OnTimeZero()
        {
            delay = origDelay;
        }

        public void Tick()
        {
            active = true;
            Update(self);
            active = false;
        }
    }

    public class RepeatTimer : AutoTimer
    {
        private int repeat;

        public RepeatTimer(Level level, int delay, int repeatTimes, Action action) : base(level, delay, action)
        {
            repeat = repeatTimes;
            // Starting at zero means nothing counts down until SetRepeatTimes reloads the delay.
            this.delay = 0;
        }

        protected override void OnTimeZero()
        {
            // With repeat 2 the action fires three times: reloads at 2 and 1, then it stays at
            // zero.
            if (repeat > 0)
            {
                delay = origDelay;
                repeat -= 1;
            }
            else if (repeat < 0) delay = origDelay;
        }

        public void SetRepeatTimes(int repeatTimes)
        {
            repeat = repeatTimes;
            delay = origDelay;
        }
    }
}
