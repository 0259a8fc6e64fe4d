/*
 * Finds sprites near a rectangle by sweep and prune. Each tracked sprite owns four Extent objects:
 * its left and right edges in an x list, and its top and bottom edges in a y list. Update
 * refreshes every edge from the sprite's collision rectangle, adds newly seen sprites, drops
 * deleted ones and re-sorts both lists. A query binary-searches each sorted list and keeps the
 * sprites found on both axes. Sprites larger than the minimum search size skip the lists and, when
 * ensureMinSize is on, are added to every result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GamedevUtility;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Owlboy.ScreenManagement.SpriteClasses;

namespace Owlboy.GameMovements.ParticleMovements
{
    public sealed class SAPSpriteSearcherImpl : SpriteSearcher
    {
        readonly SortableExtentComparer comparer;

        /// <summary>
        /// Extents per sprite in the order left, right, top, bottom; EnsureEquality and
        /// RemoveSprite index them that way.
        /// </summary>
        readonly Dictionary<Sprite, Extent[]> ownershipTable;
        readonly List<Extent> xExtents;
        readonly List<Extent> yExtents;
        /// <summary>
        /// Live Values view of sourceTable, so removals from the table also shrink this list.
        /// </summary>
        readonly IList<Sprite> sourceList;
        readonly SortedList<string, Sprite> sourceTable;
        readonly List<Sprite> oversizedSprites;

        readonly bool ensureMinSize;
        /// <summary>
        /// Default minimum search size, replaced by a positive width or height argument. It is also
        /// the size above which a sprite counts as oversized.
        /// </summary>
        readonly int minWidth = 400;
        readonly int minHeight = 300;

        public SAPSpriteSearcherImpl(Level level, TextureSprite self, SortedList<string, Sprite> sourceList, bool ensureMinSize = true, int width = -1, int height = -1)
                : base(level, self)
        {
            this.ensureMinSize = ensureMinSize;
            this.sourceList = sourceList.Values;
            sourceTable = sourceList;
            oversizedSprites = new List<Sprite>();

            if (width > 0) {
                minWidth = width;
            }
            if (height > 0) {
                minHeight = height;
            }

            ownershipTable = new Dictionary<Sprite, Extent[]>();
            xExtents = new List<Extent>();
            yExtents = new List<Extent>();

            foreach (Sprite sprite in this.sourceList) {
                AddSprite(sprite);
            }
            comparer = new SortableExtentComparer();
            self.UpdateOffscreen = true;
            self.AddAnimator(this);
        }

        public override void Update(Sprite parent)
        {
            base.Update(parent);
            if (!active) {
                return;
            }
            // A copy is iterated because RemoveSprite deletes from sourceTable, which would change
            // the live view during the loop.
            foreach (Sprite sprite in sourceList.ToArray()) {
                EnsureEquality(sprite);
                if (sprite.ShouldDelete()) {
                    RemoveSprite(sprite);
                }
            }
            // Queries binary-search these lists, so they are only reliably searchable after this
            // sort. Extents added or moved since the last Update may be out of order.
            System.Linq.TimSortExtender.TimSort(xExtents, comparer, true);
            System.Linq.TimSortExtender.TimSort(yExtents, comparer, true);
        }

        public override void RemoveSprite(Sprite sprite)
        {
            // The sprite must have been added. A sprite that is in neither oversizedSprites nor
            // ownershipTable throws at the table lookup.
            int sourceIndex = sourceTable.IndexOfValue(sprite);
            if (sourceIndex >= 0) {
                sourceTable.RemoveAt(sourceIndex);
            }
            // An oversized sprite owns no extents.
            if (oversizedSprites.Remove(sprite)) {
                return;
            }
            Extent[] extent = ownershipTable[sprite];
            xExtents.Remove(extent[0]);
            xExtents.Remove(extent[1]);
            yExtents.Remove(extent[2]);
            yExtents.Remove(extent[3]);
            ownershipTable.Remove(sprite);
        }

        public override FastClearList<Sprite> GetCloseSprites(Sprite sprite)
        {
            return GetCloseSprites(sprite.collisionRect);
        }

        public override FastClearList<Sprite> GetCloseSprites(Rectangle area)
        {
            // A new list is built on each call, so earlier results stay valid across later
            // queries.
            FastClearList<Sprite> results = new FastClearList<Sprite>();
            if (ensureMinSize) {
                // Some sprites that check for nearby walls are smaller than the desired bounds,
                // so the search area is widened until the x and y dimensions are at least the
                // expected size.
                if (area.Width < minWidth) {
                    // E.g. width 100 against minWidth 400 gives offset 150, so X moves left by 150
                    // and the width becomes 400. A width of 99 also gives offset 150, leaving the
                    // width at 399.
                    int newXOffset = (minWidth - area.Width) / 2;
                    area.X -= newXOffset;
                    area.Width += newXOffset * 2;
                }
                if (area.Height < minHeight) {
                    int newYOffset = (minHeight - area.Height) / 2;
                    area.Y -= newYOffset;
                    area.Height += newYOffset * 2;
                }
            }
            HashSet<Sprite> foundSprites = new HashSet<Sprite>();
            HashSet<Sprite> resultsLookup = new HashSet<Sprite>();

            FindAreaExtentPlacement(out int lowX, out int highX, xExtents, area.Left, area.Right);
            FindAreaExtentPlacement(out int lowY, out int highY, yExtents, area.Top, area.Bottom);
            // A sprite is found when at least one x edge lies between the area's left and right
            // and at least one y edge lies between its top and bottom. A tracked sprite that spans
            // the area on an axis with no edge inside it is not returned.
            for (int i = lowX; i < highX + 1; i++) {
                Extent foo = xExtents[i];
                foundSprites.Add(foo.Source);
            }

            if (foundSprites.Count > 0) {
                for (int i = lowY; i < highY + 1; i++) {
                    Sprite sprite = yExtents[i].Source;
                    if (foundSprites.Contains(sprite) && !resultsLookup.Contains(sprite)) {
                        resultsLookup.Add(sprite);
                        results.Add(sprite);
                    }
                }
            }
            // With ensureMinSize off, oversized sprites are never returned.
            if (ensureMinSize) {
                foreach (Sprite sprite in oversizedSprites) {
                    results.Add(sprite);
                }
            }

            return results;
        }

        public override void AddSprite(Sprite sprite)
        {
            // Size is judged only here, so a sprite that grows or shrinks later keeps its original
            // group.
            if (sprite.collisionRect.Width > minWidth
                    || sprite.collisionRect.Height > minHeight) {
                oversizedSprites.Add(sprite);
                return;
            }
            Extent xMin = new Extent();
            xMin.Source = sprite;
            xMin.Position = sprite.collisionRect.Left;

            Extent yMin = new Extent();
            yMin.Source = sprite;
            yMin.Position = sprite.collisionRect.Top;

            Extent xMax = new Extent();
            xMax.Source = sprite;
            xMax.Position = sprite.collisionRect.Right;

            Extent yMax = new Extent();
            yMax.Source = sprite;
            yMax.Position = sprite.collisionRect.Bottom;

            xExtents.Add(xMin);
            xExtents.Add(xMax);

            yExtents.Add(yMin);
            yExtents.Add(yMax);

            ownershipTable.Add(sprite, new[] {xMin, xMax, yMin, yMax});
        }

        void FindAreaExtentPlacement(out int lower, out int higher, List<Extent> extents, int min, int max)
        {
            lower = BinarySearchLower(min, 0, extents.Count - 1, extents);
            higher = BinarySearchHigher(max, 0, extents.Count - 1, extents);
        }

        /// <summary>
        /// Returns the index of an entry equal to pos, or of the first entry above pos, or Count
        /// when every entry is below it. With repeated equal positions it can return one that is
        /// not the first. E.g. for [10, 20, 20, 30] and pos 25 it returns 3.
        /// </summary>
        int BinarySearchLower(int pos, int lo, int hi, List<Extent> extents)
        {
            if (hi < lo) {
                // An exhausted search range gives lo here (0 for an empty list, with -1 for the
                // higher bound), so the scan loop runs zero times.
                return lo;
            }
            int mid = lo + (hi - lo) / 2;
            Extent extentMid = extents[mid];

            if (extentMid.Position < pos) {
                return BinarySearchLower(pos, mid + 1, hi, extents);
            }
            if (extentMid.Position > pos) {
                if (mid == 0 || extents[mid - 1].Position < pos) {
                    return mid;
                }
                return BinarySearchLower(pos, lo, mid - 1, extents);
            }
            return mid;
        }

        /// <summary>
        /// Mirror of BinarySearchLower: it returns an entry equal to pos, or the last entry below
        /// pos, or -1 when every entry is above it, which leaves the scan loop empty. E.g. for [10,
        /// 20, 20, 30] and pos 25 it returns 2.
        /// </summary>
        int BinarySearchHigher(int pos, int lo, int hi, List<Extent> extents)
        {
            if (hi < lo) {
                return -1;
            }
            int mid = lo + (hi - lo) / 2;
            Extent extentMid = extents[mid];

            if (extentMid.Position > pos) {
                return BinarySearchHigher(pos, lo, mid - 1, extents);
            }
            if (extentMid.Position < pos) {
                if (mid == extents.Count - 1 || extents[mid + 1].Position > pos) {
                    return mid;
                }
                return BinarySearchHigher(pos, mid + 1, hi, extents);
            }
            return mid;
        }

        /// <summary>
        /// Keeps a tracked sprite's extents in step with its rectangle. A sprite in the source
        /// table that is tracked nowhere gets added here, which is how sprites inserted into the
        /// table later are picked up.
        /// </summary>
        void EnsureEquality(Sprite sprite) {
            if (ownershipTable.ContainsKey(sprite)) {
                Extent[] extent = ownershipTable[sprite];
                extent[0].Position = sprite.collisionRect.Left;
                extent[1].Position = sprite.collisionRect.Right;
                extent[2].Position = sprite.collisionRect.Top;
                extent[3].Position = sprite.collisionRect.Bottom;
            } else if (!oversizedSprites.Contains(sprite)) {
                AddSprite(sprite);
            }
        }
    }
}
