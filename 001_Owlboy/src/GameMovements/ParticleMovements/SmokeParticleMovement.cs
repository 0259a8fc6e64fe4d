/*
 * Moves one smoke puff through four timed phases that divide its lifetime in frames. It grows
 * while rising, rises at full size, drifts along its angle, then drifts while fading out. Each
 * Update runs the current phase, writes the truncated float position to the parent and decrements
 * the timer. A phase ends when the timer reaches 0 at the start of a frame, and the last phase
 * sets IsFinished, which hides the parent. Reset restores the start state, so a single instance
 * can be reused for many puffs.
 */
using System;

using Microsoft.Xna.Framework;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;

namespace Owlboy.GameMovements.ParticleMovements
{
    public class SmokeParticleMovement : SpriteAnimator
    {
        private float angle;
        private float x;
        private float y;
        private int zOrder;
        /// <summary>
        /// Pixels moved per frame in every phase.
        /// </summary>
        private float _speed = 0.2f;
        /// <summary>
        /// Total length in frames, split 20%, 20%, 40% and 20% across the phases. For 100 frames
        /// that is 20, 20, 40 and 20.
        /// </summary>
        private float _lifeTime = 0.4f;
        private float _timer;
        /// <summary>
        /// Used only to scale growth in phase 0. It equals GO_UP_PERCENT, which sets that phase's
        /// length, so the puff reaches full size just as the phase ends.
        /// </summary>
        private const float LEAVE_HOLE_PERCENT = 0.2f;
        private const float GO_UP_PERCENT = 0.2f;
        private const float ANGLE_OFF_PERCENT = 0.4f;
        private const float FADE_OUT_PERCENT = 0.2f;
        private int _step;
        private readonly float _initialWidth;
        private readonly float _initialHeight;
        /// <summary>
        /// Set at the end of phase 3. SmokeParticleController polls it to return the sprite to its
        /// pool.
        /// </summary>
        public bool IsFinished;

        public SmokeParticleMovement(Level level, float angle, float x, float y, float speed, float lifeTime, int zOrder, float initialWidth, float initialHeight) : base(level)
        {
            Reset(angle, x, y, speed, lifeTime, zOrder);
            _initialWidth = initialWidth;
            _initialHeight = initialHeight;
        }

        public void Reset(float angle, float x, float y, float speed, float lifeTime, int zOrder)
        {
            _speed = speed;
            _lifeTime = lifeTime;
            _step = 0;
            this.x = x;
            this.y = y;
            this.angle = angle;
            IsFinished = false;
            this.zOrder = zOrder;
            // Phase 0 starts with its full timer, so growth begins at 2/3 size.
            _timer = _lifeTime*GO_UP_PERCENT;
        }

        public override void Update(Sprite parent)
        {
            if (active)
            {
                if (!IsFinished)
                {
                    switch (_step)
                    {
                        case 0: // Grow, go up
                            float part = _lifeTime*LEAVE_HOLE_PERCENT;
                            // Runs from 0 to 1 as the timer counts down. With a lifetime of 100
                            // the phase length is 20, so a timer of 10 gives 0.5 and a width of
                            // 2/3 + 0.5 × 1/3 = 5/6 of the full width.
                            float percentage = 1 - (_timer)/(part);
                            parent.SetDestinationRectWidth(
                                (int) (_initialWidth*.6666667f + percentage*(_initialWidth*.33333334f)));
                            parent.SetDestinationRectHeight(
                                (int) (_initialHeight*.6666667f + percentage*(_initialHeight*.33333334f)));
                            // Restores full alpha and visibility, which the fade and finish of a
                            // previous use of the sprite may have removed.
                            parent.Alpha = 1;
                            parent.Visible = true;
                            y -= _speed;
                            if (_timer <= 0)
                            {
                                // The timer is checked before it is decremented, so phase 0 lasts
                                // one more frame than its length. For a lifetime of 100 it spans
                                // 21 frames.
                                _step = 1;
                                _timer = _lifeTime*GO_UP_PERCENT;
                            }
                            break;
                        case 1: // Just go up
                            parent.SetDestinationRectWidth((int) _initialWidth);
                            parent.SetDestinationRectHeight((int) _initialHeight);
                            y -= _speed;
                            if (_timer <= 0)
                            {
                                _step = 2;
                                _timer = _lifeTime*ANGLE_OFF_PERCENT;
                            }
                            break;
                        case 2: // Go off in the direction and go up
                            // Cosine moves X and sine is subtracted from Y, so positive angles
                            // drift upward on screen. An angle of a quarter turn rises straight up
                            // at the set speed.
                            x += (float) (Math.Cos(angle)*_speed);
                            y -= (float) (Math.Sin(angle)*_speed);

                            if (_timer <= 0)
                            {
                                _step = 3;
                                _timer = _lifeTime*FADE_OUT_PERCENT;
                            }
                            break;
                        case 3: // Go off at the direction, go up and fade out
                            x += (float) (Math.Cos(angle)*_speed);
                            y -= (float) (Math.Sin(angle)*_speed);
                            // Removes an equal amount of alpha each frame so it reaches 0 at the
                            // end of the phase. Over 20 frames that is 0.05 per frame, from 1 down
                            // to 0.
                            parent.Alpha -= 1/(_lifeTime*FADE_OUT_PERCENT);

                            if (_timer <= 0)
                                IsFinished = true;
                            break;
                    }
                    parent.X = (int) (x);
                    parent.Y = (int) (y);
                    _timer--;
                }
                else
                {
                    // The sprite stays hidden once finished, until its owner recycles it and Reset
                    // starts phase 0 again.
                    parent.Visible = false;
                }
            }
            base.Update(parent);
        }
    }
}
