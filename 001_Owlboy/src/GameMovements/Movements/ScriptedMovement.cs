/*
 * Moves a sprite by following a short text script of key:value commands, one command at a time, as
 * a sprite animator updated each frame. The constructor parses the script into key/value pairs.
 * Update interprets the current command. Commands that move or wait set blocked and some target
 * fields, and later Updates step the sprite until MoveCompleted sees every target back at its
 * unset mark. Instant commands chain through NextMove, which interprets the following command in
 * the same call. MoveAlongScript and CalculateTotalDistance replay commands outside the frame loop
 * to jump along or measure the path; both reuse InterpretInput and so read and change the same
 * state.
 */
namespace Owlboy.GameMovements.Movements
{
  using System;
  using System.Collections.Generic;
  using Owlboy.ScreenManagement.Animators;
  using Microsoft.Xna.Framework.Graphics;
  using Microsoft.Xna.Framework;
  using GamedevUtility;
  using System.Linq;
  using System.Globalization;
  using Owlboy.ScreenManagement.SpriteClasses;

    /// <summary>
    /// Each script entry becomes a pair such as ("x", "120"). Int32.MinValue marks an int target,
    /// or the float endAngle, as unset, and the checks treat any value far below zero as that mark.
    /// </summary>
    public class ScriptedMovement: SpriteAnimator
    {
        /// <summary>
        /// Half-width of the window around endAngle in which CheckCircleMovement counts an arc as
        /// finished.
        /// </summary>
        private const float Epsilon = 0.01f;

        /// <summary>
        /// Optional, and every use is null-checked. It is restored when a wait ticks and when the
        /// script ends, and asked for walking while CheckXMovement moves.
        /// </summary>
        private readonly IAnimationController animations;

        /// <summary>
        /// When null there are no collision checks and movement goes straight to its target. The
        /// jump command writes to it without a null check.
        /// </summary>
        private readonly Gravity gravity;

        /// <summary>
        ///     Value with this key = value that instructs itself as new command.
        /// </summary>
        private List<KeyValuePair<string, string>> moves;

        /// <summary>
        /// Absolute x the sprite travels to; Int32.MinValue means none. The x and moveXY commands
        /// set it, and the movement code puts it back to Int32.MinValue on arrival.
        /// </summary>
        public int targetX;

        /// <summary>
        /// Absolute y target, set by y and moveXY and cleared to Int32.MinValue on arrival, like
        /// targetX.
        /// </summary>
        public int targetY;

        /// <summary>
        /// Step size handed to Utility.StepTowards by CheckSpeedChange. A value of 0 selects the
        /// easing branch, which uses a fifteenth of the remaining gap instead.
        /// </summary>
        public float accel;

        /// <summary>
        /// Zero while no circle command runs; MoveCompleted needs it at zero.
        /// </summary>
        public float Radius
        {
            get
            {
                return radius;
            }
        }

        public float OriginX
        {
            get
            {
                return originX;
            }
        }

        public float OriginY
        {
            get
            {
                return originY;
            }
        }

        /// <summary>
        /// Added to the circle angle on each frame by CheckCircleMovement; moveCircle and
        /// moveCircleInfinite overwrite it.
        /// </summary>
        public float RotationSpeed
        {
            get
            {
                return rotationSpeed;
            }

            set
            {
                rotationSpeed = value;
            }
        }

        /// <summary>
        /// Uses MovementCreator.buildingSprites as the handler and passes no gravity and no
        /// animation controller, so movement skips collision checks.
        /// </summary>
        public ScriptedMovement(Level level, TextureSprite self, String[] scriptArgs)
            : this(MovementCreator.buildingSprites, self, null, scriptArgs, null)
            { }

        /// <summary>
        /// Same handler as above, with gravity and animations supplied by the caller.
        /// </summary>
        public ScriptedMovement(Level level, TextureSprite self, Gravity gravity, String[] scriptArgs, IAnimationController animations)
            : this(MovementCreator.buildingSprites, self, gravity, scriptArgs, animations)
        {
        }

        /// <summary>
        /// When true, each horizontal step in CheckXMovement sets the sprite's flip to left or
        /// right.
        /// </summary>
        public bool Directional = true;
        /// <summary>
        /// Parses the script and puts every target, timer and speed at its idle value. RepeatTimes
        /// -1 makes the script loop with no end, because it is only decremented while it is not
        /// zero and so never reaches zero from below.
        /// </summary>
        public ScriptedMovement(SpriteHandler spriteHandler, TextureSprite self, Gravity gravity, String[] scriptArgs, IAnimationController animations)
            : base(spriteHandler, self)
        {
            // AreArgsValid reads scriptArgs[0], so the array needs at least one entry. On a
            // rejected script the constructor stops here, moves stays null, and Update then does
            // nothing.
            if (!AreArgsValid(scriptArgs))
            {
                return;
            }

            if (scriptArgs.Length != 0)
            {
                ParseArgs(scriptArgs);
            }
            // MoveSpeed 1 moves one pixel per frame along an axis. TargetSpeed at Single.MinValue
            // means no speed change is in progress.
            currentMove = 0;
            RepeatTimes = -1;
            timesToRepeat = -1;
            blocked = false;
            waitTimer = 0;
            MoveSpeed = 1;
            targetX = Int32.MinValue;
            targetY = Int32.MinValue;
            radius = 0;
            endAngle = Int32.MinValue;
            TargetSpeed = Single.MinValue;

            this.animations = animations;
            this.gravity = gravity;
            // spriteFlipped still holds its default false at this point, so left gets None and
            // right gets FlipHorizontally. The overload below sets them again from its own
            // argument.
            if (spriteFlipped)
            {
                this.left = SpriteEffects.FlipHorizontally;
                this.right = SpriteEffects.None;
            }
            else
            {
                this.left = SpriteEffects.None;
                this.right = SpriteEffects.FlipHorizontally;
            }
        }
        /// <summary>
        /// Runs the constructor above first. It then overrides the left/right choice with
        /// spriteFlipped and sets whether the animator removes itself from the sprite when the
        /// script ends.
        /// </summary>
        public ScriptedMovement(SpriteHandler spriteHandler, TextureSprite self, Gravity gravity, String[] scriptArgs, IAnimationController animations, bool spriteFlipped, bool removeOnEnd = false)
            : this(spriteHandler, self, gravity, scriptArgs, animations)
        {
            if (spriteFlipped)
            {
                this.left = SpriteEffects.FlipHorizontally;
                this.right = SpriteEffects.None;
            }
            else
            {
                this.left = SpriteEffects.None;
                this.right = SpriteEffects.FlipHorizontally;
            }
            RemoveOnEnd = removeOnEnd;
        }

        /// <summary>
        /// True when a leftward step flips the sprite horizontally. Setting it swaps which of left
        /// and right carries the flip.
        /// </summary>
        public bool Flipped {
          get { return left == SpriteEffects.FlipHorizontally; }
          set {
            if (value) {
              this.left = SpriteEffects.FlipHorizontally;
              this.right = SpriteEffects.None;
            }
            else {
              this.left = SpriteEffects.None;
              this.right = SpriteEffects.FlipHorizontally;
            }
          }
        }

        /// <summary>
        /// When true, finishing the last repeat removes this animator from self.SpriteAnimators and
        /// sets moves to null. When false, Reset returns the script to its first command with
        /// started cleared.
        /// </summary>
        public bool RemoveOnEnd { get; set; }

        /// <summary>
        /// Pixels per frame for x, y and moveXY, and the per-frame budget along bezier points. The
        /// speed command sets it, and CheckSpeedChange eases it.
        /// </summary>
        public float MoveSpeed { get; set; }

        /// <summary>
        /// Speed that MoveSpeed is eased toward; Single.MinValue means no easing is running.
        /// </summary>
        public float TargetSpeed { get; set; }

        /// <summary>
        /// Index of the next command to interpret. While a blocking command runs, it already points
        /// one past that command.
        /// </summary>
        public int CurrentMove
        {
            get
            {
                return currentMove;
            }
        }

        /// <summary>
        /// Number of extra passes after the current one. For example, 2 gives three passes: at each
        /// end 2 becomes 1, then 0, and the end after that stops. Negative values keep looping.
        /// </summary>
        public int RepeatTimes
        {
            get
            {
                return timesToRepeat;
            }

            set
            {
                timesToRepeat = value;
            }
        }

        /// <summary>
        /// Rejects a script whose first entry is null, empty or the literal text false.
        /// </summary>
        public static bool AreArgsValid(string[] args)
        {
            return (!string.IsNullOrEmpty(args[0]) && args[0] != "false");
        }

        /// <summary>
        /// A frame runs in one of two modes. When not blocked, it handles the end of the script and
        /// interprets the next command. When blocked, it steps whichever movement or wait is
        /// pending and unblocks once MoveCompleted reports nothing left.
        /// </summary>
        public override void Update(Sprite parent)
        {
            // Does nothing while inactive, or after removal has set moves to null.
            if (active && moves != null)
            {
                started = true;
                if (!blocked)
                {
                    // moves may be destroyed in NextMove, before another command is interpreted
                    if (moves != null && currentMove >= moves.Count)
                    {
                        // Past the last command with nothing pending, RepeatTimes decides: a
                        // non-zero value restarts from command 0 and counts down, and zero ends
                        // the script.
                        if (MoveCompleted())
                        {
                            //if user requested continuity of script
                            if (RepeatTimes != 0)
                            {
                                currentMove = 0;
                                RepeatTimes--;
                            }
                            else
                            {
                                if (animations != null)
                                {
                                    animations.RestoreAnimation();
                                }
                                if (RemoveOnEnd)
                                {
                                    // Setting moves to null here makes the check below skip
                                    // interpreting on this frame.
                                    self.SpriteAnimators.Remove(this);
                                    moves=null;
                                }
                                else
                                {
                                    // Reset returns to command 0 and clears started, so the next
                                    // active Update begins the script again.
                                    Reset();
                                    return;
                                }
                            }
                        }
                    }

                    if (moves != null)
                    {
                        // currentMove is incremented after interpreting, so for commands that call
                        // NextMove, which chains straight on to the following command, this adds
                        // one more step on top of the increment NextMove already made.
                        // It is skipped when NextMove reset the script, which clears started.
                        InterpretInput(moves[currentMove]);
                        if (started) currentMove++;
                    }
                }
                else
                {
                    // check for moving to targets and pauses
                    CheckSpeedChange();
                    // CheckAngleMovement returns false while a moveXY is still travelling. That
                    // skips the axis, circle and bezier checks on that frame, which would
                    // otherwise also step toward the same targets.
                    if (CheckAngleMovement()) {
                      CheckXMovement ();
                      CheckYMovement ();
                      CheckCircleMovement ();
                      CheckBezierMovement ();
                    }
                    // waitTimer counts blocked Updates, so wait:30 keeps the script blocked for 30
                    // of them, since MoveCompleted needs it back at zero.
                    if (waitTimer > 0)
                    {
                        waitTimer--;
                        if (animations != null)
                        {
                            animations.RestoreAnimation();
                        }
                    }

                    // Unblocking only here means the next command is read on the following frame,
                    // not on this one.
                    if (MoveCompleted())
                    {
                        blocked = false;
                    }
                }
            }
        }

        /// <summary>
        /// Eases MoveSpeed toward TargetSpeed. It is only called from the blocked branch of Update,
        /// so the speed only changes while a command is running. TargetSpeed goes back to
        /// Single.MinValue once the two are close, which ends the change.
        /// </summary>
        private void CheckSpeedChange() {
          if (TargetSpeed == Single.MinValue)
              return;
          if (accel != 0) {
            MoveSpeed = Utility.StepTowards(MoveSpeed, accel, TargetSpeed);
            if (Utility.IsCloseTo(MoveSpeed, TargetSpeed)) {
                TargetSpeed = Single.MinValue;
                return;
            }
          }
          else {
            float distTarget = Utility.Abs(TargetSpeed - MoveSpeed);
            // Without accel, the step is a fifteenth of the gap, so it shrinks as the speed nears
            // the target. For MoveSpeed 1 toward 4 the step is 0.2, and at a gap of 2.8 it is
            // about 0.19.
            float stepSize = distTarget / 15f;
            MoveSpeed = Utility.StepTowards(MoveSpeed, stepSize, TargetSpeed);
            if (Utility.IsCloseTo(MoveSpeed, TargetSpeed)) {
              TargetSpeed = Single.MinValue;
              return;
            }
          }
        }

        /// <summary>
        /// Runs one Update whatever the active flag holds, and leaves active false afterwards, even
        /// if it was true before the call.
        /// </summary>
        public void Tick() {
          active = true;
          Update(self);
          active = false;
        }

        /// <summary>
        ///     returns true when at end of script, false if dialog, freezing on target, etc.
        /// </summary>
        public bool ScriptFinished
        {
            get
            {
                // started is required so that an animator which has not run yet, sitting at
                // command 0 with nothing pending, does not count as finished.
                if (MoveCompleted() && (currentMove == 0 || moves == null || currentMove >= moves.Count) && started)
                    return true;
                return false;
            }
        }

        /// <summary>
        /// Clears the x/y targets, the wait and started, and returns to command 0. Radius,
        /// endAngle, bezier points, speed and RepeatTimes keep their values.
        /// </summary>
        public void Reset()
        {
            this.currentMove = 0;
            targetX = Int32.MinValue;
            targetY = Int32.MinValue;
            this.blocked = false;
            this.waitTimer = 0;
            this.started = false;
        }

        /// <summary>
        /// Advances the sprite by a path length of distance without running frames. Commands are
        /// read in order from currentMove, and the budget is spent on each x, y, moveXY, moveCircle
        /// and moveCircleInfinite. The end point is written to self once the budget runs out. Other
        /// commands use no budget, but they still run through InterpretInput with all its effects.
        /// </summary>
        public void MoveAlongScript(TextureSprite self, int distance)
        {
            int clonedX = self.X;
            int clonedY = self.Y;
            int fakeStep = 0;
            int distanceToMove = distance;
            bool done = false;

            while (fakeStep < distance)
            {
                if (done) break;
                // InterpretInput can move currentMove through NextMove chaining. The index is
                // therefore restored and then advanced by exactly one, wrapping to 0 at the end of
                // the list.
                int cachedCounter = this.currentMove;
                KeyValuePair<string, string> move = this.moves[this.currentMove];
                this.InterpretInput(move);
                this.currentMove = cachedCounter + 1;
                if (this.currentMove >= this.moves.Count) this.currentMove = 0;

                switch (move.Key)
                {
                    case "x":
                        int calculatedMovementX = this.targetX - clonedX;
                        // When the budget is too short, the sprite moves distanceToMove toward the
                        // target and the loop stops. Starting at x 0 with target 100, a distance
                        // of 30 ends at 30, while a distance of 150 reaches 100 and leaves 50 for
                        // the next command.
                        if (Utility.Abs(calculatedMovementX) > distanceToMove)
                        {
                            if (this.targetX < clonedX) clonedX -= distanceToMove;
                            else clonedX += distanceToMove;
                            fakeStep = distance;
                            done = true;
                        }
                        else
                        {
                            // The target is reached here, so it is cleared just as frame movement
                            // would clear it.
                            this.targetX = Int32.MinValue;
                            clonedX += calculatedMovementX;
                            fakeStep += Utility.Abs(calculatedMovementX);
                            distanceToMove -= Utility.Abs(calculatedMovementX);
                        }
                        break;
                    case "y":
                        int calculatedMovementY = this.targetY - clonedY;
                        if (Utility.Abs(calculatedMovementY) > distanceToMove)
                        {
                            if (this.targetY < clonedY) clonedY -= distanceToMove;
                            else clonedY += distanceToMove;
                            fakeStep = distance;
                            done = true;
                        }
                        else
                        {
                            this.targetY = Int32.MinValue;
                            clonedY += calculatedMovementY;
                            fakeStep += Utility.Abs(calculatedMovementY);
                            distanceToMove -= Utility.Abs(calculatedMovementY);
                        }
                        break;
                    case "moveXY":
                        int deltaX = this.targetX - clonedX;
                        int deltaY = this.targetY - clonedY;

                        Vector2 rawDisplacement = new Vector2(deltaX, deltaY);

                        float dist = rawDisplacement.Length();

                        // For example, a delta of (30, 40) is 50 long; with 25 of budget left, the
                        // sprite goes that far along the line and the loop ends.
                        if (dist > distanceToMove) // normalization
                        {
                            float angle = Geometry.GetAngle(rawDisplacement);
                            Vector2 normalizedDelta = Geometry.ToVector(distanceToMove, angle);
                            clonedX += Utility.Floor(normalizedDelta.X);
                            clonedY += Utility.Floor(normalizedDelta.Y);
                            done = true;
                            break;
                        }
                        else // integration
                        {
                            this.targetX = Int32.MinValue;
                            this.targetY = Int32.MinValue;
                            clonedX += Utility.Floor(rawDisplacement.X);
                            clonedY += Utility.Floor(rawDisplacement.Y);
                            // Lengths are floored, so a segment 50.9 long uses 50 of the budget.
                            fakeStep += Utility.Floor(dist);
                            distanceToMove -= Utility.Floor(dist);
                        }
                        break;
                    case "moveCircle":
                        // Circumference of the circle; a radius of 10 gives about 62.83.
                        double circleDistance = this.radius * 2 * Math.PI;
                        // This is the arc being swept divided by the full turn, the arc's share of
                        // the circle. A quarter arc gives 0.25, so distanceNeeded is one quarter
                        // of the circumference.
                        float multiplierNeeded = (this.endAngle - this.circleMovementAngle) / (2 * MathHelper.Pi);
                        int distanceNeeded = (int)(circleDistance * multiplierNeeded);

                        // When the budget ends inside the arc, the arc is cut at the share of a
                        // full turn that the budget covers. With radius 10 and 31 left, 31 / 62.83
                        // is about 0.49 of a turn, so endAngle becomes the start angle plus about
                        // 3.1 radians and the sprite is placed there.
                        if (distanceNeeded > distanceToMove)
                        {
                            double roundPercentage = (distanceToMove / circleDistance);
                            this.endAngle = (float)((2 * MathHelper.Pi) * roundPercentage + this.circleMovementAngle);
                            Vector2 center = new Vector2(this.originX, this.originY);
                            Vector2 aroundCenter = Geometry.ToVector(this.radius, this.endAngle);
                            Vector2 newPos = center + aroundCenter;
                            clonedX = Utility.Floor(newPos.X);
                            clonedY = Utility.Floor(newPos.Y);
                            done = true;
                        }
                        else
                        {
                            // integration over a full circle
                            this.endAngle = Int32.MinValue;
                            // The arc fits, so its length distanceNeeded is taken from the budget
                            // and the loop moves on.
                            Vector2 center = new Vector2(this.originX, this.originY);
                            Vector2 aroundCenter = Geometry.ToVector(this.radius, this.endAngle);
                            Vector2 newPos = center + aroundCenter;
                            clonedX = Utility.Floor(newPos.X);
                            clonedY = Utility.Floor(newPos.Y);
                            fakeStep += distanceNeeded;
                            distanceToMove -= distanceNeeded;
                        }
                        break;
                    case "moveCircleInfinite":
                        double circleDistanceInfinite = this.radius * 2 * Math.PI;
                        // An endless circle uses one full circumference of budget for each pass
                        // through this command.
                        int multiplierNeededInfinite = 1;
                        int distanceNeededInfinite = (int)(circleDistanceInfinite * multiplierNeededInfinite);

                        if (distanceNeededInfinite > distanceToMove)
                        {
                            double roundPercentageInfinite = (distanceToMove /
                                                              circleDistanceInfinite);
                            this.endAngle = (float)((2 * MathHelper.Pi) * roundPercentageInfinite + this.circleMovementAngle);
                            Vector2 center = new Vector2(this.originX, this.originY);
                            Vector2 aroundCenter = Geometry.ToVector(this.radius, this.endAngle);
                            Vector2 newPos = center + aroundCenter;
                            clonedX = Utility.Floor(newPos.X);
                            clonedY = Utility.Floor(newPos.Y);
                            // The angle is kept where the budget ran out, so a later pass
                            // continues from there, and endAngle goes back to the unset mark.
                            this.circleMovementAngle = this.endAngle;
                            this.endAngle = Int32.MinValue;
                            done = true;
                        }
                        else
                        {
                            // integration over a full circle
                            this.endAngle = Int32.MinValue;
                            Vector2 center = new Vector2(this.originX, this.originY);
                            Vector2 aroundCenter = Geometry.ToVector(this.radius, this.endAngle);
                            Vector2 newPos = center + aroundCenter;
                            clonedX = Utility.Floor(newPos.X);
                            clonedY = Utility.Floor(newPos.Y);
                            // A whole turn fits in the budget, so one circumference is spent and
                            // the loop continues with the next command.
                            fakeStep += distanceNeededInfinite;
                            distanceToMove -= distanceNeededInfinite;
                        }
                        break;
                    default:
                        break;
                }
            }
            // Only the final point is written to the sprite; no collision checks run on the way.
            self.X = clonedX;
            self.Y = clonedY;
        }

        /// <summary>
        /// Sums the length of one pass of the script from the sprite's position, as if every move
        /// finished. Each x and y adds its absolute change, moveXY adds its straight-line length
        /// cut to an int, arcs add their share of the circumference, and endless circles add one
        /// circumference. Positions are tracked in local copies, but InterpretInput still runs on
        /// each command, and pos and moveCircleInfinite move the sprite itself.
        /// </summary>
        public int CalculateTotalDistance()
        {
            int clonedX = self.X;
            int clonedY = self.Y;
            int debugStep = 0;
            foreach (var move in this.moves)
            {
                this.InterpretInput(move);
                switch (move.Key)
                {
                    case "x":
                        int calculatedMovementX = this.targetX - clonedX;
                        debugStep += Utility.Abs(calculatedMovementX);
                        clonedX += calculatedMovementX;
                        this.targetX = Int32.MinValue;
                        break;
                    case "y":
                        int calculatedMovementY = this.targetY - clonedY;
                        debugStep += Utility.Abs(calculatedMovementY);
                        clonedY += calculatedMovementY;
                        this.targetY = Int32.MinValue;
                        break;
                    case "moveXY":
                        int deltaX = this.targetX - clonedX;
                        int deltaY = this.targetY - clonedY;
                        Vector2 displacement = new Vector2(deltaX, deltaY);
                        // For example, a move from (0, 0) to (30, 40) adds 50.
                        debugStep += (int)displacement.Length();
                        clonedX += deltaX;
                        clonedY += deltaY;
                        this.targetX = Int32.MinValue;
                        this.targetY = Int32.MinValue;
                        break;
                    case "moveCircle":
                        double circleDistance = this.radius * 2 * Math.PI;
                        float multiplierNeeded = (this.endAngle - this.circleMovementAngle) / (2 * MathHelper.Pi);
                        int distanceNeeded = (int)(circleDistance * multiplierNeeded);
                        debugStep += distanceNeeded;
                        Vector2 center = new Vector2(this.originX, this.originY);
                        Vector2 aroundCenter = Geometry.ToVector(this.radius, this.endAngle);
                        Vector2 newPos = center + aroundCenter;
                        clonedX = Utility.Floor(newPos.X);
                        clonedY = Utility.Floor(newPos.Y);

                        this.endAngle = Int32.MinValue;
                        break;
                    case "moveCircleInfinite":
                        double circleDistanceInfinite = this.radius * 2 * Math.PI;
                        int multiplierNeededInfinite = 1;
                        int distanceNeededInfinite = (int)(circleDistanceInfinite * multiplierNeededInfinite);
                        debugStep += distanceNeededInfinite;
                        Vector2 centerInfinite = new Vector2(this.originX, this.originY);
                        Vector2 aroundCenterInfinite = Geometry.ToVector(this.radius, this.endAngle);
                        Vector2 newPosInfinite = centerInfinite + aroundCenterInfinite;
                        clonedX = Utility.Floor(newPosInfinite.X);
                        clonedY = Utility.Floor(newPosInfinite.Y);
                        this.endAngle = Int32.MinValue;
                        break;
                }
            }
            return debugStep;
        }

        /// <summary>
        /// True when no command is pending: no x or y target, no wait left, no circle radius,
        /// endAngle at its unset mark, and every bezier point visited. The -10000000 bounds catch
        /// the Int32.MinValue marks without needing exact equality on the float endAngle.
        /// </summary>
        private bool MoveCompleted()
        {
            bool ret = true;
            ret &= targetX < -10000000;
            ret &= targetY < -10000000;
            ret &= waitTimer == 0;
            ret &= radius == 0;
            ret &= endAngle < -10000000f;
            ret &= (points == null || currentPoint >= points.Count);
            return ret;
        }

        /// <summary>
        /// Each entry is split at its first colon into key and value, and the value is cut at its
        /// first "(". For example, "moveXY:100;50" becomes ("moveXY", "100;50") and "x:120(a"
        /// becomes ("x", "120"). An entry without a colon has no splits[1] and throws.
        /// </summary>
        private void ParseArgs(IEnumerable<string> scriptArgs)
        {
            moves = new List<KeyValuePair<string, string>>();
            foreach (string s in scriptArgs)
            {
                string[] splits = s.Split(":".ToCharArray(), 2);
                string name = splits[0];
                string[] splitValue = splits[1].Split("(".ToCharArray());
                string valueString = splitValue[0];
                moves.Add(new KeyValuePair<string, string>(name, valueString));
            }
        }

        /// <summary>
        /// Carries out a moveXY along the straight line fixed when the command started: MoveSpeed
        /// per frame is split into x and y parts, and each axis snaps onto its target instead of
        /// passing it. Returns false while either axis is still travelling, and true once both are
        /// done or no angled move is pending.
        /// </summary>
        private bool CheckAngleMovement() {

          // directionalMovementAngle is 0 when no angled move runs, and it is reset to 0 on
          // arrival below.
          if (directionalMovementAngle != 0) {
            Vector2 movementNeeded = new Vector2(0, 0);
            Geometry.MoveInDirection(ref movementNeeded, MoveSpeed, directionalMovementAngle);

            if(targetX > -1000000000 && targetX != self.X)
            {
                float originalMovementX = cumulativeMovementX;
                int originalX = self.X;

                // Fractional pixels pile up in cumulativeMovementX, and only the whole part moves
                // the sprite. For example, 0.4 per frame gives 0.4, 0.8, then 1.2, which moves one
                // pixel and keeps 0.2. The cast truncates toward zero, so negative steps keep a
                // negative remainder.
                cumulativeMovementX += movementNeeded.X;

                self.X+= (int) cumulativeMovementX;
                cumulativeMovementX -= (int)cumulativeMovementX;

                // Clamp so the step never passes the target; the direction is fixed, so an
                // overshoot would carry the sprite further away on each frame.
                if (movementNeeded.X > 0)
                {
                    if (self.X > targetX)
                    {
                        self.X = targetX;
                    }
                }
                else if(movementNeeded.X < 0)
                {
                    if (self.X < targetX)
                    {
                        self.X = targetX;
                    }
                }

                if (gravity != null)
                {
                    // X and Y are each checked on the side the sprite moves toward; on a hit the
                    // step and its fraction are rolled back so the move retries next frame.
                    if (movementNeeded.X < 0)
                    {
                        level.col.CheckLeft(self, gravity);
                    }
                    else
                    {
                        level.col.CheckRight(self, gravity);
                    }
                    // Collision index 2 is the left side and 0 is the right, matching the
                    // CheckLeft and CheckRight calls above.
                    if (gravity.collision[movementNeeded.X < 0 ? 2 : 0])
                    {
                        cumulativeMovementX = originalMovementX;
                        self.X = originalX;
                    }
                }
            }
            else
            {
                this.targetX = Int32.MinValue;
            }
                    // vertical
            if (targetY > -1000000000 && targetY != self.Y)
            {
                float originalMovementY = cumulativeMovementY;
                int originalY = self.Y;

                cumulativeMovementY += movementNeeded.Y;

                self.Y += (int)cumulativeMovementY;
                cumulativeMovementY -= (int)cumulativeMovementY;

                if (movementNeeded.Y > 0)
                {
                    if (self.Y > targetY)
                    {
                        self.Y = targetY;
                    }
                }
                else if(movementNeeded.Y < 0)
                {
                    if (self.Y < targetY)
                    {
                        self.Y = targetY;
                    }
                }

                if (gravity != null)
                {
                    if (movementNeeded.Y < 0)
                    {
                        level.col.CheckTop(self, gravity);
                    }
                    else
                    {
                        level.col.CheckBottom(self, gravity);
                    }
                    if (gravity != null && gravity.collision[movementNeeded.Y < 0 ? 1 : 3])
                    {
                        self.Y = originalY;
                        cumulativeMovementY = originalMovementY;
                    }
                }

            }
            else
            {
                this.targetY = Int32.MinValue;
            }
            // Done when each axis has reached its target or has none. The angle and both targets
            // are cleared so MoveCompleted can pass.
            if ((targetX == self.X || targetX < -1000000000)
                      && (targetY == self.Y || targetY < -1000000000))
            {
                    directionalMovementAngle = 0;
                    this.targetX = int.MinValue;
                    this.targetY = Int32.MinValue;
                return true;
            }
            else
            {
                return false;
            }
        }

      // Reached when no angled move is pending, which lets Update run the axis, circle and bezier
      // checks.
      return true;
    }

        /// <summary>
        /// Walks the sampled curve points with MoveSpeed as this frame's budget. Points closer than
        /// the remaining budget are snapped to in turn by recursion, and the first farther point
        /// gets one step toward it. With MoveSpeed 3, a next point 1 away and the one after 5 away,
        /// the sprite snaps to the first with 2 left, then steps toward the second and the frame
        /// ends.
        /// </summary>
        private void CheckBezierMovement()
        {
            if (points == null) return;
            // A budget spent on the previous frame is refilled here.
            if (remainingSpeedThisStep <= 0) remainingSpeedThisStep = MoveSpeed;
            // Wraps to the first point when the index has run past the list.
            if (currentPoint >= points.Count)
                currentPoint = 0;
            var point = points[currentPoint];
            var diff = Geometry.PointDistance(self.X, self.Y, point.X, point.Y);
            if (diff > remainingSpeedThisStep)
            {
              float angle = Geometry.PointDirection(self.X, self.Y, point.X, point.Y);
              Vector2 adv = Geometry.ToVector(MoveSpeed, angle);
              // pos moves by the full MoveSpeed, not by the leftover budget; it is resynced
              // whenever the sprite snaps to a point.
              pos += adv;
              self.SetPosition(pos);
              remainingSpeedThisStep = 0;
            }
            else
            {
                self.SetPosition(point);
                pos = new Vector2(point.X, point.Y);
                remainingSpeedThisStep -= diff;
                currentPoint++;
                if (currentPoint < points.Count)
                {
                    CheckBezierMovement();
                }
                else
                {
                    // Dropping the list lets MoveCompleted see the curve as done, and the next
                    // qBezier starts a new list.
                    points = null;
                    currentPoint = 0;
                }
            }
        }

        /// <summary>
        /// Walks toward targetX by at most MoveSpeed per frame, using the same fractional carry as
        /// CheckAngleMovement but adding or subtracting a positive size. With gravity, the side is
        /// checked before the step and again after it, and a hit after the step restores the old
        /// position and carry. When the check before the step reports a hit, the step is taken
        /// without the second check.
        /// </summary>
        private void CheckXMovement()
        {
            if (targetX > -1000000000)
            {
                if (self.X > targetX)
                {
                    if (gravity != null)
                    {
                        level.col.CheckLeft(self, gravity);
                    }
                    // no collision, let them go to the left
                    if (gravity == null || !gravity.collision[2])
                    {
                        float originalMovementX = cumulativeMovementX;
                        int originalX = self.X;

                        // Capped by the remaining distance so the sprite lands exactly on targetX:
                        // with 2 pixels left at MoveSpeed 3, the step is 2.
                        float frameSpeed = Math.Min(MoveSpeed, Math.Abs(self.X - targetX));

                        cumulativeMovementX += frameSpeed;

                        self.X -= (int)cumulativeMovementX;
                        cumulativeMovementX -= (int)cumulativeMovementX;

                        if (gravity != null)
                        {
                            level.col.CheckLeft(self, gravity);
                            if (gravity.collision[2])
                            {
                                cumulativeMovementX = originalMovementX;
                                self.X = originalX;
                            }
                        }
                    }
                    else
                    {
                        float frameSpeed = Math.Min(MoveSpeed, Math.Abs(self.X - targetX));

                        cumulativeMovementX += frameSpeed;

                        self.X -= (int)cumulativeMovementX;
                        cumulativeMovementX -= (int)cumulativeMovementX;
                    }
                    // left and right hold the flip effects chosen by the constructor or by
                    // Flipped.
                    if (Directional) {
                      self.flipped = left;
                    }
                    if (animations != null)
                    {
                        animations.PlayWalkingAnimation();
                    }
                }
                else if (self.X < targetX)
                {
                    if (gravity != null)
                    {
                        level.col.CheckRight(self, gravity);
                    }
                    if (gravity == null || !gravity.collision[0])
                    {
                        float originalMovementX = cumulativeMovementX;
                        int originalX = self.X;

                        float frameSpeed = Math.Min(MoveSpeed, Math.Abs(self.X - targetX));

                        cumulativeMovementX += frameSpeed;

                        self.X += (int)cumulativeMovementX;
                        cumulativeMovementX -= (int)cumulativeMovementX;

                        if (gravity != null)
                        {
                            level.col.CheckRight(self, gravity);
                            if (gravity.collision[0])
                            {
                                cumulativeMovementX = originalMovementX;
                                self.X = originalX;
                            }
                        }
                    }
                    else
                    {
                        float frameSpeed = Math.Min(MoveSpeed, Math.Abs(self.X - targetX));

                        cumulativeMovementX += frameSpeed;

                        self.X += (int)cumulativeMovementX;
                        cumulativeMovementX -= (int)cumulativeMovementX;
                    }
                    if (Directional) {
                      self.flipped = right;
                    }
                    if (animations != null)
                    {
                        animations.PlayWalkingAnimation();
                    }
                }
                else
                {
                    // The sprite is on targetX, so the target is cleared, which MoveCompleted
                    // needs.
                    this.targetX = Int32.MinValue;
                }
            }
        }

        /// <summary>
        /// Same scheme as CheckXMovement on the y axis, with collision index 1 for the top and 3
        /// for the bottom. It sets no flip and plays no walking animation.
        /// </summary>
        private void CheckYMovement()
        {
            if (targetY > -1000000000)
            {
                if (targetY < self.Y)
                {
                    if (gravity != null)
                    {
                        level.col.CheckTop(self, gravity);
                    }
                    if (gravity == null || !gravity.collision[1])
                    {
                        float originalMovementY = cumulativeMovementY;
                        int originalY = self.Y;

                        float frameSpeed = Math.Min(MoveSpeed, Math.Abs(self.Y - targetY));

                        cumulativeMovementY += frameSpeed;

                        self.Y -= (int)cumulativeMovementY;
                        cumulativeMovementY -= (int)cumulativeMovementY;

                        if (gravity != null)
                        {
                            level.col.CheckTop(self, gravity);
                            if (gravity.collision[1])
                            {
                                self.Y = originalY;
                                cumulativeMovementY = originalMovementY;
                            }
                        }
                    }
                    else
                    {
                        float frameSpeed = Math.Min(MoveSpeed, Math.Abs(self.Y - targetY));

                        cumulativeMovementY += frameSpeed;

                        self.Y -= (int)cumulativeMovementY;
                        cumulativeMovementY -= (int)cumulativeMovementY;
                        return;
                    }
                }
                else if (targetY > self.Y)
                {
                    if (gravity != null)
                    {
                        level.col.CheckBottom(self, gravity);
                    }
                    if (gravity == null || !gravity.collision[3])
                    {
                        float originalMovementY = cumulativeMovementY;
                        int originalY = self.Y;

                        float frameSpeed = Math.Min(MoveSpeed, Math.Abs(self.Y - targetY));

                        cumulativeMovementY += frameSpeed;

                        self.Y += (int)cumulativeMovementY;
                        cumulativeMovementY -= (int)cumulativeMovementY;

                        if (gravity != null)
                        {
                            level.col.CheckBottom(self, gravity);
                            if (gravity.collision[3])
                            {
                                cumulativeMovementY = originalMovementY;
                                self.Y = originalY;
                            }
                        }
                    }
                    else
                    {
                        float frameSpeed = Math.Min(MoveSpeed, Math.Abs(self.Y - targetY));

                        cumulativeMovementY += frameSpeed;

                        self.Y += (int)cumulativeMovementY;
                        cumulativeMovementY -= (int)cumulativeMovementY;
                        return;
                    }
                }
                else
                {
                    // The sprite is on targetY, so the target is cleared for MoveCompleted.
                    this.targetY = Int32.MinValue;
                }
            }
        }
        /// <summary>
        /// On each frame, adds rotationSpeed to the angle and places the sprite on the circle
        /// around originX, originY at that angle, cut to whole pixels.
        /// </summary>
        private void CheckCircleMovement()
        {
            if (radius != 0)
            {
                    circleMovementAngle += rotationSpeed;
                    self.X = (int)(this.originX + Math.Cos(circleMovementAngle) * radius);
                    self.Y = (int)(this.originY + Math.Sin(circleMovementAngle) * radius);
                    // The arc only ends when the angle lands within Epsilon of endAngle and
                    // endAngle is above -1000000000; otherwise the circle never ends.
                    // moveCircleInfinite sets endAngle to the sentinel, so it runs until something
                    // else clears radius.
                    if (this.endAngle > -1000000000 &&
                            this.endAngle - Epsilon < circleMovementAngle &&
                            circleMovementAngle < this.endAngle + Epsilon)
                    {
                        // Clearing radius and endAngle lets MoveCompleted report the arc as done.
                        radius = 0;
                        this.endAngle = Int32.MinValue;
                    }
            }
        }

        /// <summary>
        /// Applies one command. Blocking commands (x, y, wait, moveXY, moveCircle,
        /// moveCircleInfinite, qBezier) set their targets and blocked, so later frames carry them
        /// out. Instant commands chain through NextMove, so several run in one call. accel and
        /// targetSpeed do neither, so each uses one unblocked Update of its own.
        /// </summary>
        private void InterpretInput(KeyValuePair<string, string> move)
        {
            string key = move.Key;

            switch (key)
            {
            case "speed":
                MoveSpeed = move.Value.AsFloat();
                NextMove();
                break;
            case "x":
                // Targets are absolute coordinates, not offsets.
                targetX = Int32.Parse(move.Value);
                this.blocked = true;
                break;
            case "y":
                targetY = Int32.Parse(move.Value);
                this.blocked = true;
                break;
            case "wait":
                // Counted in blocked Updates, one per call.
                waitTimer = Int32.Parse(move.Value);
                this.blocked = true;
                break;
            case "jump":
                // Needs gravity set. blocked stays false and the next command follows at once.
                gravity.force = Int32.Parse(move.Value);
                this.blocked = false;
                NextMove();
                break;
            case "moveXY":
                // The value is "x;y", an absolute point. The travel angle is fixed here from the
                // current position, and CheckAngleMovement follows it.
                string[] moveXY = move.Value.Split(";".ToCharArray());
                int newDX = Int32.Parse(moveXY[0]);
                int newDY = Int32.Parse(moveXY[1]);
                targetX = newDX;
                targetY = newDY;
                directionalMovementAngle = Geometry.PointDirection(self.X, self.Y, targetX, targetY);
                this.blocked = true;
                break;
            case "moveCircleInfinite":
                // The value is "originX;originY;startDegrees;speed". The start angle is converted
                // from degrees, and the speed is read in the invariant culture with either a comma
                // or a dot as decimal mark.
                string[] circleArgsInfinite = move.Value.Split(";".ToCharArray());
                originX = Int32.Parse(circleArgsInfinite[0]);
                originY = Int32.Parse(circleArgsInfinite[1]);
                float initialAngle = MathHelper.ToRadians(circleArgsInfinite[2].AsFloat());
                circleArgsInfinite[3] = circleArgsInfinite[3].Replace(',', '.');
                this.rotationSpeed = float.Parse(circleArgsInfinite[3], NumberStyles.AllowDecimalPoint |
                                                                         NumberStyles.AllowLeadingSign,
                    CultureInfo.InvariantCulture);
                this.circleMovementAngle = initialAngle;

                // The radius is the sprite's current distance to the origin, and the sprite is
                // placed on the circle at the start angle at once.
                radius = Geometry.PointDistance(this.self.Position, new Point((int)originX, (int)originY));
                self.X = (int)(originX + Math.Cos(initialAngle) * radius);
                self.Y = (int)(originY + Math.Sin(initialAngle) * radius);
                blocked = true;
                break;
            case "moveCircle":
                // The value is "originX;originY;startDegrees;speed;endAngle". Only the start angle
                // is converted from degrees; speed and endAngle are used as given. The radius
                // comes from the current position, and the sprite is not moved until the first
                // circle step.
                string[] circleArgs = move.Value.Split(";".ToCharArray());
                originX = Int32.Parse(circleArgs[0]);
                originY = Int32.Parse(circleArgs[1]);
                float initialAngleNotInfinite = MathHelper.ToRadians(circleArgs[2].AsFloat());
                rotationSpeed = circleArgs[3].AsFloat();
                endAngle = circleArgs[4].AsFloat();
                this.circleMovementAngle = initialAngleNotInfinite;

                radius = Geometry.PointDistance(this.self.Position, new Point((int)originX, (int)originY));
                blocked = true;
                break;
            case "pos":
                // Moves the sprite straight to an absolute point and chains on.
                string[] posArgs = move.Value.Split(";".ToCharArray());
                int posX = Int32.Parse(posArgs[0]);
                int posY = Int32.Parse(posArgs[1]);
                self.X = posX;
                self.Y = posY;
                NextMove();
                break;
            case "shake":
                // The shake is only kept when the sprite is near the camera view; otherwise a
                // shake of 0 is still sent.
                float shakeAmount = Int32.Parse(move.Value);
                if (!level.cam.IsCloseWithinView(self.X, self.Y))
                {
                    shakeAmount = 0;
                }
                level.cam.SetShakeAmount(shakeAmount, .75f);

                NextMove();
                break;
            case "createDust":
                // The value is "x;y;maxDistance;layer" with an optional fifth field, and only the
                // exact text true there selects landing dust. A negative layer uses
                // level.spriteLayer; otherwise the layer indexes level.listOfLayers.
                string[] argsDust = move.Value.Split(";".ToCharArray());
                bool landing = false;
                int xDust = Int32.Parse(argsDust[0]);
                int yDust = Int32.Parse(argsDust[1]);
                int maxDistance = Int32.Parse(argsDust[2]);
                int layer = Int32.Parse(argsDust[3]);
                if (argsDust.Length > 4)
                {
                  landing = (argsDust[4] == "true");
                }
                SpriteList layerList;
                if (layer < 0)
                {
                    layerList = level.spriteLayer;
                }
                else
                {
                    layerList = level.listOfLayers[layer];
                }
                if (!landing) {
                level.effects.CreateDustEffect(xDust, yDust, maxDistance, layerList, 0.005f, -1, -3, -2, 2, 1,
                  1);
                }
                else {
                  level.effects.CreateLandingDust(xDust, yDust, layerList);
                }

                NextMove();
                break;
            case "goto":
                // The value is a zero-based index: goto:3 sets currentMove to 2, then NextMove
                // raises it to 3 and interprets that command at once.
                int correctedGoto = Int32.Parse(move.Value) - 1;
                this.currentMove = correctedGoto;
                NextMove();
                break;
            case "qBezier":
                // The value holds eight numbers: start, two control points and end. Points are
                // sampled by nested lerps at t = 0.03, 0.06 and so on up to about 0.99, giving
                // about 33 points, and they are added to any points not yet walked. t = 0 and t =
                // 1 are not sampled.
                string[] bezierArgs = move.Value.Split(";".ToCharArray());
                if (points == null) {
                  points = new List<Point>();
                }
                Point start = new Point(bezierArgs[0].AsInt(), bezierArgs[1].AsInt());
                Point control = new Point(bezierArgs[2].AsInt(), bezierArgs[3].AsInt());
                Point control2 = new Point(bezierArgs[4].AsInt(), bezierArgs[5].AsInt());
                Point end = new Point(bezierArgs[6].AsInt(), bezierArgs[7].AsInt());
                float setTimer = 0.03f;
                float timer = setTimer;
                while (timer <= .99f) {
                    Point pointA = Geometry.Lerp(start, control, timer);
                    Point pointB = Geometry.Lerp(control, control2, timer);
                    Point pointC = Geometry.Lerp(control2, end, timer);
                    Point pointD = Geometry.Lerp(pointA, pointB, timer);
                    Point pointE = Geometry.Lerp(pointB, pointC, timer);
                    Point pointF = Geometry.Lerp(pointD, pointE, timer);
                    points.Add(pointF);
                    timer += setTimer;
                }
                // pos is the float position that CheckBezierMovement advances, so it starts from
                // the sprite's current pixel.
                pos = new Vector2(self.X, self.Y);
                this.blocked = true;
                break;
            case "flip":
                // Any other value leaves the flip as it is.
                switch (move.Value) {
                  case "hor":
                  self.flipped = SpriteEffects.FlipHorizontally;
                  break;
                  case "none":
                  self.flipped = SpriteEffects.None;
                  break;
                  case "ver":
                  self.flipped = SpriteEffects.FlipVertically;
                  break;
                }
                NextMove();
                break;
            case "anim":
                int animation = move.Value.AsInt();
                // The value is an animation index passed to the sprite's own animator.
                self.Animator.PlayAnimation(animation);
                NextMove();
                break;
            case "accel":
                float accel_x = move.Value.AsFloat();
                // Only sets the step size; easing starts once targetSpeed is given.
                this.accel = accel_x;
                break;
            case "targetSpeed":
                float temp = move.Value.AsFloat();
                // Starts easing MoveSpeed, which CheckSpeedChange carries out during later blocked
                // frames.
                TargetSpeed = temp;
                break;
            case "activateSignal":
                string signalName = move.Value;
                // Every IActivatable animator on the same sprite receives the signal name.
                foreach (IActivatable activatable in self.SpriteAnimators.OfType<IActivatable>()) {
                  activatable.Activate(signalName);
                }
                NextMove();
                break;
            }
        }

        /// <summary>
        /// Advances to the next command and interprets it in the same call, so instant commands run
        /// back to back. At the end of the list it repeats, removes this animator or resets, the
        /// same choices Update makes.
        /// </summary>
        private void NextMove()
        {
            this.currentMove++;
            if (currentMove == moves.Count)
            {
                if (RepeatTimes != 0)
                {
                    currentMove = 0;
                    RepeatTimes--;
                }
                else
                {
                    if (RemoveOnEnd)
                    {
                        // Deactivating stops further Updates, and setting moves to null stops any
                        // further interpreting after this chain returns.
                        active = false;
                        if (animations != null)
                        {
                            animations.RestoreAnimation();
                        }
                        self.SpriteAnimators.Remove(this);
                        moves=null;
                        return;
                    }
                    else
                    {
                        // Reset clears started, which tells Update not to advance currentMove
                        // after this chain.
                        Reset();
                        return;
                    }
                }
            }
            InterpretInput(moves[currentMove]);
        }

        /// <summary>
        /// Flip effect applied when stepping left; right always holds the other one.
        /// </summary>
        private SpriteEffects left;

        private SpriteEffects right;

        private bool disabled;

        private int currentMove;

        /// <summary>
        /// Fraction of a pixel carried between frames, shared by CheckAngleMovement, which stores
        /// it with a sign, and CheckXMovement, which stores a positive size.
        /// </summary>
        private float cumulativeMovementX;

        private float cumulativeMovementY;

        /// <summary>
        /// Direction of the running moveXY; 0 means none.
        /// </summary>
        private float directionalMovementAngle;
        /// <summary>
        /// Current angle on the circle, in radians when set from a start angle.
        /// </summary>
        private float circleMovementAngle;

        private float rotationSpeed;
        /// <summary>
        /// Angle at which a moveCircle stops; Int32.MinValue when unset.
        /// </summary>
        private float endAngle;
        private float radius;
        private float originX;
        private float originY;
        /// <summary>
        /// Kept as a float so that sub-pixel bezier steps add up between frames.
        /// </summary>
        private Vector2 pos;
        /// <summary>
        /// Sampled curve points from qBezier, walked in order by CheckBezierMovement; null when no
        /// curve runs.
        /// </summary>
        private List<Point> points;

        private int currentPoint;
        /// <summary>
        /// Distance left in this frame while several close points are snapped to.
        /// </summary>
        private float remainingSpeedThisStep;

        /// <summary>
        /// Blocked Updates left in a wait.
        /// </summary>
        private int waitTimer;

        /// <summary>
        /// True while a command is carried out over frames; Update then runs movement instead of
        /// reading commands.
        /// </summary>
        private bool blocked;

        /// <summary>
        /// Backing value of RepeatTimes.
        /// </summary>
        private int timesToRepeat;

        /// <summary>
        /// Set by the first active Update and cleared by Reset; ScriptFinished and the increment in
        /// Update depend on it.
        /// </summary>
        private bool started;

        private bool spriteFlipped;

        /// <summary>
        /// The command names InterpretInput handles, the same eighteen keys as its cases.
        /// </summary>
        public static HashSet<string> Keywords = new HashSet<string>() { "speed", "x", "y", "wait", "jump", "moveXY", "moveCircle", "moveCircleInfinite", "pos", "shake", "createDust", "goto", "qBezier", "flip", "anim", "accel", "targetSpeed", "activateSignal"};
    }
}
