/*
 * Two alternative ways of steering a carried boss sprite with directional input, both built on
 * RoamMovement. The first keeps a free X and Y offset that accelerates with the input and is
 * clamped to a limit, and that limit can be pinched down over time. The second moves between three
 * vertical lanes and eases toward the chosen one. Both add their offset to the sprite's position
 * at the end of each Update and expose ResetOffsets to subtract it again.
 */
using System;
using GamedevUtility;
using Microsoft.Xna.Framework;

namespace Owlboy.GameMovements.Movements
{
    public class OtusCarryBossMovement : RoamMovement
    {
        /// <summary>
        /// Offset built up from input, in pixels. It is added to the sprite every Update and
        /// removed again by ResetOffsets.
        /// </summary>
        private Vector2 offset;
        private const float BaseAcceleration = 3.5f;
        private const int Limit = 100;
        /// <summary>
        /// Current clamp on both offset axes. It equals Limit except while a pinch is easing it
        /// toward 0, or after PinchForever has kept it there.
        /// </summary>
        float currentLimit;
        int pinchTimer;
        /// <summary>
        /// Null means the pinch lasts PinchTime ticks; otherwise it holds the custom duration given
        /// to PinchFor.
        /// </summary>
        int? pinchFor;
        const int PinchTime = 60;
        bool neverReset;

        public int OrigX
        {
            get;
            set;
        }

        public OtusCarryBossMovement(Level level, TextureSprite self, int initialSpeed, int initialAngle) : base(level, self, initialSpeed, initialAngle)
        {
            this.currentLimit = Limit;
            this.OrigX = self.X;
        }

        public void ResetOffsets()
        {
            // Subtracts the same truncated offset that Update adds, so calling this between
            // updates stops the sprite from shifting by the offset again on every tick.
            this.self.X -= (int)offset.X;
            this.self.Y -= (int)offset.Y;
        }

        public void PinchLimit()
        {
            // A pinch that is already running is not restarted or extended.
            if (this.pinchTimer == 0)
            {
                this.pinchFor = null;
                this.pinchTimer = PinchTime;
            }
        }

        public void PinchFor(int time)
        {
            if (this.pinchTimer == 0)
            {
                this.pinchFor = time;
                this.pinchTimer = time;
            }
        }

        public void PinchForever()
        {
            // Starts a standard pinch only on the first call. neverReset then keeps the limit at
            // its pinched value instead of restoring 100.
            if (!this.neverReset)
            {
                this.PinchLimit();
            }
            this.neverReset = true;
        }

        public override void Update(Sprite parent)
        {
            if (!this.active)
            {
                return;
            }
            
            this.UpdateLimit();

            var input = Input.State;
            // Moving away from the centre slows as the offset nears 100: with Y at 50 and
            // currentLimit at 100, the step is 3.5 times 0.5, which is 1.75. Moving back toward
            // the centre always uses the full 3.5.
            var diag = BaseAcceleration * ((Limit - this.offset.Y.Abs()) / currentLimit);
            if (input.Down)
            {
                var accel = this.offset.Y < 0
                    ? BaseAcceleration
                    : diag;
                this.offset.Y = Math.Min(this.offset.Y + accel, this.currentLimit);
            }
            if (input.Up)
            {
                var accel = this.offset.Y > 0
                    ? BaseAcceleration
                    : diag;
                this.offset.Y = Math.Max(this.offset.Y - accel, -this.currentLimit);
            }

            // Horizontal movement has no falloff and steps by 3.5 per tick up to the limit.
            if (input.Right)
            {
                var accel = BaseAcceleration;
                this.offset.X = Math.Min(this.offset.X + accel, this.currentLimit);
            }
            if (input.Left)
            {
                var accel = BaseAcceleration;
                this.offset.X = Math.Max(this.offset.X - accel, -this.currentLimit);
            }

            // Both axes are clamped again every tick, which pulls the offset in as currentLimit
            // shrinks during a pinch, even with no input held.
            if (this.offset.X > 0)
            {
                this.offset.X = Math.Min(this.offset.X, this.currentLimit);
            }
            if (this.offset.X < 0)
            {
                this.offset.X = -Math.Min(this.offset.X.Abs(), this.currentLimit.Abs());
            }

            if (this.offset.Y > 0)
            {
                this.offset.Y = Math.Min(this.offset.Y, this.currentLimit);
            }
            if (this.offset.Y < 0)
            {
                this.offset.Y = -Math.Min(this.offset.Y.Abs(), this.currentLimit.Abs());
            }
            
            this.self.X += (int)offset.X;
            this.self.Y += (int)offset.Y;
        }

        private void UpdateLimit()
        {
            if (!pinchFor.HasValue)
            {
                if (this.pinchTimer > 0)
                {
                    // The limit eases from 100 toward 0 over the pinch. The time fraction is
                    // computed before the countdown, so the last pinched tick uses 59/60 and the
                    // limit ends near 0 but above it when neverReset keeps that value.
                    var time = (float)(PinchTime - this.pinchTimer) / PinchTime;
                    this.currentLimit = Tween.ByFunction(Limit, 0, time, Tween.EaseOutSine);
                    this.pinchTimer--;
                    if (this.pinchTimer == 0 && !this.neverReset)
                    {
                        this.currentLimit = Limit;
                    }
                }
            }
            else if (this.pinchTimer > 0)
            {
                // Same easing as the standard pinch, stretched over the custom duration.
                var time = (float)(this.pinchFor.Value - this.pinchTimer) / this.pinchFor.Value;
                this.currentLimit = Tween.ByFunction(Limit, 0, time, Tween.EaseOutSine);
                this.pinchTimer--;
                if (this.pinchTimer == 0 && !this.neverReset)
                {
                    this.currentLimit = Limit;
                }
            }
        }

    }


    public class OtusCarryBossMovementPathBased : RoamMovement
    {
        /// <summary>
        /// Lane index from -1 to 1; the target offset is 100 pixels per lane.
        /// </summary>
        private int pathLevel;

        public OtusCarryBossMovementPathBased(Level level, TextureSprite self, int initialSpeed, int initialAngle)
            :base(level, self, initialSpeed, initialAngle)
        {
            OrigX = self.X;
        }
        
        public int OrigX
        {
            get;
            set;
        }

        public override void Update(Sprite parent)
        {
            if(!this.active)
            {
                return;
            }
            this.HandleInput();
            this.MoveTowardsPath();
            this.timer--;
        }

        private void MoveTowardsPath()
        {
            // Example: in lane 1 with an offset of 0, the step is 100/15, clamped to 4; at an
            // offset of 90 it is 10/15, about 0.67. The approach is steady at first and slows near
            // the lane.
            var offsetTargetPos = this.pathLevel * 100;
            var diff = offsetTargetPos - this.offset;
            var val = diff / 15;
            val = Utility.Clamp(val, -4, 4);
            this.offset += val;
            // The floor of the offset is added to Y each tick, and ResetOffsets removes the same
            // floored value.
            this.self.Y += Utility.Floor(this.offset);
        }

        public void ResetOffsets()
        {
            this.self.Y -= Utility.Floor(this.offset);
        }

        private void TweenToTarget()
        {
            if(this.currentPath != this.pathLevel)
            {
                this.ratio += 0.05f;
                if(this.currentPath < this.pathLevel)
                {
                    var next = currentPath + 1;
                    this.offset = Tween.ByFunction(currentPath * 50, next * 50, ratio, new LinearBounce(0.8f, 0.8f));
                    if (this.ratio >= 1)
                    {
                        ratio = 0;
                        currentPath++;
                    }
                }
                else
                {
                    var next = this.currentPath - 1;
                    this.offset = Tween.ByFunction(currentPath * 50, next * 50, ratio, new LinearBounce(0.8f, 0.8f));
                    if (this.ratio >= 1)
                    {
                        ratio = 0;
                        currentPath--;
                    }
                }
            }

            this.self.Y += Utility.Floor(offset);
        }
        
        float ratio;
        /// <summary>
        /// Repeat delay in ticks for held input. It counts down every Update and keeps going below
        /// zero.
        /// </summary>
        short timer;
        int currentPath;
        float offset;
        private void HandleInput()
        {
            var input = Input.State;

            // Down calls MoveUp, which raises the lane index, and Up calls MoveDown, which lowers
            // it. A fresh press always moves. A held key moves again only when timer is exactly 0,
            // which gives one step every 40 ticks while held.
            if (input.DownPressed)
            {
                MoveUp();
            }
            else if (input.Down && this.timer == 0)
            {
                MoveUp();
            }

            if (input.UpPressed)
            {
                MoveDown();
            }
            else if (input.Up && this.timer == 0)
            {
                MoveDown();
            }
        }

        void MoveDown()
        {
            this.pathLevel--;
            // At the end lanes the index is clamped back and timer is left unchanged, so no repeat
            // delay starts.
            if(this.pathLevel < -1)
            {
                this.pathLevel = -1;
                return;
            }
            this.timer = 40;
        }

        void MoveUp()
        {
            this.pathLevel++;
            if (this.pathLevel > 1)
            {
                this.pathLevel = 1;
                return;
            }
            this.timer = 40;
        }
    }
}
