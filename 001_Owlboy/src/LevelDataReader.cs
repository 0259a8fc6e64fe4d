/*
 * Builds a LevelData by reading a compiled level stream field by field, in a fixed order that must
 * match the byte layout exactly. A shift by even one value misreads every field after it. The
 * sections come in this order: map header, color swap presets, rooms, collision cells, layers with
 * their backdrops, sprite instances, doors, backdrop and sprite script locations, sprite scripts
 * and map scripts. Each list is preceded by an Int32 count. Each optional value is preceded by a
 * Boolean flag that says whether any bytes for it follow. The private helpers read small composite
 * values that are shared across the sections.
 */
using System.Collections.Generic;
using GamedevUtility;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Owlboy.GameMovements;
using Owlboy.ScreenManagement;
using Rectangle = Microsoft.Xna.Framework.Rectangle;

namespace Owlboy {
  public class LevelDataReader : ContentTypeReader<LevelData> {
    protected override LevelData Read(ContentReader input, LevelData existingInstance) {
      // existingInstance is ignored, and each call returns a newly built LevelData.
      LevelData ld = new LevelData();
      ld.MapName = input.ReadString();
      ld.MapWidth = input.ReadInt32();
      ld.MapHeight = input.ReadInt32();
      ld.GridWidth = input.ReadInt32();
      ld.GridHeight = input.ReadInt32();
      ld.SpriteLayerIndex = input.ReadInt32();
      ld.MapMusic = input.ReadString();
      ld.MapFlyingMusic = input.ReadString();
      ld.MiniMapTexture = input.ReadString();
      ld.BackdropColor = ReadColor(input);
      ld.DontZoom = input.ReadBoolean();
      ld.DontFadeInMusic = input.ReadBoolean();

      // When the flag is false, no coordinates follow and DefaultPosition is not assigned here.
      bool hasDefaultPosition = input.ReadBoolean();
      if (hasDefaultPosition) {
        // C# evaluates arguments left to right, so the first Int32 read is X and the second is Y.
        ld.DefaultPosition = new Point(input.ReadInt32(), input.ReadInt32());
      }

      int colorSwaps = input.ReadInt32();
      // The preset list is assigned only for a positive count, so a count of zero leaves
      // ColorSwapPresets unassigned by this reader.
      if (colorSwaps > 0) {
        ld.ColorSwapPresets = new List<ColorSwap>(colorSwaps);
        for (int i = 0; i < colorSwaps; i++) {
          string name = input.ReadString();
          // Each preset is its name, then a pair count, then that many pairs of colors, each pair
          // being the original color followed by its replacement.
          ColorSwap swap = new ColorSwap(name);
          int count = input.ReadInt32();
          for (int j = 0; j < count; j++) {
            Color bg = ReadColor(input);
            Color after = ReadColor(input);
            swap.AddColorPair(bg, after);
          }

          ld.ColorSwapPresets.Add(swap);
        }
      }

      int numberOfRooms = input.ReadInt32();
      // As with color swaps, Rooms is assigned only when at least one room is present.
      if (numberOfRooms > 0) {
        ld.Rooms = new List<Room>();
        for (int i = 0; i < numberOfRooms; i++) {
          Room r = new Room();
          r.active = true;
          r.name = input.ReadString();
          r.minX = input.ReadInt32();
          r.minY = input.ReadInt32();
          r.maxX = input.ReadInt32();
          r.maxY = input.ReadInt32();
          r.miniMapSource = ReadRectangle(input);
          r.miniMapPos = ReadPoint(input).AsVector2();
          r.addCenteredFocusPoint = input.ReadBoolean();
          r.alwaysZoomOut = input.ReadBoolean();
          r.maxZoom = input.ReadInt32();
          r.priority = input.ReadInt32();
          // A room's index is its position in the stream, so reordering rooms in the data changes
          // their indices.
          r.index = i;
          // The two sight values are read left to right into SetSight's first and second
          // parameters.
          r.SetSight(input.ReadInt32(), input.ReadInt32());
          ld.Rooms.Add(r);
        }
      }

      int nDual = input.ReadInt32();
      // Unlike rooms, the collision list is always created, even when its count is zero.
      ld.Collisions = new List<CollisionInfo>(nDual);
      for (int i = 0; i < nDual; i++) {
        CollisionInfo ci = new CollisionInfo();
        ci.GridX = input.ReadInt32();
        ci.GridY = input.ReadInt32();
        // The tile coordinates are Int16, while the grid coordinates are Int32, and the reads must
        // keep these widths.
        ci.TileX = input.ReadInt16();
        ci.TileY = input.ReadInt16();
        ld.Collisions.Add(ci);
      }

      // Read next data (should be backdrop layer)
      int numberOfLayers = input.ReadInt32();
      ld.Layers = new List<LayerData>(numberOfLayers);
      for (int k = 0; k < numberOfLayers; k++) {
        LayerData layer = new LayerData();
        // The tint flag decides whether four color components follow before the layer name.
        bool useLayerTint = input.ReadBoolean();
        if (useLayerTint) {
          layer.LayerTint = ReadColor(input);
        }

        layer.Name = input.ReadString();

        layer.ScrollX = input.ReadSingle();
        layer.ScrollY = input.ReadSingle();

        int n = input.ReadInt32();
        layer.Backdrops = new List<BackdropData>(n);
        // Read data for this layer (every backdrop object)
        for (int i = 0; i < n; i++) {
          BackdropData bd = new BackdropData();
          bd.Texture = input.ReadString();
          bd.TextureId = input.ReadString();
          bd.X = input.ReadInt32();
          bd.Y = input.ReadInt32();
          bd.W = input.ReadInt32();
          bd.H = input.ReadInt32();
          bd.Angle = input.ReadSingle();
          bd.Origin = input.ReadVector2();
          // Each repeat setting is a nullable bool that uses one or two Booleans: a false flag
          // yields null and consumes one value, while true then false yields false and consumes
          // two.
          bd.RepeatX = input.ReadBoolean() ?  input.ReadBoolean() : null;
          bd.RepeatY = input.ReadBoolean() ?  input.ReadBoolean() : null;
          bd.FlippedHoriz = input.ReadBoolean();
          bd.FlippedVert = input.ReadBoolean();
          bd.Animations = input.ReadInt32();
          // The animation speed Int32 is present only when this flag is true.
          bool hasAnimationOverride = input.ReadBoolean();
          if (hasAnimationOverride) {
            bd.AnimSpeed = input.ReadInt32();
          }

          bd.ColorSwap = input.ReadInt32();
          bd.ScriptID = input.ReadInt32();
          bd.SourceRect = ReadRectangle(input);
          bd.MovementName = input.ReadString();

          // A count of zero gives an empty array, not null.
          int argCount = input.ReadInt32();
          bd.MovementArgs = new string[argCount];
          for (int j = 0; j < argCount; j++)
            bd.MovementArgs[j] = input.ReadString();

          int definedRectangles = input.ReadInt32();
          // MaybeDefinedRects is assigned only for a positive count.
          if (definedRectangles > 0) {
            List<Rectangle> rects = new List<Rectangle>(definedRectangles);
            for (int j = 0; j < definedRectangles; j++) {
              rects.Add(ReadRectangle(input));
            }

            bd.MaybeDefinedRects = rects;
          }

          layer.Backdrops.Add(bd);
        }

        // The layer is read completely, including this optional list type, and then stored in ld.
        bool hasLayerSet = input.ReadBoolean();
        if (hasLayerSet) {
          string listType = input.ReadString();
          layer.ListType = listType;
        }

        ld.Layers.Add(layer);
      }

      // Read sprite instance data
      int m = input.ReadInt32();
      ld.Sprites = new List<SpriteData>(m);
      for (int i = 0; i < m; i++) {
        SpriteData sd = new SpriteData();
        sd.Texture = input.ReadString();
        sd.X = input.ReadInt32();
        sd.Y = input.ReadInt32();
        sd.W = input.ReadInt32();
        sd.H = input.ReadInt32();
        sd.FlipHor = input.ReadBoolean();
        sd.FlipVer = input.ReadBoolean();
        // The angle, origin and collision rectangle are each guarded by their own flag and are
        // read only when that flag is true.
        bool hasAngle = input.ReadBoolean();
        if (hasAngle) {
          sd.Angle = input.ReadSingle();
        }

        bool hasOrigin = input.ReadBoolean();
        if (hasOrigin) {
          sd.Origin = ReadVector2(input);
        }

        bool hasColDef = input.ReadBoolean();
        if (hasColDef) {
          sd.ColDef = ReadRectangle(input);
        }

        sd.SpriteClass = input.ReadInt32();
        sd.SprID = input.ReadString();
        sd.MovementType = input.ReadInt32();

        int numberOfMovements = input.ReadInt32();
        sd.MovementNames = new List<string>(numberOfMovements);
        for (int j = 0; j < numberOfMovements; j++) {
          sd.MovementNames.Add(input.ReadString());
        }

        int numsListsArgs = input.ReadInt32();
        // Each argument list carries its own Int32 length, and the number of lists is read
        // separately from the number of movement names.
        sd.MovementArgsList = new List<string[]>(numsListsArgs);
        for (int j = 0; j < numsListsArgs; j++) {
          int howManyArgs = input.ReadInt32();
          string[] args = new string[howManyArgs];
          for (int k = 0; k < howManyArgs; k++) {
            args[k] = input.ReadString();
          }

          sd.MovementArgsList.Add(args);
        }

        sd.EventOnCheck = input.ReadString();
        sd.EventOnTouch = input.ReadString();
        sd.EventOnStart = input.ReadString();
        sd.EventOnDestroy = input.ReadString();

        sd.ColorSwap = input.ReadInt32();
        sd.CustomLayer = input.ReadInt32();
        sd.ScriptID = input.ReadInt32();

        int definedRects = input.ReadInt32();
        if (definedRects > 0) {
          List<Rectangle> catrectrange = new List<Rectangle>(definedRects);
          for (int j = 0; j < definedRects; j++) {
            catrectrange.Add(ReadRectangle(input));
          }

          sd.MaybeDefinedRectangles = catrectrange;
        }

        ld.Sprites.Add(sd);
      }

      // Read doors.
      int doorCount = input.ReadInt32();
      ld.Doors = new List<DoorData>(doorCount);
      for (int i = 0; i < doorCount; i++) {
        DoorData dd = new DoorData();

        dd.X = input.ReadInt32();
        dd.Y = input.ReadInt32();
        dd.Width = input.ReadInt32();
        dd.Height = input.ReadInt32();
        dd.NewX = input.ReadInt32();
        dd.NewY = input.ReadInt32();
        dd.SpriteID = input.ReadString();
        dd.MapFileName = input.ReadString();
        // The door flags are stored as Int32 values, not Booleans.
        dd.ActivateOnCollision = input.ReadInt32();
        dd.SendToNewMap = input.ReadInt32();
        dd.ExitCurrentMap = input.ReadInt32();
        dd.SaveMapState = input.ReadInt32();
        dd.Transition = input.ReadInt32();
        ld.Doors.Add(dd);
      }

      // Read backdrop scripting locations.
      int backdropScriptLocationCount = input.ReadInt32();
      List<BackdropScriptLocation> bsLocations =
          new List<BackdropScriptLocation>(backdropScriptLocationCount);
      for (int i = 0; i < backdropScriptLocationCount; i++) {
        // The three Int32 values are consumed in argument order by the BackdropScriptLocation
        // constructor.
        bsLocations.Add(new BackdropScriptLocation(input.ReadInt32(),
                                                   input.ReadInt32(), input.ReadInt32()));
      }

      ld.ScriptedBackdrops = bsLocations;

      // Read sprite scripting locations
      int spriteScriptCount = input.ReadInt32();
      List<SpriteScriptLocation> ssLocations = new List<SpriteScriptLocation>(spriteScriptCount);
      for (int i = 0; i < spriteScriptCount; i++) {
        ssLocations.Add(new SpriteScriptLocation(input.ReadInt32(), input.ReadInt32()));
      }

      ld.ScriptedSprites = ssLocations;

      // Read sprite scripts
      int scriptCount = input.ReadInt32();
      List<SpriteScript> scripts = new List<SpriteScript>(scriptCount);
      for (int i = 0; i < scriptCount; i++) {
        scripts.Add(new SpriteScript(input.ReadString(), input.ReadString()));
      }

      ld.SpriteScripts = scripts;

      // Read map scripts
      int sceneScriptCount = input.ReadInt32();
      List<MapScript> mapScripts = new List<MapScript>(sceneScriptCount);
      for (int i = 0; i < sceneScriptCount; i++) {
        mapScripts.Add(new MapScript(input.ReadString(), input.ReadString()));
      }

      ld.MapScripts = mapScripts;

      return ld;
    }

    private Vector2 ReadVector2(ContentReader input) {
      return new Vector2(input.ReadSingle(), input.ReadSingle());
    }

    private Point ReadPoint(ContentReader input) {
      return new Point(input.ReadInt32(), input.ReadInt32());
    }

    /// <summary>
    /// A color is four Int16 components in red, green, blue, alpha order.
    /// </summary>
    private Color ReadColor(ContentReader input) {
      short r = input.ReadInt16(),
          g = input.ReadInt16(),
          b = input.ReadInt16(),
          a = input.ReadInt16();
      // FromNonPremultiplied scales red, green and blue by alpha; for example, a red of 255 with
      // an alpha of 128 becomes a red of 128.
      return Color.FromNonPremultiplied(r, g, b, a);
    }

    private Rectangle ReadRectangle(ContentReader input) {
      // The four Int32 values are x, y, width and height, in that order.
      return new Rectangle(input.ReadInt32(), input.ReadInt32(),
                           input.ReadInt32(), input.ReadInt32());
    }
  }
}
