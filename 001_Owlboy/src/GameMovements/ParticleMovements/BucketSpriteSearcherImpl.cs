/*
 * Finds sprites near a rectangle using a uniform grid laid over the map. Each tracked sprite is
 * stored in every cell its collision rectangle touches, and a query gathers the sprites from the
 * cells its own rectangle touches. Sprites report movement through the watcher interface, which
 * only queues them; the next Update moves each queued sprite to its new cells. The cell range used
 * for each sprite is cached, so removal and re-bucketing clear exactly the cells it was put in,
 * even after its rectangle has changed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GamedevUtility;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Owlboy.ScreenManagement.SpriteClasses;

namespace Owlboy.GameMovements.ParticleMovements {

public class BucketSpriteSearcherImpl : SpriteSearcher, ISpriteWatcher {
    /// <summary>
    /// Returned by every GetCloseSprites call and cleared at the start of each one, so a caller
    /// must finish with one result before querying again.
    /// </summary>
    readonly FastClearList<Sprite> results;
    readonly HashSet<Sprite> managedSprites = new HashSet<Sprite>();
    /// <summary>
    /// Inclusive cell range each sprite was last stored under.
    /// </summary>
    readonly Dictionary<Sprite, SpritePositionInfo> infoLookup = new Dictionary<Sprite, SpritePositionInfo>();
    /// <summary>
    /// Sprites reported as moving since the last Update. A sprite queued twice is handled twice,
    /// and the second pass finds an unchanged range and returns early.
    /// </summary>
    readonly List<Sprite> movedSprites = new List<Sprite>();
    /// <summary>
    /// Scratch set that removes duplicates when one sprite spans several of the queried cells.
    /// </summary>
    readonly HashSet<Sprite> sprites;
    readonly int cellWidth;
    readonly int cellHeight;
    readonly int xCells;
    readonly int yCells;

    /// <summary>
    /// One set per cell in row-major order: cell (x, y) sits at index y * xCells + x.
    /// </summary>
    HashSet<Sprite>[] buckets;

    public BucketSpriteSearcherImpl(
            Level level,
            TextureSprite self,
            IEnumerable<Sprite> source,
            int cellWidth,
            int cellHeight,
            int mapWidth,
            int mapHeight) : base(level, self) {
        results = new FastClearList<Sprite>();
        sprites = new HashSet<Sprite>();

        this.cellWidth = cellWidth;
        this.cellHeight = cellHeight;
        // Cell counts round up, so a partial cell covers the map's far edge; e.g. mapWidth 1000
        // and cellWidth 256 give 3.9, and so 4 columns.
        xCells = Utility.Ceil((float)mapWidth / cellWidth);
        yCells = Utility.Ceil((float)mapHeight / cellHeight);

        InitializeBuckets();
        foreach (Sprite spr in source) {
            AddSprite(spr);
        }
        // Registered as an animator on its own sprite, so Update runs each tick and drains the
        // movement queue.
        self.AddAnimator(this);
    }

    void InitializeBuckets() {
        buckets = new HashSet<Sprite>[xCells*yCells];
        for (int i = 0; i < buckets.Length; i++) {
            buckets[i] = new HashSet<Sprite>();
        }
    }

    public void RegisterMovement(Sprite spr) {
        movedSprites.Add(spr);
    }

    public void DeleteSprite(Sprite spr) {
        RemoveSprite(spr);
    }

    /// <summary>
    /// Until this runs, a moved sprite is still found under its old cells.
    /// </summary>
    public override void Update(Sprite parent) {
        foreach(Sprite sprite in movedSprites) {
            UpdateSpritePosition(sprite);
        }
        movedSprites.Clear();
    }

    public override FastClearList<Sprite> GetCloseSprites(Sprite sprite) {
        return GetCloseSprites(sprite.collisionRect);
    }

    public override FastClearList<Sprite> GetCloseSprites(Rectangle rectangle) {
        Point min = new Point(rectangle.X, rectangle.Y);
        Point max = new Point(rectangle.X + rectangle.Width, rectangle.Y + rectangle.Height);

        // Column and row are computed from the coordinates directly, so a rectangle edge past the
        // right map border gives a column beyond the grid rather than wrapping into the next row.
        int xMin = min.X / cellWidth;
        // The far edge is X + Width, one past the last covered pixel, so a rectangle at X 0 with
        // Width 256 and cellWidth 256 also reaches column 1.
        int xMax = max.X / cellWidth;

        int yMin = min.Y / cellHeight;
        int yMax = max.Y / cellHeight;

        // Integer division truncates toward zero, so with cellWidth 256 any coordinate from -255
        // to 255 lands in column 0. A rectangle lying wholly off the map leaves min above max
        // after clamping, and the loops add nothing.
        xMin = Math.Max(0, xMin);
        xMax = Math.Min(xCells-1, xMax);
        yMin = Math.Max(0, yMin);
        yMax = Math.Min(yCells-1, yMax);

        results.Clear();
        sprites.Clear();
        for (int x = xMin; x <= xMax; x++){
            for (int y = yMin; y <= yMax; y++){
                int index = (y * xCells) + x;

                HashSet<Sprite> bucket = buckets[index];
                foreach (Sprite sprite in bucket)
                {
                    sprites.Add(sprite);
                }
            }
        }
        foreach (Sprite sprite in sprites)
        {
            results.Add(sprite);
        }
        return results;
    }

    /// <summary>
    /// Adding a sprite that is already tracked does nothing. Otherwise the searcher becomes the
    /// sprite's watcher, so its later movement reaches RegisterMovement.
    /// </summary>
    public sealed override void AddSprite(Sprite sprite) {
        if (managedSprites.Contains(sprite)) {
            return;
        }
        sprite.AddWatcher(this);
        managedSprites.Add(sprite);
        Rectangle rect = sprite.collisionRect;
        int top = rect.Top;
        int left = rect.Left;
        int right = rect.Right;
        int bottom = rect.Bottom;
        Point minCoords = new Point(left, top);
        Point maxCoords = new Point(right, bottom);

        int xMin = minCoords.X / cellWidth;
        int xMax = maxCoords.X / cellWidth;
        int yMin = minCoords.Y / cellHeight;
        int yMax = maxCoords.Y / cellHeight;

        xMin = Math.Max(0, xMin);
        xMax = Math.Min(xCells-1, xMax);
        yMin = Math.Max(0, yMin);
        yMax = Math.Min(yCells-1, yMax);

        for (int x = xMin; x <= xMax; x++){
            for (int y = yMin; y <= yMax; y++){
                int index = (y * xCells) + x;
                buckets[index].Add(sprite);
            }
        }
        CachePositionInfo(sprite, xMin, xMax, yMin, yMax);
    }

    /// <summary>
    /// Clears the cells from the cached range rather than from the current rectangle, because the
    /// sprite may have moved since it was last bucketed.
    /// </summary>
    public override void RemoveSprite(Sprite sprite) {
        if (!managedSprites.Contains(sprite)) {
            return;
        }
        managedSprites.Remove(sprite);
        SpritePositionInfo info = infoLookup[sprite];
        int xMin = info.Min.X;
        int yMin = info.Min.Y;
        int xMax = info.Max.X;
        int yMax = info.Max.Y;
        infoLookup.Remove(sprite);
        managedSprites.Remove(sprite);

        for (int x = xMin; x <= xMax; x++){
            for (int y = yMin; y <= yMax; y++){
                int index = (y * xCells) + x;
                buckets[index].Remove(sprite);
            }
        }
    }

    /// <summary>
    /// Re-buckets only when the clamped cell range has changed. For example, a sprite in columns 1
    /// to 2 that moves to columns 2 to 3 is removed from both old columns, added to both new ones,
    /// and its cache is updated. Untracked sprites are ignored.
    /// </summary>
    public void UpdateSpritePosition(Sprite sprite) {
        bool found = infoLookup.TryGetValue(sprite, out SpritePositionInfo info);
        if (!found) {
            return;
        }

        int xMin = info.Min.X;
        int xMax = info.Max.X;
        int yMin = info.Min.Y;
        int yMax = info.Max.Y;

        Rectangle rect = sprite.collisionRect;
        int top = rect.Top;
        int left = rect.Left;
        int right = rect.Right;
        int bottom = rect.Bottom;
        Point minCoords = new Point(left, top);
        Point maxCoords = new Point(right, bottom);

        int xNewMin = minCoords.X / cellWidth;
        int xNewMax = maxCoords.X / cellWidth;
        int yNewMin = minCoords.Y / cellHeight;
        int yNewMax = maxCoords.Y / cellHeight;

        xNewMin = Math.Max(0, xNewMin);
        xNewMax = Math.Min(xCells-1, xNewMax);
        yNewMin = Math.Max(0, yNewMin);
        yNewMax = Math.Min(yCells-1, yNewMax);

        bool changed = false;
        changed |= xNewMin != xMin;
        changed |= xNewMax != xMax;
        changed |= yNewMin != yMin;
        changed |= yNewMax != yMax;
        if (!changed) {
            return;
        }

        for (int x = xMin; x <= xMax; x++){
            for (int y = yMin; y <= yMax; y++){
                int index = (y * xCells) + x;
                buckets[index].Remove(sprite);
            }
        }
        for (int x = xNewMin; x <= xNewMax; x++) {
            for (int y = yNewMin; y <= yNewMax; y++) {
                int index = (y * xCells) + x;
                buckets[index].Add(sprite);
            }
        }

        UpdatePositionInfo(sprite, xNewMin, xNewMax, yNewMin, yNewMax);
    }

    void CachePositionInfo(Sprite sprite, int minX, int maxX, int minY, int maxY) {
        infoLookup[sprite] = new SpritePositionInfo() {
            Min = new Point(minX, minY),
            Max = new Point(maxX, maxY),
        };
    }

    void UpdatePositionInfo(Sprite sprite, int minX, int maxX, int minY, int maxY) {
        infoLookup[sprite] = new SpritePositionInfo() {
            Min = new Point(minX, minY),
            Max = new Point(maxX, maxY),
        };
    }

    /// <summary>
    /// Inclusive minimum and maximum cell indices, with X as the column and Y as the row.
    /// </summary>
    [System.Diagnostics.DebuggerDisplay("{Sprite.spriteID}")]
    struct SpritePositionInfo {
        public Point Min;
        public Point Max;
    }
}
}
