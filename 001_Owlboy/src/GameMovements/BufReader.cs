/*
 * Turns a map file from Data/Maps into a LevelData by reading its bytes strictly in sequence.
 * ObmReader's record readers pull fields in a fixed order through BufReader. BufReader's static
 * index is the one cursor shared by every read, so the order of calls must match the file layout
 * exactly. Generic helpers supply the two framings: a one-byte presence flag for optional values
 * and a four-byte count before lists and arrays. Integers are big-endian but floats are
 * little-endian.
 */
using System;
using System.Collections.Generic;
using System.Text;
using GamedevUtility;
using Microsoft.Xna.Framework;

namespace Owlboy.GameMovements
{
    public class ObmReader
    {   
        /// <summary>
        /// Inserting, removing or reordering any read below shifts every later field. The cursor is
        /// reset first because the static index keeps its value from the previous load.
        /// </summary>
        public static LevelData Deserialize(string mapName)
        {
            BufReader.index = 0;
            LevelData ld = new LevelData();
            byte[] buffer = Owlboy.ResExt.ReadAllBytes(System.IO.Path.Combine("Data", "Maps", mapName + ".obm"));

            ld.MapName = BufReader.ReadString(buffer);
            ld.MapWidth = BufReader.ReadInt(buffer);
            ld.MapHeight = BufReader.ReadInt(buffer);
            ld.GridWidth = BufReader.ReadInt(buffer);
            ld.GridHeight = BufReader.ReadInt(buffer);
            ld.SpriteLayerIndex = BufReader.ReadInt(buffer);
            ld.MapMusic = BufReader.ReadString(buffer);
            ld.MapFlyingMusic = BufReader.ReadString(buffer);
            ld.MiniMapTexture = BufReader.ReadString(buffer);
            ld.BackdropColor = BufReader.ReadColor(buffer);
            ld.DontZoom = BufReader.ReadBool(buffer);
            ld.DontFadeInMusic = BufReader.ReadBool(buffer);
            // Stored as a flag byte followed, if set, by two big-endian ints.
            ld.DefaultPosition = ReadOpt(buffer, BufReader.ReadPoint);
            // Each section is a count followed by that many records. A count of zero or less
            // leaves the property null, not empty.
            ld.ColorSwapPresets = ReadList(buffer, ReadColorSwap);
            ld.Rooms = ReadList(buffer, ReadRoom);
            ld.Collisions = ReadList(buffer, ReadCollision);
            ld.Layers = ReadList(buffer, ReadLayer);
            ld.Sprites = ReadList(buffer, ReadSprite);
            ld.Doors = ReadList(buffer, ReadDoor);
            ld.ScriptedBackdrops = ReadList(buffer, ReadScriptedBackdrop);
            ld.ScriptedSprites = ReadList(buffer, ReadScriptedSprite);
            ld.SpriteScripts = ReadList(buffer, ReadSpriteScript);
            ld.MapScripts = ReadList(buffer, ReadMapScript);
            return ld;
        }

        /// <summary>
        /// The two color lists carry their own counts, and nothing here checks that they match.
        /// </summary>
        private static Owlboy.ScreenManagement.ColorSwap ReadColorSwap(byte[] buffer)
        {
            Owlboy.ScreenManagement.ColorSwap colorSwap = new Owlboy.ScreenManagement.ColorSwap();
            colorSwap.Index = BufReader.ReadInt(buffer);
            colorSwap.Id = BufReader.ReadString(buffer);
            colorSwap.FromColors = ReadList(buffer, BufReader.ReadColor);
            colorSwap.ToColors = ReadList(buffer, BufReader.ReadColor);
            return colorSwap;
        }

        /// <summary>
        /// After the name come 70 fixed bytes: ten ints, a 16-byte rectangle, an 8-byte vector, two
        /// one-byte bools and a float.
        /// </summary>
        private static Room ReadRoom(byte[] buffer)
        {
            Room room = new Room();
            room.name = BufReader.ReadString(buffer);
            room.minX = BufReader.ReadInt(buffer);
            room.minY = BufReader.ReadInt(buffer);
            room.maxX = BufReader.ReadInt(buffer);
            room.maxY = BufReader.ReadInt(buffer);
            room.miniMapSource = BufReader.ReadRect(buffer);
            room.miniMapPos = BufReader.ReadVector2(buffer);
            room.addCenteredFocusPoint = BufReader.ReadBool(buffer);
            room.alwaysZoomOut = BufReader.ReadBool(buffer);
            room.maxZoom = BufReader.ReadFloat(buffer);
            room.priority = BufReader.ReadInt(buffer);
            room.index = BufReader.ReadInt(buffer);
            room.SightXMin = BufReader.ReadInt(buffer);
            room.SightYMin = BufReader.ReadInt(buffer);
            room.SightXMax = BufReader.ReadInt(buffer);
            room.SightYMax = BufReader.ReadInt(buffer);

            return room;
        }

        private static CollisionInfo ReadCollision(byte[] buffer)
        {
            CollisionInfo collision = new CollisionInfo();
            collision.GridX = BufReader.ReadInt(buffer);
            collision.GridY = BufReader.ReadInt(buffer);
            collision.TileX = BufReader.ReadInt(buffer);
            collision.TileY = BufReader.ReadInt(buffer);
            return collision;
        }

        /// <summary>
        /// LayerTint and ListType share one wire format, a flag byte then the value, but one
        /// becomes a Nullable and the other an Option.
        /// </summary>
        private static LayerData ReadLayer(byte[] buffer)
        {
            LayerData layer = new LayerData();
            layer.LayerTint = ReadNullable(buffer, BufReader.ReadColor);
            layer.Name = BufReader.ReadString(buffer);
            layer.ScrollX = BufReader.ReadFloat(buffer);
            layer.ScrollY = BufReader.ReadFloat(buffer);
            layer.Backdrops = ReadList(buffer, ReadBackdrop);
            layer.ListType = ReadOpt(buffer, BufReader.ReadString);
            return layer;
        }

        private static BackdropData ReadBackdrop(byte[] buffer)
        {
            BackdropData data = new BackdropData();

            data.Texture = BufReader.ReadString(buffer);
            data.TextureId = BufReader.ReadString(buffer);
            data.X = BufReader.ReadInt(buffer);
            data.Y = BufReader.ReadInt(buffer);
            data.W = BufReader.ReadInt(buffer);
            data.H = BufReader.ReadInt(buffer);
            data.Angle = BufReader.ReadFloat(buffer);
            data.Alpha = BufReader.ReadFloat(buffer);
            data.Origin = BufReader.ReadVector2(buffer);
            data.RepeatX = ReadNullable(buffer, BufReader.ReadBool);
            data.RepeatY = ReadNullable(buffer, BufReader.ReadBool);
            data.FlippedHoriz = BufReader.ReadBool(buffer);
            data.FlippedVert = BufReader.ReadBool(buffer);
            data.Animations = BufReader.ReadInt(buffer);
            data.AnimSpeed = ReadOpt(buffer, BufReader.ReadInt);
            data.ColorSwap = BufReader.ReadInt(buffer);
            data.ScriptID = BufReader.ReadInt(buffer);
            data.SourceRect = BufReader.ReadRect(buffer);
            data.MovementName = BufReader.ReadString(buffer);
            // A count of zero or less makes MovementArgs null.
            data.MovementArgs = ReadArray(buffer, BufReader.ReadString);
            // The rectangle list has its own presence byte before its count. When that byte is not
            // 1, no count is read and the property is not assigned here.
            var hasMaybe = BufReader.ReadBool(buffer);
            if (hasMaybe)
                data.MaybeDefinedRects = (Option<List<Rectangle>>)ReadList(buffer, BufReader.ReadRect);

            return data;
        }

        private static SpriteData ReadSprite(byte[] buffer)
        {
            SpriteData sprite = new SpriteData();

            sprite.Texture = BufReader.ReadString(buffer);
            sprite.X = BufReader.ReadInt(buffer);
            sprite.Y = BufReader.ReadInt(buffer);
            sprite.W = BufReader.ReadInt(buffer);
            sprite.H = BufReader.ReadInt(buffer);
            sprite.FlipHor = BufReader.ReadBool(buffer);
            sprite.FlipVer = BufReader.ReadBool(buffer);
            sprite.Angle = ReadOpt(buffer, BufReader.ReadFloat);
            sprite.Alpha = ReadOpt(buffer, BufReader.ReadFloat);
            sprite.Origin = ReadOpt(buffer, BufReader.ReadVector2);
            sprite.ColDef = ReadOpt(buffer, BufReader.ReadRect);
            sprite.SpriteClass = BufReader.ReadInt(buffer);
            sprite.SprID = BufReader.ReadString(buffer);
            sprite.MovementType = BufReader.ReadInt(buffer);
            sprite.MovementNames = ReadList(buffer, BufReader.ReadString);

            // Each entry is itself a counted string array, so the layout is a count, then for each
            // entry a count and its strings. A top-level count of zero or less leaves
            // MovementArgsList unassigned. This count is separate from the MovementNames count.
            var movementArgsSize = BufReader.ReadInt(buffer);
            if (movementArgsSize > 0)
            {
                sprite.MovementArgsList = new List<string[]>(movementArgsSize);
                for (int i = 0; i < movementArgsSize; ++i)
                {
                    sprite.MovementArgsList.Add(ReadArray(buffer, BufReader.ReadString));
                }
            }

            sprite.EventOnCheck = BufReader.ReadString(buffer);
            sprite.EventOnTouch = BufReader.ReadString(buffer);
            sprite.EventOnStart = BufReader.ReadString(buffer);
            sprite.EventOnDestroy = BufReader.ReadString(buffer);

            sprite.ColorSwap = BufReader.ReadInt(buffer);
            sprite.CustomLayer = BufReader.ReadInt(buffer);
            sprite.ScriptID = BufReader.ReadInt(buffer);

            // Uses the same presence-byte framing as the backdrop rectangles.
            var hasMaybe = BufReader.ReadBool(buffer);
            if (hasMaybe)
                sprite.MaybeDefinedRectangles = (Option<List<Rectangle>>)ReadList(buffer, BufReader.ReadRect);

            return sprite;
        }

        private static DoorData ReadDoor(byte[] buffer)
        {
            DoorData door = new DoorData();

            door.X = BufReader.ReadInt(buffer);
            door.Y = BufReader.ReadInt(buffer);
            door.Width = BufReader.ReadInt(buffer);
            door.Height = BufReader.ReadInt(buffer);

            door.NewX = BufReader.ReadInt(buffer);
            door.NewY = BufReader.ReadInt(buffer);
            door.SpriteID = BufReader.ReadString(buffer);
            door.MapFileName = BufReader.ReadString(buffer);

            // These settings are four-byte ints, not one-byte bools.
            door.ActivateOnCollision = BufReader.ReadInt(buffer);
            door.SendToNewMap = BufReader.ReadInt(buffer);
            door.ExitCurrentMap = BufReader.ReadInt(buffer);
            door.SaveMapState = BufReader.ReadInt(buffer);
            door.Transition = BufReader.ReadInt(buffer);

            door.FlagToSet = BufReader.ReadString(buffer);
            door.FlagValueToSet = BufReader.ReadInt(buffer);

            return door;
        }

        /// <summary>
        /// Twelve bytes in all: a layer index, a layer position and a script id.
        /// </summary>
        private static BackdropScriptLocation ReadScriptedBackdrop(byte[] buffer)
        {
            var backdrop = ReadBackdropId(buffer);
            var scriptId = BufReader.ReadInt(buffer);
            return new BackdropScriptLocation() { Backdrop = backdrop, ScriptId = scriptId };
        }

        private static BackdropId ReadBackdropId(byte[] buffer)
        {
            var layerIndex = BufReader.ReadInt(buffer);
            var layerPosition = BufReader.ReadInt(buffer);
            return new BackdropId() { LayerIndex = layerIndex, LayerPosition = layerPosition };
        }

        private static SpriteScriptLocation ReadScriptedSprite(byte[] buffer)
        {
            var sprite = BufReader.ReadInt(buffer);
            var scriptId = BufReader.ReadInt(buffer);
            return new SpriteScriptLocation() { Sprite = sprite, ScriptId = scriptId };
        }

        private static SpriteScript ReadSpriteScript(byte[] buffer)
        {
            SpriteScript spriteScript = new SpriteScript();
            spriteScript.Constructor = BufReader.ReadString(buffer);
            spriteScript.Update = BufReader.ReadString(buffer);
            return spriteScript;
        }

        private static MapScript ReadMapScript(byte[] buffer)
        {
            MapScript mapScript = new MapScript();
            mapScript.Name = BufReader.ReadString(buffer);
            mapScript.Script = BufReader.ReadString(buffer);
            return mapScript;
        }

        /// <summary>
        /// Reads one presence byte, then the value only if that byte equals 1. Any other byte
        /// yields null and consumes nothing more. The struct constraint limits this to value types;
        /// ReadOpt handles the rest.
        /// </summary>
        private static T? ReadNullable<T>(byte[] buffer, Func<byte[], T> read) where T: struct
        {
            var valid = BufReader.ReadBool(buffer);
            if (valid)
            {
                T value = read(buffer);
                return value;
            }
            return null;
        }

        /// <summary>
        /// Same framing as ReadNullable. When the value is absent, it returns
        /// default(Option&lt;T&gt;) after consuming only the flag byte.
        /// </summary>
        private static Option<T> ReadOpt<T>(byte[] buffer, Func<byte[], T> read)
        {
            var valid = BufReader.ReadBool(buffer);
            if (valid)
            {
                T value = read(buffer);
                return new Option<T>(value);
            }
            return default(Option<T>);
        }

        /// <summary>
        /// Reads a big-endian count, then that many elements. A count of zero or less returns null
        /// rather than an empty array. For example, 00 00 00 02 followed by two strings gives a
        /// two-element array.
        /// </summary>
        private static T[] ReadArray<T>(byte[] buffer, Func<byte[], T> read)
        {
            var size = BufReader.ReadInt(buffer);
            if (size > 0)
            {
                T[] array = new T[size];
                for (int i = 0; i < size; ++i)
                {
                    var v = read(buffer);
                    array[i] = v;
                }
                return array;
            }

            return null;
        }

        /// <summary>
        /// List form of ReadArray, with the same count framing and the same null result. The count
        /// also sets the initial capacity.
        /// </summary>
        private static List<T> ReadList<T>(byte[] buffer, Func<byte[], T> read)
        {
            var size = BufReader.ReadInt(buffer);
            if (size > 0)
            {
                List<T> list = new List<T>(size);
                for (int i = 0; i < size; ++i)
                {
                    list.Add(read(buffer));
                }
                return list;
            }

            return null;
        }
    }

    /// <summary>
    /// Every method reads at the shared static index and advances it past what it consumed. Reads
    /// from two buffers therefore cannot be interleaved.
    /// </summary>
    public static class BufReader
    {
        public static int index = 0;
        /// <summary>
        /// Big-endian: bytes 00 00 01 02 give 258. The top byte shifted by 24 reaches the sign bit,
        /// so FF FF FF FF sums to -1 under default unchecked arithmetic.
        /// </summary>
        public static int ReadInt(byte[] buffer)
        {
            int value = 0;
            value += buffer[index] << 24;
            value += buffer[index + 1] << 16;
            value += buffer[index + 2] << 8;
            value += buffer[index + 3];
            index += 4;
            return value;
        }
        /// <summary>
        /// Little-endian, unlike ReadInt. The bytes are assembled into a uint, and a pointer
        /// reinterprets its bits as an IEEE 754 single, so 00 00 80 3F gives 1.0.
        /// </summary>
        public static unsafe float ReadFloat(byte[] buffer)
        {
            uint bits = buffer[index];
            bits |= (uint)buffer[index + 1] << 8;
            bits |= (uint)buffer[index + 2] << 16;
            bits |= (uint)buffer[index + 3] << 24;
            index += 4;
            return *(float*)(&bits);
        }
        public static bool ReadBool(byte[] buffer)
        {
            // Only a byte of exactly 1 reads as true.
            bool value = buffer[index] == 1;
            ++index;
            return value;
        }
        /// <summary>
        /// The prefix counts UTF-8 bytes, not characters. A length of 0 gives an empty string. A
        /// negative length, or one running past the buffer, makes GetString throw
        /// ArgumentOutOfRangeException.
        /// </summary>
        public static string ReadString(byte[] buffer)
        {
            int length = ReadInt(buffer);
            string value = System.Text.Encoding.UTF8.GetString(buffer, index, length);
            index += length;
            return value;
        }

        /// <summary>
        /// C# runs object-initializer assignments in the order written, so X is read before Y.
        /// ReadVector2 and ReadRect depend on the same ordering.
        /// </summary>
        public static Point ReadPoint(byte[] buffer)
        {
            return new Point
            {
                X = ReadInt(buffer),
                Y = ReadInt(buffer)
            };
        }

        public static Vector2 ReadVector2(byte[] buffer)
        {
            return new Vector2
            {
                X = ReadFloat(buffer),
                Y = ReadFloat(buffer)
            };
        }

        /// <summary>
        /// Four raw bytes in R, G, B, A order; byte order does not apply.
        /// </summary>
        public static Color ReadColor(byte[] buffer)
        {
            Color color = new Color
            {
                R = buffer[index],
                G = buffer[index + 1],
                B = buffer[index + 2],
                A = buffer[index + 3]
            };
            index += 4;
            return color;
        }

        public static Rectangle ReadRect(byte[] buffer)
        {
            return new Rectangle
            {
                X = ReadInt(buffer),
                Y = ReadInt(buffer),
                Width = ReadInt(buffer),
                Height = ReadInt(buffer)
            };
        }
    }
}
