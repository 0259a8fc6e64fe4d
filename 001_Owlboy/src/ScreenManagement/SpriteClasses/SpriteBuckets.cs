/*
 * Camera culling for backdrop tiles, plus a reusable list type. CameraBoundsManager keeps every
 * tile's left/right and top/bottom edges in two lists sorted by location and inserts the camera's
 * four edges into the same lists. A tile counts as on screen when some of its edges fall between
 * the camera's edges on both axes. When the camera moves, only its own edge entries shift within
 * the sorted lists, and the on-screen list is rebuilt only if one of them passed another edge.
 * FastClearList holds those results; clearing it only resets its logical size, so slots are reused
 * without reallocating.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GamedevUtility;
using Microsoft.Xna.Framework;
using Owlboy.GameMovements.Movements;

namespace Owlboy.ScreenManagement.SpriteClasses
{
    /// <summary>
    /// One edge on one axis. Right marks the closing edge; PositionInList is the tile's index in
    /// the sprite list, or -1 for camera edges.
    /// </summary>
    public class Extent
    {
        public Extent(bool right) : this(right, -1)
        {
        }

        public Extent(bool right, int positionInList)
        {
            Right = right;
            PositionInList = positionInList;
        }

        public bool Right { get; private set; }

        /// <summary>
        /// Map coordinate of the edge and the sort key for both lists.
        /// </summary>
        public int Location { get; set; }

        public int PositionInList { get; set; }
    }

    /// <summary>
    /// A tile to draw, by index into the sprite list; Oversized marks tiles listed without the edge
    /// test. It hashes by tile index alone.
    /// </summary>
    public struct DrawInfo
    {
        public readonly int TileIndex;
        public bool Oversized;

        public DrawInfo(int tileIndex, bool oversized)
        {
            TileIndex = tileIndex;
            Oversized = oversized;
        }

        public override int GetHashCode()
        {
            return TileIndex.GetHashCode();
        }
    }

    /// <summary>
    /// Orders extents by Location; equal locations compare as 0.
    /// </summary>
    public class ExtentComparer : Comparer<Extent>
    {
        public override int Compare(Extent x, Extent y)
        {
            if (x.Location < y.Location)
            {
                return -1;
            }
            if (x.Location > y.Location)
            {
                return 1;
            }
            return 0;
        }
    }

    /// <summary>
    /// Orders draw entries by ascending tile index, which is the order of the sprite list's tiles.
    /// </summary>
    public class DrawInfoComparer : Comparer<DrawInfo>
    {
        public override int Compare(DrawInfo x, DrawInfo y)
        {
            if (x.TileIndex < y.TileIndex)
            {
                return -1;
            }
            if (x.TileIndex > y.TileIndex)
            {
                return 1;
            }
            return 0;
        }
    }

    public class CameraBoundsManager
    {
        private readonly FastClearList<DrawInfo> tiles;
        private readonly DrawInfoComparer depthComparer;
        private readonly List<Extent> xExtents;
        private readonly List<Extent> yExtents;
        /// <summary>
        /// Indices of tiles too large for the edge test; they are listed on every rebuild.
        /// </summary>
        private readonly List<int> oversizedTiles;
        /// <summary>
        /// Indexed by tile index; during a rebuild, marks tiles that have an x edge between the
        /// camera's x edges.
        /// </summary>
        private bool[] withinHorizontalBounds;
        /// <summary>
        /// Indexed by tile index; keeps a tile from being listed twice when both of its y edges are
        /// in range.
        /// </summary>
        private bool[] addedTiles;

        /// <summary>
        /// Current indices of the camera's edges in xExtents and yExtents, kept up to date as edges
        /// are swapped.
        /// </summary>
        private int camLowerX;
        private int camHigherX;
        private int camLowerY;
        private int camHigherY;

        /// <summary>
        /// Camera edges as of the last time the extents were moved; Update compares against them,
        /// and they start at 0.
        /// </summary>
        private int previousCamPosLeft;
        private int previousCamPosTop;
        private int previousCamPosRight;
        private int previousCamPosBot;
        /// <summary>
        /// Set whenever the order of extents changes; GetTilesOnScreen rebuilds only while it is
        /// set.
        /// </summary>
        private bool changed;

        public CameraBoundsManager()
        {
            xExtents = new List<Extent>();
            yExtents = new List<Extent>();
            tiles = new FastClearList<DrawInfo>();
            oversizedTiles = new List<int>();
            depthComparer = new DrawInfoComparer();
        }

        /// <summary>
        /// A tile is oversized when it is wider than half the game resolution's width or taller
        /// than half its height. Example: at 640×360 the limits are 320 and 180, so a 200×200 tile
        /// is oversized by height. The lists are sorted once at the end, changed is set so the
        /// first GetTilesOnScreen rebuilds, and the flag arrays are sized to the tile count.
        /// </summary>
        public static CameraBoundsManager PopulateFromSpriteList(SpriteList spriteList)
        {
            var cbm = new CameraBoundsManager();

            for (var i = 0; i < spriteList.tiles.Length; i++)
            {
                var ti = spriteList.tiles[i];
                var tileRect = ti.GetRealBackdropBoundingBox();
                var winsize = GameInfo.GameResolution;
                var oversizedY = tileRect.Width > winsize.X / 2 || tileRect.Height > winsize.Y / 2;

                if (!oversizedY)
                {
                    var xPosStart = new Extent(false, i)
                    {
                        Location = tileRect.Left
                    };
                    var xPosEnd = new Extent(true, i)
                    {
                        Location = tileRect.Right
                    };

                    var yPosStart = new Extent(false, i)
                    {
                        Location = tileRect.Top
                    };
                    var yPosEnd = new Extent(true, i)
                    {
                        Location = tileRect.Bottom
                    };

                    cbm.xExtents.Add(xPosStart);
                    cbm.xExtents.Add(xPosEnd);

                    cbm.yExtents.Add(yPosStart);
                    cbm.yExtents.Add(yPosEnd);
                }
                else
                    cbm.oversizedTiles.Add(i);
            }

            cbm.Sort();
            cbm.changed = true;
            cbm.addedTiles = new bool[spriteList.tiles.Length];
            cbm.withinHorizontalBounds = new bool[spriteList.tiles.Length];
            return cbm;
        }

        public void Sort()
        {
            xExtents.TimSort(new ExtentComparer(), true);
            yExtents.TimSort(new ExtentComparer(), true);
        }

        /// <summary>
        /// Inserts the camera's edges into the already-sorted lists and records their indices,
        /// which Update and the rebuild depend on. It therefore follows PopulateFromSpriteList and
        /// comes before both. Each closing edge is inserted after its opening edge, so while it is
        /// not smaller, the opening index stays valid.
        /// </summary>
        public void AddCamera(Rectangle insideRect)
        {
            var left = new Extent(false)
            {
                Location = insideRect.Left
            };
            var right = new Extent(true)
            {
                Location = insideRect.Right
            };
            var top = new Extent(false)
            {
                Location = insideRect.Top
            };
            var bot = new Extent(true)
            {
                Location = insideRect.Bottom
            };

            camLowerX = Insert(left, xExtents);
            camHigherX = Insert(right, xExtents);
            camLowerY = Insert(top, yExtents);
            camHigherY = Insert(bot, yExtents);
        }

        /// <summary>
        /// Grows the view by 128 × scroll on each side and moves the camera edges only when some
        /// edge has moved further than that margin since they were last applied. Example: scroll
        /// (0.5, 0.25) adds 64 pixels left and right and 32 top and bottom; a left edge moving from
        /// 1000 to 1050 stays within 64, so nothing changes unless another edge moved more.
        /// </summary>
        public void Update(Rectangle insideRect, Vector2 scroll)
        {
            var amountScrolled = 128.0f * scroll.X;
            var botAmountScrolled = 128.0f * scroll.Y;

            insideRect.Inflate((int) amountScrolled, (int) botAmountScrolled);

            var left = insideRect.Left;
            var right = insideRect.Right;
            var top = insideRect.Top;
            var bot = insideRect.Bottom;

            var movedLeft = Math.Abs(previousCamPosLeft - left) > amountScrolled;
            var movedRight = Math.Abs(previousCamPosRight - right) > amountScrolled;
            var movedTop = Math.Abs(previousCamPosTop - top) > botAmountScrolled;
            var movedBot = Math.Abs(previousCamPosBot - bot) > botAmountScrolled;

            var movedCam = movedLeft || movedRight || movedTop || movedBot;

            if (movedCam)
            {
                // Each edge is moved together with the index of its partner, so a swap that
                // crosses the partner keeps both indices pointing at the camera's entries.
                UpdateExtentLocation(xExtents, ref camLowerX, ref camHigherX, left);
                UpdateExtentLocation(xExtents, ref camHigherX, ref camLowerX, right);
                UpdateExtentLocation(yExtents, ref camLowerY, ref camHigherY, top);
                UpdateExtentLocation(yExtents, ref camHigherY, ref camLowerY, bot);

                previousCamPosLeft = left;
                previousCamPosRight = right;
                previousCamPosTop = top;
                previousCamPosBot = bot;
            }
        }

        /// <summary>
        /// Returns the same shared list on every call; it keeps the previous result until an extent
        /// reorder sets changed.
        /// </summary>
        public FastClearList<DrawInfo> GetTilesOnScreen()
        {
            if (changed)
            {
                return RebuildOnscreenTilesList();
            }

            return tiles;
        }

        /// <summary>
        /// A tile is marked if one of its x edges lies strictly between the camera's x edges in
        /// sort order. It is then listed if one of its y edges also lies between the camera's y
        /// edges. Oversized tiles are appended without a test, and the result is sorted by tile
        /// index.
        /// </summary>
        private FastClearList<DrawInfo> RebuildOnscreenTilesList()
        {
            changed = false;
            Array.Clear(withinHorizontalBounds, 0, withinHorizontalBounds.Length);
            Array.Clear(addedTiles, 0, addedTiles.Length);

            for (var i = camLowerX + 1; i < camHigherX; i++)
            {
                var extent = xExtents[i];
                withinHorizontalBounds[extent.PositionInList] = true;
            }

            tiles.Clear();
            for (var i = camLowerY + 1; i < camHigherY; i++)
            {
                var extent = yExtents[i];
                if (withinHorizontalBounds[extent.PositionInList] && !addedTiles[extent.PositionInList])
                {
                    addedTiles[extent.PositionInList] = true;
                    tiles.Add(new DrawInfo(extent.PositionInList, false));
                }
            }

            foreach (var i in oversizedTiles)
            {
                tiles.Add(new DrawInfo(i, true));
            }
            
            tiles.TimSort(depthComparer, true);
            
            return tiles;
        }

        /// <summary>
        /// Writes the new location, then swaps the entry left or right until its neighbours are in
        /// order, setting changed on each swap. A move that crosses no other edge keeps the order
        /// and causes no rebuild. A swap with otherIndex moves that index one step the other way.
        /// Example: indexToAdjust 5 swapping left with otherIndex 4 leaves the adjusted edge at 4
        /// and otherIndex at 5.
        /// </summary>
        private void UpdateExtentLocation(List<Extent> list, ref int indexToAdjust, ref int otherIndex, int positionInMap)
        {
            if (positionInMap != list[indexToAdjust].Location)
            {
                list[indexToAdjust].Location = positionInMap;

                while (indexToAdjust > 0 && list[indexToAdjust - 1].Location > list[indexToAdjust].Location)
                {
                    changed = true;

                    if (indexToAdjust - 1 == otherIndex)
                    {
                        otherIndex = otherIndex + 1;
                    }

                    var temp = list[indexToAdjust - 1];
                    list[indexToAdjust - 1] = list[indexToAdjust];
                    list[indexToAdjust] = temp;

                    indexToAdjust = indexToAdjust - 1;
                }

                while (indexToAdjust < list.Count - 1 && list[indexToAdjust].Location > list[indexToAdjust + 1].Location)
                {
                    changed = true;

                    if (indexToAdjust + 1 == otherIndex)
                    {
                        otherIndex = otherIndex - 1;
                    }

                    var temp = list[indexToAdjust + 1];
                    list[indexToAdjust + 1] = list[indexToAdjust];
                    list[indexToAdjust] = temp;

                    indexToAdjust = indexToAdjust + 1;
                }
            }
        }

        /// <summary>
        /// Same sorted insertion as in the obstacle handler: the extent is appended, swapped back
        /// past larger locations and lands after equal ones; its final index is returned.
        /// </summary>
        private int Insert(Extent extent, List<Extent> list)
        {
            list.Add(extent);

            var last = list.Count - 1;

            for (var i = list.Count - 1; i > 0; i--)
            {
                var currentExtent = list[i];
                var previousExtent = list[i - 1];
                if (currentExtent.Location >= previousExtent.Location)
                {
                    break;
                }

                list[i] = previousExtent;
                list[i - 1] = currentExtent;
                last = i - 1;
            }

            return last;
        }
    }

    /// <summary>
    /// List whose Clear only resets Size, leaving the backing List&lt;T&gt; and its entries in
    /// place, so later Adds overwrite slots instead of growing it. Count reports Size, not the
    /// backing count.
    /// </summary>
    public class FastClearList<T> : IList<T>
    {
        #region Struct Enumerator

        /// <summary>
        /// Steps through indices 0 to Size-1 and reads Size on every MoveNext, so a Clear during
        /// enumeration ends it.
        /// </summary>
        private struct ReusableListIterator : IEnumerator<T>
        {
            private FastClearList<T> list;
            private int i;

            public ReusableListIterator(FastClearList<T> list)
            {
                this.list = list;
                i = -1;
            }

            public void Dispose()
            {
            }

            public bool MoveNext()
            {
                lock (list)
                {
                    if (i < list.Size)
                        i++;

                    return i < list.Size;
                }
            }

            public void Reset()
            {
                i = -1;
            }

            public T Current
            {
                get { return list[i]; }
            }

            object System.Collections.IEnumerator.Current
            {
                get { return Current; }
            }
        }

        #endregion

        private List<T> items;

        public FastClearList()
        {
            items = new List<T>(100);
        }

        public FastClearList(int capacity)
        {
            items = new List<T>(capacity);
        }

        #region ICollection<T> Members

        /// <summary>
        /// Example: after five Adds and a Clear the backing list still holds five entries; the next
        /// Add overwrites index 0 and Size becomes 1.
        /// </summary>
        public void Add(T item)
        {
            if (Size == items.Count)
                items.Add(item);
            else
                items[Size] = item;
            Size++;
        }

        /// <summary>
        /// Calls Equals on each entry within Size, so those entries must not be null.
        /// </summary>
        public bool Contains(T item)
        {
            lock (items)
            {
                for (var i = 0; i < Size; i++)
                {
                    if (items[i].Equals(item))
                        return true;
                }
            }
            return false;
        }

        public void CopyTo(T[] array, int arrayIndex)
        {
            lock (items)
            {
                for (var i = 0; i < Size; i++)
                    array[i + arrayIndex] = items[i];
            }
        }

        /// <summary>
        /// Removes the first match within Size and shrinks Size by one.
        /// </summary>
        public bool Remove(T item)
        {
            var index = IndexOf(item);
            if (index < 0)
                return false;
            RemoveAt(index);
            return true;
        }

        public int Count
        {
            get { return Size; }
        }

        public bool IsReadOnly
        {
            get { return false; }
        }

        #endregion

        public void Clear()
        {
            Size = 0;
        }

        /// <summary>
        /// Keeps the first start entries; the rest stay in the backing list to be overwritten by
        /// later Adds.
        /// </summary>
        public void ClearFrom(int start)
        {
            Size = start;
        }

        /// <summary>
        /// Unlike Clear, also empties the backing list and so drops the references it held.
        /// </summary>
        public void FreeMemory()
        {
            items.Clear();
            Size = 0;
        }

        public int Size { get; set; }

        #region List<T> members

        public IEnumerator<T> GetEnumerator()
        {
            return new ReusableListIterator(this);
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        public int IndexOf(T item)
        {
            lock (items)
            {
                for (var i = 0; i < Size; i++)
                {
                    if (items[i].Equals(item))
                        return i;
                }
            }
            return -1;
        }

        /// <summary>
        /// Acts on the backing list directly and grows Size by one.
        /// </summary>
        public void Insert(int index, T item)
        {
            items.Insert(index, item);
            Size++;
        }

        /// <summary>
        /// Removes from the backing list itself, so later entries shift down and the backing count
        /// drops by one along with Size.
        /// </summary>
        public void RemoveAt(int index)
        {
            items.RemoveAt(index);
            Size--;
        }

        public T this[int index]
        {
            get { return items[index]; }
            set { items[index] = value; }
        }

        #endregion
    }
}
