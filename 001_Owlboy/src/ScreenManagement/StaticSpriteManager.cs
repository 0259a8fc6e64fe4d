/*
 * Spatial-grid variant of the sprite manager. Each added sprite goes into every grid cell its
 * RealDestRect covers, and Update visits only the cells under the camera's layer-adjusted view.
 * Sprites there that are active and intersect the view are updated and queued for drawing at most
 * once per frame. Those that ask to be deleted are deactivated and removed after the scan. The
 * count of adds minus removes lets Update skip the empty case and gives each new sprite its
 * zOrder; the base list is still filled, but this Update does not walk it.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using GamedevUtility;
using Owlboy.GameMovements.Movements;
using Owlboy.ScreenManagement.SpriteClasses;

namespace Owlboy.ScreenManagement
{
    // Stores sprites in buckets
    public class StaticSpriteManager : SpriteManager
    {
        #region Private Fields

        private readonly int xCells;
        private readonly int yCells;
        private readonly int cellWidth;
        private readonly int cellHeight;

        /// <summary>
        /// Row-major grid: the cell at column x, row y is buckets[y * xCells + x].
        /// </summary>
        private readonly HashSet<Sprite>[]  buckets;
        private readonly FastClearList<Sprite> toDestroy;
        private readonly HashSet<Sprite> updatedSprites = new HashSet<Sprite>();
        /// <summary>
        /// Adds minus removes. RemoveSprite lowers it even when the sprite was in no bucket.
        /// </summary>
        private int count;

        #endregion

        #region Constructors

        public StaticSpriteManager(Level level, TextureSprite self, Vector2 mapSize, Vector2 bucketSize) : base(level, self)
        {
            cellWidth = (int)bucketSize.X;
            cellHeight = (int)bucketSize.Y;

            // Cell counts round up so a partial cell at the map edge still exists. For example, a
            // 1000 by 600 map with 256 by 256 buckets gives 4 by 3, or 12 buckets.
            xCells = (int)Math.Ceiling(mapSize.X / cellWidth);
            yCells = (int)Math.Ceiling(mapSize.Y / cellHeight);

            buckets = new HashSet<Sprite>[xCells * yCells];
            for (int i = 0; i < buckets.Length; i++)
            {
                buckets[i] = new HashSet<Sprite>();
            }

            self.UpdateOffscreen = true;
            toDestroy = new FastClearList<Sprite>();
        }

        #endregion

        #region Public Methods

        public override void LoadAdditionalContent()
        {
            base.LoadAdditionalContent();
            foreach (var cell in buckets)
            {
                foreach (var sprite in cell)
                {
                    foreach (var animator in sprite.SpriteAnimators)
                    {
                        animator.LoadAdditionalContent();
                    }
                }
            }
        }

        public override void Update(Sprite parent)
        {
            // With nothing added there is no work, but the draw list is emptied so nothing stale
            // is drawn.
            if (count == 0)
            {
                ClearDrawList();
                return;
            }

            CameraMovement cam = level.cam;
            Rectangle visibleArea = cam.LayerAdjustedViewRect;
            GetIndices(visibleArea, out int minX, out int minY, out int maxX, out int maxY);

            double time = level.sprites.CurrentElapsedTime;
            ClearDrawList();
            toDestroy.Clear();
            updatedSprites.Clear();

            for (int x = minX; x <= maxX; x++)
            {
                for (int y = minY; y <= maxY; y++)
                {
                    int bucket = y*xCells + x;
                    var collection = buckets[bucket];

                    // A sprite that spans several cells is reached once per cell, so the set keeps
                    // it to one update and draw per frame.
                    foreach (var sprite in collection)
                    {
                        if (sprite.RealDestRect.Intersects(visibleArea) && sprite.Active && updatedSprites.Add(sprite))
                        {
                            sprite.HasBeenUpdated = true;
                            sprite.Update(time);
                            AddToDrawList(sprite);

                            if (sprite.ShouldDelete())
                            {
                                // Marking the sprite inactive keeps later cells in this scan from
                                // updating it again.
                                sprite.Active = false;
                                toDestroy.Add(sprite);
                            }
                        }
                    }
                }
            }

            // Removal waits until the scan is done because the bucket sets cannot change while
            // they are being enumerated.
            foreach (var mapSprite in toDestroy)
            {
                RemoveSprite(mapSprite);
            }
        }

        /// <summary>
        /// The sprite joins every cell its RealDestRect overlaps when it is added; moving it later
        /// does not move it between cells.
        /// </summary>
        public override void AddSprite(Sprite sprite)
        {
            base.AddSprite(sprite);

            GetIndices(sprite.RealDestRect, out int minX, out int minY, out int maxX, out int maxY);
            // zOrder is the number of sprites added before it, minus any that were removed.
            sprite.zOrder = count;

            for (int x = minX; x <= maxX; x++)
            {
                for (int y = minY; y <= maxY; y++)
                {
                    int bucket = y*xCells + x;
                    buckets[bucket].Add(sprite);
                }
            }

            count++;
        }

        /// <summary>
        /// Cells are recomputed from the current RealDestRect, so the sprite leaves every bucket
        /// only if that rectangle still matches the one it was added with.
        /// </summary>
        public override void RemoveSprite(Sprite sprite)
        {
            base.RemoveSprite(sprite);
            GetIndices(sprite.RealDestRect, out int minX, out int minY, out int maxX, out int maxY);

            for (int x = minX; x <= maxX; x++)
            {
                for (int y = minY; y <= maxY; y++)
                {
                    int bucket = y*xCells + x;
                    buckets[bucket].Remove(sprite);
                }
            }

            count--;
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Clamps the rectangle's cell range to the grid. For example, Left 300, Top 100, Right
        /// 600, Bottom 300 with 256-pixel cells give columns 1 to 2 and rows 0 to 1. A rectangle
        /// entirely past the far edges, or far enough past the top-left, yields a minimum above the
        /// maximum, and the callers' loops then run zero times.
        /// </summary>
        private void GetIndices(Rectangle rect, out int minX, out int minY, out int maxX, out int maxY)
        {
            int top = rect.Top;
            int left = rect.Left;
            int right = rect.Right;
            int bottom = rect.Bottom;
            var topLeft = new Point(left, top);
            var bottomRight = new Point(right, bottom);

            // Column and row come from the coordinates, so an edge past the right map border gives a
            // column beyond the grid rather than wrapping into the next row.
            minX = topLeft.X / cellWidth;
            maxX = bottomRight.X / cellWidth;
            minY = topLeft.Y / cellHeight;
            maxY = bottomRight.Y / cellHeight;

            minX = Math.Max(0, minX);
            maxX = Math.Min(xCells - 1, maxX);

            minY = Math.Max(0, minY);
            maxY = Math.Min(yCells - 1, maxY);
        }
        #endregion
    }
}
