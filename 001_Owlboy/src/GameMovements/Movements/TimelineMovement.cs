/*
 * Plays scripted, timed moves for several sprites at once. Each sprite owns an ordered list of
 * steps, and each step tweens the sprite's position and, optionally, its angle toward a target.
 * Callers queue steps with CreateStep, then call Start to stamp the timeline start. Update, or
 * Tick, which forces one Update even while inactive, then advances every unfinished sprite until
 * all report done. The private Movement class tracks one sprite's current step and start values.
 * MovementStep holds the data for one step.
 */
using GamedevUtility;
using Microsoft.Xna.Framework;
using Owlboy.ScreenManagement.Animators;
using System;
using System.Collections.Generic;
using System.Linq;
using Owlboy.Screens;

namespace Owlboy.GameMovements.Movements
{
    public class TimelineMovement : SpriteAnimator, ITickable
    {


        public TimelineMovement(Level level)
            : base(level)
        {
            movements = new Dictionary<Sprite, Movement>();
            completedMovements = new HashSet<Sprite>();
        }

        /// <summary>
        /// True only after Start, once every sprite has finished its last step. It stays true until
        /// Clear resets the timeline.
        /// </summary>
        public bool CompletedMovements
        {
            get
            {
                return started && completed;
            }
        }

        public void CreateStep(Sprite sprite, float endTime, Vector2 target, TweenFunction tween, float? targetAngle, float? startTime = null)
        {
            Movement movement;
            // Repeated calls for the same sprite add steps to its existing sequence in call order.
            movements.TryGetValue(sprite, out movement);
            if (movement == null)
            {
                movement = new Movement(sprite);
                movement.CreateStep(endTime, target, tween, targetAngle, startTime);
                movements.Add(sprite, movement);
            }
            else
            {
                movement.CreateStep(endTime, target, tween, targetAngle, startTime);
            }
        }

        public void Start()
        {
            // Every sprite's timing, including optional per-step start offsets, is measured from
            // this stamp.
            startTime = (float)_spriteHandler.CurrentElapsedTime;
            started = true;
            foreach (Movement m in movements.Values)
            {
                m.Start();
            }
        }

        float startTime;
        bool started;
        bool completed;
        public void Clear()
        {
            movements.Clear();
            completedMovements.Clear();
            startTime = 0;
            started = false;
            completed = false;
        }

        public void Tick()
        {
            // Temporarily marking the animator active lets a manual tick bypass the active guard
            // in Update, then restores the inactive state.
            active = true;
            Update(null);
            active = false;
        }

        Dictionary<Sprite, Movement> movements;
        /// <summary>
        /// Sprites whose sequence has finished are skipped on later frames. The set is emptied once
        /// the whole timeline completes.
        /// </summary>
        HashSet<Sprite> completedMovements;
        public override void Update(Sprite parent)
        {
            if (!active)
                return;
            if (started && !completed)
            {
                bool stopped = false;
                foreach (var kvp in movements)
                {
                    Sprite sprite = kvp.Key;
                    if (!completedMovements.Contains(sprite))
                    {
                        Movement movement = kvp.Value;
                        bool myDone = movement.CheckStep(startTime, (float)_spriteHandler.CurrentElapsedTime);
                        if (myDone)
                        {
                            completedMovements.Add(sprite);
                        }
                        else
                        {
                            // Any sprite still moving keeps the timeline incomplete for this
                            // frame.
                            stopped = true;
                        }
                    }
                }
                // Once completed is set, Update stops doing work until Clear is called.
                completed = !stopped;
                if (completed)
                    completedMovements.Clear();
            }
        }

        private class Movement
        {
            List<MovementStep> steps;
            Sprite sprite;
            /// <summary>
            /// Index of the step being played. It is -1 both before Start and after the last step
            /// has finished.
            /// </summary>
            int currentStep;
            /// <summary>
            /// Position and angle the current step tweens from. They are null until the first
            /// played frame, which fills them from the sprite, and then take each finished step's
            /// target.
            /// </summary>
            Vector2? startPos;
            float? startAngle;
            /// <summary>
            /// Time the current step began, in scaled units. -1 means it has not been set yet.
            /// </summary>
            float currentStartTime;
            public Movement(Sprite sprite)
            {
                this.sprite = sprite;
                steps = new List<MovementStep>();
                currentStep = -1;
                currentStartTime = -1;
            }
            public void CreateStep(float endTime, Vector2 target, TweenFunction tween, float? targetAngle, float? startTime = null)
            {
                MovementStep step = new MovementStep(endTime, target, tween, targetAngle, startTime);
                steps.Add(step);
            }
            public void Start()
            {
                currentStep = 0;
            }
            public bool CheckStep(float startTime, float currentTime)
            {
                // Both clock values are divided by FPS.Milliseconds / 17. At 17 the times are
                // unchanged; at 34 they are halved, so the same step lasts longer in clock time.
                float timeScale = GameInfo.FPS.Milliseconds / 17f;
                currentTime /= timeScale;
                if (currentStartTime == -1)
                {
                    // The first call anchors the first step to the timeline's start time.
                    currentStartTime = startTime / timeScale;
                }
                if (currentStep != -1)
                {
                    MovementStep current = steps[currentStep];
                    // A step with its own start time waits until that offset past the timeline
                    // start, and its progress is measured from that offset instead of from when
                    // the previous step ended.
                    if (current.startTime.HasValue && currentTime < current.startTime + startTime / timeScale)
                    {
                        return false;
                    }
                    float? step =
                        current.startTime.HasValue ?
                        (currentTime - current.startTime - startTime / timeScale) :
                        (currentTime - currentStartTime);

                    // endTime is a duration measured from the step's own start, not an absolute
                    // time.
                    if (step >= current.endTime)
                    {
                        if (currentStep < steps.Count - 1)
                        {
                            currentStep++;
                            startPos = current.target;
                            // When the finished step had no target angle, startAngle becomes null
                            // and the next step does not rotate the sprite.
                            startAngle = current.targetAngle.HasValue ? MathHelper.WrapAngle(current.targetAngle.Value) : null;
                            current = steps[currentStep];

                            // startAngle was just set from the finished step's target angle, and
                            // the wrap test turns the next step's angle the short way from it.
                            if (startAngle.HasValue && current.targetAngle.HasValue)
                            {
                                if (current.targetAngle > startAngle)
                                {
                                    // Example: with startAngle 3.0 and a target of 3.0 that is
                                    // below it... the target is above it, so 2π is subtracted to
                                    // test the equivalent angle going the other way round.
                                    float? cl = current.targetAngle - MathHelper.TwoPi;
                                    float dist1 = Geometry.Distance(current.targetAngle.Value, startAngle.Value);
                                    float dist2 = Geometry.Distance(cl.Value, startAngle.Value);

                                    if (dist2 < dist1)
                                    {
                                        current.targetAngle = cl;
                                    }
                                }
                                else
                                {
                                    // Example: a target of -3.0 from a startAngle of 3.0 gives the
                                    // candidate 3.28. That is 0.28 away instead of 6.0, so the
                                    // sprite turns the short way.
                                    float? cl = current.targetAngle + MathHelper.TwoPi;
                                    float dist1 = Geometry.Distance(current.targetAngle.Value, startAngle.Value);
                                    float dist2 = Geometry.Distance(cl.Value, startAngle.Value);

                                    if (dist2 < dist1)
                                    {
                                        current.targetAngle = cl;
                                    }
                                }
                            }


                            // The next step is timed from this frame, so steps without a start
                            // offset play back to back.
                            currentStartTime = currentTime;
                        }
                        else
                        {
                            // Returning true on the finishing frame tells Update this sprite is
                            // done. It is not checked again until the timeline is cleared.
                            currentStep = -1;
                            return true;
                        }
                    }

                    // Fraction of the step that has elapsed. For example, 30 units into a 60-unit
                    // step gives 0.5, and the tween places the sprite halfway by its curve.
                    float scale = (currentTime - currentStartTime) / current.endTime;

                    if (startPos == null)
                    {
                        startPos = sprite.Pos;
                        startAngle = sprite.angle;
                    }

                    Vector2 result = Tween.ByFunction(startPos.Value, current.target, scale, current.tween);
                    sprite.SetPosition(result);

                    if (startAngle.HasValue && current.targetAngle.HasValue)
                    {
                        float r = Tween.ByFunction(startAngle.Value, current.targetAngle.Value, scale, current.tween);
                        sprite.angle = r;
                    }

                }
                return false;
            }
        }
        private class MovementStep
        {
            public MovementStep(float endTime, Vector2 target, TweenFunction tween, float? targetAngle, float? startTime)
            {
                this.endTime = endTime;
                this.target = target;
                this.targetAngle = targetAngle;
                this.tween = tween;
                this.startTime = startTime;
                if (this.targetAngle.HasValue)
                {
                    // Wrapping into -π..π gives the short-path test in CheckStep comparable
                    // angles.
                    this.targetAngle = MathHelper.WrapAngle(this.targetAngle.Value);
                }
            }
            public float endTime;
            public Vector2 target;
            public float? targetAngle;
            public TweenFunction tween;
            public float? startTime;
        }
    }
}
