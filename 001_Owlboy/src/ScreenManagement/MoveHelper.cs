/*
 * Pixel-stepped movement and origin helpers for sprites that carry a Gravity animator.
 * MoveHorizontal and MoveVertical move a sprite's integer position one pixel at a time, while the
 * float position in pos keeps the sub-pixel remainder; any pixel that the Gravity side checks
 * report as blocked is undone. HorizontalMovement walks a sprite sideways across level tiles,
 * lifting or lowering it over slopes through level.col and deciding when the move must stop.
 * SafeChangeOrigin moves a sprite's pivot without shifting where it is drawn.
 */
using Microsoft.Xna.Framework;
using Owlboy.GameMovements.Movements;
using Owlboy.GameMovements.PlayerMovements;
using GamedevUtility;
using Microsoft.Xna.Framework.Graphics;

namespace Owlboy.ScreenManagement
{
    public static class MoveHelper
    {
        /// <summary>
        /// Uses integer division, so a 15x9 sprite gets origin (7, 4).
        /// </summary>
        public static void SafeSetOriginMiddle(TextureSprite sprite)
        {
            SafeChangeOrigin(sprite, sprite.Width / 2, sprite.Height / 2);
        }

        public static void SafeSetOriginBottom(this TextureSprite sprite)
        {
            SafeChangeOrigin(sprite, sprite.Width / 2, sprite.Height);
        }

        /// <summary>
        /// Keeps the sprite visually in place while its origin changes. The old origin is turned
        /// into an offset using sprite.angle, with X mirrored when the sprite is flipped and Y
        /// taken along angle plus 90 degrees. The new origin is converted the same way, and the
        /// position is shifted by the difference between the two offsets. The position is read
        /// before origin is assigned, so both offsets refer to the same anchor.
        /// </summary>
        public static void SafeChangeOrigin(this Sprite sprite, int toX, int toY)
        {
            var startPos = sprite.Pos;

            var startOriginXComp = Geometry.ToVector(sprite.IsFlipped ? -sprite.origin.X : sprite.origin.X, sprite.angle);
            var startOriginYComp = Geometry.ToVector(sprite.origin.Y, sprite.angle + Geometry.Rad(90));

            sprite.origin = new Vector2(toX, toY);

            var endOriginXComp = Geometry.ToVector(sprite.IsFlipped ? -sprite.origin.X : sprite.origin.X, sprite.angle);
            var endOriginYComp = Geometry.ToVector(sprite.origin.Y, sprite.angle + Geometry.Rad(90));

            sprite.SetPosition(startPos 
                - startOriginXComp
                - startOriginYComp
                + endOriginXComp 
                + endOriginYComp);
        }

        /// <summary>
        /// Moves self horizontally by steps pixels, keeping the integer self.X and the float pos.X
        /// in step, and returns true if any pixel was blocked. Whole pixels are spent first: each
        /// one is tried and undone if grav.CheckRight or grav.CheckLeft reports a hit, and the loop
        /// keeps spending the remaining whole steps even after a hit. The fractional part is
        /// applied only when nothing was hit.
        /// </summary>
        public static bool MoveHorizontal(TextureSprite self, ref Vector2 pos, Gravity grav, float steps)
        {
            bool collided = false;
            while (steps <= -1 || steps >= 1)
            {
                if (steps >= 1)
                {
                    self.X++;
                    pos.X++;
                    if (grav.CheckRight())
                    {
                        self.X--;
                        pos.X--;
                        collided = true;
                    }
                    steps--;
                }
                else if (steps <= -1)
                {
                    self.X--;
                    pos.X--;
                    if (grav.CheckLeft())
                    {
                        self.X++;
                        pos.X++;
                        collided = true;
                    }
                    steps++;
                }
            }
            if (!collided)
            {
                // Example: with pos.X 12.7, self.X 12 and 0.6 left, roundUp is 13.3 and the target
                // is 13, so one more pixel right is tried and, if it is free, pos.X becomes 13.3.
                // With pos.X 12.0 and 0.5 left, the target stays 12 and pos.X simply becomes 12.5.
                float roundUp = pos.X + steps;
                // The cast truncates toward zero, so for negative coordinates it rounds up rather
                // than down.
                int roundUpCeilInt = (int)roundUp;
                int roundDiffKK = roundUpCeilInt - self.X;
                if (roundDiffKK != 0)
                {
                    if (roundDiffKK > 0)
                    {
                        self.X++;
                        if (grav.CheckRight())
                        {
                            self.X--;
                        }
                        else
                        {
                            // pos is only updated when the extra pixel is free. If that pixel is
                            // blocked, pos keeps its old value and the fraction is dropped.
                            pos.X = roundUp;
                        }
                    }
                    else
                    {
                        self.X--;
                        if (grav.CheckLeft())
                        {
                            self.X++;
                        }
                        else
                        {
                            pos.X = roundUp;
                        }
                    }
                }
                else
                {
                    pos.X = roundUp;
                }
            }
            return collided;
        }

        /// <summary>
        /// Uses the same algorithm as MoveHorizontal on the Y axis. Positive steps move down and
        /// are checked with grav.CheckBottom; negative steps move up and are checked with
        /// grav.CheckTop.
        /// </summary>
        public static bool MoveVertical(TextureSprite self, ref Vector2 pos, Gravity grav, float steps)
        {
            bool collided = false;
            while (steps <= -1 || steps >= 1)
            {
                if (steps >= 1)
                {
                    self.Y++;
                    pos.Y++;
                    if (grav.CheckBottom())
                    {
                        self.Y--;
                        pos.Y--;
                        collided = true;
                    }
                    steps--;
                }
                else if (steps <= -1)
                {
                    self.Y--;
                    pos.Y--;
                    if (grav.CheckTop())
                    {
                        self.Y++;
                        pos.Y++;
                        collided = true;
                    }
                    steps++;
                }
            }
            if (!collided)
            {
                float roundUp = pos.Y + steps;
                int roundUpCeilInt = (int)roundUp;
                int roundDiffKK = roundUpCeilInt - self.Y;
                if (roundDiffKK != 0)
                {
                    if (roundDiffKK > 0)
                    {
                        self.Y++;
                        if (grav.CheckBottom())
                        {
                            self.Y--;
                        }
                        else
                        {
                            pos.Y = roundUp;
                        }
                    }
                    else
                    {
                        self.Y--;
                        if (grav.CheckTop())
                        {
                            self.Y++;
                        }
                        else
                        {
                            pos.Y = roundUp;
                        }
                    }
                }
                else
                {
                    pos.Y = roundUp;
                }
            }
            return collided;
        }

        /// <summary>
        /// Moves parent sideways by steps pixels against level tiles. It returns true when the move
        /// is cut short: by a blocked side, by a change of direction, or by a slope that pins the
        /// sprite while g.force is negative. It returns false when all steps are used, when steps
        /// starts at zero, or when the sprite has no Gravity animator. heroMove is optional and
        /// only matters through its IsFlying flag.
        /// </summary>
        public static bool HorizontalMovement(Level level, int steps, Sprite parent, PlatformMovement heroMove = null)
        {
            bool climbDown = false;
            bool slopeLeft = false, slopeRight = false;
            bool friendlyCol = false;
            bool flipPreventsSlide = false;
            Sprite self = parent;
            var optGrav = parent.TryGetAnimator<Gravity>();
            if (!optGrav.HasValue)
            {
                return false;
            }
            Gravity g = optGrav.Value;

            int left, right, top, bottom;
            // With negative g.force, the top detector is probed at both top corners, at its own
            // row and the three rows above, looking for a blocking tile and a slope.
            if (g.force < 0)
            {
                left = self.X + g.detectorTop.X;
                right = self.X + g.detectorTop.X + g.detectorTop.Width;
                top = self.Y + g.detectorTop.Y;
                int topLimit = top - 3;
                bool topTileBlocked = false;
                while (top >= topLimit)
                {
                    topTileBlocked |= level.col.IsObstacleOrPlatformTile(left, top, g, 1) || level.col.IsObstacleOrPlatformTile(right, top, g, 1);

                    slopeLeft |= Collisions.LeftSlope(left, top, g);
                    slopeRight |= Collisions.RightSlope(right, top, g);
                    top--;
                }

                // A blocked top together with a slope sets climbDown, which later pulls the sprite
                // up against the ceiling. If the requested direction runs into the slope side
                // (left slope with steps < 0, right slope with steps > 0), the sprite is stopped.
                // Otherwise, when only one side has a slope, the sprite is turned and given a
                // slide of 3 pixels away from that slope, capped by |g.force|.
                if (topTileBlocked && (slopeRight || slopeLeft))
                {
                    climbDown = true;
                    bool flipBlock = (slopeLeft && steps < 0 || slopeRight && steps > 0);
                    if (!flipBlock)
                    {
                        if (slopeLeft && !slopeRight)
                        {
                            self.flipped = SpriteEffects.None;
                        }
                        else if (!slopeLeft)
                        {
                            self.flipped = SpriteEffects.FlipHorizontally;
                        }

                        if (slopeLeft && !slopeRight)
                        {
                            // Example: g.force -2.5 gives |force| 2.5 < 3, so steps becomes
                            // (int)2.5 = 2. In the mirrored branch below, the same force gives
                            // (int)-2.5 = -2.
                            steps = 3;
                            if(Utility.Abs(g.force) < steps)
                            {
                                steps = (int)Utility.Abs(g.force);
                            }
                        }
                        else if (!slopeLeft)
                        {
                            steps =  -3;
                            if(Utility.Abs(g.force) < Utility.Abs(steps))
                            {
                                steps = (int)g.force;
                            }
                        }
                    }
                    else
                    {
                        g.force = 0;
                        steps = 0;
                        flipPreventsSlide = true;
                    }
                }
            }

            // The side probes use the left and right detector edges, but both sides take their top
            // and bottom rows from detectorRight.
            left = self.X + g.detectorLeft.X;
            right = self.X + g.detectorRight.X + g.detectorRight.Width;
            bottom = self.Y + g.detectorRight.Y + g.detectorRight.Height;
            int _top = self.Y + g.detectorRight.Y;

            //left side
            slopeLeft |= Collisions.LeftSlope(left, bottom, g);
            slopeLeft |= Collisions.LeftSlope(left, _top, g);

            //right side
            slopeRight |= Collisions.RightSlope(right, bottom, g);
            slopeRight |= Collisions.RightSlope(right, _top, g);

            // Each pass spends one step, or two when the top slope adjustment fires. A pass moves
            // one pixel when the side ahead is clear or a slope is there. If the side is blocked
            // and there is no slope, the else branch stops the move at once.
            while (steps != 0)
            {
                bool right_side = steps > 0;
                bool slopeCollided = right_side ? slopeRight : slopeLeft;
                bool sideCollided = !CheckSide(g, right_side);
                int tempSelfY = self.Y;

                if (sideCollided || slopeCollided)
                {
                    bool adjustSlopeLeft = false;
                    bool adjustSlopeRight = false;
                    // Computed before the pixel move, so contact at the starting position decides
                    // whether the first bottom slope adjustment may run. A flying hero never
                    // counts here.
                    bool friendlyBottomCollision = g.CheckBottom() && (heroMove == null || !heroMove.IsFlying);

                    level.col.CheckBottom(self, g);

                    if (g.collision[3] && friendlyBottomCollision)
                    {
                        adjustSlopeLeft = level.col.AdjustSlopeBottom(self, g);
                    }
                    if (right_side)
                    {
                        self.X++;
                    }
                    else
                    {
                        self.X--;
                    }
                    level.col.CheckBottom(self, g);
                    if (g.collision[3] || friendlyBottomCollision)
                    {
                        adjustSlopeLeft = level.col.AdjustSlopeBottom(self, g);
                    }

                    level.col.CheckTop(self, g);
                    if (g.collision[1])
                    {
                        adjustSlopeRight = level.col.AdjustSlopeTop(self, g);
                    }

                    // When AdjustSlopeBottom reports an adjustment, the sprite is pushed down at
                    // most 5 pixels until the bottom check finds contact again.
                    if (adjustSlopeLeft)
                    {
                        int tries = 0;
                        level.col.CheckBottom(self, g);
                        while (!g.collision[3] && tries < 5)
                        {
                            self.Y++;
                            level.col.CheckBottom(self, g);
                            tries++;
                        }
                    }
                    // A top slope adjustment costs an extra step, so such a pixel uses up two of
                    // the requested steps.
                    if (adjustSlopeRight)
                    {
                        steps = Utility.StepTowards(steps, 1, 0);
                    }
                    steps = Utility.StepTowards(steps, 1, 0);

                    // The side is still blocked after the one-pixel move. The X pixel is undone
                    // and the move stops, and Y is restored unless a flying hero is being settled
                    // onto a slope.
                    if (CheckSide(g, right_side))
                    {
                        bool downward_velocity = g.force < 0;
                        if (heroMove != null && heroMove.IsFlying)
                        {
                            if (right_side)
                            {
                                right = self.X + g.detectorRight.X + g.detectorRight.Width;
                                bottom = self.Y + g.detectorRight.Y + g.detectorRight.Height;
                                // A flying hero probes 0 to 2 pixels below its leading bottom
                                // corner for a slope. If one is found and g.force is not negative,
                                // the hero is moved down 2 pixels, and it also stops flying unless
                                // heroMove.isCarrying is set.
                                slopeRight |= Collisions.RightSlopeBottom(right + 1, bottom + 2, g);
                                slopeRight |= Collisions.RightSlopeBottom(right + 1, bottom + 1, g);
                                slopeRight |= Collisions.RightSlopeBottom(right + 1, bottom, g);
                                slopeCollided |= slopeRight;
                            }
                            else
                            {
                                left = self.X + g.detectorLeft.X;
                                bottom = self.Y + g.detectorLeft.Y + g.detectorLeft.Height;
                                slopeLeft |= Collisions.LeftSlopeBottom(left, bottom + 2, g);
                                slopeLeft |= Collisions.LeftSlopeBottom(left, bottom + 1, g);
                                slopeLeft |= Collisions.LeftSlopeBottom(left, bottom, g);
                                slopeCollided |= slopeLeft;
                            }
                            if (slopeCollided)
                            {
                                if (!heroMove.isCarrying && !downward_velocity)
                                {
                                    heroMove.IsFlying = false;
                                    self.Y++;
                                    self.Y++;
                                }
                                else if (!downward_velocity)
                                {
                                    self.Y++;
                                    self.Y++;
                                }
                            }
                        }
                        else
                        {
                            self.Y = tempSelfY;
                        }
                        steps = 0;
                        flipPreventsSlide = true;
                        if (!right_side)
                        {
                            self.X++;
                        }
                        else
                        {
                            self.X--;
                        }
                    }

                    // Stops the move if the step count has crossed zero into the opposite
                    // direction during this pass.
                    if (right_side)
                    {
                        if (steps < 0)
                        {
                            flipPreventsSlide = true;
                            steps = 0;
                        }
                    }
                    else if (steps > 0)
                    {
                        steps = 0;
                        flipPreventsSlide = true;
                    }
                }
                else
                {
                    steps = 0;
                    flipPreventsSlide = true;
                }
            }

            // Pulls the sprite up at most 5 pixels until its top detector touches, then drops it 1
            // pixel so it rests just below that contact. When all 5 moves are spent, g.force is
            // set to -2.
            if (climbDown)
            {
                int tries = 0;
                level.col.CheckTop(self, g);
                while (!g.collision[1] && tries < 5)
                {
                    self.Y -= 1;
                    level.col.CheckTop(self, g);
                    tries++;
                }
                if (tries == 5)
                {
                    g.force = -2f;
                }
                self.Y += 1;
            }
            return flipPreventsSlide;
        }

        /// <summary>
        /// True means the gravity check found a hit on that side, which matches how MoveHorizontal
        /// undoes a pixel on true.
        /// </summary>
        private static bool CheckSide(Gravity g, bool right)
        {
            if (!right)
            {
                return g.CheckLeft();
            }
            return g.CheckRight();
        }
    }
}
