/*
 * Buckets rooms into a fixed grid of cells so the camera can find the rooms near a rectangle
 * without testing every room. Each room is stored in every cell its clamped bounds overlap, and
 * GetCloseRooms gathers the rooms of all cells under the query, merging duplicates through a set.
 * The answer lives in one list that is reused and returned on every call. It is rebuilt only when
 * the clamped cell range differs from the last one. AddRoom, RemoveSprite and UpdateSpritePosition
 * clear that cache so the next query rebuilds.
 */
using System;
using System.Collections.Generic;
using GamedevUtility;
using Microsoft.Xna.Framework;
using Owlboy.ScreenManagement.SpriteClasses;

namespace Owlboy.GameMovements.Movements
{
    public class CameraRoomManager
    {
        private readonly List<Room> allRooms;
        /// <summary>
        /// Shared list handed out by GetCloseRooms; a caller holding it sees its contents replaced
        /// when a later call rebuilds it.
        /// </summary>
        private readonly FastClearList<Room> result;
        /// <summary>
        /// Scratch set that merges a room found in several cells into one entry before it is copied
        /// to result.
        /// </summary>
        private readonly HashSet<Room> roomExcluder;
        private readonly int cellWidth;
        private readonly int cellHeight;
        /// <summary>
        /// One set per cell, in row-major order: cell (x, y) sits at y * xCells + x, so with xCells
        /// = 10, cell (3, 2) is index 23.
        /// </summary>
        private HashSet<Room>[] buckets;
        private int xCells;
        private int yCells;
        private int lastCount;
        /// <summary>
        /// Cache key for GetCloseRooms: the clamped cell range of the last query, null until the
        /// first call and after any room changes, so the next call builds the result.
        /// </summary>
        private Rectangle? lastCells;

        /// <summary>
        /// The grid size is fixed here from the map size; rooms added later are clamped into this
        /// grid rather than growing it.
        /// </summary>
        public CameraRoomManager(IEnumerable<Room> rooms, int cellWidth, int cellHeight, int mapWidth, int mapHeight)
        {
            allRooms = new List<Room>();
            result = new FastClearList<Room>();
            roomExcluder = new HashSet<Room>();
            this.cellWidth = cellWidth;
            this.cellHeight = cellHeight;
            InitializeBuckets(mapWidth, mapHeight);
            foreach (var room in rooms)
                AddRoom(room);
        }

        private void InitializeBuckets(int mapWidth, int mapHeight)
        {
            xCells = GamedevUtility.Utility.Ceil((mapWidth / (float)cellWidth));
            yCells = GamedevUtility.Utility.Ceil((mapHeight / (float)cellHeight));
            if (mapWidth % cellWidth != 0)
                xCells++;
            if (mapHeight % cellHeight != 0)
                yCells++;
            buckets = new HashSet<Room>[xCells * yCells];
            for (int i = 0; i < buckets.Length; i++)
                buckets[i] = new HashSet<Room>();
        }

        /// <summary>
        /// Turns the rectangle's corners into a cell range, clamps it to the grid and returns the
        /// distinct rooms of those cells. Example with 100-pixel cells: X = 250 and Width = 300
        /// give columns 2 to 5, and if the grid has only 4 columns, x1 becomes 3.
        /// </summary>
        public FastClearList<Room> GetCloseRooms(Rectangle r)
        {
            var p0 = new Point(r.X, r.Y);
            var p1 = new Point(r.X + r.Width, r.Y + r.Height);
            // Column and row come straight from the coordinates, so a point past the right edge
            // is clamped to the last column.
            var x0 = p0.X / cellWidth;
            var x1 = p1.X / cellWidth;
            var y0 = p0.Y / cellHeight;
            var y1 = p1.Y / cellHeight;
            x0 = Math.Max(0, x0);
            x1 = Math.Min(xCells - 1, x1);
            y0 = Math.Max(0, y0);
            y1 = Math.Min(yCells - 1, y1);
            // The range is stored as (x0, y0, x1, y1) rather than a true width and height; it only
            // serves as an equality key, so a query over the same cells returns the cached list
            // untouched.
            if (lastCells == new Rectangle(x0, y0, x1, y1))
                return result;
            result.Clear();
            roomExcluder.Clear();
            for (var x = x0; x <= x1; x++)
                for (var y = y0; y <= y1; y++)
                {
                    var index = y * xCells + x;
                    var list = buckets[index];
                    foreach (Room handler in list)
                        roomExcluder.Add(handler);
                }
            // Rooms reach result in the set's enumeration order, not in the order their cells were
            // visited.
            foreach (Room handler in roomExcluder)
                result.Add(handler);
            lastCount = result.Count;
            lastCells = new Rectangle(x0, y0, x1, y1);
            return result;
        }

        /// <summary>
        /// Size of the last rebuilt query, not the number of stored rooms; it stays 0 until
        /// GetCloseRooms first builds a result.
        /// </summary>
        public int Count => lastCount;

        public void AddRoom(Room room)
        {
            int minX;
            int minY;
            int maxX;
            int maxY;
            GetMinMax(room, out minX, out minY, out maxX, out maxY);
            for (int x = minX; x < maxX + 1; x++)
                for (int y = minY; y < maxY + 1; y++)
                {
                    int index = y * xCells + x;
                    // GetMinMax clamps the range to the grid, so a room that extends past the map
                    // is kept in the edge cells.
                    var list = buckets.GetMaybe(index);
                    list.Try(r => r.Add(room));
                }
            // A room's position in allRooms is the index that UpdateSpritePosition expects.
            allRooms.Add(room);
            lastCells = null;
        }

        /// <summary>
        /// Removes the room from allRooms and from the cells over its current bounds, so it must
        /// still have the bounds it had when it was added.
        /// </summary>
        public void RemoveSprite(Room room)
        {
            allRooms.Remove(room);
            lastCells = null;

            int minX;
            int minY;
            int maxX;
            int maxY;
            GetMinMax(room, out minX, out minY, out maxX, out maxY);
            for (int x = minX; x <= maxX + 1; x++)
                for (int y = minY; y <= maxY + 1; y++)
                {
                    int index = y * xCells + x;
                    var list = buckets.GetMaybe(index);
                    list.Try(r => r.Remove(room));
                }
        }

        /// <summary>
        /// The index refers to allRooms, and allRooms is updated to the new room here. Later calls
        /// with the same index find the room passed in last.
        /// </summary>
        public void UpdateSpritePosition(int index, Room room)
        {
            // The cells to clear come from the room stored at index. If the caller moved that same
            // Room object before calling, oldRoom already carries the new bounds, so this loop
            // visits the new cells and not the old ones.
            var oldRoom = allRooms[index];
            int minX;
            int minY;
            int maxX;
            int maxY;
            GetMinMax(oldRoom, out minX, out minY, out maxX, out maxY);
            for (int x = minX; x <= maxX + 1; x++)
                for (int y = minY; y <= maxY + 1; y++)
                {
                    int oldIndex = y * xCells + x;
                    var list = buckets.GetMaybe(oldIndex);
                    list.Try(r => r.Remove(oldRoom));
                }
            GetMinMax(room, out minX, out minY, out maxX, out maxY);

            for (int x = minX; x <= maxX + 1; x++)
                for (int y = minY; y <= maxY + 1; y++)
                {
                    int newIndex = y * xCells + x;
                    var list = buckets.GetMaybe(newIndex);
                    list.Try(r => r.Add(room));
                }
            allRooms[index] = room;
            lastCells = null;
        }

        /// <summary>
        /// Maps a room's pixel bounds to inclusive column and row ranges by integer division: with
        /// 64-pixel cells, minX 100 and maxX 300 give columns 1 to 4.
        /// </summary>
        private void GetMinMax(Room room, out int minX, out int minY, out int maxX, out int maxY)
        {
            minX = room.minX / cellWidth;
            maxX = room.maxX / cellWidth;
            minY = room.minY / cellHeight;
            maxY = room.maxY / cellHeight;
            // The clamp keeps every column and row inside the grid.
            minX = GamedevUtility.Utility.Clamp(minX, 0, xCells - 1);
            minY = GamedevUtility.Utility.Clamp(minY, 0, yCells - 1);
            maxX = GamedevUtility.Utility.Clamp(maxX, 0, xCells - 1);
            maxY = GamedevUtility.Utility.Clamp(maxY, 0, yCells - 1);
        }
    }
}
