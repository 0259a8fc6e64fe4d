/*
 * Sweep-and-prune obstacle lookup. Each obstacle sprite puts its left and right edges into a list
 * sorted on x, and its top and bottom edges into a list sorted on y. ObstacleInfo ties a sprite to
 * its four edge entries and to the position they were computed at, so Update can shift the edges
 * by how far the sprite moved and then re-sort both lists. Queries binary-search each list for an
 * edge at the area's far side, scan up to it and keep sprites that pass both axes. Obstacles over
 * 400 pixels on a side stay out of the lists and are tested directly.
 */
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Owlboy.GameMovements.Movements;
using Owlboy.GameMovements.ParticleMovements;
using ParticleExtent = Owlboy.GameMovements.ParticleMovements.Extent;

namespace Owlboy.ScreenManagement.SpriteClasses
{
    public class SAPObstacleHandlerImpl : IObstacleHandler
    {
        private List<ParticleExtent> xExtents;
        private List<ParticleExtent> yExtents;
        /// <summary>
        /// Obstacles whose bounds exceed 400 on either side; they get no extents and no
        /// ObstacleInfo.
        /// </summary>
        private List<Sprite> oversizedTiles;
        private HashSet<Sprite> handledSprites;
        /// <summary>
        /// Every extent in the two lists belongs to a sprite in this dictionary; the query relies
        /// on that when it indexes it.
        /// </summary>
        private Dictionary<Sprite, ObstacleInfo> obstacleInfos;
        /// <summary>
        /// The sprites Update walks each time; holds the same sprites as obstacleInfos.
        /// </summary>
        private List<Sprite> obstacleSprites;
        private FastClearList<Sprite> clearList;
        private readonly SortableExtentComparer comparer;

        /// <summary>
        /// BasePosX and BasePosY are the sprite position that its four extents currently reflect.
        /// </summary>
        private class ObstacleInfo
        {
            public ParticleExtent LeftExtentPos;
            public ParticleExtent RightExtentPos;
            public ParticleExtent TopExtentPos;
            public ParticleExtent BottomExtentPos;
            public int BasePosX;
            public int BasePosY;
            public Sprite Sprite;

            public override int GetHashCode()
            {
                return Sprite.GetHashCode();
            }
        }

        public SAPObstacleHandlerImpl(List<Sprite> obstacles)
        {
            xExtents = new List<ParticleExtent>();
            yExtents = new List<ParticleExtent>();
            oversizedTiles = new List<Sprite>();
            handledSprites = new HashSet<Sprite>();
            obstacleInfos = new Dictionary<Sprite, ObstacleInfo>();
            obstacleSprites = new List<Sprite>();
            comparer = new SortableExtentComparer();

            for (var i = 0; i < obstacles.Count; i++)
            {
                var obs = obstacles[i];
                AddObstacle(obs);
            }

            Sort();
        }

        /// <summary>
        /// Edges are shifted in place first, which can leave both lists out of order, so Sort must
        /// run before any query.
        /// </summary>
        public void Update()
        {
            for (var i = 0; i < obstacleSprites.Count; i++)
            {
                var sprite = obstacleSprites[i];
                EnsureEquality(sprite);
            }

            Sort();
        }

        /// <summary>
        /// Moves a known sprite's four edges by the change in its position. Example: BasePosX 100
        /// and X now 112 give xtra 12, so the left and right edges both gain 12 and BasePosX
        /// becomes 112.
        /// </summary>
        private void EnsureEquality(Sprite sprite)
        {
            ObstacleInfo info;
            obstacleInfos.TryGetValue(sprite, out info);
            if (info != null)
            {
                var shouldUpdate = info.BasePosX != sprite.X || info.BasePosY != sprite.Y;
                if (shouldUpdate)
                {
                    var xtra = sprite.X - info.BasePosX;
                    var ytra = sprite.Y - info.BasePosY;

                    info.BasePosX = sprite.X;
                    info.BasePosY = sprite.Y;
                    info.LeftExtentPos.Position += xtra;
                    info.RightExtentPos.Position += xtra;
                    info.BottomExtentPos.Position += ytra;
                    info.TopExtentPos.Position += ytra;
                }
            } else
            {
                AddObstacle(sprite);
            }
        }

        public void Sort()
        {
            xExtents.TimSort(comparer, true);
            yExtents.TimSort(comparer, true);
        }

        public void AddSprite(Sprite sprite)
        {
            AddObstacle(sprite);
        }

        /// <summary>
        /// Oversized sprites are only dropped from their list; any other known sprite loses its
        /// four extents, its info and its place in obstacleSprites.
        /// </summary>
        public void RemoveSprite(Sprite sprite)
        {
            if (oversizedTiles.Contains(sprite))
            {
                oversizedTiles.Remove(sprite);
            } else if (obstacleInfos.ContainsKey(sprite))
            {
                var positions = obstacleInfos[sprite];
                var leftExt = positions.LeftExtentPos;
                var rightExt = positions.RightExtentPos;
                var topExt = positions.TopExtentPos;
                var bottomExt = positions.BottomExtentPos;
                xExtents.Remove(leftExt);
                xExtents.Remove(rightExt);
                yExtents.Remove(topExt);
                yExtents.Remove(bottomExt);
                obstacleInfos.Remove(sprite);
                obstacleSprites.Remove(sprite);
            }

            handledSprites.Remove(sprite);
        }

        /// <summary>
        /// With obstacle true, sprites without obstacle rectangles are skipped and bounds are the
        /// union of those rectangles. With false, collisionRect is used and the sprite is never
        /// oversized. Each edge goes in through Insert, so the lists stay sorted without a full
        /// sort. Adding a non-oversized sprite twice throws, as Dictionary.Add rejects a duplicate
        /// key.
        /// </summary>
        public void AddObstacle(Sprite s, bool obstacle = true)
        {
            if (obstacle)
            {
                if (s.ObstacleCollisionList == null || s.ObstacleCollisionList.Length <= 0)
                {
                    return;
                }
            }

            var rect = obstacle ? GetObstacleBounds(s) : GetCollisionRect(s);
            // Example: bounds of 500×32 are oversized because the width exceeds 400.
            var oversized = obstacle && (rect.Width > 400 || rect.Height > 400);

            if (!oversized)
            {
                var left = new ParticleExtent(s) { Position = rect.Left };
                var right = new ParticleExtent(s) { Position = rect.Right };
                var top = new ParticleExtent(s) { Position = rect.Top };
                var bottom = new ParticleExtent(s) { Position = rect.Bottom };

                Insert(left, xExtents);
                Insert(right, xExtents);
                Insert(top, yExtents);
                Insert(bottom, yExtents);

                var setInfo = new ObstacleInfo();
                setInfo.LeftExtentPos = left;
                setInfo.RightExtentPos = right;
                setInfo.TopExtentPos = top;
                setInfo.BottomExtentPos = bottom;
                setInfo.Sprite = s;
                setInfo.BasePosX = s.X;
                setInfo.BasePosY = s.Y;
                obstacleInfos.Add(s, setInfo);
                obstacleSprites.Add(s);
            }
            else
            {
                oversizedTiles.Add(s);
            }

            handledSprites.Add(s);
        }

        /// <summary>
        /// Gives the sprite an id from GameInfo.UniqueSpriteId when it has none, then queries with
        /// its collisionRect; reuse is not passed on.
        /// </summary>
        public FastClearList<Sprite> GetCollidableSprites(Sprite s, FastClearList<Sprite> reuse = null)
        {
            if (s.spriteID == null)
            {
                s.spriteID = GameInfo.UniqueSpriteId;
            }

            var area = GetCollisionRect(s);
            return GetCollidableSprites(area);
        }

        /// <summary>
        /// An obstacle is returned when it overlaps the area on both axes: its near edge at or before
        /// the area's far edge and its far edge at or after the area's near edge; reuse is not used
        /// and each call allocates.
        /// </summary>
        public FastClearList<Sprite> GetCollidableSprites(Rectangle area, FastClearList<Sprite> reuse = null)
        {
            var obstacles = new FastClearList<Sprite>();
            var candidates = new HashSet<Sprite>();
            var added = new HashSet<Sprite>();

            int leftX, rightX, topY, botY;

            // rightX and botY come from BinarySearchHigher: an edge at or before area.Right or
            // area.Bottom, or -1 when the list is empty or every edge lies past it, in which case
            // the loops read nothing.
            FindAreaExtentPlacement(out leftX, out rightX, xExtents, area.Left, area.Right);

            FindAreaExtentPlacement(out topY, out botY, yExtents, area.Top, area.Bottom);

            // higher is inclusive, hence rightX + 1. Every edge up to it is read, as an obstacle
            // holding or crossing the area has its near edge before the area.
            for (var i = 0; i < rightX + 1; i++)
            {
                var extent = xExtents[i];
                // Example: area.Left 100 and area.Right 200 with sprites A at 50–80 and B at
                // 150–300 give edges 50, 80, 150, 300 and rightX 2. A fails because its right edge
                // 80 is below 100; B passes.
                if (obstacleInfos[extent.Source].RightExtentPos.Position >= area.Left)
                    candidates.Add(extent.Source);
            }

            for (var i = 0; i < botY + 1; i++)
            {
                var extent = yExtents[i];
                var spr = extent.Source;
                // Both y edges of a sprite can be in range, so added keeps it from being listed
                // twice. The sprite must also have passed the x test and reach down to at least
                // area.Top.
                if (candidates.Contains(spr) && !added.Contains(spr) && obstacleInfos[spr].BottomExtentPos.Position >= area.Top)
                {
                    added.Add(spr);
                    obstacles.Add(spr);
                }
            }

            for (var i = 0; i < oversizedTiles.Count; i++)
            {
                // Oversized obstacles have no extents, so the loops above never added them.
                if (GetObstacleBounds(oversizedTiles[i]).Intersects(area))
                {
                    obstacles.Add(oversizedTiles[i]);
                }
            }

            return obstacles;
        }

        private void FindAreaExtentPlacement(out int lower, out int higher, List<ParticleExtent> extents, int min, int max)
        {
            lower = BinarySearchLower(min, 0, extents.Count - 1, extents);
            higher = BinarySearchHigher(max, 0, extents.Count - 1, extents);
        }
        
        /// <summary>
        /// Finds the first edge at or after pos by moving right past smaller edges and stopping at
        /// an edge ≥ pos whose predecessor is smaller. Returns 0 on an empty list and also when
        /// every edge is below pos. Example: edges 10, 20, 20, 30 with pos 20 give index 1.
        /// </summary>
        private int BinarySearchLower(int pos, int lo, int hi, List<ParticleExtent> extents)
        {
            if (hi < lo)
                return 0;
            
            var mid = lo + (hi - lo) / 2;
            var midTile = extents[mid];
            if (midTile.Position < pos)
            {
                return BinarySearchLower(pos, mid + 1, hi, extents);
            }

            if (midTile.Position >= pos)
            {
                // we have either reached our target (lowest tile before the extent of the area we are searching for) or are above the target, in which case we recurse. 
                if (mid == 0 || extents[mid - 1].Position < pos)
                {
                    return mid;
                }

                return BinarySearchLower(pos, lo, mid - 1, extents);
            }

            return mid;
        }

        /// <summary>
        /// Finds an edge at or before pos by moving left past larger edges. It stops at a smaller
        /// edge whose successor is larger, or at the first equal edge it lands on. Returns -1 on an
        /// empty list or when every edge is past pos. Example: edges 10, 20, 30 with pos 25 give
        /// index 1.
        /// </summary>
        private int BinarySearchHigher(int pos, int lo, int hi, List<ParticleExtent> extents)
        {
            if (hi < lo)
                return -1;

            var mid = lo + ((hi - lo) / 2);
            var midTile = extents[mid];
            if (midTile.Position > pos)
            {
                return BinarySearchHigher(pos, lo, mid - 1, extents);
            }

            if (midTile.Position < pos)
            {
                if (mid == extents.Count - 1 || extents[mid + 1].Position > pos)
                {
                    return mid;
                }

                return BinarySearchHigher(pos, mid + 1, hi, extents);
            }

            return mid;
        }

        /// <summary>
        /// Appends the extent and swaps it back until the entry before it is not larger, so the
        /// list stays sorted and the extent lands after any equal positions. Returns its final
        /// index. Example: positions 10, 30, 50 and a new 20 put it at index 1.
        /// </summary>
        private int Insert(ParticleExtent extent, List<ParticleExtent> list)
        {
            list.Add(extent);

            var last = list.Count - 1;
            for (var i = list.Count - 1; i > 0; i--)
            {
                var currentExtent = list[i];
                var previousExtent = list[i - 1];

                if (currentExtent.Position >= previousExtent.Position)
                {
                    break;
                }

                list[i] = previousExtent;
                list[i - 1] = currentExtent;
                last = i - 1;
            }

            return last;
        }

        private static Rectangle GetCollisionRect(Sprite parent) => parent.collisionRect;

        /// <summary>
        /// r and b take the far right and bottom edges, from which the rectangle's size is derived.
        /// </summary>
        private static Rectangle GetObstacleBounds(Sprite parent)
        {
            var l = int.MaxValue;
            var r = int.MinValue;
            var t = int.MaxValue;
            var b = int.MinValue;

            // Example: a sprite at (100, 50) with obstacles (0, 0, 16, 16) and (32, 8, 16, 8)
            // gives l 100, t 50, r 148, b 66, a 48×16 rectangle. AddObstacle only calls this after
            // checking the list is non-empty.
            foreach (var obs in parent.ObstacleCollisionList)
            {
                l = System.Math.Min(obs.X + parent.X, l);
                r = System.Math.Max(obs.X + parent.X + obs.Width, r);
                t = System.Math.Min(obs.Y + parent.Y, t);
                b = System.Math.Max(obs.Y + parent.Y + obs.Height, b);
            }

            return new Rectangle(l, t, r - l, b - t);
        }
    }
}
