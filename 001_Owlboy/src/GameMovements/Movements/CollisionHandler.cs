/*
 * Detects and resolves collisions for sprites against a tile collision map and a list of obstacle
 * sprites, and tests whether two images overlap on opaque pixels. A Gravity object holds detector
 * rectangles relative to the sprite. The Check methods offset them by the sprite's position, scan
 * them pixel by pixel or tile by tile, and write the result into g.collision: index 0 for right, 1
 * for top, 2 for left and 3 for bottom. The Fix methods lift a sprite or rectangle one pixel at a
 * time until its bottom row is free. CheckAndFixBottomObstacles and CheckSlope move the sprite and
 * then call the Check and Fix methods again, so the flags they read must already hold fresh
 * results. Every tile lookup clamps coordinates to the map, so points outside it read the nearest
 * border tile.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Owlboy.GameMovements.Movements
{
    /// <summary>
    /// Holds only static helpers and no state of its own; all per-sprite state lives on the Sprite
    /// and Gravity objects passed in.
    /// </summary>
    public class CollisionHandler
    {
        /// <summary>
        /// Tests two axis-aligned images for any pixel where both are non-transparent. Each data
        /// array must be row-major with one entry per pixel of its rectangle, so its length must be
        /// at least Width times Height. Only the overlap of the two rectangles is scanned, and it
        /// returns true at the first shared opaque pixel.
        /// </summary>
        public static bool IntersectPixels(Rectangle rectangleA, Color[] dataA,
                                            Rectangle rectangleB, Color[] dataB)
        {
            // Find the bounds of the rectangle intersection
            int top = Math.Max(rectangleA.Top, rectangleB.Top);
            // When the rectangles do not overlap, bottom is at most top or right is at most left,
            // so neither loop body runs and the method returns false.
            int bottom = Math.Min(rectangleA.Bottom, rectangleB.Bottom);
            int left = Math.Max(rectangleA.Left, rectangleB.Left);
            int right = Math.Min(rectangleA.Right, rectangleB.Right);
            // Check every point within the intersection bounds
            for (int y = top; y < bottom; y++)
            {
                // Each world point is converted to local row and column in both images; for A at
                // (0,0) 4 wide and B at (2,1) 4 wide, world point (2,1) reads A index 2 + 1*4 = 6
                // and B index 0 + 0*4 = 0.
                for (int x = left; x < right; x++)
                {
                    // Get the color of both pixels at this point
                    Color colorA = dataA[(x - rectangleA.Left) +
                                               (y - rectangleA.Top) * rectangleA.Width];
                    Color colorB = dataB[(x - rectangleB.Left) +
                                               (y - rectangleB.Top) * rectangleB.Width];
                    // If both pixels are not completely transparent,
                    if (colorA.A != 0 && colorB.A != 0)
                    {
                        // then an intersection has been found
                        return true;
                    }
                }
            }
            // No intersection found
            return false;
        }

        /// <summary>
        /// Tests two transformed images for a shared opaque pixel by walking every pixel of A and
        /// mapping it into B's local space. A null dataA makes A count as opaque everywhere, so
        /// only B's alpha decides. Pixels of A that land outside B's width and height are skipped.
        /// </summary>
        public static bool IntersectPixels(Matrix transformA, int widthA, int heightA, Color[] dataA,
                                            Matrix transformB, int widthB, int heightB, Color[] dataB)
        {
            // Calculate a matrix which transforms from A's local space into
            // world space and then into B's local space
            Matrix transformAToB = transformA * Matrix.Invert(transformB);
            // When a point moves in A's local space, it moves in B's local space with a
            // fixed direction and distance proportional to the movement in A.
            // This algorithm steps through A one pixel at a time along A's X and Y axes
            // Calculate the analogous steps in B:
            Vector2 stepX = Vector2.TransformNormal(Vector2.UnitX, transformAToB);
            // TransformNormal ignores the translation part of the matrix, so these are pure
            // per-pixel step vectors. Rotation and scale stay in them, so a scaled A can skip or
            // revisit pixels of B.
            Vector2 stepY = Vector2.TransformNormal(Vector2.UnitY, transformAToB);
            // Calculate the top left corner of A in B's local space
            // This variable will be reused to keep track of the start of
            // each row/column when moving along A's X and Y axes
            Vector2 yPosInB = Vector2.Transform(Vector2.Zero, transformAToB);
            // For each row of pixels in A
            for (int yA = 0; yA < heightA; yA++)
            {
                // Start at the beginning of the row
                Vector2 posInB = yPosInB;
                // For each pixel in this row
                for (int xA = 0; xA < widthA; xA++)
                {
                    // Round to the nearest pixel
                    int xB = (int)Math.Round(posInB.X);
                    // Math.Round on the float, widened to double, uses round-half-to-even by
                    // default, so 2.5 becomes 2 and 3.5 becomes 4. The pixel chosen at exact half
                    // positions therefore alternates.
                    int yB = (int)Math.Round(posInB.Y);
                    // If the pixel lies within the bounds of B
                    if (0 <= xB && xB < widthB &&
                        0 <= yB && yB < heightB)
                    {
                        // Get the colors of the overlapping pixels

                        bool keepGoing = false;
                        // With no pixel data for A, keepGoing is forced true, and the result
                        // depends only on whether the mapped pixel of B is opaque.
                        if (dataA != null)
                        {
                            Color colorA = dataA[xA + yA * widthA];
                            keepGoing = colorA.A != 0;
                        }
                        else
                        {
                            keepGoing = true;
                        }
                        
                        // This read is only reached after the bounds test above, so xB and yB are
                        // inside B and the index stays within widthB*heightB.
                        Color colorB = dataB[xB + yB * widthB];
                        // If both pixels are not completely transparent,
                        if (keepGoing && colorB.A != 0)
                        {
                            // then an intersection has been found
                            return true;
                        }
                    }
                    // Move to the next pixel in the row
                    posInB += stepX;
                }
                // Move to the next row
                yPosInB += stepY;
            }
            // No intersection found
            return false;
        }

        /// <summary>
        /// Returns the axis-aligned box that encloses a rectangle after a transform, by
        /// transforming its four corners and taking their extremes. For example, a scale of 2 plus
        /// a translation of (5,5) applied to (0,0,10,4) gives corners (5,5), (25,5), (5,13) and
        /// (25,13), and so the box (5,5,20,8).
        /// </summary>
        public static Rectangle CalculateBoundingRectangle(Rectangle rectangle, Matrix transform)
        {
            // Get all four corners in local space
            Vector2 leftTop = new Vector2(rectangle.Left, rectangle.Top);
            Vector2 rightTop = new Vector2(rectangle.Right, rectangle.Top);
            Vector2 leftBottom = new Vector2(rectangle.Left, rectangle.Bottom);
            Vector2 rightBottom = new Vector2(rectangle.Right, rectangle.Bottom);
            // Transform all four corners into work space
            Vector2.Transform(ref leftTop, ref transform, out leftTop);
            Vector2.Transform(ref rightTop, ref transform, out rightTop);
            Vector2.Transform(ref leftBottom, ref transform, out leftBottom);
            Vector2.Transform(ref rightBottom, ref transform, out rightBottom);
            // Find the minimum and maximum extents of the rectangle in world space
            Vector2 min = Vector2.Min(Vector2.Min(leftTop, rightTop),
                                      Vector2.Min(leftBottom, rightBottom));
            // The int casts truncate toward zero, so fractional extents are cut off rather than
            // rounded, and a box can come out a pixel smaller than the exact float extent.
            Vector2 max = Vector2.Max(Vector2.Max(leftTop, rightTop),
                                      Vector2.Max(leftBottom, rightBottom));
            // Return that as a rectangle
            return new Rectangle((int)min.X, (int)min.Y,
                                 (int)(max.X - min.X), (int)(max.Y - min.Y));
        }




        /// <summary>
        /// Carries a sprite along with moving obstacle sprites and keeps it from sinking into them.
        /// Obstacle motion is taken from two recorded positions, EarliestX/Y and EarlierX/Y. The
        /// sprite is then shifted by that motion when its bottom, left, right or top detector
        /// touches the obstacle, and its side flags are refreshed after each shift. It does nothing
        /// when the obstacle list is null.
        /// </summary>
        public static void CheckAndFixBottomObstacles(Sprite s, Gravity g)
        {
            if (g.ObstacleList != null)
            {

                // Detector offsets are relative to the sprite, so each is moved into world
                // coordinates here.
                Rectangle rectRight = new Rectangle(s.X + g.detectorRight.X,
                                                   s.Y + g.detectorRight.Y,
                                                   g.detectorRight.Width,
                                                   g.detectorRight.Height);

                // The left detector is taken one pixel further left, and the top detector one
                // pixel higher, so that an obstacle touching that edge counts even without
                // overlapping it.
                Rectangle rectLeft = new Rectangle(s.X + g.detectorLeft.X - 1,
                                                   s.Y + g.detectorLeft.Y,
                                                   g.detectorLeft.Width,
                                                   g.detectorLeft.Height);

                Rectangle rectFixAt1X = new Rectangle(s.X + g.detectorBottom.X,
                                                   s.Y + g.detectorBottom.Y,
                                                   g.detectorBottom.Width,
                                                   g.detectorBottom.Height);

                Rectangle rectTop = new Rectangle(s.X + g.detectorTop.X,
                                                   s.Y + g.detectorTop.Y - 1,
                                                   g.detectorTop.Width,
                                                   g.detectorTop.Height);

                // Obstacles are visited in the collection's index order. Each match moves the
                // sprite immediately, so later obstacles are tested against the already shifted
                // position.
                for (int i = 0; i < g.ObstacleList.Values.Count; i++)
                {
                    Sprite ob = g.ObstacleList.Values[i];
                    // Skips the sprite itself, disabled or inactive obstacles, obstacles with no
                    // collision rectangles, and those whose origin is 300 or more pixels from the
                    // sprite on either axis, since all four bounds are strict.
                    if (ob != s && ob.ObstacleEnabled && ob.Active && ob.Y > s.Y - 300 && ob.Y < s.Y + 300 && ob.X < s.X + 300 && ob.X > s.X - 300 && ob.ObstacleCollisionList.Length > 0)
                    {

                        // To make sure all the variables has been updated and
                        // we can get a correct value about the vector
                        if (!ob.HasBeenUpdated)
                        {
                            // The flag is set before Update(0) runs, so while it stays set, later
                            // sprites reuse this history instead of refreshing it and shifting it
                            // a second time.
                            ob.HasBeenUpdated = true;
                            ob.Update(0);
                            // Shifts the position history by one step; for instance, if EarlierY
                            // was 100 and Update leaves Y at 104, EarliestY becomes 100 and
                            // EarlierY becomes 104.
                            ob.EarliestY = ob.EarlierY;
                            ob.EarlierY = ob.Y;

                            ob.EarliestX = ob.EarlierX;
                            ob.EarlierX = ob.X;
                        }
                        // We determine the direction / gradient of the vector
                        int YDir = ob.EarlierY - ob.EarliestY;
                        // The motion between the two recorded positions; with the numbers above,
                        // YDir is 104 - 100 = 4, and XDir is 0 when the X history has not changed.
                        int XDir = ob.EarlierX - ob.EarliestX;

                        for (int j = 0; j < ob.ObstacleCollisionList.Length; j++)
                        {
                            // The horizontal position uses the obstacle's current X, while the
                            // vertical position uses its recorded EarlierY rather than Y.
                            Rectangle rectCol = new Rectangle(ob.X + ob.ObstacleCollisionList[j].X,
                                                                  ob.EarlierY + ob.ObstacleCollisionList[j].Y,
                                                                  ob.ObstacleCollisionList[j].Width,
                                                                  ob.ObstacleCollisionList[j].Height);

                            // Hero and Obstacle will meet twice a vector is involved,
                            // once this function when Hero is moving with the vector
                            // and once in the Update method in Hero.cs when the vector is moving
                            // meaning that we cant lower the Hero.Y twice.
                            rectCol.Y -= YDir * 2;
                            // The horizontal offset is pulled back by twice the motion for the
                            // same reason as the vertical one: with XDir 3, the rectangle moves 6
                            // pixels against the motion.
                            rectCol.X -= XDir * 2;


                            // One pixel taller than the bottom detector, so an obstacle lying
                            // directly beneath the sprite counts as touching.
                            Rectangle rectBot = new Rectangle(rectFixAt1X.X, rectFixAt1X.Y, rectFixAt1X.Width, rectFixAt1X.Height + 1);

                            if (rectBot.Intersects(rectCol))
                            {
                                // Solid obstacles always catch the sprite. A platform catches it
                                // only if MaxHeight is at or above the rectangle's unshifted top,
                                // because adding YDir*2 undoes the shift above. With the
                                // rectangle's shifted top at 300 and YDir 4, the sprite's
                                // MaxHeight must be 308 or less.
                                if (!ob.IsPlatform || g.MaxHeight <= rectCol.Y + YDir * 2)
                                {
                                    if (!g.collision[3])
                                    {
                                        // Marks the sprite as standing, which the
                                        // CheckRight/CheckLeft calls below read to pick how far
                                        // their scan reaches.
                                        g.collision[3] = true;
                                    }
                                    // Moves the sprite vertically by the obstacle's motion so it
                                    // rides along with it.
                                    s.Y += YDir; // Apply Vector if intersect with line

                                    // FixBottom lifts the sprite until the row above its bottom
                                    // detector is free, undoing any sinking into tiles or
                                    // obstacles caused by the move.
                                    FixBottom(s, g); // Check if 1Y under is ground then dont.
                                    // If the plain bottom detector no longer touches this
                                    // rectangle, the sprite is lowered one pixel so it stays in
                                    // contact instead of hovering.
                                    if (!rectFixAt1X.Intersects(rectCol))
                                    {
                                        s.Y += 1; // Bellow 1 Y check if intersect
                                    }

                                    // The horizontal carry is skipped when the sprite is already
                                    // blocked in the direction of motion: rightward motion needs
                                    // collision[0] clear, leftward needs collision[2] clear. Zero
                                    // XDir never moves it.
                                    if ((XDir > 0 && !g.collision[0]) || (XDir < 0 && !g.collision[2]))
                                    {
                                        s.X += XDir;
                                    }

                                    // Refreshes the side flags after the move, so the next
                                    // rectangle and obstacle see the sprite's current blocking
                                    // state.
                                    CheckRight(s, g);
                                    CheckLeft(s, g);
                                }
                            }

                            // A solid obstacle moving right (positive XDir) that touches the
                            // sprite's left side pushes the sprite right by the same amount,
                            // unless the sprite is blocked on the right.
                            if (!ob.IsPlatform && rectLeft.Intersects(rectCol) && XDir > 0  && !g.collision[0])
                            {
                                s.X += XDir;
                                CheckRight(s, g);
                                CheckLeft(s, g);
                            }

                            // The mirror case: a solid obstacle moving left that touches the
                            // sprite's right side pushes it left, unless the left side is blocked.
                            if (!ob.IsPlatform && rectRight.Intersects(rectCol) && XDir < 0 && !g.collision[2])
                            {
                                s.X += XDir;
                                CheckRight(s, g);
                                CheckLeft(s, g);
                            }

                            // A solid obstacle touching the top detector blocks the sprite from
                            // above; platforms never take part in this side or top handling.
                            if (!ob.IsPlatform && rectTop.Intersects(rectCol))
                            {
                                // A negative force is cleared to zero, the same way CheckTop
                                // handles a blocked top.
                                if (g.force < 0)
                                {
                                    g.force = 0f;
                                }

                                g.collision[1] = true;

                                // A descending obstacle drags the sprite down by its motion, but
                                // only while the sprite is not standing on something.
                                if (YDir > 0 && !g.collision[3])
                                {
                                    s.Y += YDir; // Apply Vector if intersect with line
                                }

                                CheckRight(s, g);
                                CheckLeft(s, g);

                            }

                        }

                    }

                }
            }
        }



        /// <summary>
        /// Scans upward from one point, moving the sprite's Y up one pixel at a time while the
        /// point under the bottom detector is solid. It returns the first Y where that point is
        /// free, or int.MaxValue if the starting point was free already. For example, starting at
        /// sprite Y 50 with detector offset 30, with 80 and 79 solid and 78 free, it returns 48. It
        /// can return -1 if the scan runs past the top of the map.
        /// </summary>
        public static int FixBottomOnePixel(int currentX, int currentY, Sprite s, Gravity g)
        {
            bool keepGoing = false;
            bool found = false;
            int locCurrentY = currentY;
            // currentY is the probed world row and locCurrentY the matching sprite Y; the two
            // always differ by detectorBottom.Y.
            currentY = locCurrentY + g.detectorBottom.Y;

            do{
                if (keepGoing)
                {
                    found = true;
                    locCurrentY = locCurrentY - 1;
                    currentY = locCurrentY + g.detectorBottom.Y;
                }

                // With IgnorePlatforms set, only obstacle tiles keep the climb going; otherwise
                // platforms count too, using the MaxHeight rule with no extra offset. The climb
                // also stops once the sprite Y goes below zero.
                keepGoing = (!g.IgnorePlatforms && isObstacleOrPlatform(currentX, currentY, g, 0) || g.IgnorePlatforms && isObstacle(currentX, currentY, g)) && locCurrentY >= 0;
                

            }while(keepGoing);

            if (!found)
            {
                // int.MaxValue marks "no lift needed"; CheckSlope treats it as larger than any
                // real height.
                locCurrentY = int.MaxValue;
            }

            return locCurrentY;
        }


        /// <summary>
        /// Lifts the sprite one pixel at a time while the row just above its bottom detector
        /// overlaps a solid tile pixel, or while the detector overlaps an obstacle by more than one
        /// row. Each lift restarts the row scan from the left edge. It stops when nothing blocks,
        /// or when the probed row goes below zero.
        /// </summary>
        public static void FixBottom(Sprite s, Gravity g)
        {

            bool keepGoing = false;
            int startX = (s.X + g.detectorBottom.X);
            int endX = (s.X + g.detectorBottom.X + g.detectorBottom.Width);
            int currentX = startX;
            // The probed row is one pixel above the bottom detector's top. As a result, the
            // resting position leaves the detector row itself on the ground and the row above it
            // free.
            int currentY = s.Y + g.detectorBottom.Y - 1;
            do
            {
                if (keepGoing)
                {
                    // Raises the sprite one pixel and rescans from startX, since moving up can
                    // free some columns and not others.
                    s.Y -= 1;
                    currentX = startX;
                    currentY = s.Y + g.detectorBottom.Y - 1;
                }
                keepGoing = false;
                do
                {
                    // Converts the pixel to a tile index clamped to the map; integer division
                    // truncates toward zero, so small negative coordinates also fall into column
                    // or row 0.
                    int x = Math.Min(Math.Max(currentX / Tile.tileWidth, 0), g.collisionMap.GetUpperBound(1));
                    int y = Math.Min(Math.Max(currentY / Tile.tileHeight, 0), g.collisionMap.GetUpperBound(0));
                    Tile t = g.collisionMap[y, x];
                    if (t != null)
                    {
                        if (!t.fineDetection)
                        {
                            // A whole-tile obstacle always blocks; a whole-tile platform blocks
                            // only when not ignored and MaxHeight is at or above the top of the
                            // tile row.
                            if (t.colType == CollisionType.Obstacle || t.colType == CollisionType.Platform && !g.IgnorePlatforms && g.MaxHeight <= y * Tile.tileHeight)
                            {
                                keepGoing = true;
                            }
                            // skip the remaining pixels of this tile
                            while (currentX / Tile.tileWidth == x)
                            {
                                currentX++;
                            }
                        }
                        else
                        {
                            // Local pixel position inside a tile with a per-pixel map, clamped to
                            // the tile's size.
                            int px = Math.Min(Math.Max(currentX - (x * Tile.tileWidth), 0), Tile.tileWidth - 1);
                            int py = Math.Min(Math.Max(currentY - (y * Tile.tileHeight), 0), Tile.tileHeight - 1);
                            if (t.collisionMap[py, px])
                            {
                                // For per-pixel platforms, the comparison adds the detector offset
                                // to MaxHeight and tests it against the exact pixel row, not the
                                // tile's top.
                                if (t.colType == CollisionType.Obstacle ||
                                    t.colType == CollisionType.Platform && !g.IgnorePlatforms && g.MaxHeight + g.detectorBottom.Y <= ((y * Tile.tileHeight) + py))
                                {
                                    keepGoing = true;
                                }
                            }
                        }

                        
                    }

                    // The scan covers startX to endX inclusive, so one column past the detector's
                    // width is also tested.
                    currentX++;
                } while ((keepGoing == false) && (currentX <= endX) && (currentY >= 0));

                // Obstacles are only consulted when no tile caused a lift on this row.
                if (!keepGoing && g.ObstacleList != null)
                {
                    Rectangle detRec = new Rectangle(s.X + g.detectorBottom.X,
                                                        s.Y + g.detectorBottom.Y,
                                                        g.detectorBottom.Width,
                                                        g.detectorBottom.Height);
                    for (int i = 0; i < g.ObstacleList.Values.Count; i++)
                    {
                        Sprite ob = g.ObstacleList.Values[i];
                        if (ob != s && ob.Active && ob.ObstacleEnabled)
                        {
                            for (int j = 0; j < ob.ObstacleCollisionList.Length; j++)
                            {
                                Rectangle rectCol = new Rectangle(ob.X + ob.ObstacleCollisionList[j].X,
                                                                  ob.Y + ob.ObstacleCollisionList[j].Y,
                                                                  ob.ObstacleCollisionList[j].Width,
                                                                  ob.ObstacleCollisionList[j].Height);

                                // The obstacle is shifted down one pixel before the test. With a
                                // detector covering rows 100 to 109, an obstacle whose top is at
                                // 109 no longer intersects, so a one-row overlap is the resting
                                // position and two or more rows trigger a lift.
                                rectCol.Y += 1;
                                if (detRec.Intersects(rectCol))
                                {
                                    // A platform obstacle lifts the sprite only when platforms are
                                    // not ignored and MaxHeight is at or above the shifted top.
                                    if (!ob.IsPlatform || (!g.IgnorePlatforms && g.MaxHeight <= rectCol.Y))
                                    {
                                        keepGoing = true;
                                        // Stops testing this obstacle's rectangles; the check
                                        // below then also leaves the obstacle loop.
                                        break;
                                    }
                                }
                            }
                            if (keepGoing)
                            {
                                break;
                            }
                        }
                    }
                }

            } while (keepGoing && currentY >= 0);
        }

        /// <summary>
        /// Sets collision[3] when the bottom detector's top row touches a solid tile pixel or the
        /// detector rectangle overlaps an obstacle. The tile row is scanned from left to right and
        /// stops at the first hit. Obstacles are tested only when no tile matched.
        /// </summary>
        public static void CheckBottom(Sprite s, Gravity g)
        {
            int startX = (s.X + g.detectorBottom.X);
            int endX = (startX + g.detectorBottom.Width);
            int currentX = startX;
            int currentY = (s.Y + g.detectorBottom.Y);
            // Cleared first, so the flag reflects only this call's scan.
            g.collision[3] = false;
            do
            {
                int x = Math.Min(Math.Max(currentX / Tile.tileWidth, 0), g.collisionMap.GetUpperBound(1));
                int y = Math.Min(Math.Max(currentY / Tile.tileHeight, 0), g.collisionMap.GetUpperBound(0));
                Tile t = g.collisionMap[y, x];
                if (t != null)
                {
                    // With IgnoreSlopes set, slope tiles are passed over here and left to
                    // CheckSlope.
                    if (!g.IgnoreSlopes || !t.slope)
                    {
                        if (!t.fineDetection)
                        {
                            // Whole-tile rule: obstacles always count, platforms only when not
                            // ignored and MaxHeight is at or above the tile row's top.
                            if (t.colType == CollisionType.Obstacle || (t.colType == CollisionType.Platform && !g.IgnorePlatforms && g.MaxHeight <= y * Tile.tileHeight))
                            {
                                g.collision[3] = true;
                            }
                            // skip the remaining pixels of this tile
                            while (currentX / Tile.tileWidth == x)
                            {
                                currentX++;
                            }
                        }
                        else
                        {
                            // ------------ For Pixel perfect collision ---------------
                            // 0 - 15 , localX for pixels in the tile
                            int px = Math.Min(Math.Max(currentX - (x * Tile.tileWidth), 0), 15);
                            int py = Math.Min(Math.Max(currentY - (y * Tile.tileHeight), 0), 15);
                            if (t.collisionMap[py, px])
                            {
                                if (t.colType == CollisionType.Obstacle ||
                                    (t.colType == CollisionType.Platform && !g.IgnorePlatforms && g.MaxHeight + g.detectorBottom.Y <= ((y * Tile.tileHeight) + py)))
                                {
                                    findMinYAtXforTile(t, px);
                                    g.collision[3] = true;
                                }
                            }
                            // ------------ For Pixel perfect collision ---------------
                        }

                        
                    }
                }
                // Like FixBottom, the scan runs to endX inclusive and ends at the first hit.
                currentX++;
            } while (!g.collision[3] && currentX <= endX);





            // Obstacles are consulted only when no tile set the flag.
            if (!g.collision[3] && g.ObstacleList != null)
            {

                Rectangle detRec = new Rectangle(s.X + g.detectorBottom.X,
                                                                  s.Y + g.detectorBottom.Y,
                                                                  g.detectorBottom.Width,
                                                                  g.detectorBottom.Height);
                for (int i = 0; i < g.ObstacleList.Values.Count; i++)
                {

                    Sprite ob = g.ObstacleList.Values[i];
                    // Same proximity filter as CheckAndFixBottomObstacles: the obstacle's origin
                    // must be less than 300 pixels away on both axes.
                    if (ob != s && ob.ObstacleEnabled && ob.Active && ob.Y > s.Y - 300 && ob.Y < s.Y + 300 && ob.X < s.X + 300 && ob.X > s.X - 300)
                    {
                        for (int j = 0; j < ob.ObstacleCollisionList.Length; j++)
                        {
                                Rectangle rectCol = new Rectangle(ob.X + ob.ObstacleCollisionList[j].X,
                                                                  ob.Y + ob.ObstacleCollisionList[j].Y,
                                                                  ob.ObstacleCollisionList[j].Width,
                                                                  ob.ObstacleCollisionList[j].Height);

                                if (detRec.Intersects(rectCol))
                                {
                                    if (!ob.IsPlatform || (!g.IgnorePlatforms && g.MaxHeight <= rectCol.Y))
                                    {
                                        g.collision[3] = true;
                                        // Leaves only this obstacle's rectangles; the outer loop
                                        // keeps going, but once the flag is set nothing clears it.
                                        break;
                                    }
                                }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Rectangle version of FixBottom: lifts colRect through its ref parameter, one pixel at a
        /// time, until the row above it is free of tiles and no obstacle overlaps it by more than
        /// one row. It has no IgnorePlatforms setting and no self exclusion, and the caller
        /// supplies maxHeight, the obstacle list and the map.
        /// </summary>
        public static void FixBottom(ref Rectangle colRect, int maxHeight,SortedList<string, Sprite> obstacleList, Tile[,] collisionMap)
        {
            bool keepGoing = false;
            int startX = colRect.X;
            int endX = colRect.Right;
            int currentX = startX;
            // The probed row is the one directly above the rectangle's top edge.
            int currentY = colRect.Y - 1;
            do {
                if (keepGoing) {
                    colRect.Y -= 1;
                    currentX = startX;
                    currentY = colRect.Y - 1;
                }
                keepGoing = false;
                do {
                    int x = Math.Min(Math.Max(currentX / Tile.tileWidth, 0), collisionMap.GetUpperBound(1));
                    int y = Math.Min(Math.Max(currentY / Tile.tileHeight, 0), collisionMap.GetUpperBound(0));
                    Tile t = collisionMap[y, x];
                    if (t != null) {
                        if (!t.fineDetection) {
                            // Platforms here compare maxHeight with the tile row's top directly,
                            // without any detector offset.
                            if (t.colType == CollisionType.Obstacle || (t.colType == CollisionType.Platform && (maxHeight <= y * Tile.tileHeight))) {
                                keepGoing = true;
                            }
                            // skip the remaining pixels of this tile
                            while (currentX / Tile.tileWidth == x) {
                                currentX++;
                            }
                        } else {
                            int px = Math.Min(Math.Max(currentX - (x * Tile.tileWidth), 0), Tile.tileWidth - 1);
                            int py = Math.Min(Math.Max(currentY - (y * Tile.tileHeight), 0), Tile.tileHeight - 1);
                            if (t.collisionMap[py, px]) {
                                if (t.colType == CollisionType.Obstacle ||
                                    (t.colType == CollisionType.Platform && (maxHeight <= ((y * Tile.tileHeight) + py)))) {
                                    keepGoing = true;
                                }
                            }
                        }


                    }
                    currentX++;
                } while ((keepGoing == false) && (currentX <= endX) && (currentY >= 0));

                // Unlike the sprite version, every obstacle in the list is tested, with no
                // distance filter.
                if (!keepGoing && (obstacleList != null)) {
                    for (int i = 0; i < obstacleList.Values.Count; i++) {
                        Sprite ob = obstacleList.Values[i];
                        for (int j = 0; j < ob.ObstacleCollisionList.Length; j++) {
                            Rectangle rectCol = new Rectangle(ob.X + ob.ObstacleCollisionList[j].X,
                                                              ob.Y + ob.ObstacleCollisionList[j].Y,
                                                              ob.ObstacleCollisionList[j].Width,
                                                              ob.ObstacleCollisionList[j].Height);

                            rectCol.Y += 1;
                            // Enabled and active are checked per rectangle, after the intersection
                            // test, rather than once per obstacle.
                            if (colRect.Intersects(rectCol) && ob.ObstacleEnabled && ob.Active) {
                                if (!ob.IsPlatform || (maxHeight <= rectCol.Y)) {
                                    keepGoing = true;
                                    break;
                                }
                            }
                        }
                        if (keepGoing) {
                            break;
                        }
                    }
                }
            } while (keepGoing && currentY >= 0);
        }


        /// <summary>
        /// Rectangle version of CheckBottom: returns true when the rectangle's top row touches a
        /// solid tile pixel, or the rectangle overlaps a nearby obstacle. It does not change
        /// colRect, although it takes it by ref.
        /// </summary>
        public static bool CheckBottom(ref Rectangle colRect, int maxHeight, SortedList<string, Sprite> obstacleList, Tile[,] collisionMap) {
            int startX = colRect.X;
            int endX = colRect.Right;
            int currentX = startX;
            int currentY = colRect.Y;
            bool collision = false;
            do {
                int x = Math.Min(Math.Max(currentX / Tile.tileWidth, 0), collisionMap.GetUpperBound(1));
                int y = Math.Min(Math.Max(currentY / Tile.tileHeight, 0), collisionMap.GetUpperBound(0));
                
                Tile t = collisionMap[y, x];
                if (t != null) {
                    if (!t.fineDetection) {
                        if (t.colType == CollisionType.Obstacle || (t.colType == CollisionType.Platform && (maxHeight <= y * Tile.tileHeight))) {
                            collision = true;
                        }
                        // skip the remaining pixels of this tile
                        while (currentX / Tile.tileWidth == x) {
                            currentX++;
                        }
                    } else {

                        // ------------ For Pixel perfect collision ---------------
                        // localX is 0 - 15 , for pixels in the tile
                        int px = Math.Min(Math.Max(currentX - (x * Tile.tileWidth), 0), 15);
                        int py = Math.Min(Math.Max(currentY - (y * Tile.tileHeight), 0), 15);
                        if (t.collisionMap[py, px]) {
                            if (t.colType == CollisionType.Obstacle ||
                                (t.colType == CollisionType.Platform && (maxHeight <= ((y * Tile.tileHeight) + py)))) {
                                findMinYAtXforTile(t, px);
                                collision = true;
                            }
                        }
                        // ------------ For Pixel perfect collision ---------------

                    }
                    
                }
                currentX++;
            } while (!collision && currentX <= endX);
            

            if (!collision && (obstacleList != null)) {
                for (int i = 0; i < obstacleList.Values.Count; i++) {
                    Sprite ob = obstacleList.Values[i];
                    // Only obstacles whose origin lies within 300 pixels of the rectangle's
                    // position on both axes are tested.
                    if (ob.Y > colRect.Y - 300 && ob.ObstacleEnabled && ob.Active && ob.Y < colRect.Y + 300 && ob.X < colRect.X + 300 && ob.X > colRect.X - 300) {
                        for (int j = 0; j < ob.ObstacleCollisionList.Length; j++) {
                            Rectangle rectCol = new Rectangle(ob.X + ob.ObstacleCollisionList[j].X,
                                                              ob.Y + ob.ObstacleCollisionList[j].Y,
                                                              ob.ObstacleCollisionList[j].Width,
                                                              ob.ObstacleCollisionList[j].Height);

                            if (colRect.Intersects(rectCol)) {
                                if (!ob.IsPlatform || (maxHeight <= rectCol.Y)) {
                                    collision = true;
                                    break;
                                }
                            }
                        }
                    }
                }
            }
            // False when the tile row scan found nothing and no obstacle matched; a null obstacle
            // list only skips the obstacle part.
            return collision;
        }

        /// <summary>
        /// Walks a tile's per-pixel map upward in one column, starting from row 15, while the pixel
        /// is solid. It returns the first free row found, or 0 when it reaches the top. For
        /// example, with rows 15 to 12 solid and row 11 free, it returns 11.
        /// </summary>
        private static int findMinYAtXforTile(Tile t, int x)
        {
            int miny = 15;
            while(miny > 0 && t.collisionMap[miny, x])
            {
                miny--;
            }

            return miny;
        }

        /// <summary>
        /// Scans the rectangle's top row left to right and returns a Vector2. Its X is the first x
        /// where a tile or obstacle is solid, and its Y is a width measured from there. The scan
        /// stops at the first non-solid column after a solid one has been seen. For example, with X
        /// 0, Right 10 and solid pixels 3 to 5, X becomes 3 and the loop exits with currentX at 7,
        /// so Y is 7 - 3 = 4.
        /// </summary>
        public static Vector2 DetermineBottomWidth(ref Rectangle colRect, int maxHeight, SortedList<string, Sprite> obstacleList, Tile[,] collisionMap) {
            // Minus one in X means no solid column was found. In that case the loop runs to endX +
            // 1, and Y becomes endX - (-1).
            Vector2 retval = new Vector2(-1, -1);
            bool collision = false, collisionBefore = false;
            int startX = colRect.X;
            int endX = colRect.Right;
            int currentX = startX;
            int currentY = colRect.Y;
            do {
                // collisionBefore only describes the current column, while collision stays true
                // once any solid column has been met.
                collisionBefore = false;
                int x = Math.Min(Math.Max(currentX / Tile.tileWidth, 0), collisionMap.GetUpperBound(1));
                int y = Math.Min(Math.Max(currentY / Tile.tileHeight, 0), collisionMap.GetUpperBound(0));
                Tile t = collisionMap[y, x];


                if (t != null) {
                    if (!t.fineDetection) {
                        if (t.colType == CollisionType.Obstacle || (t.colType == CollisionType.Platform && (maxHeight <= y * Tile.tileHeight))) {
                            // Whole-tile rule as in the rectangle CheckBottom: obstacles always,
                            // platforms only at or below maxHeight.
                            collision = true;
                            if (retval.X < 0)
                            {
                                if (collision)
                                {
                                    retval.X = currentX;
                                }
                            }
                            collisionBefore = true;
                        }
                        // The skip to the next tile is capped at endX, so it cannot run past the
                        // rectangle.
                        while (currentX < endX && currentX / Tile.tileWidth == x)
                        {
                            currentX++;
                        }
                    } else {

                        // 0 - 15 , localX for pixels in the tile
                        int px = Math.Min(Math.Max(currentX - (x * Tile.tileWidth), 0), 15);
                        int py = Math.Min(Math.Max(currentY - (y * Tile.tileHeight), 0), 15);
                        // Per-pixel tiles count as solid on any set pixel, whatever their
                        // collision type, with no maxHeight test.
                        if (t.collisionMap[py, px]) {
                            collision = true;
                            collisionBefore = true;
                        }
                        
                    }

                }



                // ------------------- For obstacles -----------------
                Rectangle samplerRect = new Rectangle(currentX, currentY, 1, 1);
                // Each column is also sampled as a 1x1 rectangle against every enabled, active
                // obstacle rectangle.
                if (obstacleList != null)
                {
                    for (int i = 0; i < obstacleList.Values.Count; i++)
                    {
                        Sprite ob = obstacleList.Values[i];
                        for (int j = 0; j < ob.ObstacleCollisionList.Length; j++)
                        {
                            Rectangle rectCol = new Rectangle(ob.X + ob.ObstacleCollisionList[j].X,
                                                              ob.Y + ob.ObstacleCollisionList[j].Y,
                                                              ob.ObstacleCollisionList[j].Width,
                                                              ob.ObstacleCollisionList[j].Height);

                            if (rectCol.Intersects(samplerRect) && ob.ObstacleEnabled && ob.Active)
                            {
                                // A platform obstacle counts only when maxHeight is at or above
                                // the larger of its two recorded Y values.
                                if (!ob.IsPlatform || (maxHeight <= Math.Max(ob.EarlierY, ob.EarliestY)))
                                {
                                    collision = true;
                                    collisionBefore = true;
                                }
                            }
                        }
                    }

                }
                // ---------------- For obstacles -----------------
                if (retval.X < 0) {
                    // Records the start column the first time any solid sample is seen, so X is
                    // set at most once.
                    if (collision)
                    {
                        retval.X = currentX;
                    }
                }



                currentX++;
                // Since collision is true here, this reduces to stopping at the first column with
                // no solid sample after a solid run has started.
                if (collision && (!collision || !collisionBefore))
                {
                    break;
                }
            } while (currentX <= endX);
            // The end is capped at endX, so a solid run reaching the right edge gives endX - X.
            retval.Y = (Math.Min(currentX, endX)) - retval.X;
            return retval;
        }

        /// <summary>
        /// Sets collision[1] when the top detector's row touches a solid obstacle tile pixel or a
        /// nearby solid obstacle. It also counts as blocked when the detector is above the top of
        /// the map. A tile hit also clears a negative g.force.
        /// </summary>
        public static void CheckTop(Sprite s, Gravity g)
        {
            int startX = (s.X + g.detectorTop.X);
            int endX = (s.X + g.detectorTop.X + g.detectorTop.Width);
            int currentX = startX;
            int currentY = (s.Y + g.detectorTop.Y);
            g.collision[1] = false;
            // A detector row above zero counts as blocked by the map's upper edge, but the tile
            // scan below still runs once.
            if (currentY < 0)
            {
                g.collision[1] = true;
            }
            do
            {
                int x = Math.Min(Math.Max(currentX / Tile.tileWidth, 0), g.collisionMap.GetUpperBound(1));
                int y = Math.Min(Math.Max(currentY / Tile.tileHeight, 0), g.collisionMap.GetUpperBound(0));
                
                Tile t = g.collisionMap[y, x];
                if (t != null)
                {
                    if (!g.IgnoreSlopes || !t.slope)
                    {
                        if (!t.fineDetection)
                        {
                            // Only obstacle tiles block from above; platforms and other tile types
                            // let the sprite pass upward.
                            if (t.colType == CollisionType.Obstacle)
                            {
                                g.collision[1] = true;
                                if (g.force < 0)
                                {
                                    g.force = 0f;
                                }
                            }
                            // skip the remaining pixels of this tile
                            while (currentX / Tile.tileWidth == x)
                            {
                                currentX++;
                            }
                        }
                        else if (t.colType == CollisionType.Obstacle)
                        {
                            // These local coordinates are floored at zero but not capped at the
                            // tile size.
                            int px = Math.Max(currentX - (x * Tile.tileWidth), 0);
                            int py = Math.Max(currentY - (y * Tile.tileHeight), 0);
                            if (t.collisionMap[py, px])
                            {
                                g.collision[1] = true;
                                if (g.force < 0)
                                {
                                    g.force = 0f;
                                }
                            }
                        }

                        
                    }
                }
                currentX++;
            } while (!g.collision[1] && currentX <= endX);

            // Obstacle sprites are tested only when no tile set the flag. Hits here set
            // collision[1] but leave g.force unchanged.
            if (!g.collision[1] && g.ObstacleList != null)
            {

                Rectangle detRec = new Rectangle(s.X + g.detectorTop.X,
                                                    s.Y + g.detectorTop.Y,
                                                    g.detectorTop.Width,
                                                    g.detectorTop.Height);
                for (int i = 0; i < g.ObstacleList.Values.Count; i++)
                {
                    Sprite ob = g.ObstacleList.Values[i];
                    // Platform obstacles are excluded, matching the tile rule that only obstacles
                    // block from above.
                    if (ob != s && ob.ObstacleEnabled && ob.Active && !ob.IsPlatform && ob.Y > s.Y - 300 && ob.Y < s.Y + 300 && ob.X < s.X + 300 && ob.X > s.X - 300)
                    {
                        for (int j = 0; j < ob.ObstacleCollisionList.Length; j++)
                        {
                                Rectangle rectCol = new Rectangle(ob.X + ob.ObstacleCollisionList[j].X,
                                                                  ob.Y + ob.ObstacleCollisionList[j].Y,
                                                                  ob.ObstacleCollisionList[j].Width,
                                                                  ob.ObstacleCollisionList[j].Height);

                                if (detRec.Intersects(rectCol))
                                {
                                    g.collision[1] = true;
                                }

                        }
                    }
                }
            }
        }


        /// <summary>
        /// Sets collision[0] when the right detector's column touches a solid obstacle tile pixel,
        /// a nearby solid obstacle, or the room's right boundary. The scan goes top to bottom along
        /// a single x at the detector's left edge.
        /// </summary>
        public static void CheckRight(Sprite s, Gravity g)
        {
            int yAfter = 0;
            // While the sprite is not standing (collision[3] clear), the column scan reaches 2
            // extra pixels down. The bottom flag must therefore be updated before this runs. With
            // s.Y 100, offset 4 and height 20, the scan covers 104 to 124 when standing and 104 to
            // 126 when airborne.
            if (!g.collision[3])
            {
                yAfter = 2;
            }
            int startY = (s.Y + g.detectorRight.Y);
            int endY = (s.Y + g.detectorRight.Y + g.detectorRight.Height + yAfter);
            int currentX = (s.X + g.detectorRight.X);
            int currentY = startY;
            g.collision[0] = false;
            // A bounded room blocks the sprite once the detector's x passes maxX, independent of
            // tiles.
            if (g.CurrentRoom.boundedRight && currentX > g.CurrentRoom.maxX)
            {
                g.collision[0] = true;
            }
            do
            {
                int x = Math.Min(Math.Max(currentX / Tile.tileWidth, 0), g.collisionMap.GetUpperBound(1));
                int y = Math.Min(Math.Max(currentY / Tile.tileHeight, 0), g.collisionMap.GetUpperBound(0));
                Tile t = g.collisionMap[y, x];
                if (t != null)
                {
                    if (!g.IgnoreSlopes || !t.slope)
                    {
                        if (!t.fineDetection)
                        {
                            // A whole obstacle tile blocks; the loop below then jumps to the next
                            // tile row, so whole tiles are tested once per row.
                            if (t.colType == CollisionType.Obstacle)
                            {
                                g.collision[0] = true;
                            }
                            // skip the remaining pixels of this tile
                            while (currentY / Tile.tileHeight == y)
                            {
                                currentY++;
                            }
                        }
                        else if (t.colType == CollisionType.Obstacle)
                        {
                            int px = Math.Min(Math.Max(currentX - (x * Tile.tileWidth), 0), Tile.tileWidth - 1);
                            int py = Math.Min(Math.Max(currentY - (y * Tile.tileHeight), 0), Tile.tileHeight - 1);
                            if (t.collisionMap[py, px])
                            {
                                g.collision[0] = true;
                            }
                        }

                        
                    }
                }
                // The column is scanned down to endY inclusive and stops at the first hit.
                currentY++;
            } while (!g.collision[0] && currentY <= endY);

            // The obstacle rectangle uses the detector's plain height, without the 2-pixel
            // airborne extension used for tiles.
            if (!g.collision[0] && g.ObstacleList != null)
            {

                Rectangle detRec = new Rectangle(s.X + g.detectorRight.X,
                                                    s.Y + g.detectorRight.Y,
                                                    g.detectorRight.Width,
                                                    g.detectorRight.Height);
                for (int i = 0; i < g.ObstacleList.Values.Count; i++)
                {
                    Sprite ob = g.ObstacleList.Values[i];
                    if (ob != s && ob.ObstacleEnabled && ob.Active && !ob.IsPlatform && ob.Y > s.Y - 300 && ob.Y < s.Y + 300 && ob.X < s.X + 300 && ob.X > s.X - 300)
                    {
                        for (int j = 0; j < ob.ObstacleCollisionList.Length; j++)
                        {
                                Rectangle rectCol = new Rectangle(ob.X + ob.ObstacleCollisionList[j].X,
                                                                  ob.Y + ob.ObstacleCollisionList[j].Y,
                                                                  ob.ObstacleCollisionList[j].Width,
                                                                  ob.ObstacleCollisionList[j].Height);

                                if (detRec.Intersects(rectCol))
                                {
                                    g.collision[0] = true;
                                }

                        }
                    }
                }

            }
        }

        /// <summary>
        /// Reports whether any tile, of any collision type, exists at the bottom detector's left
        /// edge, 4 pixels below its top.
        /// </summary>
        public static bool isLeftTileNotEmpty(Sprite s, Gravity g)
        {
            int x = s.X + g.detectorBottom.X;
            int y = s.Y + g.detectorBottom.Y + 4;


            x = Math.Min(Math.Max(x / Tile.tileWidth, 0), g.collisionMap.GetUpperBound(1));
            y = Math.Min(Math.Max(y / Tile.tileHeight, 0), g.collisionMap.GetUpperBound(0));

            Tile t = g.collisionMap[y, x];
            return t != null ? true : false;
        }

        /// <summary>
        /// Reports whether any tile exists at the top detector's left edge, 4 pixels above it.
        /// </summary>
        public static bool isLeftTileNotEmptyUpper(Sprite s, Gravity g)
        {
            int x = s.X + g.detectorTop.X;
            int y = s.Y + g.detectorTop.Y - 4;


            x = Math.Min(Math.Max(x / Tile.tileWidth, 0), g.collisionMap.GetUpperBound(1));
            y = Math.Min(Math.Max(y / Tile.tileHeight, 0), g.collisionMap.GetUpperBound(0));

            Tile t = g.collisionMap[y, x];
            return t != null ? true : false;
        }

        /// <summary>
        /// Reports whether any tile exists at the bottom detector's right edge, 4 pixels below its
        /// top.
        /// </summary>
        public static bool isRightTileNotEmpty(Sprite s, Gravity g)
        {
            int x = s.X + g.detectorBottom.X + g.detectorBottom.Width;
            int y = s.Y + g.detectorBottom.Y + 4;


            x = Math.Min(Math.Max(x / Tile.tileWidth, 0), g.collisionMap.GetUpperBound(1));
            y = Math.Min(Math.Max(y / Tile.tileHeight, 0), g.collisionMap.GetUpperBound(0));

            Tile t = g.collisionMap[y, x];
            return t != null ? true : false;
        }

        /// <summary>
        /// Reports whether any tile exists at the top detector's right edge, 4 pixels below its
        /// top.
        /// </summary>
        public static bool isRightTileNotEmptyUpper(Sprite s, Gravity g)
        {
            int x = s.X + g.detectorTop.X + g.detectorTop.Width;
            int y = s.Y + g.detectorTop.Y + 4;


            x = Math.Min(Math.Max(x / Tile.tileWidth, 0), g.collisionMap.GetUpperBound(1));
            y = Math.Min(Math.Max(y / Tile.tileHeight, 0), g.collisionMap.GetUpperBound(0));

            Tile t = g.collisionMap[y, x];
            return t != null ? true : false;
        }

        /// <summary>
        /// Mirror of CheckRight for collision[2]: scans the left detector's column and tests
        /// obstacles and the room's left boundary, with the same 2-pixel extension while airborne.
        /// </summary>
        public static void CheckLeft(Sprite s, Gravity g)
        {
            int yAfter = 0;
            if (!g.collision[3])
            {
                yAfter = 2;
            }
            int startY = (s.Y + g.detectorLeft.Y);
            int endY = (s.Y + g.detectorLeft.Y + g.detectorLeft.Height + yAfter);
            int currentX = (s.X + g.detectorLeft.X);
            int currentY = startY;
            g.collision[2] = false;
            // A bounded room blocks the sprite once the detector's x falls below minX.
            if (g.CurrentRoom.boundedLeft && currentX < g.CurrentRoom.minX)
            {
                g.collision[2] = true;
            }
            do
            {
                int x = Math.Min(Math.Max(currentX / Tile.tileWidth, 0), g.collisionMap.GetUpperBound(1));
                int y = Math.Min(Math.Max(currentY / Tile.tileHeight, 0), g.collisionMap.GetUpperBound(0));
                Tile t = g.collisionMap[y, x];
                if (t != null)
                {
                    if (!g.IgnoreSlopes || !t.slope)
                    {
                        if (!t.fineDetection)
                        {
                            // Only obstacle tiles block sideways; platforms never set the side
                            // flags.
                            if (t.colType == CollisionType.Obstacle)
                            {
                                g.collision[2] = true;
                            }
                            // skip the remaining pixels of this tile
                            while (currentY / Tile.tileHeight == y)
                            {
                                currentY++;
                            }
                        }
                        else if (t.colType == CollisionType.Obstacle)
                        {
                            int px = Math.Min(Math.Max(currentX - (x * Tile.tileWidth), 0), Tile.tileWidth - 1);
                            int py = Math.Min(Math.Max(currentY - (y * Tile.tileHeight), 0), Tile.tileHeight - 1);
                            if (t.collisionMap[py, px])
                            {
                                g.collision[2] = true;
                            }
                        }

                        
                    }
                }
                currentY++;
            } while (!g.collision[2] && currentY <= endY);



            if (!g.collision[2] && g.ObstacleList != null)
            {

                Rectangle detRec = new Rectangle(s.X + g.detectorLeft.X,
                                                    s.Y + g.detectorLeft.Y,
                                                    g.detectorLeft.Width,
                                                    g.detectorLeft.Height);
                for (int i = 0; i < g.ObstacleList.Values.Count; i++)
                {
                    Sprite ob = g.ObstacleList.Values[i];
                    if (ob != s && ob.ObstacleEnabled && ob.Active && !ob.IsPlatform && ob.Y > s.Y - 300 && ob.Y < s.Y + 300 && ob.X < s.X + 300 && ob.X > s.X - 300)
                    {
                        for (int j = 0; j < ob.ObstacleCollisionList.Length; j++)
                        {
                                Rectangle rectCol = new Rectangle(ob.X + ob.ObstacleCollisionList[j].X,
                                                                  ob.Y + ob.ObstacleCollisionList[j].Y,
                                                                  ob.ObstacleCollisionList[j].Width,
                                                                  ob.ObstacleCollisionList[j].Height);

                                if (detRec.Intersects(rectCol))
                                {
                                    g.collision[2] = true;
                                }

                        }
                    }
                }
            }
        }


        /// <summary>
        /// True when the point lies in an obstacle tile: anywhere in a whole tile, or on a set
        /// pixel of a per-pixel tile. Platforms and empty cells give false.
        /// </summary>
        public static bool isObstacle(int x, int y, Gravity g) {
            bool retval = false;
            int tileX = Math.Min(Math.Max(x / Tile.tileWidth, 0), g.collisionMap.GetUpperBound(1));
            int tileY = Math.Min(Math.Max(y / Tile.tileHeight, 0), g.collisionMap.GetUpperBound(0));
            Tile t = g.collisionMap[tileY, tileX];
            if (t != null) {
                if (!t.fineDetection) {
                    if (t.colType == CollisionType.Obstacle) {
                        retval = true;
                    }
                } else {
                    int px = Math.Min(Math.Max(x - (tileX * Tile.tileWidth), 0), Tile.tileWidth - 1);
                    int py = Math.Min(Math.Max(y - (tileY * Tile.tileHeight), 0), Tile.tileHeight - 1);
                    if (t.collisionMap[py, px] && t.colType == CollisionType.Obstacle) {
                        retval = true;
                    }
                }
            }
            return retval;
        }

        /// <summary>
        /// Same test as the Gravity overload, but on a map passed in directly.
        /// </summary>
        public static bool isObstacle(int x, int y, Tile[,] collisionMap) {
            bool retval = false;
            int tileX = Math.Min(Math.Max(x / Tile.tileWidth, 0), collisionMap.GetUpperBound(1));
            int tileY = Math.Min(Math.Max(y / Tile.tileHeight, 0), collisionMap.GetUpperBound(0));
            Tile t = collisionMap[tileY, tileX];
            if (t != null) {
                if (!t.fineDetection) {
                    if (t.colType == CollisionType.Obstacle) {
                        retval = true;
                    }
                }
                else {
                    int px = Math.Min(Math.Max(x - (tileX * Tile.tileWidth), 0), Tile.tileWidth - 1);
                    int py = Math.Min(Math.Max(y - (tileY * Tile.tileHeight), 0), Tile.tileHeight - 1);
                    if (t.collisionMap[py, px] && t.colType == CollisionType.Obstacle) {
                        retval = true;
                    }
                }
            }
            return retval;
        }

        /// <summary>
        /// Like isObstacle, but also counts platforms below the threshold MaxHeight +
        /// maxHeightOffset + detectorBottom.Y. For example, with MaxHeight 200, offset -2 and
        /// detector offset 30, the threshold is 228: a whole platform tile whose row starts at 224
        /// does not count, and one starting at 240 does.
        /// </summary>
        public static bool isObstacleOrPlatform(int x, int y, Gravity g, int maxHeightOffset) {
            bool retval = false;
            int tileX = Math.Min(Math.Max(x / Tile.tileWidth, 0), g.collisionMap.GetUpperBound(1));
            int tileY = Math.Min(Math.Max(y / Tile.tileHeight, 0), g.collisionMap.GetUpperBound(0));
            Tile t = g.collisionMap[tileY, tileX];
            if (t != null) {
                if (!t.fineDetection) {
                    // The whole-tile rule compares the threshold with the tile row's top, while
                    // the per-pixel rule below compares it with the exact pixel row.
                    if (t.colType == CollisionType.Obstacle || t.colType == CollisionType.Platform && g.MaxHeight + maxHeightOffset + g.detectorBottom.Y <= tileY * Tile.tileHeight) {
                        retval = true;
                    }
                } else {
                    int px = Math.Min(Math.Max(x - (tileX * Tile.tileWidth), 0), Tile.tileWidth - 1);
                    int py = Math.Min(Math.Max(y - (tileY * Tile.tileHeight), 0), Tile.tileHeight - 1);
                    if (t.collisionMap[py, px]) {
                        if (t.colType == CollisionType.Obstacle || t.colType == CollisionType.Platform && g.MaxHeight + maxHeightOffset + g.detectorBottom.Y <= ((tileY * Tile.tileHeight) + py)) {
                            retval = true;
                        }
                    }
                }
            }
            return retval;
        }
        

        /// <summary>
        /// True when the clamped tile under the point exists and is marked as a slope, whatever its
        /// collision type.
        /// </summary>
        public static bool isSlope(int x, int y, Gravity g) {
            bool retval = false;
            x = Math.Min(Math.Max(x / Tile.tileWidth, 0), g.collisionMap.GetUpperBound(1));
            y = Math.Min(Math.Max(y / Tile.tileHeight, 0), g.collisionMap.GetUpperBound(0));
            Tile t = g.collisionMap[y, x];
            if (t != null) {
                if (t.slope) {
                    retval = true;
                }
            }
            return retval;
        }
        /// <summary>
        /// True when any tile exists at the clamped cell under the point.
        /// </summary>
        public static bool isTile(int x, int y, Gravity g) {
            bool retval = false;
            x = Math.Min(Math.Max(x / Tile.tileWidth, 0), g.collisionMap.GetUpperBound(1));
            y = Math.Min(Math.Max(y / Tile.tileHeight, 0), g.collisionMap.GetUpperBound(0));
            Tile t = g.collisionMap[y, x];
            if (t != null) {
                retval = true;
            }
            return retval;
        }

        public static bool CheckSlopeAlternate(int x, int y)
        {
            return true;
        }

        /// <summary>
        /// Settles the sprite's height on slopes, scanning each column of the bottom detector.
        /// Slope columns move the sprite up or down one pixel at a time until its detector row sits
        /// on the surface. Other tiled columns use FixBottomOnePixel. The highest result within a
        /// pixel of the starting height becomes the new height and MaxHeight. It returns false when
        /// a climb is stopped by a blocked top.
        /// </summary>
        public static bool CheckSlope(Sprite s, Gravity g, bool isWalking)
        {
            bool retval = true;
            bool slope = false;

            int originalY = s.Y;
            // The tile row holding the bottom detector, rounded down to its top, plus 15;
            // FixBottomOnePixel later starts its upward scan from this row.
            int roundedY = ((s.Y + g.detectorBottom.Y) / Tile.tileHeight) * Tile.tileHeight + 15;

            int startX = s.X + g.detectorBottom.X;
            int endX = s.X + g.detectorBottom.X + g.detectorBottom.Width;


            int currentX = startX;
            int currentY = s.Y + g.detectorBottom.Y;
            // int.MaxValue means no height accepted yet, so any real height counts as higher.
            int primaryY = int.MaxValue;
            do
            {
                // A column counts as slope when either the detector row or the row above it lies
                // in a slope tile.
                if (isSlope(currentX, (currentY ) - 1, g) || isSlope(currentX, currentY, g))
                {
                    slope = true;
                    g.collision[3] = true;
                    
                    currentY = s.Y + g.detectorBottom.Y;

                    bool obstacleAbove = false, tileOnSamePos = false;
                    int currentLocalY;
                    // While walking, the loop steps up or down until exactly one of "solid above"
                    // and "free at the detector row" holds no longer. Without walking it only
                    // climbs. It also stops when the top is blocked or the detector row leaves the
                    // map.
                    do
                    {
                        // The sprite is never left lower than the best height found in earlier
                        // columns.
                        if (s.Y > primaryY)
                        {
                            s.Y = primaryY;
                            currentY = s.Y + g.detectorBottom.Y;

                            g.collision[3] = true;
                        }
                        currentY = s.Y + g.detectorBottom.Y;
                        // Both probes use a -2 offset in the platform threshold, so platforms
                        // count 2 pixels earlier than in FixBottomOnePixel.
                        obstacleAbove = isObstacleOrPlatform(currentX, currentY - 1, g, -2);
                        tileOnSamePos = !isObstacleOrPlatform(currentX, currentY, g, -2);
                        currentLocalY = currentY / Tile.tileHeight;
                        // Solid just above the detector means the sprite has sunk into the slope,
                        // so CheckTop decides whether it can rise.
                        if (obstacleAbove)
                        {
                            CheckTop(s, g);
                            g.collision[3] = true;
                            if (!g.collision[1])
                            {
                                // Rises one pixel and keeps ground contact set.
                                s.Y = s.Y - 1;
                                currentY = s.Y + g.detectorBottom.Y;

                            }
                            else if(retval)
                            {
                                // A blocked top ends the climb; the false result then also ends
                                // the loop.
                                retval = false;
                            }
                        }
                        else if(tileOnSamePos && s.Y < primaryY)
                        {
                            // A free detector row means the slope drops away, so the sprite steps
                            // down one pixel, but never below the best height so far.
                            s.Y = s.Y + 1;
                            currentY = s.Y + g.detectorBottom.Y;
                            g.collision[3] = true;
                        }
                        else
                        {
                            tileOnSamePos = false;
                        }
                    }
                    while (obstacleAbove ^ (tileOnSamePos && isWalking) && retval && currentLocalY < g.collisionMap.GetLength(0));
                    // Accepted only when higher than the current best and less than 2 pixels from
                    // the starting Y. Accepting it also moves MaxHeight, which changes the
                    // platform threshold for later columns.
                    if (s.Y < primaryY && Math.Abs(s.Y - originalY) < 2)
                    {
                        primaryY = s.Y;
                        g.MaxHeight = primaryY;
                    }
                    // Resets the sprite to the best height before the next column; this can be
                    // int.MaxValue until a height is accepted, which the final check below undoes.
                    s.Y = primaryY;
                }
                else if (isTile(currentX, currentY, g))
                {
                    // Scans upward from roundedY; int.MaxValue means that row was already free and
                    // gives no new height.
                    int niceMaxHeight = FixBottomOnePixel(currentX, roundedY - g.detectorBottom.Y, s, g); // subtracted so we fix the collideness before a adding new collison y things

                    // The distance test uses the sprite's current Y, not the new height, so the
                    // height is taken only while the sprite is still within a pixel of where it
                    // started.
                    if (niceMaxHeight < primaryY && Math.Abs(s.Y - originalY) < 2)
                    {
                        primaryY = niceMaxHeight;
                        s.Y = primaryY;
                        currentY = s.Y + g.detectorBottom.Y;
                    }
                }
                currentX++;
            } while (currentX <= endX);
            // The sprite ends at the best height over all columns.
            s.Y = primaryY;
            currentY = primaryY + g.detectorBottom.Y;
            // When no slope was seen, or the result is more than a tile's height from the start
            // (as with int.MaxValue), the original Y is restored.
            if (!slope || Math.Abs(s.Y - originalY) > Tile.tileHeight) {
                s.Y = originalY;
            }



            return retval;
        }
    }
}
