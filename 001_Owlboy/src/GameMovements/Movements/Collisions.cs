/*
 * Resolves sprite movement against two kinds of solids: a grid of Tile cells, each either solid as
 * a whole or carrying a per-pixel boolean map, and obstacle sprites looked up through an
 * IObstacleHandler. The Check methods offset a Gravity's four detector rectangles by the sprite
 * position, scan tiles first and fall back to obstacle sprites, and store each result in
 * g.collision, indexed 0 right, 1 top, 2 left, 3 bottom. The Fix and Adjust methods move the
 * sprite pixel by pixel, re-running those probes until they report the wanted state, and
 * CheckAndFixBottomObstacles carries a rider along with the obstacle under it. Other members edit
 * the level's tile grid at run time, reposition characters overlapping a changed area, and test
 * pixel overlap between transformed images.
 */
using System;
using System.Collections.Generic;
using GamedevUtility;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Owlboy.ScreenManagement.SpriteClasses;

namespace Owlboy.GameMovements.Movements
{
    /// <summary>
    /// Instance members share the level, its obstacle handler and the tile grid given at
    /// construction; static members work only from their arguments.
    /// </summary>
    public class Collisions
    {
        /// <summary>
        /// Spatial lookup for obstacle sprites; every GetObstacles and GetCollidableSprites
        /// overload, and AddSprite, RemoveSprite and Update, forward to it.
        /// </summary>
        readonly IObstacleHandler obstacles;
        /// <summary>
        /// Tile grid indexed [row, column]; read and written by CopyCollisions,
        /// SetCollisionsActive, IsFloorTile and the parameterless IsOutsideMapX/Y, while most other
        /// lookups use level.collisions or the Gravity's own collisionMap.
        /// </summary>
        readonly Tile[,] collisions;

        /// <summary>
        /// Supplies level.collisions, the hero, the gunner list and the pickup searcher.
        /// </summary>
        readonly Level level;

        /// <summary>
        /// Zero-capacity list returned by the GetObstacles overloads when the Gravity has no
        /// ObstacleList, so callers can still loop over Count without a null check.
        /// </summary>
        readonly FastClearList<Sprite> emptyList;
        /// <summary>
        /// Reuse buffers for the obstacle handler: the outer loop of CheckAndFixBottomObstacles
        /// reads checkAndFix while the nested CheckBottom, CheckRight and CheckLeft calls get
        /// checkBottom, so those lookups are handed a different buffer from the one still being
        /// iterated.
        /// </summary>
        readonly FastClearList<Sprite> checkAndFix;
        readonly FastClearList<Sprite> checkBottom;

        public Collisions(Level level, IObstacleHandler obstacles, Tile[,] collisions)
        {
            this.level = level;
            this.obstacles = obstacles;
            this.collisions = collisions;

            this.emptyList = new FastClearList<Sprite>(0);
            this.checkAndFix = new FastClearList<Sprite>(100);
            this.checkBottom = new FastClearList<Sprite>(100);
        }

        /// <summary>
        /// Moves s along with any obstacle sprite its bottom detector rests on, and lets a
        /// non-platform obstacle moving sideways or downward drag s through its side or top
        /// detectors. The displacement applied is the obstacle's last recorded movement, EarlierX/Y
        /// minus EarliestX/Y. Nothing happens when g.ObstacleList is null.
        /// </summary>
        public void CheckAndFixBottomObstacles(Sprite s, Gravity g)
        {
            if (g.ObstacleList != null)
            {
                // Search area is the detector box grown 16 pixels on every side: x from the left
                // detector, y from the top detector, width from the bottom detector and height
                // from the right detector, each plus 32. E.g. detectorLeft.X 2 and
                // detectorBottom.Width 12 at s.X 100 give X 86 and width 44.
                Rectangle colRect = new Rectangle(
                    s.X + g.detectorLeft.X - 16, s.Y + g.detectorTop.Y - 16, g.detectorBottom.Width + 32, g.detectorRight.Height + 32);

                FastClearList<Sprite> obstacles = GetObstacles(colRect, g, checkAndFix);

                for (int i = 0; i < obstacles.Count; i++)
                {
                    Sprite obstacle = obstacles[i];
                    if (obstacle.ObstacleCollisionList != null)
                    {
                        // Skips s itself and obstacles that are inactive or have obstacle
                        // collision disabled.
                        if (!CanCollide(s, obstacle))
                        {
                            continue;
                        }

                        // If the object has not yet been updated, update it so we can stand on it.
                        // This affects obstacles that come after s in the Sprites list.
                        if (!obstacle.HasBeenUpdated)
                        {
                            obstacle.HasBeenUpdated = true;
                            obstacle.Update(0.0);
                            // Shifts the position history one step so EarlierX/Y hold the position
                            // after this update and EarliestX/Y the one recorded before, making
                            // offsetX/offsetY below the movement of this update.
                            obstacle.EarliestY = obstacle.EarlierY;
                            obstacle.EarlierY = obstacle.Y;
                            obstacle.EarliestX = obstacle.EarlierX;
                            obstacle.EarlierX = obstacle.X;
                        }

                        // E.g. a lift that went from Y 200 to 198 gives offsetY = -2, so a rider
                        // on it is lifted by 2.
                        int offsetX = obstacle.EarlierX - obstacle.EarliestX;
                        int offsetY = obstacle.EarlierY - obstacle.EarliestY;

                        // Rider position as if it had already followed the obstacle; the detectors
                        // below are tested there, while s itself moves only once a contact is
                        // found.
                        int y = s.Y + offsetY;
                        int x = s.X + offsetX;

                        // Bottom detector stretched 2 pixels down so a rider sitting exactly on
                        // the obstacle's top still overlaps it; XNA Intersects does not count
                        // rectangles whose edges only touch.
                        Rectangle bottomDetector = new Rectangle(x + g.detectorBottom.X, y + g.detectorBottom.Y, g.detectorBottom.Width, g.detectorBottom.Height + 2);
                        for (int j = 0; j < obstacle.ObstacleCollisionList.Length; j++)
                        {
                            Rectangle ob = ObstacleCollisionRect(j, obstacle);
                            if (bottomDetector.Intersects(ob))
                            {
                                // A platform rectangle is skipped when g.MaxHeight is greater than
                                // its top ob.Y; the continue also skips the side and top tests
                                // below for that rectangle.
                                if (obstacle.IsPlatform && g.MaxHeight > ob.Y) continue;
                                // There was a collision!

                                g.collision[3] = true;
                                // The rider takes the vertical offset first; if CheckBottom then
                                // finds no ground, as when the obstacle moved down, one extra
                                // pixel keeps it in contact.
                                s.Y += offsetY;

                                if (!CheckBottom(s, g, checkBottom))
                                {
                                    s.Y += 1;
                                }

                                // Horizontal carry is applied, then the side probes run and the
                                // move is undone when the side facing the motion reports a wall:
                                // index 0 for positive offsetX, 2 for negative.
                                s.X += offsetX;

                                if (!g.IgnoreHorizontalCollisions)
                                {
                                    CheckRight(s, g, checkBottom);
                                    CheckLeft(s, g, checkBottom);
                                    if ((offsetX > 0 && g.collision[0]) || (offsetX < 0 && g.collision[2]))
                                    {
                                        s.X -= offsetX;
                                    }
                                }

                                // Copies the obstacle's fractional position so rider and obstacle
                                // keep the same sub-pixel offset; e.g. obstacle.PreciseX 120.75
                                // with s.X 130 gives 130.75.
                                s.PreciseX = s.X + (obstacle.PreciseX % 1);
                                s.PreciseY = s.Y + (obstacle.PreciseY % 1);
                            }

                            // Solid obstacles also push: this runs for every rectangle of the
                            // obstacle whether or not the bottom contact above was found.
                            if (!obstacle.IsPlatform)
                            {
                                if (offsetX != 0)
                                {
                                    Rectangle rightT = new Rectangle(x + g.detectorRight.X, y + g.detectorRight.Y, g.detectorRight.Width, g.detectorRight.Height);
                                    // The left detector is shifted one pixel left so an obstacle
                                    // flush against the rider's left side still intersects.
                                    Rectangle leftT = new Rectangle(x + g.detectorLeft.X - 1, y + g.detectorLeft.Y, g.detectorLeft.Width, g.detectorLeft.Height);
                                    bool hitHorizontalObstacle = false;
                                    if (leftT.Intersects(ob))
                                    {
                                        // An obstacle on the left moving right pushes the rider
                                        // right unless the right side is already blocked;
                                        // CheckRight and CheckLeft then refresh g.collision[0] and
                                        // [2].
                                        if (offsetX > 0 && !g.collision[0])
                                        {
                                            s.X += offsetX;
                                            CheckRight(s, g, checkBottom);
                                            CheckLeft(s, g, checkBottom);
                                            hitHorizontalObstacle = true;
                                        }
                                    }

                                    if (rightT.Intersects(ob))
                                    {
                                        // Mirror case: an obstacle on the right moving left pushes
                                        // the rider left unless the left side is blocked.
                                        if (offsetX < 0 && !g.collision[2])
                                        {
                                            s.X += offsetX;
                                            CheckRight(s, g, checkBottom);
                                            CheckLeft(s, g, checkBottom);
                                            hitHorizontalObstacle = true;
                                        }
                                    }

                                    if (hitHorizontalObstacle)
                                    {
                                        s.PreciseX = s.X + (obstacle.PreciseX % 1);
                                    }
                                }

                                // Top detector shifted one pixel up so an obstacle directly above
                                // counts; a hit sets the ceiling flag and, when the obstacle moves
                                // down and no ground was flagged, pushes the rider down by
                                // offsetY.
                                Rectangle topT = new Rectangle(x + g.detectorTop.X, y + g.detectorTop.Y - 1, g.detectorTop.Width, g.detectorTop.Height);

                                if (topT.Intersects(ob))
                                {
                                    g.collision[1] = true;

                                    if (offsetY > 0 && !g.collision[3])
                                    {
                                        s.Y += offsetY;
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Walks up from currentY one pixel at a time while the point (currentX, minY +
        /// detectorBottom.Y) is solid in g.collisionMap, and returns the first minY where it is
        /// free; only tiles are tested, not obstacle sprites. E.g. detectorBottom.Y 20, currentY
        /// 100, solid at y 120 and 119 but not 118: minY ends at 98. If the climb passes y 0 it
        /// stops and returns -1.
        /// </summary>
        public int FixBottomOnePixel(int currentX, int currentY, Sprite s, Gravity g)
        {
            bool fix = false;
            bool foundFloor = false;
            int minY = currentY;

            currentY += g.detectorBottom.Y;

            do
            {
                if (fix)
                {
                    foundFloor = true;
                    minY--;
                    currentY = minY + g.detectorBottom.Y;
                }

                // With IgnorePlatforms only Obstacle tiles stop the climb; otherwise platforms
                // count under the MaxHeight rule of IsObstacleOrPlatformTile with offset 0.
                fix = ((!g.IgnorePlatforms && IsObstacleOrPlatformTile(currentX, currentY, g, 0)) || (g.IgnorePlatforms && IsObstacleTile(currentX, currentY, g))) && !(minY < 0);
            } while (fix);

            if (!foundFloor)
            {
                // int.MaxValue, rather than currentY, marks that the starting point was already
                // clear.
                minY = int.MaxValue;
            }

            return minY;
        }

        /// <summary>
        /// Raises s one pixel per pass while the row at detectorBottom.Y - 1, spanning the bottom
        /// detector's width, touches an obstacle tile, an eligible platform tile or an obstacle
        /// sprite. Each pass restarts the scan from the detector's left end. Leaving the map, in
        /// either direction, ends the raising with s where it is.
        /// </summary>
        public void FixBottom(Sprite s, Gravity g, FastClearList<Sprite> reuse = null)
        {
            bool inFloor = false;
            int checkX1 = s.X + g.detectorBottom.X;
            int checkX2 = s.X + g.detectorBottom.X + g.detectorBottom.Width;
            int checkX = checkX1;
            // Probe row is one above the row CheckBottom tests, so s is raised until that higher
            // row is clear.
            int checkY = s.Y + g.detectorBottom.Y - 1;
            do
            {
                if (inFloor)
                {
                    s.Y--;
                    checkX = checkX1;
                    checkY = s.Y + g.detectorBottom.Y - 1;
                }
                inFloor = false;

                int gridY = GridY(checkY);
                int gridX = GridX(checkX);

                if (IsOutsideMap(gridX, gridY, g))
                {
                    return;
                }

                bool hasBeenSet = false;
                do
                {
                    if (hasBeenSet)
                    {
                        gridX = GridX(checkX);
                        if (IsOutsideMapX(gridX, g))
                        {
                            return;
                        }
                    }

                    // A probe row below the grid's last row ends the raising.
                    if (gridY > g.collisionMap.GetUpperBound(0))
                    {
                        return;
                    }

                    Tile t = g.collisionMap[gridY, gridX];

                    // When s is falling or resting (force >= 0) and g.OnlyFloors is set, tiles not
                    // flagged isFloor are passed over.
                    if (t != null && !(g.force >= 0 && g.OnlyFloors && !t.isFloor))
                    {
                        // A platform tile holds the sprite only if platforms are not ignored and
                        // g.MaxHeight <= gridY * tileHeight, the tile's top pixel row; e.g. with
                        // 16-pixel rows, row 10 starts at 160, so MaxHeight 150 qualifies and 170
                        // does not.
                        bool isPlatform = t.colType == CollisionType.Platform && !g.IgnorePlatforms && g.MaxHeight <= gridY * Tile.tileHeight;

                        if (!t.fineDetection)
                        {
                            if (t.colType == CollisionType.Obstacle || isPlatform)
                            {
                                inFloor = true;
                            }

                            // Coarse tiles are tested once: checkX jumps to the first pixel of the
                            // next column.
                            while (checkX / Tile.tileWidth == gridX) { checkX++; }
                            gridX++;
                        }
                        else
                        {
                            // In-tile pixel clamped to 0..tileWidth-1 and 0..tileHeight-1 so it
                            // always indexes the tile's fine map.
                            int checkXtile = Math.Min(Math.Max(checkX - gridX * Tile.tileWidth, 0), Tile.tileWidth - 1);
                            int checkYtile = Math.Min(Math.Max(checkY - gridY * Tile.tileHeight, 0), Tile.tileHeight - 1);
                            if (t.collisionMap[checkYtile, checkXtile])
                            {
                                if (t.colType == CollisionType.Obstacle || isPlatform)
                                {
                                    inFloor = true;
                                }
                            }

                            // Fine tiles are sampled pixel by pixel; hasBeenSet makes the next
                            // pass recompute gridX from checkX.
                            hasBeenSet = true;
                        }
                    }
                    else
                    {
                        while (checkX / Tile.tileWidth == gridX) { checkX++; }
                        gridX++;
                        if (IsOutsideMapX(gridX, g))
                        {
                            return;
                        }
                    }

                    checkX++;
                } while (!inFloor && checkX <= checkX2 && checkY >= 0);

                // Obstacle sprites are fetched on every pass but scanned only when the tiles found
                // no floor.
                FastClearList<Sprite> checkObstacles = GetObstacles(s, g, reuse);
                if (!inFloor && checkObstacles != null)
                {
                    Rectangle bottomDetector = CreateDetector(s, g.detectorBottom);

                    for (int i = 0; i < checkObstacles.Count; i++)
                    {
                        Sprite obstacle = checkObstacles[i];
                        if (CanCollide(s, obstacle))
                        {
                            for (int j = 0; j < obstacle.ObstacleCollisionList.Length; j++)
                            {
                                Rectangle ob = ObstacleCollisionRect(j, obstacle);
                                // Moving the obstacle rectangle down one pixel is the same as
                                // testing the detector one pixel higher, matching the tile probe
                                // row detectorBottom.Y - 1.
                                ob.Y += 1;
                                if (Collision(bottomDetector, ob, g, obstacle))
                                {
                                    inFloor = true;
                                    break;
                                }
                            }

                            if (inFloor)
                            {
                                break;
                            }
                        }
                    }
                }
            } while (inFloor && checkY >= 0);
        }

        /// <summary>
        /// True when a falling or resting sprite (force &gt;= 0) has its bottom detector, stretched
        /// two pixels downward, on one of the obstacle's rectangles under Collision's platform
        /// rule, and neither side detector, taken one pixel lower, touches the obstacle's
        /// collisionRect. sprite.Y is raised by one for the test and restored before returning, so
        /// the sprite ends where it started. Returns false when sGravity is null.
        /// </summary>
        public static bool StandingOn(Sprite sprite, Gravity sGravity, Sprite obstacle)
        {
            Gravity g = sGravity;

            bool stand = false;
            if (g != null && g.force >= 0)
            {
                sprite.Y += 1;

                Rectangle l = CreateDetector(sprite, g.detectorLeft), r = CreateDetector(sprite, g.detectorRight);
                // Since sprite.Y was just increased, Y - 1 puts the detector top back at its usual
                // row, and Height + 2 reaches two pixels below its usual bottom.
                Rectangle bottomDetector = new Rectangle(sprite.X + g.detectorBottom.X, sprite.Y + g.detectorBottom.Y - 1, g.detectorBottom.Width, g.detectorBottom.Height + 2);
                if (CanCollide(sprite, obstacle))
                {
                    for (int j = 0; j < obstacle.ObstacleCollisionList.Length; j++)
                    {
                        Rectangle ob = ObstacleCollisionRect(j, obstacle);

                        if (Collision(bottomDetector, ob, sGravity, obstacle))
                        {
                            stand = true;
                        }
                    }

                    if (stand)
                    {
                        // Side contact with the obstacle cancels standing, so touching it from the
                        // side is not treated as being on top.
                        if (l.Intersects(obstacle.collisionRect) || r.Intersects(obstacle.collisionRect))
                        {
                            stand = false;
                        }
                    }
                }

                sprite.Y -= 1;
            }
            return stand;
        }

        public static bool StandingOn(Sprite sprite, Sprite obstacle)
        {
            // The other overload returns false when this is null.
            var g = sprite.GetAnimator<Gravity>();
            return StandingOn(sprite, g, obstacle);
        }

        /// <summary>
        /// Sets and returns g.collision[3]: whether the single row at s.Y + detectorBottom.Y, from
        /// the detector's left end to checkX2, meets ground in g.collisionMap, and otherwise
        /// whether an obstacle sprite overlaps the bottom detector. The flag is cleared first, so
        /// each early return for leaving the map leaves it false.
        /// </summary>
        public bool CheckBottom(Sprite s, Gravity g, FastClearList<Sprite> reuse = null)
        {
            int checkX1 = s.X + g.detectorBottom.X;
            int checkX2 = s.X + g.detectorBottom.X + g.detectorBottom.Width;
            int checkX = checkX1;
            int checkY = s.Y + g.detectorBottom.Y;

            g.collision[3] = false;

            int gridY = GridY(checkY);
            int gridX = GridX(checkX);

            int testX = gridX;
            int testY = gridY;

            if (IsOutsideMap(testX, testY, g))
            {
                return g.collision[3] = false;
            }

            bool hasBeenSet = false;
            do
            {
                if (hasBeenSet)
                {
                    gridX = GridX(checkX);
                    if (IsOutsideMapX(gridX, g)) { return g.collision[3] = false; }
                }

                if (IsOutsideMap(gridX, gridY, g.collisionMap)) { return g.collision[3] = false; }
                Tile t = g.collisionMap[gridY, gridX];

                //If force is downward, or only floor tiles are being checked, and the tile isn't a floor, skip it
                bool skipTile = t == null || (g.IgnoreSlopes == true && t.slope == true) || (g.force >= 0 && g.OnlyFloors && !t.isFloor);

                if (!skipTile && t.fineDetection)
                {
                    // In-tile pixel clamped to 0..15 of the tile's fine map.
                    int checkXtile = Math.Min(Math.Max(checkX - gridX * Tile.tileWidth, 0), 15);
                    int checkYtile = Math.Min(Math.Max(checkY - gridY * Tile.tileHeight, 0), 15);

                    if (t.collisionMap[checkYtile, checkXtile])
                    {
                        // Unlike PlatformCollision, this platform test includes the pixel row
                        // inside the tile: e.g. row 10 of 16-pixel rows at in-tile pixel 4 needs
                        // MaxHeight <= 164.
                        if (t.colType == CollisionType.Obstacle || (t.colType == CollisionType.Platform && !g.IgnorePlatforms && g.MaxHeight <= gridY * Tile.tileHeight + checkYtile))
                        {
                            return g.collision[3] = true;
                        }
                    }
                    hasBeenSet = true;
                }
                else
                {
                    if (!skipTile && (t.colType == CollisionType.Obstacle || PlatformCollision(g, t, gridY)))
                    {
                        return g.collision[3] = true;
                    }

                    // Stops on the last pixel of the current column; the checkX++ at the end of
                    // the pass then lands on the first pixel of the next column, matching gridX++.
                    while (checkX / Tile.tileWidth == gridX) { checkX++; }
                    checkX--;
                    gridX++;
                }

                checkX++;
            } while (!g.collision[3] && checkX <= checkX2);

            if (!g.collision[3])
            {
                Rectangle bottomDetector = CreateDetector(s, g.detectorBottom);
                // Falls back to obstacle sprites within the bottom detector; platform sprites
                // among them count only under the IgnorePlatforms and MaxHeight rule applied by
                // Collision.
                return (g.collision[3] = SpriteCollision(s, g.detectorBottom, GetObstacles(bottomDetector, g, reuse), g));
            }

            return false;
        }

        /// <summary>
        /// A platform tile blocks only when platforms are not ignored and g.MaxHeight is at or
        /// above its top row gridY * tileHeight; e.g. with 16-pixel rows, row 10 needs MaxHeight
        /// &lt;= 160.
        /// </summary>
        private bool PlatformCollision(Gravity g, Tile t, int gridY)
        {
            return t.colType == CollisionType.Platform && !g.IgnorePlatforms && !(g.MaxHeight > gridY * Tile.tileHeight);
        }

        /// <summary>
        /// Rectangle-based counterpart of FixBottom: raises colRect one pixel per pass while the
        /// row just above it meets an obstacle or platform tile, or an enabled, active obstacle
        /// sprite that passes the maxHeight platform rule. Meeting a fine-detection tile instead
        /// moves colRect down one pixel and, through reached, ends the passes.
        /// </summary>
        public void FixBottom(ref Rectangle colRect, int maxHeight, SortedList<string, Sprite> obstacleList, Tile[,] collisionMap)
        {
            bool inFloor = false;
            int checkX1 = colRect.X;
            int checkX2 = colRect.Right;
            int checkX = checkX1;
            int checkY = colRect.Y - 1;
            bool reached = false;
            do
            {
                if (inFloor)
                {
                    colRect.Y--;
                    checkX = checkX1;
                    checkY = colRect.Y - 1;
                }
                inFloor = false;

                int gridY = GridY(checkY);
                int gridX = GridX(checkX);

                // Leaving the map at the probe's left end returns with colRect as it is.
                if (IsOutsideMap(gridX, gridY, collisionMap))
                {
                    return;
                }

                do
                {
                    Tile t = collisionMap[gridY, gridX];

                    if (t != null && t.fineDetection)
                    {
                        colRect.Y++;
                        inFloor = true;
                        reached = true;
                        // -1 in checkX is the marker that ends the inner scan.
                        checkX = -1;
                    }
                    else
                    {
                        if (t != null && (t.colType == CollisionType.Obstacle || t.colType == CollisionType.Platform))
                        {
                            inFloor = true;
                        }

                        while (checkX / Tile.tileWidth == gridX) { checkX++; }
                        gridX++;
                    }

                    if (checkX != -1 && checkX < checkX2)
                    {
                        checkX = checkX2;
                    }
                    else
                    {
                        checkX = -1;
                    }
                } while (!inFloor && checkX != -1 && checkY >= 0);

                // Also check that it is not standing on an obstacle - required in the case of positional error
                FastClearList<Sprite> c = GetObstacles(colRect);
                if (!inFloor && c != null)
                {
                    for (int i = 0; i < c.Count; i++)
                    {
                        Sprite obstacle = c[i];
                        for (int j = 0; j < obstacle.ObstacleCollisionList.Length; j++)
                        {
                            Rectangle ob = ObstacleCollisionRect(j, obstacle);
                            ob.Y += 1;
                            if (colRect.Intersects(ob) && obstacle.ObstacleEnabled && obstacle.Active)
                            {
                                // Platform rectangles whose top lies above maxHeight, i.e.
                                // maxHeight > ob.Y, are skipped.
                                if (obstacle.IsPlatform && maxHeight > ob.Y) continue;

                                inFloor = true;
                                break;
                            }
                        }

                        if (inFloor)
                        {
                            break;
                        }
                    }
                }

                // After a fine tile was met, no further pass runs even though inFloor was set.
                if (reached)
                {
                    inFloor = false;
                }
            } while (inFloor && checkY >= 0);
        }

        /// <summary>
        /// Looks for ground on colRect's top row and, when found, moves colRect.Y onto it: to the
        /// top row of a coarse Obstacle or Platform tile, to the highest value FindMinYAtXforTile
        /// reports across the scanned columns of a fine tile, or to the top of the first
        /// overlapping obstacle rectangle. Platform tiles count here without any height rule;
        /// maxHeight applies only to platform sprites. Returns false off-map or when nothing is
        /// found.
        /// </summary>
        public bool CheckBottom(ref Rectangle colRect, int maxHeight, FastClearList<Sprite> obstacles, Tile[,] collisionMap)
        {
            int checkX1 = colRect.X;
            int checkX2 = colRect.Right;
            int checkX = checkX1;
            int checkY = colRect.Y;

            int gridY = GridY(checkY);
            int gridX = GridX(checkX);

            if (IsOutsideMap(gridX, gridY, collisionMap))
            {
                return false;
            }

            bool hasBeenSet = false;
            bool inFloor = false;
            do
            {
                if (hasBeenSet)
                {
                    gridX = GridX(checkX);
                    if (IsOutsideMapX(gridX)) { return false; }
                }

                Tile t = collisionMap[gridY, gridX];

                if (t != null && t.fineDetection)
                {
                    int colCellStartX = gridX * Tile.tileWidth;
                    int checkXtile = Math.Min(Math.Max(checkX - colCellStartX, 0), 15);

                    if (t.colType == CollisionType.Obstacle || t.colType == CollisionType.Platform)
                    {
                        int colCellStartY = gridY * Tile.tileHeight;
                        // Starts at the bottom of the tile cell so Math.Min below can only move it
                        // up to the highest surface found.
                        colRect.Y = colCellStartY + Tile.tileHeight;

                        // Scans every remaining column up to checkX2; columns past this tile's
                        // right edge clamp to its last column, 15.
                        while (checkX <= checkX2)
                        {
                            int minY = FindMinYAtXforTile(t, checkXtile);

                            colRect.Y = Math.Min(colRect.Y, colCellStartY + minY);

                            inFloor = true;

                            checkX++;
                            checkXtile = Math.Min(Math.Max(checkX - colCellStartX, 0), 15);
                        }
                    }

                    hasBeenSet = true;
                }
                else
                {
                    if (t != null && (t.colType == CollisionType.Obstacle || t.colType == CollisionType.Platform))
                    {
                        colRect.Y = gridY * Tile.tileHeight;
                        return true;
                    }

                    while (checkX / Tile.tileWidth == gridX) { checkX++; }
                    gridX++;
                    if (IsOutsideMapX(gridX)) { return false; }
                }

                checkX++;
            } while (!inFloor && checkX <= checkX2);

            if (!inFloor && obstacles != null)
            {
                for (int i = 0; i < obstacles.Count; i++)
                {
                    Sprite obstacle = obstacles[i];

                    if (obstacle.ObstacleEnabled && obstacle.Active)
                    {
                        for (int j = 0; j < obstacle.ObstacleCollisionList.Length; j++)
                        {
                            Rectangle ob = ObstacleCollisionRect(j, obstacle);
                            if (colRect.Intersects(ob))
                            {
                                // Platform rectangles count only when maxHeight is not greater
                                // than their top.
                                if (obstacle.IsPlatform && maxHeight > ob.Y) continue;
                                colRect.Y = ob.Y;
                                return true;
                            }
                        }
                    }
                }
            }

            return inFloor;
        }

        /// <summary>
        /// Same lookup as GetObstacles(Rectangle), with no reuse list.
        /// </summary>
        public FastClearList<Sprite> GetCollidableSprites(Rectangle rect)
        {
            return obstacles.GetCollidableSprites(rect, null);
        }

        /// <summary>
        /// Same lookup as GetObstacles(Sprite), with no reuse list.
        /// </summary>
        public FastClearList<Sprite> GetCollidableSprites(Sprite s)
        {
            return obstacles.GetCollidableSprites(s, null);
        }

        /// <summary>
        /// Climbs from the bottom row 15 while the pixel in column x is solid and returns the first
        /// row that is not, or 0 when rows 15 to 1 are all solid; row 0 is never tested. E.g. rows
        /// 10 to 15 solid and row 9 clear returns 9.
        /// </summary>
        private int FindMinYAtXforTile(Tile t, int x)
        {
            int tileY = 15;

            while (tileY > 0 && t.collisionMap[tileY, x])
            {
                tileY--;
            }

            return tileY;
        }

        /// <summary>
        /// Sets and returns g.collision[1], the ceiling flag. A top detector above y 0 counts as a
        /// hit, so the map's top edge acts as a ceiling; off the sides or bottom it returns false.
        /// Only Obstacle tiles block; platform tiles never do. The tile scan samples the column
        /// under the detector's left end and then the one under checkX2.
        /// </summary>
        public bool CheckTop(Sprite s, Gravity g, FastClearList<Sprite> reuse = null)
        {
            int checkX1 = s.X + g.detectorTop.X;
            int checkX2 = s.X + g.detectorTop.X + g.detectorTop.Width;
            int checkX = checkX1;
            int checkY = s.Y + g.detectorTop.Y;

            g.collision[1] = false;
            if (checkY < 0) { return g.collision[1] = true; }

            int gridY = GridY(checkY);
            if (IsOutsideMapY(gridY, g)) { return false; }

            do
            {
                int gridX = GridX(checkX);
                if (IsOutsideMapX(gridX, g)) { return false; }

                Tile t = g.collisionMap[gridY, gridX];

                //If force is downward with only floors or the tile is not flagged as a floor then ignore.
                if (t != null && !(g.IgnoreSlopes == true && t.slope == true) && (!(g.force >= 0) || !g.OnlyFloors || t.isFloor))
                {
                    if (!t.fineDetection)
                    {
                        if (t.colType == CollisionType.Obstacle)
                        {
                            return g.collision[1] = true;
                        }

                        while (checkX / Tile.tileWidth == gridX) { checkX++; }
                    }
                    else
                    {
                        if (t.colType == CollisionType.Obstacle)
                        {
                            int checkXtile = Math.Max(checkX - gridX * Tile.tileWidth, 0);
                            int checkYtile = Math.Max(checkY - gridY * Tile.tileHeight, 0);

                            if (t.collisionMap[checkYtile, checkXtile])
                            {
                                return g.collision[1] = true;
                            }
                        }
                    }
                }

                // After the first sample the scan jumps straight to checkX2; a value past checkX2
                // ends the loop.
                if (checkX < checkX2)
                    checkX = checkX2;
                else
                    checkX = checkX2 + 1;

            } while (!g.collision[1] && checkX <= checkX2);

            if (!g.collision[1])
            {
                // Falls back to obstacle sprites near s, tested against the top detector with
                // Collision's platform rule.
                return g.collision[1] = SpriteCollision(s, g.detectorTop, GetObstacles(s, g, reuse), g);
            }

            return false;
        }

        public bool CheckRight(Sprite s, Gravity g, FastClearList<Sprite> reuse = null)
        {
            // Direction 0 is the right flag, tested along the detector's right edge.
            return CheckSideDetector(s, g, 0, g.detectorRight, reuse);
        }

        public bool CheckLeft(Sprite s, Gravity g, FastClearList<Sprite> reuse = null)
        {
            // Direction 2 is the left flag, tested along the detector's left x.
            return CheckSideDetector(s, g, 2, g.detectorLeft, reuse);
        }

        /// <summary>
        /// Samples one column of pixels at the detector's right edge (direction 0) or left x
        /// (otherwise), from its top down to checkY2 in steps of 16, with the last step clamped to
        /// land exactly on checkY2. Only Obstacle tiles block. E.g. a detector spanning 0..40 at
        /// s.Y 100 samples y 100, 116, 132 and 140. Obstacle sprites are checked only when no tile
        /// blocked.
        /// </summary>
        private bool CheckSideDetector(Sprite s, Gravity g, int direction, Rectangle detector, FastClearList<Sprite> reuse = null)
        {
            int checkY1 = s.Y + detector.Y;
            int checkY2 = s.Y + detector.Y + detector.Height;
            int checkX = direction == 0 ? (s.X + detector.X + detector.Width) : (s.X + detector.X);
            int checkY = checkY1;

            int gridX = GridX(checkX);
            int gridY = GridY(checkY);

            // A start point off the map clears the flag and reports no wall; gridX stays fixed for
            // the whole column.
            if (IsOutsideMap(gridX, gridY, g))
            {
                return g.collision[direction] = false;
            }

            g.collision[direction] = false;

            do
            {
                gridY = GridY(checkY);
                // gridY is recomputed for each sample, and leaving the map vertically ends with no
                // wall.
                if (IsOutsideMapY(gridY, g)) { return g.collision[direction] = false; }

                Tile t = g.collisionMap[gridY, gridX];
                if (t != null)
                {
                    // If the force is downward, only floor tiles count
                    if (!(g.IgnoreSlopes == true && t.slope == true) && !(g.force >= 0 && g.OnlyFloors && !t.isFloor))
                    {
                        if (!t.fineDetection)
                        {
                            if (t.colType == CollisionType.Obstacle)
                            {
                                return g.collision[direction] = true;
                            }
                        }
                        else
                        {
                            if (t.colType == CollisionType.Obstacle)
                            {
                                int checkXtile = Math.Min(Math.Max(checkX - gridX * Tile.tileWidth, 0), Tile.tileWidth - 1);
                                int checkYtile = Math.Min(Math.Max(checkY - gridY * Tile.tileHeight, 0), Tile.tileHeight - 1);
                                if (t.collisionMap[checkYtile, checkXtile])
                                {
                                    return g.collision[direction] = true;
                                }
                            }
                        }
                    }
                }

                if (checkY < checkY2) { checkY = Math.Min(checkY2, checkY + 16); }
                else { checkY = checkY2 + 1; }
            } while (!g.collision[direction] && checkY <= checkY2);

            if (!g.collision[direction])
            {
                // SideSpriteCollision ignores platform sprites, so platforms never block sideways.
                return g.collision[direction] = SideSpriteCollision(s, detector, GetObstacles(s, g, reuse), g);
            }

            return false;
        }

        /// <summary>
        /// Any overlap of the side detector with a rectangle of a collidable non-platform obstacle
        /// gives true.
        /// </summary>
        private static bool SideSpriteCollision(Sprite s, Rectangle detector, FastClearList<Sprite> obstacles, Gravity grav)
        {
            Rectangle side = CreateDetector(s, detector);

            for (int i = 0; i < obstacles.Count; i++)
            {
                Sprite obstacle = obstacles[i];

                if (CanCollide(s, obstacle))
                {
                    for (int j = 0; j < obstacle.ObstacleCollisionList.Length; j++)
                    {
                        Rectangle ob = ObstacleCollisionRect(j, obstacle);

                        if (ObstacleOnlyCollision(side, ob, grav, obstacle))
                        {
                            return true;
                        }
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// True at the first collidable obstacle rectangle that overlaps the detector and passes
        /// Collision's platform rule.
        /// </summary>
        private static bool SpriteCollision(Sprite s, Rectangle detector, FastClearList<Sprite> obstacles, Gravity grav)
        {
            Rectangle bottomDetector = CreateDetector(s, detector);

            for (int i = 0; i < obstacles.Count; i++)
            {
                Sprite obstacle = obstacles[i];

                if (CanCollide(s, obstacle))
                {
                    for (int j = 0; j < obstacle.ObstacleCollisionList.Length; j++)
                    {
                        Rectangle ob = ObstacleCollisionRect(j, obstacle);

                        if (Collision(bottomDetector, ob, grav, obstacle))
                        {
                            return true;
                        }
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Grid-cell entry point taking the Shift as its name: e.g. cells 2..5 across and 1..3 down
        /// give rect (32, 16, 48, 32). Enum.Parse throws ArgumentException for a name that is not a
        /// Shift member.
        /// </summary>
        public void AddColsAndMoveStuff(int gridminx, int gridminy, int gridmaxx, int gridmaxy, string shiftStr)
        {
            int initX = gridminx * 16;
            int initY = gridminy * 16;
            int destX = gridmaxx * 16;
            int destY = gridmaxy * 16;

            Rectangle rect = new Rectangle(initX, initY, destX - initX, destY - initY);
            Shift shift = (Shift)Enum.Parse(typeof(Shift), shiftStr);

            AddCollisionsAndMoveCharacters(rect, shift);
        }

        /// <summary>
        /// Fills rect with solid tiles, then applies ShiftTheUsualSuspects to a cell-aligned area.
        /// checkRect snaps to whole cells, adds one cell to the right and below, and 5 pixels of
        /// margin on the left and right. E.g. rect (20, 30, 10, 10): initX 16, destX 32, initY 16,
        /// destY 48, so checkRect is (11, 16, 26, 32).
        /// </summary>
        public void AddCollisionsAndMoveCharacters(Rectangle rect, Shift shift, bool isFloor = true)
        {
            int initX = (rect.X / 16) * 16;
            int destX = (rect.Right / 16) * 16 + 16;
            int initY = (rect.Top / 16) * 16;
            int destY = (rect.Bottom / 16) * 16 + 16;

            Rectangle checkRect = new Rectangle(
                initX - 5, initY, destX - initX + 10, destY - initY);

            AddCollisions(rect, isFloor);

            ShiftTheUsualSuspects(checkRect, shift);
        }

        /// <summary>
        /// Applies ShiftAwayFromRectangle to the hero, every gunner, and the sprites the pickup
        /// searcher reports near rect that have a Gravity animator; null or non-overlapping sprites
        /// are left alone by that method.
        /// </summary>
        public void ShiftTheUsualSuspects(Rectangle rect, Shift shift)
        {
            ShiftAwayFromRectangle(rect, shift, level.hero);

            foreach (Sprite sprite in level.gunnerList)
            {
                ShiftAwayFromRectangle(rect, shift, sprite);
            }

            if (level.pickupSearcher != null)
            {
                FastClearList<Sprite> sprites = level.pickupSearcher.GetCloseSprites(rect);

                foreach (Sprite sprite in sprites)
                {
                    if (sprite.HasAnimator<Gravity>())
                    {
                        ShiftAwayFromRectangle(rect, shift, sprite);
                    }
                }
            }
        }

        /// <summary>
        /// Repositions a sprite overlapping rect, clamping its X or Y against the value at which
        /// its detector (or its collisionDefinition when it has no Gravity) lines up with the
        /// chosen edge of rect. Horizontal and Vertical first pick a side from the sprite's
        /// collision centre and recurse once with that direction.
        /// </summary>
        public void ShiftAwayFromRectangle(Rectangle rect, Shift shift, Sprite sprite)
        {
            if (sprite == null) { return; }
            if (!sprite.CollidesWith(rect)) { return; }

            int cX = sprite.collisionRect.Center.X;
            int cY = sprite.collisionRect.Center.Y;

            switch (shift)
            {
                case Shift.Horizontal:
                    // E.g. centre x 170 in a rect spanning 160..200 gives dL 10 and dR 30, so Left
                    // is used; equal distances choose Right.
                    int dR = Utility.Abs(cX - rect.Right);
                    int dL = Utility.Abs(cX - rect.Left);
                    if (dL < dR)
                    {
                        ShiftAwayFromRectangle(rect, Shift.Left, sprite);
                    }
                    else
                    {
                        ShiftAwayFromRectangle(rect, Shift.Right, sprite);
                    }
                    break;
                case Shift.Vertical:
                    // Equal distances choose Up.
                    int dB = Utility.Abs(cY - rect.Bottom);
                    int dT = Utility.Abs(cY - rect.Top);
                    if (dB < dT)
                    {
                        ShiftAwayFromRectangle(rect, Shift.Down, sprite);
                    }
                    else
                    {
                        ShiftAwayFromRectangle(rect, Shift.Up, sprite);
                    }
                    break;
                case Shift.Left:
                    // E.g. rect.Left 160 and detectorRight.Right 24 give 136, the X at which the
                    // detector's right edge meets rect.Left; it is combined with the current X
                    // through Utility.Max.
                    Gravity g = sprite.GetAnimator<Gravity>();
                    int left = rect.Left;
                    if (g != null)
                        sprite.X = Utility.Max(sprite.X, left - g.detectorRight.Right);
                    else
                        sprite.X = Utility.Max(sprite.X, left - sprite.collisionDefinition.Right);
                    break;
                case Shift.Right:
                    // The X at which the left detector's left edge meets rect.Right, combined with
                    // the current X through Utility.Min.
                    Gravity g2 = sprite.GetAnimator<Gravity>();
                    int right = rect.Right;
                    if (g2 != null)
                        sprite.X = Utility.Min(sprite.X, right - g2.detectorLeft.Left);
                    else
                        sprite.X = Utility.Min(sprite.X, right - sprite.collisionDefinition.Left);
                    break;
                case Shift.Down:
                    // The Y at which the top detector's top edge meets rect.Bottom, combined with
                    // the current Y through Utility.Min.
                    Gravity g3 = sprite.GetAnimator<Gravity>();
                    int bottom = rect.Bottom;
                    if (g3 != null)
                        sprite.Y = Utility.Min(sprite.Y, bottom - g3.detectorTop.Top);
                    else
                        sprite.Y = Utility.Min(sprite.Y, bottom - sprite.collisionDefinition.Top);
                    break;
                case Shift.Up:
                    // The Y at which the bottom detector's bottom edge meets rect.Top, combined
                    // with the current Y through Utility.Max.
                    Gravity g4 = sprite.GetAnimator<Gravity>();
                    int top = rect.Top;
                    if (g4 != null)
                        sprite.Y = Utility.Max(sprite.Y, top - g4.detectorBottom.Bottom);
                    else
                        sprite.Y = Utility.Max(sprite.Y, top - sprite.collisionDefinition.Bottom);
                    break;
                // Any other Shift value leaves the sprite unchanged.
                default:
                    return;
            }
        }

        /// <summary>
        /// Copies cells covering from into the grid at to, both converted to cell indexes by /16,
        /// with the cells holding Right and Bottom included. Tile is a reference type, so source
        /// and destination share the same Tile objects. E.g. from (32, 32, 32, 16) to (160, 0):
        /// source cells x 2..4, y 2..3, offset +8 columns and -2 rows.
        /// </summary>
        public void CopyCollisions(Rectangle from, Point to)
        {
            int srcX = from.X / 16;
            int srcW = from.Right / 16;
            int srcY = from.Top / 16;
            int srcH = from.Bottom / 16;

            int destX = to.X / 16;
            int destY = to.Y / 16;

            int xDif = destX - srcX;
            int yDif = destY - srcY;

            for (int i = srcX; i < srcW + 1; i++)
            {
                for (int j = srcY; j < srcH + 1; j++)
                {
                    collisions[j + yDif, i + xDif] = collisions[j, i];
                }
            }
        }

        public void AddCollisions(Rectangle rect, bool isFloor = true)
        {
            SetCollisionsActive(rect, true, isFloor);
        }

        public void RemoveCollisions(Rectangle rect)
        {
            SetCollisionsActive(rect, false, true);
        }

        /// <summary>
        /// Cell ranges are inclusive, so a rect whose Right lies on a cell boundary also covers the
        /// next cell: (0, 0, 32, 16) covers cells x 0..2, y 0..1. Active cells each get a new
        /// Obstacle tile with isFloor from the argument; inactive ones become null.
        /// </summary>
        private void SetCollisionsActive(Rectangle rect, bool active, bool isFloor = true)
        {
            int colMinX = rect.X / 16;
            int colMaxX = rect.Right / 16;
            int colMinY = rect.Top / 16;
            int colMaxY = rect.Bottom / 16;

            for (int i = colMinX; i < colMaxX + 1; i++)
            {
                for (int j = colMinY; j < colMaxY + 1; j++)
                {
                    collisions[j, i] = !active ? null :
                        new Tile("ColLevel1", 0, 0, CollisionType.Obstacle, false, false) { isFloor = isFloor };
                }
            }
        }

        /// <summary>
        /// |= evaluates every call, so all four g.collision flags are refreshed; the result is true
        /// if any side found contact.
        /// </summary>
        public bool CheckAllSides(Sprite s, Gravity g, FastClearList<Sprite> reuse = null)
        {
            bool b = false;
            b |= CheckRight(s, g, reuse);
            b |= CheckLeft(s, g, reuse);
            b |= CheckBottom(s, g, reuse);
            b |= CheckTop(s, g, reuse);
            return b;
        }

        /// <summary>
        /// These four probes test one point 4 pixels below the bottom detector's top row, or 4
        /// above the top detector's, at its left or right end, and count any non-null tile in
        /// g.collisionMap whatever its type.
        /// </summary>
        public bool IsLeftTileNotEmpty(Sprite s, Gravity g, int xOffset = 0)
        {
            int x = s.X + g.detectorBottom.X + xOffset;
            int y = s.Y + g.detectorBottom.Y + 4;
            return HasTile(x, y, g);
        }

        public bool IsLeftTileNotEmptyUpper(Sprite s, Gravity g, int offsetX = 0)
        {
            int x = s.X + g.detectorTop.X + offsetX;
            int y = s.Y + g.detectorTop.Y - 4;
            return HasTile(x, y, g);
        }

        public bool IsRightTileNotEmpty(Sprite s, Gravity g, int offset = 0)
        {
            int x = s.X + g.detectorBottom.X + g.detectorBottom.Width + offset;
            int y = s.Y + g.detectorBottom.Y + 4;
            return HasTile(x, y, g);
        }

        public bool IsRightTileNotEmptyUpper(Sprite s, Gravity g, int offsetX = 0)
        {
            int x = s.X + g.detectorTop.X + g.detectorTop.Width + offsetX;
            int y = s.Y + g.detectorTop.Y - 4;
            return HasTile(x, y, g);
        }

        /// <summary>
        /// Returns false when both corner cells are off-map; otherwise clamps the indexes to the
        /// grid and scans columns xMin up to but not including xMax, and rows likewise. E.g. rect
        /// (0, 0, 16, 16) gives xMin 0 and xMax 1, so only cell (0, 0) is read. With
        /// ignorePlatforms, Platform tiles do not count.
        /// </summary>
        public bool AreaHasTile(Rectangle rect, bool ignorePlatforms = false)
        {
            int xMin = GridX(rect.X);
            int yMin = GridY(rect.Y);
            int xMax = GridX(rect.Right);
            int yMax = GridY(rect.Bottom);

            if (IsOutsideMap(xMin, yMin, level.collisions) && IsOutsideMap(xMax, yMax, level.collisions)) { return false; }

            xMin = Math.Min(level.collisions.GetLength(1), Math.Max(0, xMin));
            yMin = Math.Min(level.collisions.GetLength(0), Math.Max(0, yMin));
            xMax = Math.Min(level.collisions.GetLength(1), Math.Max(0, xMax));
            yMax = Math.Min(level.collisions.GetLength(0), Math.Max(0, yMax));

            for (int j = xMin; j < xMax; j++)
            {
                for (int k = yMin; k < yMax; k++)
                {
                    Tile t = level.collisions[k, j];
                    if (t != null)
                    {
                        if (ignorePlatforms)
                        {
                            if (t.colType != CollisionType.Platform)
                            {
                                return true;
                            }
                        }
                        else
                        {
                            return true;
                        }
                    }
                }
            }
            return false;
        }

        public bool IsObstacleTile(Vector2 pos)
        {
            // The float and Vector2 overloads truncate toward zero before the integer test.
            return IsObstacleTile((int)pos.X, (int)pos.Y);
        }

        public bool IsObstacleTile(float x, float y)
        {
            return IsObstacleTile((int)x, (int)y);
        }

        public bool IsObstacleTile(int x, int y)
        {
            // Only Obstacle tiles count, using level.collisions; fine tiles count only where their
            // bit is set.
            return IsObstacleTile(x, y, level.collisions);
        }

        public bool IsObstacleTile(int x, int y, Gravity g)
        {
            return IsObstacleTile(x, y, g.collisionMap);
        }

        /// <summary>
        /// Check if the given coordinates has an obstacle or a platform.
        /// </summary>
        /// <param name="x"></param>
        /// <param name="y"></param>
        /// <returns></returns>
        public bool IsObstacleOrPlatformTile(int x, int y)
        {
            // Coarse tiles count by type, fine tiles by the bit at the point; no MaxHeight rule
            // applies here.
            return IsTile(x, y, level.collisions, true);
        }

        public bool IsObstacleOrPlatformTile(int x, int y, Gravity g)
        {
            return IsTile(x, y, g.collisionMap, true);
        }

        public bool IsObstacleTile(int x, int y, Tile[,] collisionMap)
        {
            return IsTile(x, y, collisionMap, false);
        }

        /// <summary>
        /// Returns the tile at pixel (x, y) when that pixel is solid in an Obstacle or Platform
        /// tile, judging coarse tiles as a whole and fine tiles by their bit; otherwise null.
        /// </summary>
        public Tile IsShadowSurface(int x, int y)
        {
            Tile[,] collisionMap = level.collisions;

            int gridX = GridX(x);
            int gridY = GridY(y);

            if (IsOutsideMap(gridX, gridY, collisionMap))
            {
                return null;
            }

            Tile t = collisionMap[gridY, gridX];
            if (t != null)
            {
                if (!t.fineDetection)
                {
                    if (t.colType == CollisionType.Obstacle || t.colType == CollisionType.Platform)
                    {
                        return t;
                    }
                }
                else
                {
                    int checkX = Math.Min(Math.Max(x - gridX * Tile.tileWidth, 0), Tile.tileWidth - 1);
                    int checkY = Math.Min(Math.Max(y - gridY * Tile.tileHeight, 0), Tile.tileHeight - 1);
                    if (t.collisionMap[checkY, checkX])
                    {
                        if (t.colType == CollisionType.Obstacle || t.colType == CollisionType.Platform)
                        {
                            return t;
                        }
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Returns the raw cell content: null when off-map or empty.
        /// </summary>
        public Tile GetTileAt(int x, int y)
        {
            int gridX = GridX(x);
            int gridY = GridY(y);

            if (IsOutsideMap(gridX, gridY, level.collisions))
            {
                return null;
            }

            return level.collisions[gridY, gridX];
        }

        /// <summary>
        /// Shared point test: a coarse tile counts by colType alone, a fine tile only when its bit
        /// at the in-tile position is set. E.g. with 16-pixel tiles, x 37 and y 21 fall in cell (2,
        /// 1) at in-tile (5, 5).
        /// </summary>
        private static bool IsTile(int x, int y, Tile[,] collisionMap, bool platformsToo)
        {
            bool isObstacle = false;
            int gridX = GridX(x);
            int gridY = GridY(y);

            if (IsOutsideMap(gridX, gridY, collisionMap))
            {
                return false;
            }

            Tile t = collisionMap[gridY, gridX];
            if (t != null)
            {
                if (!t.fineDetection)
                {
                    if (t.colType == CollisionType.Obstacle || (platformsToo && t.colType == CollisionType.Platform))
                    {
                        isObstacle = true;
                    }
                }
                else
                {
                    int checkX = Math.Min(Math.Max(x - gridX * Tile.tileWidth, 0), Tile.tileWidth - 1);
                    int checkY = Math.Min(Math.Max(y - gridY * Tile.tileHeight, 0), Tile.tileHeight - 1);
                    if (t.collisionMap[checkY, checkX])
                    {
                        if (t.colType == CollisionType.Obstacle || (platformsToo && t.colType == CollisionType.Platform))
                        {
                            isObstacle = true;
                        }
                    }
                }
            }
            return isObstacle;
        }

        /// <summary>
        /// The tile part checks only the cell's type, not fine bits; the sprite part checks
        /// obstacles near s, excluding s itself.
        /// </summary>
        public bool HasObstacle(int x, int y, Sprite s, Gravity g)
        {
            return HasObstacleTile(x, y, g) || ObstacleSpriteAt(x, y, GetObstacles(s, g, null), s);
        }

        public bool HasObstacle(int x, int y)
        {
            Rectangle r = new Rectangle(x, y, 1, 1);
            // Sprites are looked up with a 1×1 rectangle at the point; a null sprite passed on to
            // CanCollide excludes nothing.
            return HasObstacleTile(x, y) || ObstacleSpriteAt(x, y, obstacles.GetCollidableSprites(r, null), null);
        }

        public bool HasObstacle(float x, float y)
        {
            return HasObstacle((int)x, (int)y);
        }

        public bool HasObstacle(Vector2 v)
        {
            return HasObstacle((int)v.X, (int)v.Y);
        }

        public bool HasObstacle(Rectangle rect)
        {
            // Tests only the four corners, where XNA's Right and Bottom are X + Width and Y +
            // Height.
            return HasObstacle(rect.Left, rect.Top) || HasObstacle(rect.Right, rect.Top) || HasObstacle(rect.Left, rect.Bottom) || HasObstacle(rect.Right, rect.Bottom);
        }

        /// <summary>
        /// Cell-level test on level.collisions; ignores fine bits and any height rule.
        /// </summary>
        public bool HasObstacleOrPlatformTile(int x, int y)
        {
            int gridX = GridX(x);
            int gridY = GridY(y);

            if (IsOutsideMap(gridX, gridY, level.collisions))
            {
                return false;
            }

            Tile t = level.collisions[gridY, gridX];
            return t != null && (t.colType == CollisionType.Obstacle || t.colType == CollisionType.Platform);
        }

        public bool IsObstacleOrPlatformTile(int x, int y, Gravity g, int maxHeightOffset)
        {
            return IsObstacleOrPlatformTile(x, y, g.collisionMap, maxHeightOffset, g);
        }

        /// <summary>
        /// With g, a Platform tile counts only when g.MaxHeight + maxHeightOffset +
        /// detectorBottom.Y &lt;= gridY * tileHeight; e.g. MaxHeight 100, offset 0,
        /// detectorBottom.Y 40 and row 9 of 16-pixel rows (144): 140 &lt;= 144, so it counts.
        /// Without g, isPlatform stays true, so any non-null tile counts at a set pixel whatever
        /// its colType.
        /// </summary>
        public bool IsObstacleOrPlatformTile(int x, int y, Tile[,] collisions, int maxHeightOffset, Gravity g = null)
        {
            bool isObstacle = false;
            int gridX = GridX(x);
            int gridY = GridY(y);

            if (IsOutsideMap(gridX, gridY, collisions))
            {
                return false;
            }

            Tile t = collisions[gridY, gridX];
            if (t != null)
            {
                //Do not test if the player's max height is higher than the tiles y 
                bool isPlatform = true;
                
                if(g != null)
                    isPlatform = t.colType == CollisionType.Platform && !(g.MaxHeight + maxHeightOffset + g.detectorBottom.Y > gridY * Tile.tileHeight);
                if (!t.fineDetection)
                {
                    if (t.colType == CollisionType.Obstacle || isPlatform)
                    {
                        isObstacle = true;
                    }
                }
                else
                {
                    int checkX = Math.Min(Math.Max(x - gridX * Tile.tileWidth, 0), Tile.tileWidth - 1);
                    int checkY = Math.Min(Math.Max(y - gridY * Tile.tileHeight, 0), Tile.tileHeight - 1);
                    if (t.collisionMap[checkY, checkX])
                    {
                        if (t.colType == CollisionType.Obstacle || isPlatform)
                        {
                            isObstacle = true;
                        }
                    }
                }
            }
            return isObstacle;
        }

        public bool IsObstacleOrPlatform(int x, int y, Sprite s)
        {
            // No Gravity is passed, so any non-null tile counts at a solid pixel; obstacle sprites
            // near s are checked as well.
            return IsObstacleOrPlatformTile(x, y, level.collisions, 0) ||
                ObstacleSpriteAt(x, y, GetObstacles(s), s);
        }

        public bool IsObstacle(int x, int y)
        {
            // Fine-aware Obstacle tile test on level.collisions, then any obstacle sprite whose
            // rectangle contains the point.
            return IsObstacleTile(x, y) || ObstacleSpriteAt(x, y, GetObstacles(new Rectangle(x, y, 1, 1)), null);
        }

        public bool IsObstacle(int x, int y, Sprite s, Gravity g)
        {
            // Obstacle list is fetched before the tile test, so it is looked up even when a tile
            // answers.
            FastClearList<Sprite> obs = GetObstacles(s, g, null);
            return IsObstacleTile(x, y, g) ||
                ObstacleSpriteAt(x, y, obs, s);
        }

        public bool IsFloorTile(Vector2 pos)
        {
            return IsFloorTile((int)pos.X, (int)pos.Y);
        }

        public bool IsFloorTile(float x, float y)
        {
            return IsFloorTile((int)x, (int)y);
        }

        /// <summary>
        /// Reads the grid passed to the constructor and checks only isFloor, not colType or fine
        /// bits.
        /// </summary>
        public bool IsFloorTile(int x, int y)
        {
            int gridX = GridX(x);
            int gridY = GridY(y);

            Tile t = collisions[gridY, gridX];
            return t != null && t.isFloor;
        }

        /// <summary>
        /// True for any non-null tile in g.collisionMap, whatever its type.
        /// </summary>
        public bool HasTile(int x, int y, Gravity g)
        {
            x = GridX(x);
            y = GridY(y);
            if (IsOutsideMap(x, y, g))
            {
                return false;
            }

            return g.collisionMap[y, x] != null;
        }

        public bool HasObstacleTile(int x, int y)
        {
            Tile[,] collisions = level.collisions;
            return HasObstacleTile(x, y, collisions);
        }

        private static bool HasObstacleTile(int x, int y, Tile[,] collisions)
        {
            x = GridX(x);
            y = GridY(y);
            if (IsOutsideMap(x, y, collisions))
            {
                return false;
            }

            Tile t = collisions[y, x];
            return t != null && t.colType == CollisionType.Obstacle;
        }

        public bool HasObstacleTile(int x, int y, Gravity g)
        {
            return HasObstacleTile(x, y, g.collisionMap);
        }

        /// <summary>
        /// Whole-sprite test: s.CollidesWith against each rectangle of each collidable obstacle.
        /// </summary>
        public static bool ObstacleSpriteAt(Sprite s, FastClearList<Sprite> obstacles)
        {
            for (int i = 0; i < obstacles.Count; i++)
            {
                Sprite obstacle = obstacles[i];
                if (CanCollide(s, obstacle))
                {
                    for (int j = 0; j < obstacle.ObstacleCollisionList.Length; j++)
                    {
                        Rectangle ob = ObstacleCollisionRect(j, obstacle);
                        if (s.CollidesWith(ob))
                        {
                            return true;
                        }
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// XNA Contains includes the left and top edges but not Right and Bottom.
        /// </summary>
        private static bool ObstacleSpriteAt(int x, int y, FastClearList<Sprite> obstacles, Sprite s = null)
        {
            for (int i = 0; i < obstacles.Count; i++)
            {
                Sprite obstacle = obstacles[i];
                if (CanCollide(s, obstacle))
                {
                    for (int j = 0; j < obstacle.ObstacleCollisionList.Length; j++)
                    {
                        Rectangle ob = ObstacleCollisionRect(j, obstacle);
                        if (ob.Contains(x, y))
                        {
                            return true;
                        }
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Cell-level test of the slope flag only.
        /// </summary>
        public static bool IsSlope(int x, int y, Gravity g)
        {
            x = GridX(x);
            y = GridY(y);
            if (IsOutsideMap(x, y, g))
            {
                return false;
            }

            Tile t = g.collisionMap[y, x];

            return t != null && t.slope;
        }

        /// <summary>
        /// True when the tile at the point is a slope, the pixel itself is solid, the same row is
        /// solid at column 0 (left) or 15 (right), and, when botOnly, the bottom row 15 is solid at
        /// this column. E.g. in-tile (6, 10) with left needs bits [10, 6] and [10, 0], plus [15, 6]
        /// when botOnly.
        /// </summary>
        private static bool InternalCheckSlopeAtSide(int x, int y, Gravity g, bool left, bool botOnly = false)
        {
            bool slope = false;
            int gridX, gridY;

            gridX = GridX(x);
            gridY = GridY(y);

            if (IsOutsideMap(gridX, gridY, g))
            {
                return false;
            }

            Tile t = g.collisionMap[gridY, gridX];
            if (t != null)
            {
                if (t.slope)
                {
                    int checkX = Math.Min(Math.Max(x - gridX * Tile.tileWidth, 0), Tile.tileWidth - 1);
                    int checkY = Math.Min(Math.Max(y - gridY * Tile.tileHeight, 0), Tile.tileHeight - 1);

                    bool bot = !botOnly || t.collisionMap[15, checkX];

                    if (t.collisionMap[checkY, checkX] &&
                        t.collisionMap[checkY, left ? 0 : 15] &&
                        bot)
                    {
                        slope = true;
                    }
                }
            }

            return slope;
        }

        public static bool LeftSlopeBottom(int x, int y, Gravity g)
        {
            return InternalCheckSlopeAtSide(x, y, g, true, true);
        }

        public static bool RightSlopeBottom(int x, int y, Gravity g)
        {
            return InternalCheckSlopeAtSide(x, y, g, false, true);
        }

        public static bool LeftSlope(int x, int y, Gravity g)
        {
            return InternalCheckSlopeAtSide(x, y, g, true, false);
        }

        public static bool RightSlope(int x, int y, Gravity g)
        {
            return InternalCheckSlopeAtSide(x, y, g, false, false);
        }

        /// <summary>
        /// Looks at just two cells on the row of currentY, under minX and under maxX; true if
        /// either is a slope tile. Off-map at minX returns false before maxX is tried.
        /// </summary>
        private static bool CheckForSlopesInRange(int minX, int maxX, int currentY, Gravity g)
        {
            int gridX;
            int gridY;

            gridX = GridX(minX);
            gridY = GridY(currentY);

            if (IsOutsideMap(gridX, gridY, g))
            {
                return false;
            }

            Tile t = g.collisionMap[gridY, gridX];
            if (t != null)
            {
                if (t.slope)
                {
                    return true;
                }
            }

            gridX = GridX(maxX);
            if (IsOutsideMapX(gridX, g))
            {
                return false;
            }

            Tile t2 = g.collisionMap[gridY, gridX];
            return t2 != null && t2.slope;
        }

        /// <summary>
        /// Probes the bottom detector's top row at both of its ends.
        /// </summary>
        public static bool CheckSlopeBottom(Sprite s, Gravity g)
        {
            int checkX1 = s.X + g.detectorBottom.X;
            int checkX2 = s.X + g.detectorBottom.X + g.detectorBottom.Width;
            int checkY = s.Y + g.detectorBottom.Y;

            return CheckForSlopesInRange(checkX1, checkX2, checkY, g);
        }

        /// <summary>
        /// Raises s one pixel at once, then one more for each pass that still finds a slope on the
        /// probe row, which starts one above the detector row and moves with s. After each pass s
        /// drops back one pixel at a time until CheckBottom finds ground, at most 4 pixels over the
        /// whole call since count is never reset, and any drop ends the raising. Returns whether a
        /// slope was found; g.collision[3] holds the last CheckBottom result.
        /// </summary>
        public bool AdjustSlopeBottom(Sprite s, Gravity g)
        {
            bool fixSlope = false;
            int checkX1 = s.X + g.detectorBottom.X;
            int checkX2 = s.X + g.detectorBottom.X + g.detectorBottom.Width;
            int checkY = s.Y + g.detectorBottom.Y - 2;

            int count = 0;

            s.Y -= 1;

            bool loop;
            do
            {
                bool foundSlope = CheckForSlopesInRange(checkX1, checkX2, checkY, g);

                if (foundSlope)
                {
                    checkY -= 1;

                    s.Y -= 1;

                    loop = true;
                    fixSlope = true;
                }
                else
                {
                    loop = false;
                }
                CheckBottom(s, g);
                while (!g.collision[3] && count < 4)
                {
                    count++;
                    s.Y += 1;
                    checkY += 1;
                    loop = false;
                    CheckBottom(s, g);
                }
            } while (loop);

            return fixSlope;
        }

        /// <summary>
        /// Mirror of AdjustSlopeBottom for the top: lowers s one pixel, then one more per pass that
        /// finds a slope on the top probe row; after each pass s climbs back while CheckTop finds
        /// no ceiling, and one pixel is added at the end. The climb always stops, at the latest
        /// once the top detector passes above y 0, which CheckTop treats as a ceiling.
        /// </summary>
        public bool AdjustSlopeTop(Sprite s, Gravity g)
        {
            bool fixSlope = false;
            int checkX1 = s.X + g.detectorTop.X;
            int checkX2 = s.X + g.detectorTop.X + g.detectorTop.Width;
            int checkY = s.Y + g.detectorTop.Y;

            s.Y += 1;

            bool loop;
            do
            {
                loop = false;
                bool foundSlope = CheckForSlopesInRange(checkX1, checkX2, checkY, g);

                if (foundSlope)
                {
                    checkY += 1;

                    s.Y += 1;

                    loop = true;
                    fixSlope = true;
                }

                CheckTop(s, g);
                while (!g.collision[1])
                {
                    s.Y -= 1;
                    checkY -= 1;
                    loop = false;
                    CheckTop(s, g);
                }
            } while (loop);
            s.Y += 1;
            return fixSlope;
        }

        /// <summary>
        /// Union of the obstacle's rectangles in world space; Width and Height hold the largest
        /// right and bottom edges during the loop and become sizes after it. E.g. rectangles (0, 0,
        /// 10, 10) and (20, 5, 10, 10) on an obstacle at (100, 50) give (100, 50, 30, 15).
        /// </summary>
        public static Rectangle CreateBoundingObstacleRect(Sprite obstacle)
        {
            Rectangle r = new Rectangle(int.MaxValue, int.MaxValue, int.MinValue, int.MinValue);
            foreach (Rectangle rect in obstacle.ObstacleCollisionList)
            {
                int x0 = obstacle.X + rect.X;
                int x1 = obstacle.X + rect.X + rect.Width;
                int y0 = obstacle.Y + rect.Y;
                int y1 = obstacle.Y + rect.Y + rect.Height;
                int w = r.Width;
                int h = r.Height;

                r.X = Math.Min(r.X, x0);
                r.Y = Math.Min(r.Y, y0);
                r.Width = Math.Max(w, x1);
                r.Height = Math.Max(h, y1);
            }
            r.Width -= r.X;
            r.Height -= r.Y;

            return r;
        }

        /// <summary>
        /// Offsets the i-th local rectangle by the obstacle's position; size is unchanged.
        /// </summary>
        public static Rectangle ObstacleCollisionRect(int i, Sprite obstacle)
        {
            Rectangle ob = obstacle.ObstacleCollisionList[i];
            return new Rectangle(obstacle.X + ob.X, obstacle.Y + ob.Y, ob.Width, ob.Height);
        }

        /// <summary>
        /// Divides the Rectangle values by the tile size (16) and returns what should be the new rectangle.
        /// </summary>
        /// <param name="rect">Rectangle to be divided</param>
        /// <returns></returns>
        public static Rectangle CreateGridFromRectangle(Rectangle rect)
        {
            // Width and Height of the result carry the last cell indexes, not sizes: (20, 40, 30,
            // 10) gives (1, 2, 3, 3).
            int x = rect.Left / 16;
            int y = rect.Top / 16;
            int w = rect.Right / 16;
            int h = rect.Bottom / 16;

            return new Rectangle(x, y, w, h);
        }

        /// <summary>
        /// Inclusive cell ranges on both axes; each cell goes through LevelCreator.AddNewTile on
        /// level.collisions.
        /// </summary>
        public void AddCollisionArea(int gridX, int gridY, int gridX2, int gridY2)
        {
            for (int y = gridY; y <= gridY2; y++)
            {
                for (int x = gridX; x <= gridX2; x++)
                {
                    LevelCreator.AddNewTile(0, 0, x, y, level.collisions);
                }
            }
        }

        /// <summary>
        /// Clears the inclusive cell range in level.collisions to null.
        /// </summary>
        public void RemoveCollisionArea(int gridX, int gridY, int gridX2, int gridY2)
        {
            for (int y = gridY; y <= gridY2; y++)
            {
                for (int x = gridX; x <= gridX2; x++)
                {
                    level.collisions[y, x] = null;
                }
            }
        }

        /// <summary>
        /// Passes each cell of the inclusive range to LevelCreator.ConvertTo on level.collisions.
        /// </summary>
        public void MakeIntoObstacles(int gridX, int gridY, int gridX2, int gridY2)
        {
            for (int y = gridY; y <= gridY2; y++)
            {
                for (int x = gridX; x <= gridX2; x++)
                {
                    LevelCreator.ConvertTo(0, 0, x, y, level.collisions);
                }
            }
        }

        /// <summary>
        /// Pixel rectangle turned into an inclusive cell range, so the cells holding Right and
        /// Bottom are included.
        /// </summary>
        public void AddCollisionArea(Rectangle collisionArea)
        {
            for (int j = collisionArea.Top / 16; j <= collisionArea.Bottom / 16; j++)
            {
                for (int l = collisionArea.Left / 16; l <= collisionArea.Right / 16; l++)
                {
                    LevelCreator.AddNewTile(0, 0, l, j, level.collisions);
                }
            }
        }

        /// <summary>
        /// Same inclusive cell range as the Rectangle overload of AddCollisionArea, set to null.
        /// </summary>
        public void RemoveCollisionArea(Rectangle collisionArea)
        {
            for (int j = collisionArea.Top / 16; j <= collisionArea.Bottom / 16; j++)
            {
                for (int l = collisionArea.Left / 16; l <= collisionArea.Right / 16; l++)
                {
                    level.collisions[j, l] = null;
                }
            }
        }

        /// <summary>
        /// g.ObstacleList serves only as an on/off switch here: null gives the shared emptyList,
        /// otherwise the handler's sprites near s.
        /// </summary>
        public FastClearList<Sprite> GetObstacles(Sprite s, Gravity g, FastClearList<Sprite> reuse = null)
        {
            if (g.ObstacleList == null)
            {
                return emptyList;
            }
            else
            {
                return obstacles.GetCollidableSprites(s, reuse);
            }
        }

        /// <summary>
        /// Per-pixel overlap of two axis-aligned images stored row-major with each rectangle's
        /// Width as stride; walks the intersection and returns true at the first pixel opaque in
        /// both. E.g. pixel (12, 13) of a rectangle at (10, 10) is index 2 + 3 * Width. Disjoint
        /// rectangles give an empty loop and false.
        /// </summary>
        public static bool IntersectPixels(Rectangle rectangleA, Color[] dataA, Rectangle rectangleB, Color[] dataB)
        {
            int top = Math.Max(rectangleA.Top, rectangleB.Top);
            int bottom = Math.Min(rectangleA.Bottom, rectangleB.Bottom);
            int left = Math.Max(rectangleA.Left, rectangleB.Left);
            int right = Math.Min(rectangleA.Right, rectangleB.Right);

            for (int y = top; y < bottom; y++)
            {
                for (int x = left; x < right; x++)
                {
                    Color colorA = dataA[(x - rectangleA.Left) + (y - rectangleA.Top) * rectangleA.Width];
                    Color colorB = dataB[(x - rectangleB.Left) + (y - rectangleB.Top) * rectangleB.Width];

                    if (colorA.A != 0 && colorB.A != 0)
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Maps A's pixels into B's local space with transformA times the inverse of transformB and
        /// tests alpha in both images; stepping by the transformed unit vectors avoids a full
        /// transform per pixel. A null dataA counts as fully opaque. onlyEdges samples only the
        /// four corners and the centre.
        /// </summary>
        public static bool IntersectPixels(Matrix transformA, int widthA, int heightA, Color[] dataA, Matrix transformB, int widthB, int heightB, Color[] dataB, bool onlyEdges = false)
        {
            Matrix transformAToB = transformA * Matrix.Invert(transformB);

            Vector2 stepX = Vector2.TransformNormal(Vector2.UnitX, transformAToB);
            Vector2 stepY = Vector2.TransformNormal(Vector2.UnitY, transformAToB);
            Vector2 yPosInB = Vector2.Transform(Vector2.Zero, transformAToB);

            if (!onlyEdges)
            {
                for (int yA = 0; yA < heightA; yA++)
                {
                    Vector2 posInB = yPosInB;

                    for (int xA = 0; xA < widthA; xA++)
                    {
                        // Rounds to the nearest pixel of B; points outside B are skipped.
                        int xB = (int)Math.Round(posInB.X);
                        int yB = (int)Math.Round(posInB.Y);

                        if (0 <= xB && xB < widthB &&
                            0 <= yB && yB < heightB)
                        {
                            bool opaqueA;

                            if (dataA != null)
                            {
                                Color colorA = dataA[xA + yA * widthA];
                                opaqueA = colorA.A != 0;
                            }
                            else
                            {
                                opaqueA = true;
                            }

                            int index = xB + yB * widthB;
                            if (index >= dataB.Length)
                            {
                                return false;
                            }

                            Color colorB = dataB[index];

                            if (opaqueA && colorB.A != 0)
                            {
                                return true;
                            }
                        }

                        posInB += stepX;
                    }

                    yPosInB += stepY;
                }
            }
            else
            {
                // Save computation time by checking only the four corners and the middle.
                Vector2 stepXSpriteWidth = stepX * widthA;
                Vector2 stepYSpriteHeight = stepY * heightA;
                Vector2 pos0ASpace = yPosInB;
                Vector2 pos1ASpace = pos0ASpace + stepXSpriteWidth;
                Vector2 pos2ASpace = pos0ASpace + stepYSpriteHeight;
                Vector2 pos3ASpace = pos0ASpace + stepXSpriteWidth + stepYSpriteHeight;
                Vector2 posMiddleSpace = pos0ASpace + stepXSpriteWidth / 2f + stepYSpriteHeight / 2f;

                bool hit = false;
                hit |= ColorVisibleAt(pos0ASpace, 0, 0, widthA, widthB, heightB, dataA, dataB);
                hit |= ColorVisibleAt(pos1ASpace, widthA - 1, 0, widthA, widthB, heightB, dataA, dataB);
                hit |= ColorVisibleAt(pos2ASpace, 0, heightA - 1, widthA, widthB, heightB, dataA, dataB);
                hit |= ColorVisibleAt(pos3ASpace, widthA - 1, heightA - 1, widthA, widthB, heightB, dataA, dataB);
                hit |= ColorVisibleAt(posMiddleSpace, widthA / 2, heightA / 2, widthA, widthB, heightB, dataA, dataB);

                return hit;
            }

            return false;
        }

        /// <summary>
        /// Rounds the position to B's pixel grid; outside B gives false, and null data on either
        /// side counts as opaque.
        /// </summary>
        private static bool ColorVisibleAt(Vector2 localSpacePos, int srcX, int srcY, int srcWidth, int targetWidth, int targetHeight, Color[] srcData, Color[] targetData)
        {
            int xTargetImgTrans = (int)Math.Round(localSpacePos.X);
            int yTargetImgTrans = (int)Math.Round(localSpacePos.Y);

            if (0 <= xTargetImgTrans && xTargetImgTrans < targetWidth &&
               0 <= yTargetImgTrans && yTargetImgTrans < targetHeight)
            {
                bool opaqueSrc;

                if (srcData != null)
                {
                    Color colorSrcImg = srcData[srcX + srcY * srcWidth];
                    opaqueSrc = colorSrcImg.A != 0;
                }
                else
                {
                    opaqueSrc = true;
                }

                var i = xTargetImgTrans + yTargetImgTrans * targetWidth;

                bool opaqueTarget;
                if (targetData != null)
                {
                    Color colorTargetImg = targetData[i];
                    opaqueTarget = colorTargetImg.A != 0;
                }
                else
                {
                    opaqueTarget = true;
                }

                if (opaqueSrc && opaqueTarget)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Axis-aligned box around the four transformed corners; e.g. scale 2 then translate (5, 0)
        /// turns (0, 0, 10, 20) into (5, 0, 20, 40). Casts truncate toward zero.
        /// </summary>
        public static Rectangle CalculateBoundingRectangle(Rectangle rectangle, Matrix transform)
        {
            Vector2 topLeft = new Vector2(rectangle.Left, rectangle.Top);
            Vector2 topRight = new Vector2(rectangle.Right, rectangle.Top);
            Vector2 bottomLeft = new Vector2(rectangle.Left, rectangle.Bottom);
            Vector2 bottomRight = new Vector2(rectangle.Right, rectangle.Bottom);

            Vector2.Transform(ref topLeft, ref transform, out topLeft);
            Vector2.Transform(ref topRight, ref transform, out topRight);
            Vector2.Transform(ref bottomLeft, ref transform, out bottomLeft);
            Vector2.Transform(ref bottomRight, ref transform, out bottomRight);

            Vector2 min = Vector2.Min(Vector2.Min(topLeft, topRight), Vector2.Min(bottomLeft, bottomRight));
            Vector2 max = Vector2.Max(Vector2.Max(topLeft, topRight), Vector2.Max(bottomLeft, bottomRight));

            return new Rectangle((int)min.X, (int)min.Y, (int)(max.X - min.X), (int)(max.Y - min.Y));
        }

        /// <summary>
        /// Returns the shared emptyList when g has no ObstacleList, otherwise the handler's sprites
        /// for r.
        /// </summary>
        public FastClearList<Sprite> GetObstacles(Rectangle r, Gravity g, FastClearList<Sprite> reuse = null)
        {
            if (g.ObstacleList == null)
            {
                return emptyList;
            }

            return obstacles.GetCollidableSprites(r, reuse);
        }

        /// <summary>
        /// Detector offsets are relative to the sprite's position; size is kept.
        /// </summary>
        public static Rectangle CreateDetector(Sprite sprite, Rectangle detector)
        {
            return new Rectangle(sprite.X + detector.X, sprite.Y + detector.Y, detector.Width, detector.Height);
        }

        /// <summary>
        /// Integer division truncates toward zero: with 16-pixel tiles, x 37 gives 2 and x -5 gives
        /// 0.
        /// </summary>
        public static int GridX(int x)
        {
            return x / Tile.tileWidth;
        }

        public static int GridY(int y)
        {
            return y / Tile.tileHeight;
        }

        /// <summary>
        /// The grid is [row, column], so GetLength(1) bounds x and GetLength(0) bounds y; the
        /// Gravity versions read g.collisionMap.
        /// </summary>
        private static bool IsOutsideMapX(int gridX, Gravity g)
        {
            return gridX < 0 || gridX >= g.collisionMap.GetLength(1);
        }

        private static bool IsOutsideMapY(int gridY, Gravity g)
        {
            return g.collisionMap == null || gridY < 0 || (gridY >= g.collisionMap.GetLength(0));
        }

        /// <summary>
        /// These use the grid given to the constructor.
        /// </summary>
        private bool IsOutsideMapX(int gridX)
        {
            return collisions == null || gridX < 0 || gridX >= collisions.GetLength(1);
        }

        private bool IsOutsideMapY(int gridY)
        {
            return collisions == null || gridY < 0 || gridY >= collisions.GetLength(0);
        }

        private static bool IsOutsideMap(int gridX, int gridY, Gravity g)
        {
            return g.collisionMap == null || gridX < 0 || gridX >= g.collisionMap.GetLength(1) ||
                gridY < 0 || gridY >= g.collisionMap.GetLength(0);
        }

        public static bool IsOutsideMap(int gridX, int gridY, Tile[,] collisions)
        {
            return collisions == null || gridX < 0 || gridX >= collisions.GetLength(1) ||
                gridY < 0 || gridY >= collisions.GetLength(0);
        }

        /// <summary>
        /// s may be null, in which case only the obstacle's own flags matter.
        /// </summary>
        private static bool CanCollide(Sprite s, Sprite obstacle)
        {
            return obstacle != s && obstacle.Active && obstacle.ObstacleEnabled && obstacle.ObstacleCollisionList != null;
        }

        private static bool ObstacleOnlyCollision(Rectangle detector, Rectangle obstacleRect, Gravity g, Sprite obstacle)
        {
            // Platform sprites never count.
            return detector.Intersects(obstacleRect) && !obstacle.IsPlatform;
        }

        /// <summary>
        /// Non-platforms count on any overlap; a platform counts only when platforms are not
        /// ignored and g.MaxHeight &lt;= obstacleRect.Y, the top of the platform rectangle.
        /// </summary>
        private static bool Collision(Rectangle detector, Rectangle obstacleRect, Gravity g, Sprite obstacle)
        {
            return detector.Intersects(obstacleRect) && 
                (!obstacle.IsPlatform || (!g.IgnorePlatforms && !(g.MaxHeight > obstacleRect.Y)));
        }

        public FastClearList<Sprite> GetObstacles(Sprite s)
        {
            return obstacles.GetCollidableSprites(s, null);
        }

        public FastClearList<Sprite> GetObstacles(Rectangle colRect)
        {
            return obstacles.GetCollidableSprites(colRect, null);
        }

        public void AddSprite(Sprite spr)
        {
            obstacles.AddSprite(spr);
        }

        public void RemoveSprite(Sprite spr)
        {
            obstacles.RemoveSprite(spr);
        }

        public void Update()
        {
            obstacles.Update();
        }
    }
}
