/*
 * Reads a map description from an INI stream into a LevelData object. It walks categories in a
 * fixed order: meta, an optional colorSwap block, roomsMeta with roomN, collisions, layers with
 * layerNmeta and layerNbackdropM, spritesMeta with spriteN, doors with doorN, and then optional
 * scripts and mapScripts blocks. Each Get call reads from the category last selected with
 * ReadFromCategory, so every section selects its category before reading keys. While parsing,
 * ScriptedBackdrops and ScriptedSprites collect the positions of entries that carry a script id.
 * Any exception is logged, shown in an SDL error box, and turned into a null result.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using GamedevUtility;
using Microsoft.Xna.Framework;
using Owlboy.ScreenManagement;
using SDL2;

namespace Owlboy.GameMovements {
    /// <summary>
    /// Plain container filled by ParseMapFile. ColorSwapPresets, Rooms, Collisions, Layers,
    /// Sprites, Doors, ScriptedBackdrops and ScriptedSprites are always created, while
    /// SpriteScripts and MapScripts stay null when their categories are absent.
    /// </summary>
    public class LevelData {
        public String MapName;
        public int MapWidth, MapHeight, GridWidth, GridHeight;
        public int SpriteLayerIndex;
        public string MapMusic;
        public string MapFlyingMusic;
        public string MiniMapTexture;
        public List<LayerData> Layers;
        public List<SpriteData> Sprites;
        public List<DoorData> Doors;
        public List<ColorSwap> ColorSwapPresets;
        public List<Room> Rooms;
        public List<CollisionInfo> Collisions;
        public Color BackdropColor;
        public bool DontZoom;
        public bool DontFadeInMusic;
        /// <summary>
        /// Filled from the optional spawnPoint key, so it may hold no value.
        /// </summary>
        public Option<Point> DefaultPosition;
        public List<BackdropScriptLocation> ScriptedBackdrops;
        public List<SpriteScriptLocation> ScriptedSprites;
        public List<SpriteScript> SpriteScripts;
        public List<MapScript> MapScripts;
    }

    /// <summary>
    /// One entry per group of four numbers in the collisions string, in the order GridX, GridY,
    /// TileX, TileY.
    /// </summary>
    public class CollisionInfo {
        public int GridX, GridY;
        public int TileX, TileY;
    }

    /// <summary>
    /// Backdrop.LayerIndex indexes LevelData.Layers, and LayerPosition indexes that layer's
    /// Backdrops list, because backdrop z is appended as the z-th element.
    /// </summary>
    public struct BackdropScriptLocation {
        public BackdropId Backdrop;
        public int ScriptId;

        public BackdropScriptLocation(int backdropLayer, int backdropIndex, int scriptId) {
            Backdrop = new BackdropId(backdropLayer, backdropIndex);
            ScriptId = scriptId;
        }
    }

    /// <summary>
    /// Sprite is the position in LevelData.Sprites, which matches the loop index because every
    /// parsed sprite is appended in order.
    /// </summary>
    public struct SpriteScriptLocation {
        public int Sprite;
        public int ScriptId;

        public SpriteScriptLocation(int spriteIndex, int scriptIndex) {
            Sprite = spriteIndex;
            ScriptId = scriptIndex;
        }
    }

    public struct BackdropId {
        public int LayerIndex;
        public int LayerPosition;

        public BackdropId(int layerIndex, int layerPosition) {
            LayerIndex = layerIndex;
            LayerPosition = layerPosition;
        }
    }

    /// <summary>
    /// Constructor and Update hold script text in which each "&lt;nl&gt;" from the file has already
    /// been replaced by a newline.
    /// </summary>
    public class SpriteScript {
        public string Constructor;
        public string Update;

        /// <summary>
        /// Leaves both strings null; the parser itself always uses the two-argument constructor.
        /// </summary>
        public SpriteScript() {}

        public SpriteScript(string constructor, string update) {
            Constructor = constructor;
            Update = update;
        }
    }

    public class MapScript {
        public string Name;
        public string Script;

        public MapScript() {}

        public MapScript(string name, string script) {
            Name = name;
            Script = script;
        }
    }

    public class LayerData {
        /// <summary>
        /// Creates a new Vector2 from ScrollX and ScrollY on each read, so it reflects later
        /// changes to those fields.
        /// </summary>
        public Vector2 ScrollCoeffs { get { return new Vector2(ScrollX, ScrollY); } }
        /// <summary>
        /// Null when the layer has no layerTint key, through ToNullable on the optional colour.
        /// </summary>
        public Color? LayerTint;
        public string Name;
        public float ScrollX, ScrollY;
        public List<BackdropData> Backdrops;
        public Option<string> ListType;
    }

    public class BackdropData {
        public string Texture, TextureId;
        public int X, Y, W, H;
        public float Angle, Alpha;
        public Vector2 Origin;
        /// <summary>
        /// Declared nullable, but the parser always stores true or false here, true only for the
        /// exact text "1".
        /// </summary>
        public bool? RepeatX, RepeatY;
        public bool FlippedHoriz, FlippedVert;
        /// <summary>
        /// The parser defaults Animations to 0, ColorSwap and ScriptID to -1, and leaves AnimSpeed
        /// without a value when absent.
        /// </summary>
        public int Animations;
        public Option<int> AnimSpeed;
        public int ColorSwap;
        public int ScriptID;
        public Rectangle SourceRect;
        public String MovementName;
        public String[] MovementArgs;
        /// <summary>
        /// Left at its default when the backdrop has no definedRects entry; otherwise it holds one
        /// rectangle per four numbers.
        /// </summary>
        public Option<List<Rectangle>> MaybeDefinedRects;
    }

    public class SpriteData {
        public string Texture;
        public int X, Y, W, H;
        public bool FlipHor, FlipVer;
        public Option<float> Angle;
        public Option<float> Alpha;
        public Option<Vector2> Origin;
        public Option<Rectangle> ColDef;
        public int SpriteClass;
        public string SprID;
        public int MovementType;
        /// <summary>
        /// Never empty after parsing: a missing movementNames key gives a single empty string, and
        /// MovementArgsList likewise gets one array holding "".
        /// </summary>
        public List<string> MovementNames;
        public List<string[]> MovementArgsList;
        public string EventOnCheck;
        public string EventOnTouch, EventOnStart, EventOnDestroy;
        public int ColorSwap;
        public int CustomLayer;
        public int ScriptID;
        public Option<List<Rectangle>> MaybeDefinedRectangles;
    }

    public class DoorData {
        public int X, Y, Width, Height;
        public int NewX, NewY;
        public string SpriteID;
        public string MapFileName;
        /// <summary>
        /// Stored as raw integers from the file; the parser does no range check. FlagToSet and
        /// FlagValueToSet are not filled by this parser and keep null and 0.
        /// </summary>
        public int ActivateOnCollision, SendToNewMap, ExitCurrentMap, SaveMapState, Transition;
        public string FlagToSet;
        public int FlagValueToSet;
    }

    public class SaveGameParser {
        
        /// <summary>
        /// Builds LevelData section by section from the stream. Most keys are read with
        /// non-optional getters, and any failure reaches the catch below.
        /// </summary>
        public static LevelData ParseMapFile(Stream re) {
            try {
                INI ini = new INI(re);

                var mapData = new LevelData();

                ini.ReadFromCategory("meta");

                mapData.MapName = ini.GetValue("mapName");
                mapData.MapWidth = ini.GetIntValue("mapWidth");
                mapData.MapHeight = ini.GetIntValue("mapHeight");
                mapData.DefaultPosition = ini.GetMaybePointValue("spawnPoint");
                mapData.BackdropColor = ini.GetColorValue("backdropColor");
                // True only when dontZoom is exactly 1; any other number gives false.
                mapData.DontZoom = ini.GetIntValue("dontZoom") == 1;
                // A missing noMusicFadeIn key falls back to 0 and therefore false.
                mapData.DontFadeInMusic = ini.GetMaybeIntValue("noMusicFadeIn").OrElse(0) == 1;
                mapData.MapMusic = ini.GetValue("mapMusic");
                mapData.MapFlyingMusic = ini.GetValue("mapFlyingMusic");
                mapData.MiniMapTexture = ini.GetValue("miniMapTexture");
                
                mapData.ColorSwapPresets = new List<ColorSwap>();

                // colorSwap is optional; without it ColorSwapPresets stays an empty list instead
                // of null.
                bool has_color_swaps = ini.HasCategory("colorSwap");

                if (has_color_swaps) {

                    ini.ReadFromCategory("colorSwap");

                    int numSwaps = ini.GetIntValue("numberOfPresets");

                    // Presets live in categories colorSwap0 up to colorSwap(N-1), with numbers
                    // formatted in the invariant culture.
                    for (int i = 0; i < numSwaps; i++) {

                        ini.ReadFromCategory("colorSwap" + i.ToString(System.Globalization.CultureInfo.InvariantCulture));

                        String presetId = ini.GetValue("id");
                        ColorSwap cs = new ColorSwap(presetId);
                        // Index equals the list count before Add, so it matches the loop index i.
                        cs.Index = mapData.ColorSwapPresets.Count;

                        Color[] colFrom = ini.GetColorList("from", fixAlpha: true),
                            colTo = ini.GetColorList("to", fixAlpha: true);

                        // Pairs are matched by position over the from list, so the to list needs
                        // at least as many colours; a shorter one throws and lands in the catch,
                        // and extra to colours are ignored.
                        for (int j = 0; j < colFrom.Length; j++) {
                            Color from = colFrom[j],
                                to = colTo[j];

                            cs.AddColorPair(from, to);
                        }

                        mapData.ColorSwapPresets.Add(cs);
                    }
                }

                ini.ReadFromCategory("roomsMeta");

                int numRooms = ini.GetIntValue("numRooms");
                mapData.Rooms = new List<Room>();

                // A count of zero or less leaves Rooms as an empty list.
                if (numRooms > 0) {

                    for (int i = 0; i < numRooms; i++) {

                        String room_category = "room" + i.ToString(System.Globalization.CultureInfo.InvariantCulture);

                        ini.ReadFromCategory(room_category);

                        string name = ini.GetValue("name");
                        bool alwaysZoomOut = ini.GetMaybeIntValue("alwaysZoomOut").OrElse(0) == 1;
                        bool addFocusPoint = ini.GetMaybeIntValue("addFocusPoint").OrElse(0) == 1;
                        // zoomValue is a percentage: a missing key gives 75 / 100f = 0.75, and 120
                        // would give 1.2.
                        float maxZoom = ini.GetMaybeIntValue("zoomValue").OrElse(75) / 100f;

                        int minX = ini.GetIntValue("minX");
                        int minY = ini.GetIntValue("minY");
                        int maxX = ini.GetIntValue("maxX");
                        int maxY = ini.GetIntValue("maxY");
                        // A missing sightX or sightY becomes -1 before being passed to SetSight.
                        int sight_x = ini.GetMaybeIntValue("sightX").OrElse(-1),
                            sight_y = ini.GetMaybeIntValue("sightY").OrElse(-1);

                        int priority = ini.GetMaybeIntValue("priority").OrElse(0);
                        

                        Rectangle minimapSourceRect = ini.GetRectangleValue("minimapSourceRect");
                        Vector2 minimapDestRect = ini.GetPointValue("minimapDestRect").AsVector2();

                        // Only rooms exactly 352 units tall are extended by 8; for example, minY 0
                        // and maxY 352 becomes maxY 360, and other heights are unchanged.
                        if (maxY - minY == 352) {
                            maxY += 8;
                        }

                        var room = new Room();
                        // Every parsed room starts active, and index records its position in
                        // Rooms.
                        room.active = true;
                        room.name = name;
                        room.minX = minX;
                        room.minY = minY;
                        room.maxX = maxX;
                        room.maxY = maxY;
                        room.miniMapSource = minimapSourceRect;
                        room.miniMapPos = minimapDestRect;
                        room.addCenteredFocusPoint = addFocusPoint;
                        room.alwaysZoomOut = alwaysZoomOut;
                        room.maxZoom = maxZoom;
                        room.priority = priority;
                        room.index = i;
                        room.SetSight(sight_x, sight_y);

                        mapData.Rooms.Add(room);
                    }
                }

                ini.ReadFromCategory("collisions");

                mapData.GridWidth = ini.GetIntValue("gridWidth");
                mapData.GridHeight = ini.GetIntValue("gridHeight");
                // The grid product only sets initial capacity; the real count comes from the
                // collisions string.
                mapData.Collisions = new List<CollisionInfo>(mapData.GridWidth * mapData.GridHeight);

                string collisions = ini.GetValue("collisions");
                string[] cols = collisions.Split(';');
                // An empty string splits into one element, so this check skips parsing. Otherwise
                // entries are consumed four at a time, so "3;4;0;1;5;4;2;1" yields (3,4,0,1) and
                // (5,4,2,1), and a count that is not a multiple of four throws.
                if (cols.Length > 1) {
                    for (int i = 0; i < cols.Length;) {
                        CollisionInfo col = new CollisionInfo();
                        col.GridX = Parse.AsInt(cols[i++]);
                        col.GridY = Parse.AsInt(cols[i++]);
                        col.TileX = Parse.AsInt(cols[i++]);
                        col.TileY = Parse.AsInt(cols[i++]);

                        mapData.Collisions.Add(col);
                    }
                }

                ini.ReadFromCategory("layers");

                int numLayers = ini.GetIntValue("numLayers");

                mapData.SpriteLayerIndex = ini.GetIntValue("spriteLayerIndex");

                mapData.Layers = new List<LayerData>(numLayers);
                mapData.ScriptedBackdrops = new List<BackdropScriptLocation>();

                // Each layer reads its own layerNmeta category, then fetches all of its
                // layerNbackdropM categories in a single FindAll call.
                for (int i = 0; i < numLayers; i++) {
                    var layerData = new LayerData();

                    String layerMetaCategory = "layer" + i.ToString(System.Globalization.CultureInfo.InvariantCulture) + "meta";

                    ini.ReadFromCategory(layerMetaCategory);

                    layerData.LayerTint = ini.GetMaybeColorValue("layerTint").ToNullable();
                    layerData.Name = ini.GetValue("name");
                    layerData.ListType = ini.GetMaybeValue("type");
                    layerData.ScrollX = ini.GetDecimalValue("scrollX");
                    layerData.ScrollY = ini.GetDecimalValue("scrollY");

                    int numBackdrops = ini.GetIntValue("numBackdrops");

                    layerData.Backdrops = new List<BackdropData>();

                    // The layer is added before its backdrops are parsed; the backdrops are
                    // appended to the same list object afterwards.
                    mapData.Layers.Add(layerData);

                    String backdropCategory = "layer" + i.ToString(System.Globalization.CultureInfo.InvariantCulture) + "backdrop";
                    String[] categoryList = new String[numBackdrops];

                    for (int j = 0; j < numBackdrops; j++) {
                        categoryList[j] = (backdropCategory + j.ToString(System.Globalization.CultureInfo.InvariantCulture));
                    }

                    // The reads below consume each FindAll row by position in exactly this order,
                    // so adding or reordering names needs the same change to the idx sequence.
                    String[] parameterList = new String[] {
                        "texture", "textureId", "x", "y", "width", "height", "angle", "alpha", "origin",
                        "repeatX", "repeatY", "flippedHoriz", "flippedVert", "animations", "animSpeed",
                        "colorSwap", "scriptID", "sourceRect", "movementName", "movementArgs",
                        "definedRects"
                    };

                    // Yields one list of values per backdrop category, and z is used as the
                    // backdrop's position within the layer.
                    var list_of_lists = ini.FindAll(categoryList, parameterList);

                    for (int z = 0; z < list_of_lists.Count; z++) {

                        var list = list_of_lists[z];

                        var backdropData = new BackdropData();
                        int idx = 0;

                        backdropData.Texture = list[idx++];
                        // Falls back to an empty string when ToOption gives no value.
                        backdropData.TextureId = list[idx++].ToOption().OrElse("");
                        backdropData.X = Parse.AsInt(list[idx++]);
                        backdropData.Y = Parse.AsInt(list[idx++]);
                        backdropData.W = Parse.AsInt(list[idx++]);
                        backdropData.H = Parse.AsInt(list[idx++]);
                        { var maybeAngle = list[idx++].ToOption(); backdropData.Angle = maybeAngle.HasValue ? maybeAngle.Value.AsFloatSafe() : 0f; }
                        { var maybeAlpha = list[idx++].ToOption(); backdropData.Alpha = maybeAlpha.HasValue ? maybeAlpha.Value.AsFloatSafe() : 1f; }
                        { var maybeOrigin = list[idx++].ToOption(); backdropData.Origin = maybeOrigin.HasValue ? maybeOrigin.Value.AsVector2() : Vector2.Zero; }
                        // Each repeat and flip flag is true only for the text "1"; anything else,
                        // including a missing value, is false.
                        backdropData.RepeatX = (list[idx++].ToOption() == "1");
                        backdropData.RepeatY = (list[idx++].ToOption() == "1");
                        backdropData.FlippedHoriz = (list[idx++].ToOption() == "1");
                        backdropData.FlippedVert = (list[idx++].ToOption() == "1");
                        // idx is advanced separately because it is read inside a call with a
                        // fallback; the default for Animations is 0.
                        backdropData.Animations = Parse.MaybeInt(list[idx]).OrElse(0); // Animations
                        idx++;
						
                        // AnimSpeed stays optional; no default is applied here.
                        backdropData.AnimSpeed = Parse.MaybeInt(list[idx++]);
                        backdropData.ColorSwap = Parse.MaybeInt(list[idx]).OrElse(-1); // Colorswap
                        idx++;
                        backdropData.ScriptID = Parse.MaybeInt(list[idx]).OrElse(-1); // ScriptID
                        idx++;
                        backdropData.SourceRect = Parse.AsRectangle(list[idx++]);
                        backdropData.MovementName = (list[idx++].ToOption().OrElse(""));
                        // A missing value splits "" into a one-element array holding an empty
                        // string, so MovementArgs is never empty.
                        backdropData.MovementArgs = list[idx++].ToOption().OrElse("").Split(';');

                        // A ScriptID of -1 means no script; otherwise the layer and backdrop
                        // position are recorded with the id.
                        if (backdropData.ScriptID != -1) {
                            mapData.ScriptedBackdrops.Add(new BackdropScriptLocation(i, z, backdropData.ScriptID));
                        }

                        // definedRects is the last entry in parameterList and is read after the
                        // script bookkeeping.
                        Option<string> maybeDefinedRects = list[idx++].ToOption();
                        if (maybeDefinedRects.HasValue) {
                            var rects = new List<Rectangle>();

                            string val = maybeDefinedRects.Value;
                            string[] arr_rect_values = val.Split(';');
                            // Values come in groups of x;y;w;h, so "0;0;16;16;16;0;16;16" gives
                            // two rectangles. A bad number or an incomplete group throws and lands
                            // in the catch.
                            for (int j = 0; j < arr_rect_values.Length; j += 4) {
                                int x = int.Parse(arr_rect_values[j]);
                                int y = int.Parse(arr_rect_values[j + 1]);
                                int w = int.Parse(arr_rect_values[j + 2]);
                                int h = int.Parse(arr_rect_values[j + 3]);
                                rects.Add(new Rectangle(x, y, w, h));
                            }

                            backdropData.MaybeDefinedRects = rects;
                        }

                        layerData.Backdrops.Add(backdropData);

                    }
                }

                // Sprites

                ini.ReadFromCategory("spritesMeta");

                // Sprites are read one category at a time, from sprite0 to sprite(N-1).
                int numSprites = ini.GetIntValue("numSprites");

                mapData.Sprites = new List<SpriteData>();
                mapData.ScriptedSprites = new List<SpriteScriptLocation>();

                for (int i = 0; i < numSprites; i++) {
                    var spriteData = new SpriteData();

                    ini.ReadFromCategory("sprite" + i.ToString(System.Globalization.CultureInfo.InvariantCulture));

                    spriteData.Texture = ini.GetValue("texture");
                    spriteData.X = ini.GetIntValue("x");
                    spriteData.Y = ini.GetIntValue("y");
                    spriteData.W = ini.GetIntValue("width");
                    spriteData.H = ini.GetIntValue("height");
                    spriteData.Angle = ini.GetMaybeFloatValue("angle");
                    spriteData.Alpha = ini.GetMaybeFloatValue("alpha");
                    // Each flip flag is true when its key holds 1.
                    spriteData.FlipHor = ini.GetMaybeIntValue("flipHor") == 1;
                    spriteData.FlipVer = ini.GetMaybeIntValue("flipVer") == 1;
                    spriteData.Origin = ini.GetMaybeVectorValue("origin");
                    spriteData.ColDef = ini.GetMaybeRectangleValue("colDef");
                    spriteData.SprID = ini.GetValue("spriteID");
                    // sprClass is read as text and converted with Parse.AsInt, so it is required.
                    spriteData.SpriteClass = Parse.AsInt(ini.GetValue("sprClass"));
                    spriteData.MovementType = ini.GetMaybeIntValue("movementType").OrElse(-1);
                    Option<string> maybeMovementNames = ini.GetMaybeValue("movementNames");

                    // Names are separated by semicolons; a missing key gives a list with one empty
                    // name.
                    if (maybeMovementNames.HasValue)
                        spriteData.MovementNames = maybeMovementNames.Value.Split(';').ToList();
                    else
                        spriteData.MovementNames = new List<string> { "" };

                    spriteData.MovementArgsList = GetMovementArgsList(ini.GetMaybeValue("movementArgs"));
                    spriteData.EventOnCheck = ini.GetMaybeValue("eventOnCheck").OrElse("");
                    spriteData.EventOnTouch = ini.GetMaybeValue("eventOnTouch").OrElse("");
                    spriteData.EventOnStart = ini.GetMaybeValue("eventOnStart").OrElse("");
                    spriteData.EventOnDestroy = ini.GetMaybeValue("eventOnDestroy").OrElse("");
                    spriteData.ColorSwap = ini.GetMaybeIntValue("colorSwap").OrElse(-1);
                    spriteData.CustomLayer = ini.GetMaybeIntValue("customLayer").OrElse(0);

                    // Uses the same x;y;w;h grouping and failure behaviour as backdrop
                    // definedRects.
                    Option<string> maybeDefinedRects = ini.GetMaybeValue("definedRects");
                    if (maybeDefinedRects.HasValue) {
                        var rects = new List<Rectangle>();
                        string[] sqValues = maybeDefinedRects.Value.Split(';');

                        for (int k = 0; k < sqValues.Length; k += 4) {
                            int x = int.Parse(sqValues[k]);
                            int y = int.Parse(sqValues[k + 1]);
                            int w = int.Parse(sqValues[k + 2]);
                            int h = int.Parse(sqValues[k + 3]);

                            Rectangle r = new Rectangle(x, y, w, h);
                            rects.Add(r);
                        }

                        spriteData.MaybeDefinedRectangles = rects;
                    }

                    spriteData.ScriptID = ini.GetMaybeIntValue("scriptID").OrElse(-1);

                    // Records the sprite's index i, which matches its position in Sprites,
                    // together with its script id.
                    if (spriteData.ScriptID != -1) {
                        mapData.ScriptedSprites.Add(new SpriteScriptLocation(i, spriteData.ScriptID));
                    }

                    mapData.Sprites.Add(spriteData);
                }

                ini.ReadFromCategory("doors");

                // Every door key is read with a non-optional getter, so each doorN category must
                // supply all of them.
                int numDoors = ini.GetIntValue("numDoors");

                mapData.Doors = new List<DoorData>();

                for (int i = 0; i < numDoors; i++) {
                    var doorData = new DoorData();

                    ini.ReadFromCategory("door" + i.ToString(System.Globalization.CultureInfo.InvariantCulture));

                    doorData.X = ini.GetIntValue("x");
                    doorData.Y = ini.GetIntValue("y");
                    doorData.Width = ini.GetIntValue("width");
                    doorData.Height = ini.GetIntValue("height");

                    doorData.SpriteID = ini.GetValue("spriteID");
                    doorData.NewX = ini.GetIntValue("newX");
                    doorData.NewY = ini.GetIntValue("newY");

                    doorData.MapFileName = ini.GetValue("mapFileName");
                    doorData.ActivateOnCollision = ini.GetIntValue("activateOnCollision");
                    doorData.SendToNewMap = ini.GetIntValue("sendToNewMap");
                    doorData.ExitCurrentMap = ini.GetIntValue("exitCurrentMap");
                    doorData.SaveMapState = ini.GetIntValue("saveMapState");
                    doorData.Transition = ini.GetIntValue("transition");

                    mapData.Doors.Add(doorData);
                }

                // Without a scripts category, SpriteScripts remains null rather than empty.
                if (ini.HasCategory("scripts")) {
                    ini.ReadFromCategory("scripts");

                    int numScripts = ini.GetIntValue("numScripts");
                    mapData.SpriteScripts = new List<SpriteScript>(numScripts);

                    for (int i = 0; i < numScripts; i++) {
                        ini.ReadFromCategory("script" + i.ToString(System.Globalization.CultureInfo.InvariantCulture));

                        var constructor = ini.GetValue("constructor");
                        // The stored text encodes line breaks as "<nl>", and they are restored to
                        // real newlines here; update and map scripts get the same treatment.
                        constructor = constructor.Replace("<nl>", "\n");

                        var update = ini.GetValue("update");
                        update = update.Replace("<nl>", "\n");

                        mapData.SpriteScripts.Add(new SpriteScript(constructor, update));
                    }
                }

                // Without a mapScripts category, MapScripts remains null.
                if (ini.HasCategory("mapScripts")) {
                    ini.ReadFromCategory("mapScripts");

                    int numScripts = ini.GetIntValue("numScripts");
                    mapData.MapScripts = new List<MapScript>();

                    for (int i = 0; i < numScripts; i++) {
                        ini.ReadFromCategory("mapScript" + i.ToString(System.Globalization.CultureInfo.InvariantCulture));

                        var name = ini.GetValue("name");
                        var script = ini.GetValue("script");
                        script = script.Replace("<nl>", "\n");

                        mapData.MapScripts.Add(new MapScript(name, script));
                    }
                }

                return mapData;
            } catch (Exception e) {
                GameInfo.AddLog(e.ToString());
                SDL.SDL_ShowSimpleMessageBox(SDL.SDL_MessageBoxFlags.SDL_MESSAGEBOX_ERROR, "Encountered an error", e.ToString(), IntPtr.Zero);
                return null;
            }
        }

        /// <summary>
        /// Splits movement arguments into one group per '&amp;', then into separate values per ','.
        /// For example, "1,2&amp;up" gives ["1","2"] and ["up"], and a missing value gives a single
        /// array holding "".
        /// </summary>
        private static List<string[]> GetMovementArgsList(Option<string> maybeMovementArgs) {
            if (maybeMovementArgs.HasValue) {
                string val = maybeMovementArgs.Value;
                var argSplit = val.Split('&');

                List<string[]> ret = new List<string[]>();
                foreach (var split in argSplit) {
                    ret.Add(split.Split(',').ToArray());
                }

                return ret;
            } else {
                var ret = new List<string[]>();
                ret.Add(new string[] {""});
                return ret;
            }
        }
    }
}
