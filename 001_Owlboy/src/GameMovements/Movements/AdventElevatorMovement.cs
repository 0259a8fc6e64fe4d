/*
 * Drives a moving platform that carries the hero and any gunner standing on it between two clamped
 * heights. The constructor turns the sprite into a 96-wide solid platform and attaches a
 * ShakerMovement. MoveUp or StopElevator, called from outside, set the status that Update acts on
 * each frame. Update first refreshes npcsOnLift from gunners touching the lift, then moves posY
 * with a ramped speed. While moving, it pins the hero and riders to the lift's Y and shakes it in
 * proportion to speed. MoveUp switches rider gravity off, and StopElevator, which Update calls at
 * either end stop, switches it back on.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using GamedevUtility;
using Owlboy.GameMovements.EnemyMovements;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;

namespace Owlboy.GameMovements.Movements
{
    public class AdventElevatorMovement : SpriteAnimator
    {
        private int step;
        private bool moveUp;
        private int heroTarget;
        private int gunnerTarget;
        private int actionDelay;
        private bool pirates;
        private int timer;
        /// <summary>
        /// Gunners currently overlapping the lift; while it runs they get its Offset and are pinned
        /// to its Y.
        /// </summary>
        private List<TextureSprite> npcsOnLift;

        ShakerMovement shakeMove;

        float speed;
        Status status;
        float posY;
        public AdventElevatorMovement(Level level, TextureSprite self) : base(level, self)
        {
            self.setOriginBottom();
            self.spriteID = "AdventElevator";

            self.ObstacleCollisionList = new Rectangle[1];
            // With the origin at the bottom, this is a walkable strip 96 wide (-48 to +48) and 8
            // tall, starting 1 pixel above the origin.
            self.ObstacleCollisionList[0] = new Rectangle(-48, -1, 96, 8);
            self.ObstacleEnabled = true;
            self.IsPlatform = true;

            level.AddToObstacleList(self);

            pirates = !level.CurrentPlayerInfo.gameFlags.ContainsKey("piratesLeftAdvent");

            level.sprites.AddCustomEvent("adventTitlePan");

            shakeMove = new ShakerMovement(level, self);
            self.AddAnimator(shakeMove);

            status = Status.Idle;
            // posY holds the fractional position and self.Y gets a truncated copy each frame, so
            // speeds below one pixel per frame still add up.
            posY = self.Y;

            npcsOnLift = new List<TextureSprite>();
        }

        public override void Update(Sprite parent)
        {
            if (active)
            {
                var hero = level.hero;

                foreach (Sprite s in level.gunnerList)
                {
                    if (s != null)
                    {
                        // Adds each gunner at most once; the lift itself is skipped in case it
                        // appears in gunnerList.
                        if (s.collisionRect.Intersects(self.collisionRect))
                        {
                            var gunner = s as TextureSprite;
                            if (!npcsOnLift.Contains(gunner) && gunner != self) npcsOnLift.Add(gunner);
                        }
                    }
                }

                if (npcsOnLift.Count > 0)
                {
                    // Removes at most one rider per update, and the break is required because
                    // removing from a List inside its foreach would make the next iteration throw;
                    // several riders leaving together are dropped over several updates.
                    foreach (var npc in npcsOnLift)
                    {
                        if (!npc.collisionRect.Intersects(self.collisionRect))
                        {
                            npcsOnLift.Remove(npc);
                            break;
                        }
                    }
                }

                switch (status)
                {
                    case Status.GoingUp:
                        hero.Offset = self.Offset;
                        foreach (var f in npcsOnLift)
                        {
                            f.Offset = self.Offset;
                        }
                        // actionDelay must count down to zero before the lift moves, which gives a
                        // 90-update pause after MoveUp.
                        actionDelay = Utility.StepTowards(actionDelay, 1, 0);
                        if (actionDelay > 0) break;
                        // Speed ramps by 0.05 per update toward -2 (negative is upward), so full
                        // speed is reached after 40 updates.
                        speed = Utility.StepTowards(speed, 0.05f, -2);
                        posY += speed;
                        // Clamps at the top stop; StopElevator zeroes speed so the next update
                        // cannot overshoot.
                        if (posY <= 881)
                        {
                            posY = 881;
                            StopElevator();
                        }
                        // Truncation example: posY 900.95 gives Y 900.
                        self.Y = (int)posY;
                        break;
                    case Status.GoingDown:

                        actionDelay = Utility.StepTowards(actionDelay, 1, 0);
                        if (actionDelay > 0) break;
                        speed = Utility.StepTowards(speed, 0.05f, 2);
                        posY += speed;
                        if (posY >= 1365)
                        {
                            posY = 1365;
                            StopElevator();
                        }
                        self.Y = (int)posY;
                        break;
                    case Status.Stopped:
                        // Counts down the 60 set by StopElevator, then returns to Idle; riders
                        // keep following the lift's Offset during this time.
                        actionDelay--;
                        if (actionDelay <= 0)
                        {
                            status = Status.Idle;
                        }
                        hero.Offset = self.Offset;
                        foreach (var f in npcsOnLift)
                        {
                            f.Offset = self.Offset;
                        }
                        break;
                }

                if (status == Status.GoingUp || status == Status.GoingDown)
                {
                    // The shake is half the speed, so at the full speed of 2 it is 1.
                    var leftOver = Utility.Abs(speed);
                    if (leftOver > 0)
                    {
                        shakeMove.SetShakeAmount(leftOver / 2f, 0f, true);
                    }
                    // While the lift moves, the hero's Y is forced to 10 below the lift's Y and
                    // its PlayerGravity is disabled, so vertical motion comes only from the lift.
                    hero.Y = self.Y + 10;
                    var heroGrav = level.heroMove.PlayerGravity;
                    heroGrav.active = false;

                    foreach (var npc in npcsOnLift)
                    {
                        npc.Y = self.Y - 5;
                    }
                }
            }


        }

        private enum Status
        {
            Idle,
            Starting,
            GoingDown,
            GoingUp,
            Stopped
        }

        /// <summary>
        /// Ends a ride: gives a final shake, zeroes speed, starts the 60-update Stopped countdown
        /// and turns hero and rider gravity back on.
        /// </summary>
        public void StopElevator()
        {
            status = Status.Stopped;
            shakeMove.SetShakeAmount(0, 3, true);
            speed = 0;
            actionDelay = 60;
            level.heroMove.Gravity.active = true;

            foreach (var npc in npcsOnLift)
            {
                var grav = npc.TryGetAnimator<Gravity>();
                if (grav.HasValue) grav.Value.active = true;
            }
        }

        /// <summary>
        /// Starts an upward ride after a 90-update delay and turns off each rider's Gravity so
        /// Update alone sets their Y.
        /// </summary>
        public void MoveUp()
        {
            shakeMove.SetShakeAmount(0, 3, true);
            AudioManager.PlaySound("startMovingElevator", "adventElevator");
            actionDelay = 90;
            status = Status.GoingUp;

            foreach (var npc in npcsOnLift)
            {
                var grav = npc.TryGetAnimator<Gravity>();
                if (grav.HasValue) grav.Value.active = false;
                var con = npc.TryGetAnimator<AnimationController>();
                if (con.HasValue) con.Value.RestoreAnimation();
            }
        }

        /// <summary>
        /// Steps ts toward x by at most speed per call without passing it, facing the way it walks,
        /// and returns true only on a call where it already stands at x. Example: X 100, x 104,
        /// speed 3 gives 103, then 104, then true on the third call.
        /// </summary>
        private bool GotoPoint(TextureSprite ts, AnimationController controller, int x, int speed)
        {
            var arrived = false;

            bool goingRight = ts.X < x;
            bool goingLeft = ts.X > x;

            if (goingRight)
            {
                if (ts.flipped == SpriteEffects.FlipHorizontally)
                    ts.flipped = SpriteEffects.None;
                if (ts.X + speed > x)
                    ts.X = x;
                else
                    ts.X += speed;
                controller.PlayWalkingAnimation();
            }
            else if (goingLeft)
            {
                if (ts.flipped == SpriteEffects.None)
                    ts.flipped = SpriteEffects.FlipHorizontally;
                if (ts.X - speed < x)
                    ts.X = x;
                else
                    ts.X -= speed;
                controller.PlayWalkingAnimation();
            }
            else
            {
                ts.flipped = SpriteEffects.None;

                if (controller.Gravity.collision[3])
                    controller.RestoreAnimation();

                arrived = true;
            }

            return arrived;
        }
    }
}
