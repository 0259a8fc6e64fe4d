/*
 * Spatial hash for obstacle sprites. The map is split into a grid of cellWidth × cellHeight cells,
 * each an ObstacleBucket, and a sprite is stored in every cell its obstacle bounding rectangle
 * reaches. Each sprite's cell range is cached in infoLookup so the sprite can be taken out of the
 * same cells later, even after it has moved. RegisterMovement queues moves and Update applies them
 * in one batch, moving each sprite from its old cells to its new ones. Queries read the cells
 * under a rectangle's corners and merge their sprites through a shared set.
 */
using System.Collections.Generic;
using GamedevUtility;
using Microsoft.Xna.Framework;
using Owlboy.GameMovements.Movements;

namespace Owlboy.ScreenManagement.SpriteClasses
{
    public class BucketObstacleHandlerImpl : IObstacleHandler, ISpriteWatcher
    {
        /// <summary>
        /// Scratch set shared by every query to merge corner buckets without duplicates. It is
        /// cleared at the start of each GetCollidableSprites call, so its contents only hold for
        /// that call.
        /// </summary>
        private readonly HashSet<Sprite> sprites;
        /// <summary>
        /// Returned for indices outside the grid, so queries near or past the map edges read an
        /// empty bucket instead of indexing out of range.
        /// </summary>
        private readonly HashSet<Sprite> emptySet = new HashSet<Sprite>();
        private readonly List<Sprite> oversizedSprites;
        private readonly List<Sprite> movedSprites;
        /// <summary>
        /// Per sprite, the inclusive column and row range it was last placed in. RemoveSprite and
        /// UpdateSpritePosition check for an entry here before touching any bucket.
        /// </summary>
        private readonly Dictionary<Sprite, SpritePositionInfo> infoLookup;
        private readonly int cellWidth;
        private readonly int cellHeight;

        /// <summary>
        /// Row-major grid: cell (column, row) is at row * xCells + column.
        /// </summary>
        private ObstacleBucket[] buckets;
        /// <summary>
        /// Shared scratch value. TryGetValue writes into it, and the two cache methods set it and
        /// store it in infoLookup; being a struct, the dictionary keeps a copy.
        /// </summary>
        private SpritePositionInfo oldSpriteInfo;
        private int xCells;
        private int yCells;

        public BucketObstacleHandlerImpl(IEnumerable<Sprite> obstacles, int cellWidth, int cellHeight, int mapWidth, int mapHeight)
        {
            oversizedSprites = new List<Sprite>();
            infoLookup = new Dictionary<Sprite, SpritePositionInfo>();
            movedSprites = new List<Sprite>();
            sprites = new HashSet<Sprite>();
            this.cellWidth = cellWidth;
            this.cellHeight = cellHeight;
            InitializeBuckets(mapWidth, mapHeight);

            foreach (var o in obstacles)
            {
                AddSprite(o);
            }
        }

        private void InitializeBuckets(int mapWidth, int mapHeight)
        {
            // The extra column and row cover the remainder when the map size is not a multiple of
            // the cell size. Example: mapWidth 1000 with cellWidth 64 gives 1000/64 + 1 = 16
            // columns.
            xCells = mapWidth / cellWidth + 1;
            yCells = mapHeight / cellHeight + 1;

            buckets = new ObstacleBucket[xCells * yCells];
            for (var i = 0; i < buckets.Length; i++)
            {
                buckets[i] = new ObstacleBucket();
            }
        }

        /// <summary>
        /// Only queues the sprite; its buckets do not change until the next Update. A sprite queued
        /// twice is processed twice.
        /// </summary>
        public void RegisterMovement(Sprite spr)
        {
            movedSprites.Add(spr);
        }

        public void DeleteSprite(Sprite spr)
        {
            RemoveSprite(spr);
        }

        /// <summary>
        /// Applies every queued move in order, then empties the queue so no entry is applied again.
        /// </summary>
        public void Update()
        {
            for (var i = 0; i < movedSprites.Count; i++)
            {
                var o = movedSprites[i];
                UpdateSpritePosition(o);
            }

            movedSprites.Clear();
        }

        /// <summary>
        /// Queries with the sprite's collisionRect, not the obstacle bounds used to place sprites
        /// in cells.
        /// </summary>
        public FastClearList<Sprite> GetCollidableSprites(Sprite sprite, FastClearList<Sprite> reuse = null)
        {
            return GetCollidableSprites(sprite.collisionRect, reuse);
        }

        public FastClearList<Sprite> GetCollidableSprites(Rectangle rectangle, FastClearList<Sprite> reuse = null)
        {
            // identify the 4 corners
            var minX = rectangle.X;
            var maxX = rectangle.X + rectangle.Width;
            var minY = rectangle.Y;
            var maxY = rectangle.Y + rectangle.Height;

            // get their buckets
            var topLeft = GetBucketIndexFromPosition(minX, minY);
            var topRight = GetBucketIndexFromPosition(maxX, minY);
            var botLeft = GetBucketIndexFromPosition(minX, maxY);
            var botRight = GetBucketIndexFromPosition(maxX, maxY);

            // When a list is supplied it is emptied here, then filled and returned in place of a
            // new one.
            if (reuse != null)
            {
                reuse.Clear();
            }

            // get the unique set of sprites from these buckets
            sprites.Clear();

            var tll = GetSpritesFromBucket(topLeft);
            foreach (var s in tll)
            {
                sprites.Add(s);
            }

            // Each other corner is read only when it differs from topLeft. A corner equal to
            // another non-topLeft corner is read twice, and the set absorbs the repeats.
            if (topRight != topLeft)
            {
                var set = GetSpritesFromBucket(topRight);
                foreach (var s in set)
                {
                    sprites.Add(s);
                }
            }

            if (botLeft != topLeft)
            {
                var set = GetSpritesFromBucket(botLeft);
                foreach (var s in set)
                {
                    sprites.Add(s);
                }
            }

            if (botRight != topLeft)
            {
                var set = GetSpritesFromBucket(botRight);
                foreach (var s in set)
                {
                    sprites.Add(s);
                }
            }

            // A new list is sized for the merged sprites plus the oversized ones, so it does not
            // grow while filling.
            var result = reuse ?? new FastClearList<Sprite>(sprites.Count + oversizedSprites.Count);

            // return the union
            foreach (var sprite in sprites)
            {
                result.Add(sprite);
            }

            foreach (var sprite in oversizedSprites)
            {
                result.Add(sprite);
            }

            return result;
        }

        /// <summary>
        /// Registers as the sprite's watcher and turns the corners of its obstacle bounds into cell
        /// indices. Each index is split back into a column (index % xCells) and a row (index /
        /// xCells). Example with xCells 16: a max index of 18 gives column 2, row 1. The sprite
        /// joins every cell in the inclusive range.
        /// </summary>
        public void AddSprite(Sprite sprite)
        {
            sprite.AddWatcher(this);
            var spriteBoundsRect = Collisions.CreateBoundingObstacleRect(sprite);
            var minY = spriteBoundsRect.Top;
            var minX = spriteBoundsRect.Left;
            var maxX = spriteBoundsRect.Right;
            var maxY = spriteBoundsRect.Bottom;

            var minIndex = GetBucketIndexFromPosition(minX, minY);
            var maxIndex = GetBucketIndexFromPosition(maxX, maxY);

            var startX = Utility.Min(minIndex % xCells, 0);
            var endX = maxIndex % xCells;
            var startY = Utility.Min(minIndex / xCells, 0);
            var endY = maxIndex / xCells;

            for (var x = startX; x <= endX; x++)
            {
                for (var y = startY; y <= endY; y++)
                {
                    var index = y * xCells + x;
                    // Skips indices past the end of the grid; start cells are clamped at zero
                    // above.
                    if (index < buckets.Length)
                    {
                        buckets[index].AddSprite(sprite);
                    }
                }
            }

            // The cached range is what RemoveSprite and UpdateSpritePosition later clear, so it
            // must describe the cells just filled.
            CachePositionInfo(sprite, startX, endX, startY, endY);
        }

        /// <summary>
        /// Works from the cached cell range rather than the sprite's current bounds. A sprite that
        /// moved before the next Update is therefore still taken out of every cell it was put in.
        /// Sprites with no cached range are ignored.
        /// </summary>
        public void RemoveSprite(Sprite sprite)
        {
            if (!infoLookup.ContainsKey(sprite))
            {
                return;
            }

            var info = infoLookup[sprite];
            var startX = info.min.X;
            var startY = info.min.Y;
            var endX = info.max.X;
            var endY = info.max.Y;

            infoLookup.Remove(sprite);

            for (var x = startX; x <= endX; x++)
            {
                for (var y = startY; y <= endY; y++)
                {
                    var index = y * xCells + x;
                    if (index < buckets.Length)
                    {
                        buckets[index].RemoveSprite(sprite);
                    }
                }
            }
        }

        /// <summary>
        /// Does nothing for sprites without a cached range. Otherwise the sprite leaves every cell
        /// of its old range and then joins every cell of its new one; because removal comes first,
        /// cells in both ranges end up holding it.
        /// </summary>
        public void UpdateSpritePosition(Sprite sprite)
        {
            var containsSpr = infoLookup.TryGetValue(sprite, out oldSpriteInfo);
            if (!containsSpr)
            {
                return;
            }

            var oldStartX = oldSpriteInfo.min.X;
            var oldEndX = oldSpriteInfo.max.X;
            var oldStartY = oldSpriteInfo.min.Y;
            var oldEndY = oldSpriteInfo.max.Y;

            var spriteBoundsRect = Collisions.CreateBoundingObstacleRect(sprite);
            var minY = spriteBoundsRect.Top;
            var minX = spriteBoundsRect.Left;
            var maxX = spriteBoundsRect.Right;
            var maxY = spriteBoundsRect.Bottom;

            var minIndex = GetBucketIndexFromPosition(minX, minY);
            var maxIndex = GetBucketIndexFromPosition(maxX, maxY);

            var startX = Utility.Min(minIndex % xCells, 0);
            var endX = Utility.Min(maxIndex % xCells, xCells - 1);
            var startY = Utility.Min(minIndex / xCells, 0);
            var endY = Utility.Min(maxIndex / xCells, yCells - 1);

            // collect difference
            for (var x = oldStartX; x <= oldEndX; x++)
            {
                for (var y = oldStartY; y <= oldEndY; y++)
                {
                    var index = y * xCells + x;
                    if (index < buckets.Length)
                    {
                        buckets[index].RemoveSprite(sprite);
                    }
                }
            }

            for (var x = startX; x <= endX; x++)
            {
                for (var y = startY; y <= endY; y++)
                {
                    var index = y * xCells + x;
                    if (index < buckets.Length)
                    {
                        buckets[index].AddSprite(sprite);
                    }
                }
            }

            UpdatePositionInfo(sprite, startX, endX, startY, endY);
        }

        /// <summary>
        /// Returns the bucket's live set, not a copy; the query here only reads from it.
        /// </summary>
        private HashSet<Sprite> GetSpritesFromBucket(int i)
        {
            if (i >= 0 && i < buckets.Length)
            {
                return buckets[i].GetSprites();
            }
            return emptySet;
        }

        /// <summary>
        /// Integer division maps a pixel to its cell. Example: 64×64 cells and xCells 16 put point
        /// (130, 70) in row 1, column 2, index 18.
        /// </summary>
        private int GetBucketIndexFromPosition(int x, int y)
        {
            var yIndex = y / cellHeight;
            var xIndex = x / cellWidth;

            return yIndex * xCells + xIndex;
        }

        /// <summary>
        /// Both cache methods overwrite the scratch value and store it, replacing any earlier entry
        /// for the sprite.
        /// </summary>
        private void CachePositionInfo(Sprite sprite, int minX, int maxX, int minY, int maxY)
        {
            oldSpriteInfo.min = new Point(minX, minY);
            oldSpriteInfo.max = new Point(maxX, maxY);
            infoLookup[sprite] = oldSpriteInfo;
        }

        private void UpdatePositionInfo(Sprite sprite, int minX, int maxX, int minY, int maxY)
        {
            oldSpriteInfo.min = new Point(minX, minY);
            oldSpriteInfo.max = new Point(maxX, maxY);
            infoLookup[sprite] = oldSpriteInfo;
        }

        /// <summary>
        /// Inclusive cell range: min is (start column, start row), max is (end column, end row).
        /// </summary>
        private struct SpritePositionInfo
        {
            public Point min;
            public Point max;
        }
    }
}
