using GamedevUtility;
using Microsoft.Xna.Framework;
using Owlboy.ScreenManagement;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;

namespace Owlboy.GameMovements
{
	/// <summary>
	/// Everything here is static, so the only state carried between calls is BufWriter.index and
	/// BufReader.index.
	/// </summary>
	public static class LevelConverter
	{
		/// <summary>
		/// Builds the compact records in a fixed order: metadata, palettes, doors, tiles, rooms,
		/// layers with their backdrops, sprites, and then one PackInfo for each collected texture
		/// name. Texture name indices and pack positions come from loader, so its GetNameIndex and
		/// GetTextureByteIndex must know every texture the level names. The file itself is written
		/// from levelData through SerializeToFile, so on disk it has the full layout that
		/// Deserialize reads.
		/// </summary>
		public static void Pack(
			string mapName,
			LevelData levelData,
			ContentLoader loader)
		{
			// Metadata
			LevelConverter.LevelMetadata metadata;
			// metadata is declared without new, so C# needs every field assigned before the struct
			// is used whole in the MapData initializer; a field added to LevelMetadata needs an
			// assignment here or the build fails.
			metadata.MapName = levelData.MapName;
			metadata.MapWidth = levelData.MapWidth;
			metadata.MapHeight = levelData.MapHeight;
			metadata.GridWidth = levelData.GridWidth;
			metadata.GridHeight = levelData.GridHeight;
			metadata.SpriteLayerIndex = levelData.SpriteLayerIndex;
			metadata.MapMusic = levelData.MapMusic;
			metadata.MapFlyingMusic = levelData.MapFlyingMusic;
			metadata.MiniMapTexture = levelData.MiniMapTexture;
			metadata.BackdropColor = levelData.BackdropColor;
			metadata.DontZoom = levelData.DontZoom;
			metadata.DontFadeInMusic = levelData.DontFadeInMusic;
			// An absent default position becomes (-1, -1), because the compact layout writes this
			// vector with no presence flag.
			if (levelData.DefaultPosition.HasValue)
			{
				metadata.DefaultPosition = new Vector2(
					levelData.DefaultPosition.Value.X,
					levelData.DefaultPosition.Value.Y);
			}
			else
			{
				metadata.DefaultPosition = new Vector2(-1f, -1f);
			}

			// Palettes
			PaletteData[] palettes = new PaletteData[levelData.ColorSwapPresets.Count];
			// One palette per color swap preset, in the same order, so a palette's array position
			// equals its preset's list position.
			for (int i = 0; i < palettes.Length; i++)
			{
				PaletteData paletteData = new PaletteData();
				ColorSwap swap = levelData.ColorSwapPresets[i];
				paletteData.id = swap.Id;
				paletteData.index = swap.Index;
				// ToArray gives each palette its own color arrays, so later edits to the preset
				// lists do not show through.
				paletteData.from = swap.FromColors.ToArray();
				paletteData.to = swap.ToColors.ToArray();
				palettes[i] = paletteData;
			}

			// Doors
			DoorData[] doors = new DoorData[levelData.Doors.Count];
			// Doors are copied field for field into the compact struct and keep their list order.
			for (int i = 0; i < levelData.Doors.Count; i++)
			{
				DoorData doorData = new DoorData();
				// The namespace-qualified name is needed because inside this class the bare name
				// DoorData means LevelConverter's own nested struct.
				Owlboy.GameMovements.DoorData door = levelData.Doors[i];
				doorData.X = door.X;
				doorData.Y = door.Y;
				doorData.Width = door.Width;
				doorData.Height = door.Height;
				doorData.NewX = door.NewX;
				doorData.NewY = door.NewY;
				doorData.SpriteID = door.SpriteID;
				doorData.MapFileName = door.MapFileName;
				doorData.ActivateOnCollision = door.ActivateOnCollision;
				doorData.SendToNewMap = door.SendToNewMap;
				doorData.ExitCurrentMap = door.ExitCurrentMap;
				doorData.SaveMapState = door.SaveMapState;
				doorData.Transition = door.Transition;
				doorData.FlagToSet = door.FlagToSet;
				doorData.FlagValueToSet = door.FlagValueToSet;
				doors[i] = doorData;
			}

			// Tiles
			TileData[] tiles = new TileData[levelData.Collisions.Count];
			// Collision entries become TileData with the same four coordinates, in collision list
			// order.
			for (int i = 0; i < levelData.Collisions.Count; i++)
			{
				CollisionInfo collision = levelData.Collisions[i];
				TileData tiledata = new TileData();
				tiledata.GridX = collision.GridX;
				tiledata.GridY = collision.GridY;
				tiledata.TileX = collision.TileX;
				tiledata.TileY = collision.TileY;
				tiles[i] = tiledata;
			}

			// Rooms
			RoomData[] rooms = new RoomData[levelData.Rooms.Count];
			for (int i = 0; i < levelData.Rooms.Count; i++)
			{
				Room room = levelData.Rooms[i];
				RoomData roomdata = new RoomData();
				roomdata.minX = room.minX;
				roomdata.minY = room.minY;
				roomdata.maxX = room.maxX;
				roomdata.maxY = room.maxY;
				// Only the maximum sight values reach the compact record; the minimum sight
				// values, room name, minimap fields and index are not carried over.
				roomdata.sightX = room.SightXMax;
				roomdata.sightY = room.SightYMax;
				roomdata.priority = room.priority;
				// maxZoom is kept under the name zoomValue, and addCenteredFocusPoint under
				// addFocusPoint.
				roomdata.zoomValue = room.maxZoom;
				roomdata.addFocusPoint = room.addCenteredFocusPoint;
				rooms[i] = roomdata;
			}

			// Iterate through the layers and grab their backdrop
			// textures. The intent with this is to build a single
			// list of all textures we will need to load before filling
			// out the LayerData and SpriteData structures
			LayerData[] layerDatas = new LayerData[levelData.Layers.Count];
			// textureNames is the shared texture table: BackdropInfo.textureIndex and
			// SpriteData.textureIndex are positions in it, and packInfos gets one entry per
			// position, so names are only ever appended and earlier indices stay valid.
			List<string> textureNames = new List<string>();

			List<string> basicBackdropTextureNames = new List<string>();

			// Build texture name lists
			foreach (Owlboy.GameMovements.LayerData layer in levelData.Layers)
			{
				foreach (BackdropData backdrop in layer.Backdrops)
				{
					// The Contains check keeps backdrop names unique, so two backdrops using one
					// texture share a single index and a single PackInfo.
					if (!textureNames.Contains(backdrop.Texture))
					{
						textureNames.Add(backdrop.Texture);
					}

					basicBackdropTextureNames.Add(backdrop.Texture);
				}
			}
			foreach (Owlboy.GameMovements.SpriteData sprite in levelData.Sprites)
			{
				// Sprite names are appended without the Contains check, so one name can occur more
				// than once; IndexOf at lookup returns the first occurrence, so a sprite using a
				// backdrop's texture gets that backdrop's index.
				textureNames.Add(sprite.Texture);
			}

			// This second pass over the layers builds the compact layer records; every backdrop
			// name is already in textureNames from the first loop, so IndexOf in the inner loop
			// always finds it.
			for (int i = 0; i < levelData.Layers.Count; i++)
			{
				Owlboy.GameMovements.LayerData layer = levelData.Layers[i];
				foreach (BackdropData backdrop in layer.Backdrops)
				{
					if (!textureNames.Contains(backdrop.Texture))
					{
						textureNames.Add(backdrop.Texture);
					}

					basicBackdropTextureNames.Add(backdrop.Texture);
				}

				// Compile all this into our layer
				{
					LevelConverter.LayerData finalData = new LevelConverter.LayerData();
					finalData.name = layer.Name;
					// A layer without a tint is given White because the compact layout writes the
					// tint as a plain color with no presence flag.
					finalData.LayerTint = layer.LayerTint ?? Microsoft.Xna.Framework.Color.White;
					finalData.scroll = layer.ScrollCoeffs;
					// An absent ListType becomes an empty string, the same text Write(string)
					// produces for null.
					finalData.ListType = layer.ListType.OrElse("");

					// Metas are gathered per layer, so each backdrop's metaIndex points into its
					// own layer's backdropMetas array, not a map-wide one.
					List<BackdropMeta> backdropMetas = new List<BackdropMeta>();
					finalData.backdrops = new BackdropInfo[layer.Backdrops.Count];

					for (int j = 0; j < layer.Backdrops.Count; j++)
					{
						BackdropData backdrop = layer.Backdrops[j];

						BackdropInfo backdropInfo = new BackdropInfo();
						// Position in the shared texture table, which is also the position of this
						// texture's PackInfo.
						backdropInfo.textureIndex = textureNames.IndexOf(backdrop.Texture);
						backdropInfo.dest = new Rectangle(
							backdrop.X,
							backdrop.Y,
							backdrop.W,
							backdrop.H);
						backdropInfo.src = backdrop.SourceRect;
						backdropInfo.flipX = backdrop.FlippedHoriz;
						backdropInfo.flipY = backdrop.FlippedVert;
						// -1 marks a backdrop with no meta; it is replaced below only when
						// GetBackdropMeta returns one.
						backdropInfo.metaIndex = -1;

						// Extra data in its own struct
						(BackdropMeta? metaMaybe, bool hasScript, bool hasId) = GetBackdropMeta(backdrop, loader);
						// hasId is stored even without a meta, but GetBackdropMeta returns true
						// only together with a meta, because a non-empty TextureId already fails
						// its plain-backdrop test.
						backdropInfo.hasId = hasId;
						if (metaMaybe != null)
						{
							// needsSprite stays false for plain backdrops; with a meta it is true
							// when the backdrop animates, has a script id or has a movement name.
							backdropInfo.needsSprite = hasScript;
							// The index is the meta count before Add, so the third backdrop in a
							// layer that needs a meta gets 2 whatever its own position.
							backdropInfo.metaIndex = backdropMetas.Count;
							backdropMetas.Add(metaMaybe.Value);
						}

						finalData.backdrops[j] = backdropInfo;
					}

					// Freezing the list into an array keeps each metaIndex valid as a position in
					// it.
					finalData.backdropMetas = backdropMetas.ToArray();
					layerDatas[i] = finalData;
				}
			}

			// Generate pack info
			PackInfo[] packInfos = new PackInfo[textureNames.Count];

			// Generate sprite data
			List<SpriteMeta> spriteMetas = new List<SpriteMeta>();
			// Sprite records are built in levelData.Sprites order, so a sprite's array index
			// equals its list index.
			SpriteData[] sprites = new SpriteData[levelData.Sprites.Count];
			for (int i = 0; i < levelData.Sprites.Count; i++)
			{
				Owlboy.GameMovements.SpriteData sprite = levelData.Sprites[i];

				SpriteData spriteData = new SpriteData();
				spriteData.textureIndex = textureNames.IndexOf(sprite.Texture);
				// Unlike textureIndex, this comes from the loader's own name table, not from
				// textureNames.
				spriteData.textureNameIndex = loader.GetNameIndex(sprite.Texture);
				spriteData.dest = new Rectangle(sprite.X, sprite.Y, sprite.W, sprite.H);
				spriteData.fliph = sprite.FlipHor;
				spriteData.flipv = sprite.FlipVer;
				spriteData.SpriteClass = sprite.SpriteClass;
				spriteData.id = sprite.SprID;
				// -1 means no meta; sprite metas are collected across the whole map, so a
				// metaIndex points into MapData.spriteMetas.
				spriteData.metaIndex = -1;

				// Handle extra data stored in its own struct
				(SpriteMeta? metaMaybe, string movement) = GetSpriteMeta(sprite);
				if (metaMaybe != null)
				{
					// Same counting as for backdrops: the index is the number of sprite metas
					// stored before this one.
					spriteData.metaIndex = spriteMetas.Count;
					spriteMetas.Add(metaMaybe.Value);
				}

				// Movements are special enough to have dedicated support/not buried in the SpriteMeta
				spriteData.movement = movement;

				// movement is set even when there is no meta, in which case GetSpriteMeta returned
				// null for it.
				sprites[i] = spriteData;
			}
			SpriteMeta[] spriteMetaLst = spriteMetas.ToArray();

			// Compile final packing info for each texture
			for (int i = 0; i < textureNames.Count; i++)
			{
				string texturename = textureNames[i];
				// PackInfo is a struct, so this is a copy; without the store back below the array
				// would keep its zero-filled default.
				PackInfo packInfo = packInfos[i];

				(int packIndex, int width, int height, int length) = loader.GetTextureByteIndex(texturename);
				// packIndex, width, height and length are taken as the loader returns them, with
				// no checks here.
				packInfo.packIndex = packIndex;
				packInfo.width = width;
				packInfo.height = height;
				packInfo.length = length;

				packInfos[i] = packInfo;
			}

			// The records are gathered into one MapData value, with every array sized from its
			// LevelData source list.
			MapData map = new MapData
			{
				metadata = metadata,
				palettes = palettes,
				doors = doors,
				tiles = tiles,
				rooms = rooms,
				packInfos = packInfos,
				sprites = sprites,
				spriteMetas = spriteMetaLst,
				layerDatas = layerDatas,
			};

			// Writes levelData in the full layout to Data/Maps/<mapName>.obm, replacing any file
			// already there.
			MapDataSerializer.SerializeToFile(mapName, levelData);
		}

		/// <summary>
		/// True when at least one element has a non-whitespace character; a null array, an empty
		/// array or one like {"", " "} all give false.
		/// </summary>
		private static bool HasValue(string[] values)
		{
			if (values != null)
			{
				foreach (var item in values)
				{
					if (!string.IsNullOrWhiteSpace(item))
					{
						return true;
					}
				}
				return false;
			}

			return false;
		}
		/// <summary>
		/// True only for a string with at least one non-whitespace character; null, "" and "  "
		/// give false.
		/// </summary>
		private static bool HasValue(string value)
		{
			if (value != null)
			{
				return !string.IsNullOrWhiteSpace(value);
			}

			return false;
		}

		// The point of this method is because a lot of map files have a lot of practically identical
		// backdrop pieces with no movements, scripts, ids etc.
		// for that 90%, we can represent them in LevelData.LayerData.backdrops
		// rather than placing them in LevelData.LayerData.backdropMetas, saving
		// a lot of space in practice
		private static (BackdropMeta? backdrop, bool hasScript, bool hasId) GetBackdropMeta(BackdropData old, ContentLoader loader)
		{
			// A TextureId that is null, empty or only whitespace counts as no id.
			bool hasId = !string.IsNullOrWhiteSpace(old.TextureId);

			// A backdrop is plain only when every field is at its neutral value: no id, angle 0,
			// alpha exactly 1, origin at zero, neither repeat flag true, no animation frames or
			// speed, color swap and script id both -1, no movement name or arguments and no
			// defined rectangles. The float comparisons are exact, so an alpha of 0.999f takes the
			// meta path.
			if (!hasId
				&& old.Angle == 0
				&& old.Alpha == 1
				&& old.Origin == Vector2.Zero
				&& (old.RepeatX == true || old.RepeatY == true) == false
				&& old.Animations == 0
				&& old.AnimSpeed.HasValue == false
				&& old.ColorSwap == -1
				&& old.ScriptID == -1
				&& HasValue(old.MovementName) == false
				&& HasValue(old.MovementArgs) == false
				&& (old.MaybeDefinedRects != null) == false)
			{
				// Plain backdrops get no meta, and hasScript and hasId both come back false, so
				// the caller leaves metaIndex at -1 and needsSprite at false.
				return (null, false, false);
			}

			// Flip flags are not copied into the meta; they travel in BackdropInfo.flipX and
			// flipY, so the meta's FlippedHoriz and FlippedVert keep their default false.
			BackdropMeta meta = new BackdropMeta();
			// The meta keeps the loader's name index so a backdrop with extra features can be
			// looked up by name as well as by texture table slot.
			meta.textureNameIndex = loader.GetNameIndex(old.Texture);

			// Essentially just pass the old one through
			meta.id = old.TextureId;
			meta.Angle = old.Angle;
			meta.Alpha = old.Alpha;
			meta.Origin = old.Origin;
			// Repeat flags are nullable; an unset flag is stored as false.
			meta.RepeatX = old.RepeatX.GetValueOrDefault();
			meta.RepeatY = old.RepeatY.GetValueOrDefault();
			meta.Animations = old.Animations;
			// An absent animation speed is stored as -1 so the compact meta can hold a plain int.
			meta.AnimSpeed = old.AnimSpeed.OrElse(-1);
			meta.ColorSwap = old.ColorSwap;
			meta.ScriptID = old.ScriptID;
			meta.MovementName = old.MovementName;
			meta.MovementArgs = old.MovementArgs;
			// Absent rectangles become null, which the compact writer later emits as a count of
			// -1.
			meta.MaybeDefinedRects = old.MaybeDefinedRects.OrElse(null);

			// Return whether it hasScript
			bool hasScript = meta.Animations != 0 || meta.ScriptID != -1 || !string.IsNullOrEmpty(meta.MovementName);

			// For example, a backdrop whose only non-neutral field is ScriptID 4 returns a meta,
			// hasScript true and hasId false.
			return (meta, hasScript, hasId);
		}

		/// <summary>
		/// Returns a sprite meta only when at least one optional or non-default field is set, along
		/// with the single movement name to keep directly on the sprite record. Absent optional
		/// values are replaced by fixed defaults so the meta holds plain values.
		/// </summary>
		private static (SpriteMeta? spriteMeta, string movement) GetSpriteMeta(Owlboy.GameMovements.SpriteData old)
		{
			// This local function hides the class-level HasValue(string) inside this method; both
			// give the same result.
			bool HasValue(string str)
			{
				return !string.IsNullOrWhiteSpace(str);
			}

			// MovementNames counts only when it has at least one entry, while MovementArgsList
			// counts as soon as it is non-null, even when empty.
			var MovementNameHasValue = old.MovementNames != null && old.MovementNames.Count > 0;
			var MovementArgsHasValue = old.MovementArgsList != null;

			// Check out if this has meta at all

			if (old.Alpha.HasValue
				|| old.Origin.HasValue
				|| old.ColDef.HasValue
				|| MovementNameHasValue
				|| MovementArgsHasValue
				|| HasValue(old.EventOnCheck)
				|| HasValue(old.EventOnTouch)
				|| HasValue(old.EventOnStart)
				|| HasValue(old.EventOnDestroy)
				|| old.ColorSwap != -1
				|| old.CustomLayer != 0
				|| old.ScriptID != -1
				|| old.MaybeDefinedRectangles.HasValue)
			{
				SpriteMeta finalMeta = new SpriteMeta();

				// Absent angle becomes 0 and absent alpha becomes 1.
				finalMeta.Angle = old.Angle.OrElse(0f);
				finalMeta.Alpha = old.Alpha.OrElse(1f);
				// The default origin is the sprite's horizontal middle at its bottom edge; W / 2
				// is integer division, so a sprite 15 wide and 20 high gets (7, 20).
				finalMeta.Origin = old.Origin.OrElse(new Vector2(old.W / 2, old.H));
				// Rectangle.Empty stands for no collision definition.
				finalMeta.ColDef = old.ColDef.OrElse(Rectangle.Empty);

				finalMeta.MovementType = old.MovementType;
				finalMeta.MovementNames = old.MovementNames; // may be null
				finalMeta.MovementArgsList = old.MovementArgsList; // may be null

				finalMeta.EventOnCheck = old.EventOnCheck;
				finalMeta.EventOnTouch = old.EventOnTouch;
				finalMeta.EventOnStart = old.EventOnStart;
				finalMeta.EventOnDestroy = old.EventOnDestroy;
				finalMeta.ColorSwap = old.ColorSwap;
				finalMeta.CustomLayer = old.CustomLayer;
				finalMeta.ScriptID = old.ScriptID;

				finalMeta.MaybeDefinedRectangles = old.MaybeDefinedRectangles.OrElse(null);

				// Extract movement out of movementNames, if applicable
				string movement = null;
				// A single movement name is also copied to SpriteData.movement; with two or more
				// names movement stays null and only the meta's list holds them.
				if (old.MovementNames != null && old.MovementNames.Count == 1)
					movement = old.MovementNames[0];

				return (finalMeta, movement);
			}
			else
			{
				// A non-empty MovementNames alone forces the meta branch, so no movement name is
				// dropped by returning null here.
				return (null, null);
			}
		}

		/// <summary>
		/// The formats carry no field tags or version, so each reader must consume exactly what its
		/// writer emitted, in the same order and widths; a field added on one side has to be added
		/// at the same place on the other.
		/// </summary>
		public static class MapDataSerializer
		{

			/// <summary>
			/// Writes map in the full layout into a 20,000,000-byte scratch buffer and returns a
			/// copy trimmed to the bytes written. It starts at whatever BufWriter.index holds, so
			/// callers set it to 0 first, as SerializeToFile does; a level needing more than the
			/// scratch size throws IndexOutOfRangeException at the array write.
			/// </summary>
			public static byte[] SerializeToBuffer(LevelData map)
			{
				byte[] BUF = new byte[20000000];

				{ // Metadata
					BufWriter.Write(BUF, map.MapName);
					BufWriter.Write(BUF, map.MapWidth);
					BufWriter.Write(BUF, map.MapHeight);
					BufWriter.Write(BUF, map.GridWidth);
					BufWriter.Write(BUF, map.GridHeight);
					BufWriter.Write(BUF, map.SpriteLayerIndex);
					BufWriter.Write(BUF, map.MapMusic);
					BufWriter.Write(BUF, map.MapFlyingMusic);
					BufWriter.Write(BUF, map.MiniMapTexture);
					BufWriter.Write(BUF, map.BackdropColor);
					BufWriter.Write(BUF, map.DontZoom);
					BufWriter.Write(BUF, map.DontFadeInMusic);
					// Through WriteOpt this costs one flag byte when absent and nine bytes, flag
					// plus two ints, when present.
					WriteOpt(BUF, map.DefaultPosition, BufWriter.Write);
				}

				// Palettes
				WriteList(BUF, map.ColorSwapPresets, WriteColorSwap);

				// Rooms
				WriteList(BUF, map.Rooms, WriteRoom);

				// After metadata the lists follow in this order: palettes, rooms, collisions,
				// layers, sprites, doors and the four script lists; Deserialize reads them in the
				// same order.
				WriteList(BUF, map.Collisions, WriteCollision);

				WriteList(BUF, map.Layers, WriteLayer);
				WriteList(BUF, map.Sprites, WriteSprite);
				WriteList(BUF, map.Doors, WriteDoor);

				// Script lists refer to backdrops and sprites by position, so they depend on the
				// layer and sprite order written above.
				WriteList(BUF, map.ScriptedBackdrops, WriteScriptedBackdrop);
				WriteList(BUF, map.ScriptedSprites, WriteScriptedSprite);
				WriteList(BUF, map.SpriteScripts, WriteSpriteScript);
				WriteList(BUF, map.MapScripts, WriteMapScript);

				{ // Write it into a buffer of the appropriate size
					// Because the pass began at 0, index equals the number of bytes written.
					var size = BufWriter.index;
					byte[] buffer = new byte[size];
					Array.Copy(BUF, 0, buffer, 0, size);
					// Resetting here leaves the writer ready for the next pass.
					BufWriter.index = 0;
					return buffer;
				}
			}

			public static void SerializeToFile(string mapName, LevelData map)
			{
				BufWriter.index = 0;
				byte[] buffer = SerializeToBuffer(map);
				// The name is combined with a relative Data/Maps path and the .obm extension, so
				// the file lands relative to the working directory.
				File.WriteAllBytes(Path.Combine("Data", "Maps", mapName + ".obm"), buffer);
			}

			/// <summary>
			/// Index is written before Id here, while the compact palette block writes id first,
			/// which is one reason the two layouts cannot be read by each other's reader.
			/// </summary>
			private static void WriteColorSwap(byte[] buffer, ColorSwap swap)
			{
				BufWriter.Write(buffer, swap.Index);
				BufWriter.Write(buffer, swap.Id);
				// BufWriter.Write as a method group resolves to its Color overload, so each color
				// takes four bytes after the count.
				WriteList(buffer, swap.FromColors, BufWriter.Write);
				WriteList(buffer, swap.ToColors, BufWriter.Write);
			}

			/// <summary>
			/// Every room field is written, including the minimap source rectangle, minimap
			/// position and both sight minimums that the compact record leaves out.
			/// </summary>
			private static void WriteRoom(byte[] buffer, Room room)
			{
				BufWriter.Write(buffer, room.name);
				BufWriter.Write(buffer, room.minX);
				BufWriter.Write(buffer, room.minY);
				BufWriter.Write(buffer, room.maxX);
				BufWriter.Write(buffer, room.maxY);
				BufWriter.Write(buffer, room.miniMapSource);
				BufWriter.Write(buffer, room.miniMapPos);
				BufWriter.Write(buffer, room.addCenteredFocusPoint);
				BufWriter.Write(buffer, room.alwaysZoomOut);
				BufWriter.Write(buffer, room.maxZoom);
				BufWriter.Write(buffer, room.priority);
				BufWriter.Write(buffer, room.index);
				BufWriter.Write(buffer, room.SightXMin);
				BufWriter.Write(buffer, room.SightYMin);
				BufWriter.Write(buffer, room.SightXMax);
				BufWriter.Write(buffer, room.SightYMax);
			}

			private static void WriteCollision(byte[] buffer, CollisionInfo info)
			{
				BufWriter.Write(buffer, info.GridX);
				BufWriter.Write(buffer, info.GridY);
				BufWriter.Write(buffer, info.TileX);
				BufWriter.Write(buffer, info.TileY);
			}

			/// <summary>
			/// Tint comes first with a presence flag, then name, both scroll values, the backdrop
			/// list and the optional ListType, the order ReadLayer follows.
			/// </summary>
			private static void WriteLayer(byte[] buffer, Owlboy.GameMovements.LayerData layer)
			{
				WriteNullable(buffer, layer.LayerTint, BufWriter.Write);
				BufWriter.Write(buffer, layer.Name);
				BufWriter.Write(buffer, layer.ScrollX);
				BufWriter.Write(buffer, layer.ScrollY);
				WriteList(buffer, layer.Backdrops, WriteBackdrop);
				WriteOpt(buffer, layer.ListType, BufWriter.Write);
			}

			private static void WriteBackdrop(byte[] buffer, BackdropData layer)
			{
				BufWriter.Write(buffer, layer.Texture);
				BufWriter.Write(buffer, layer.TextureId);
				BufWriter.Write(buffer, layer.X);
				BufWriter.Write(buffer, layer.Y);
				BufWriter.Write(buffer, layer.W);
				BufWriter.Write(buffer, layer.H);
				BufWriter.Write(buffer, layer.Angle);
				BufWriter.Write(buffer, layer.Alpha);
				BufWriter.Write(buffer, layer.Origin);
				// Each nullable repeat flag takes one presence byte plus one value byte when set.
				WriteNullable(buffer, layer.RepeatX, BufWriter.Write);
				WriteNullable(buffer, layer.RepeatY, BufWriter.Write);
				BufWriter.Write(buffer, layer.FlippedHoriz);
				BufWriter.Write(buffer, layer.FlippedVert);
				BufWriter.Write(buffer, layer.Animations);
				// AnimSpeed is an option here, so the full layout keeps absent apart from any
				// number, unlike the compact -1.
				WriteOpt(buffer, layer.AnimSpeed, BufWriter.Write);
				BufWriter.Write(buffer, layer.ColorSwap);
				BufWriter.Write(buffer, layer.ScriptID);
				BufWriter.Write(buffer, layer.SourceRect);
				BufWriter.Write(buffer, layer.MovementName);
				// Movement arguments use the array form of WriteList, so null writes -1 and reads
				// back as null.
				WriteList(buffer, layer.MovementArgs, BufWriter.Write);
				// MaybeDefinedRects is an option, so it gets its own presence byte before the
				// list, separate from WriteList's -1 for a null list.
				BufWriter.Write(buffer, layer.MaybeDefinedRects.HasValue);
				if (layer.MaybeDefinedRects.HasValue)
				{
					WriteList(buffer, layer.MaybeDefinedRects.Value, BufWriter.Write);
				}
			}

			/// <summary>
			/// Optional numeric fields use presence flags, and the nested movement argument list is
			/// written as an outer count followed by one counted array per entry.
			/// </summary>
			private static void WriteSprite(byte[] buffer, Owlboy.GameMovements.SpriteData sprite)
			{
				BufWriter.Write(buffer, sprite.Texture);
				BufWriter.Write(buffer, sprite.X);
				BufWriter.Write(buffer, sprite.Y);
				BufWriter.Write(buffer, sprite.W);
				BufWriter.Write(buffer, sprite.H);
				BufWriter.Write(buffer, sprite.FlipHor);
				BufWriter.Write(buffer, sprite.FlipVer);
				// Angle, alpha, origin and collision definition each carry a flag byte, so an
				// absent one costs exactly one byte.
				WriteOpt(buffer, sprite.Angle, BufWriter.Write);
				WriteOpt(buffer, sprite.Alpha, BufWriter.Write);
				WriteOpt(buffer, sprite.Origin, BufWriter.Write);
				WriteOpt(buffer, sprite.ColDef, BufWriter.Write);
				BufWriter.Write(buffer, sprite.SpriteClass);
				BufWriter.Write(buffer, sprite.SprID);
				BufWriter.Write(buffer, sprite.MovementType);
				WriteList(buffer, sprite.MovementNames, BufWriter.Write);
				// A null MovementArgsList is written with count 0.
				BufWriter.Write(buffer, sprite.MovementArgsList == null ? 0 : sprite.MovementArgsList.Count);
				// The loop guard repeats the null check so a null list writes only its zero count;
				// each inner array goes through WriteList, so a null inner array writes -1.
				for (int i = 0; sprite.MovementArgsList != null && i < sprite.MovementArgsList.Count; i++)
				{
					WriteList(buffer, sprite.MovementArgsList[i], BufWriter.Write);
				}

				BufWriter.Write(buffer, sprite.EventOnCheck);
				BufWriter.Write(buffer, sprite.EventOnTouch);
				BufWriter.Write(buffer, sprite.EventOnStart);
				BufWriter.Write(buffer, sprite.EventOnDestroy);
				BufWriter.Write(buffer, sprite.ColorSwap);
				BufWriter.Write(buffer, sprite.CustomLayer);
				BufWriter.Write(buffer, sprite.ScriptID);
				// Same flag-then-list scheme as for backdrop rectangles.
				BufWriter.Write(buffer, sprite.MaybeDefinedRectangles.HasValue);
				if (sprite.MaybeDefinedRectangles.HasValue)
				{
					WriteList(buffer, sprite.MaybeDefinedRectangles.Value, BufWriter.Write);
				}
			}

			/// <summary>
			/// All door fields are plain ints or strings, so a door is written with no flags.
			/// </summary>
			private static void WriteDoor(byte[] buffer, Owlboy.GameMovements.DoorData door)
			{
				BufWriter.Write(buffer, door.X);
				BufWriter.Write(buffer, door.Y);
				BufWriter.Write(buffer, door.Width);
				BufWriter.Write(buffer, door.Height);
				BufWriter.Write(buffer, door.NewX);
				BufWriter.Write(buffer, door.NewY);
				BufWriter.Write(buffer, door.SpriteID);
				BufWriter.Write(buffer, door.MapFileName);
				BufWriter.Write(buffer, door.ActivateOnCollision);
				BufWriter.Write(buffer, door.SendToNewMap);
				BufWriter.Write(buffer, door.ExitCurrentMap);
				BufWriter.Write(buffer, door.SaveMapState);
				BufWriter.Write(buffer, door.Transition);
				BufWriter.Write(buffer, door.FlagToSet);
				BufWriter.Write(buffer, door.FlagValueToSet);
			}

			/// <summary>
			/// A scripted backdrop is located by layer index and its position within that layer,
			/// followed by the script id.
			/// </summary>
			private static void WriteScriptedBackdrop(byte[] buffer, BackdropScriptLocation scriptLocation)
			{
				WriteBackdropId(buffer, scriptLocation.Backdrop);
				BufWriter.Write(buffer, scriptLocation.ScriptId);
			}

			private static void WriteBackdropId(byte[] buffer, BackdropId id)
			{
				BufWriter.Write(buffer, id.LayerIndex);
				BufWriter.Write(buffer, id.LayerPosition);
			}

			/// <summary>
			/// A scripted sprite is located by a single int, followed by its script id.
			/// </summary>
			private static void WriteScriptedSprite(byte[] buffer, SpriteScriptLocation scriptLocation)
			{
				BufWriter.Write(buffer, scriptLocation.Sprite);
				BufWriter.Write(buffer, scriptLocation.ScriptId);
			}

			private static void WriteSpriteScript(byte[] buffer, SpriteScript script)
			{
				BufWriter.Write(buffer, script.Constructor);
				BufWriter.Write(buffer, script.Update);
			}

			private static void WriteMapScript(byte[] buffer, MapScript script)
			{
				BufWriter.Write(buffer, script.Name);
				BufWriter.Write(buffer, script.Script);
			}

			/// <summary>
			/// Writes a MapData in the compact layout that DeserializeCompact reads, to the same
			/// Data/Maps path as SerializeToFile. Top-level counts come from Length, so every array
			/// in map, and each layer's backdrops and backdropMetas, must be non-null; lists inside
			/// metas may be null and are written as -1 or 0.
			/// </summary>
			public static void Serialize(string mapName, MapData map)
			{
				// Resetting first keeps a position left by an earlier pass from shifting this
				// file's contents.
				BufWriter.index = 0;
				byte[] BUF = new byte[20000000];

				{ // Metadata
					BufWriter.Write(BUF, map.metadata.MapName);
					BufWriter.Write(BUF, map.metadata.MapWidth);
					BufWriter.Write(BUF, map.metadata.MapHeight);
					BufWriter.Write(BUF, map.metadata.GridWidth);
					BufWriter.Write(BUF, map.metadata.GridHeight);
					BufWriter.Write(BUF, map.metadata.SpriteLayerIndex);
					BufWriter.Write(BUF, map.metadata.MapMusic);
					BufWriter.Write(BUF, map.metadata.MapFlyingMusic);
					BufWriter.Write(BUF, map.metadata.MiniMapTexture);
					BufWriter.Write(BUF, map.metadata.BackdropColor);
					BufWriter.Write(BUF, map.metadata.DontZoom);
					BufWriter.Write(BUF, map.metadata.DontFadeInMusic);
					// Written as a raw vector with no presence flag; Pack uses (-1, -1) for an
					// absent position.
					BufWriter.Write(BUF, map.metadata.DefaultPosition);
				}

				{ // Palette
					// Each palette is its id, its index, then the two color arrays with their
					// counts.
					BufWriter.Write(BUF, map.palettes.Length);
					foreach (PaletteData palette in map.palettes)
					{
						BufWriter.Write(BUF, palette.id);
						BufWriter.Write(BUF, palette.index);
						WriteList(BUF, palette.from, BufWriter.Write);
						WriteList(BUF, palette.to, BufWriter.Write);
					}
				}

				// Door metadata
				{
					BufWriter.Write(BUF, map.doors.Length);
					foreach (DoorData door in map.doors)
					{
						BufWriter.Write(BUF, door.X);
						BufWriter.Write(BUF, door.Y);
						BufWriter.Write(BUF, door.Width);
						BufWriter.Write(BUF, door.Height);
						BufWriter.Write(BUF, door.NewX);
						BufWriter.Write(BUF, door.NewY);
						BufWriter.Write(BUF, door.SpriteID);
						BufWriter.Write(BUF, door.MapFileName);
						BufWriter.Write(BUF, door.ActivateOnCollision);
						BufWriter.Write(BUF, door.SendToNewMap);
						BufWriter.Write(BUF, door.ExitCurrentMap);
						BufWriter.Write(BUF, door.SaveMapState);
						BufWriter.Write(BUF, door.Transition);
						BufWriter.Write(BUF, door.FlagToSet);
						BufWriter.Write(BUF, door.FlagValueToSet);
					}
				}

				{ // Tile metadata
					// Each tile is exactly four ints, so this block is 4 + 16 × count bytes.
					BufWriter.Write(BUF, map.tiles.Length);
					foreach (TileData tile in map.tiles)
					{
						BufWriter.Write(BUF, tile.GridX);
						BufWriter.Write(BUF, tile.GridY);
						BufWriter.Write(BUF, tile.TileX);
						BufWriter.Write(BUF, tile.TileY);
					}
				}

				{ // Room metadata
					BufWriter.Write(BUF, map.rooms.Length);
					foreach (RoomData room in map.rooms)
					{
						BufWriter.Write(BUF, room.minX);
						BufWriter.Write(BUF, room.minY);
						BufWriter.Write(BUF, room.maxX);
						BufWriter.Write(BUF, room.maxY);
						BufWriter.Write(BUF, room.sightX);
						BufWriter.Write(BUF, room.sightY);
						BufWriter.Write(BUF, room.priority);
						BufWriter.Write(BUF, room.zoomValue);
						BufWriter.Write(BUF, room.addFocusPoint);
					}
				}

				{ // Pack order metadata
					// Pack entries keep texture table order, so a textureIndex read later picks
					// its PackInfo by position.
					BufWriter.Write(BUF, map.packInfos.Length);
					foreach (PackInfo info in map.packInfos)
					{
						BufWriter.Write(BUF, info.packIndex);
						BufWriter.Write(BUF, info.width);
						BufWriter.Write(BUF, info.height);
						BufWriter.Write(BUF, info.length);
					}
				}

				{ /////// Sprite metadata
					BufWriter.Write(BUF, map.sprites.Length);
					foreach (SpriteData sprite in map.sprites)
					{
						BufWriter.Write(BUF, sprite.textureIndex);
						BufWriter.Write(BUF, sprite.textureNameIndex);
						BufWriter.Write(BUF, sprite.dest);
						BufWriter.Write(BUF, sprite.fliph);
						BufWriter.Write(BUF, sprite.flipv);
						BufWriter.Write(BUF, sprite.SpriteClass);
						BufWriter.Write(BUF, sprite.id);
						// A null movement is written as an empty string, so DeserializeCompact
						// returns "" for sprites without a single movement name.
						BufWriter.Write(BUF, sprite.movement);
						BufWriter.Write(BUF, sprite.metaIndex);
					}
				}

				{ // SpriteMeta
					BufWriter.Write(BUF, map.spriteMetas.Length);
					foreach (SpriteMeta meta in map.spriteMetas)
					{
						BufWriter.Write(BUF, meta.Angle);
						BufWriter.Write(BUF, meta.Alpha);
						BufWriter.Write(BUF, meta.Origin);
						BufWriter.Write(BUF, meta.ColDef);

						BufWriter.Write(BUF, meta.MovementType);
						WriteList(BUF, meta.MovementNames, BufWriter.Write);
						{
							// A null argument list writes 0, and each inner array goes through
							// WriteList, writing -1 when null.
							BufWriter.Write(BUF, meta.MovementArgsList == null ? 0 : meta.MovementArgsList.Count);
							if (meta.MovementArgsList != null)
							foreach (string[] args in meta.MovementArgsList)
							{
								WriteList(BUF, args, BufWriter.Write);
							}
						}

						BufWriter.Write(BUF, meta.EventOnCheck);
						BufWriter.Write(BUF, meta.EventOnTouch);
						BufWriter.Write(BUF, meta.EventOnStart);
						BufWriter.Write(BUF, meta.EventOnDestroy);
						BufWriter.Write(BUF, meta.ColorSwap);
						BufWriter.Write(BUF, meta.CustomLayer);
						BufWriter.Write(BUF, meta.ScriptID);
						// The list overload of WriteList writes -1 for a null rectangle list.
						WriteList(BUF, meta.MaybeDefinedRectangles, BufWriter.Write);
					}
				}

				{ // Write a moreish amount of layers and their backdrops into a specific buffer format
					//
					// Specifically, we can write two sorts of backdrop info:
					//
					// A) BackdropInfo
					// This will be most backdrops, the idea being that we don't need a specific meta containing
					// additional data for backdrops with basic data.
					// The downside to this is a small amount of extra checking when rendering (checking for
					// the presence of additional meatadata) in exchange for cutting down level file sizes
					// substantially.
					// 
					// B) BackdropMeta
					// This is backdrop info containing extra features such as ids, movements, all that jazz

					BufWriter.Write(BUF, map.layerDatas.Length);
					foreach (LayerData layer in map.layerDatas)
					{
						BufWriter.Write(BUF, layer.name);
						BufWriter.Write(BUF, layer.LayerTint);
						BufWriter.Write(BUF, layer.scroll);
						BufWriter.Write(BUF, layer.ListType);

						// Each BackdropInfo is fixed width: an int, two rectangles, four bools and
						// an int, 4 + 16 + 16 + 4 + 4 = 44 bytes.
						BufWriter.Write(BUF, layer.backdrops.Length);
						foreach (BackdropInfo backdrop in layer.backdrops)
						{
							BufWriter.Write(BUF, backdrop.textureIndex);
							BufWriter.Write(BUF, backdrop.dest);
							BufWriter.Write(BUF, backdrop.src);
							BufWriter.Write(BUF, backdrop.flipX);
							BufWriter.Write(BUF, backdrop.flipY);
							BufWriter.Write(BUF, backdrop.needsSprite);
							BufWriter.Write(BUF, backdrop.hasId);
							BufWriter.Write(BUF, backdrop.metaIndex);
						}

						// The metas follow their layer's backdrops, so a reader has all of a layer
						// before the next layer begins.
						BufWriter.Write(BUF, layer.backdropMetas.Length);
						foreach (BackdropMeta meta in layer.backdropMetas)
						{
							BufWriter.Write(BUF, meta.textureNameIndex);
							BufWriter.Write(BUF, meta.id);
							BufWriter.Write(BUF, meta.Angle);
							BufWriter.Write(BUF, meta.Alpha);
							BufWriter.Write(BUF, meta.Origin);
							BufWriter.Write(BUF, meta.RepeatX);
							BufWriter.Write(BUF, meta.RepeatY);
							BufWriter.Write(BUF, meta.FlippedHoriz);
							BufWriter.Write(BUF, meta.FlippedVert);
							BufWriter.Write(BUF, meta.Animations);
							BufWriter.Write(BUF, meta.AnimSpeed);
							BufWriter.Write(BUF, meta.ColorSwap);
							BufWriter.Write(BUF, meta.ScriptID);
							BufWriter.Write(BUF, meta.MovementName);
							// -1 marks null arguments and an empty array writes 0; strings follow
							// only for a positive count, matching the movArgsLen > 0 check when
							// reading.
							BufWriter.Write(BUF, meta.MovementArgs == null ? -1 : meta.MovementArgs.Length);
							if (meta.MovementArgs != null && meta.MovementArgs.Length > 0)
							{
								foreach (string str in meta.MovementArgs)
								{
									BufWriter.Write(BUF, str);
								}
							}
							WriteList(BUF, meta.MaybeDefinedRects, BufWriter.Write);
						}
					}
				}

				{ // Write it into a buffer of the appropriate size
					var size = BufWriter.index;
					byte[] buffer = new byte[size];
					Array.Copy(BUF, 0, buffer, 0, size);
					// Only the used prefix of the scratch buffer reaches the file.
					File.WriteAllBytes(Path.Combine("Data", "Maps", mapName + ".obm"), buffer);
				}
			}

			/// <summary>
			/// Reads a file written by SerializeToFile, in the same field order. Lists written with
			/// a count of 0 or -1 come back null, so an empty list on save is null after load, and
			/// strings saved as null come back empty.
			/// </summary>
			public static LevelData Deserialize(string mapName)
			{
				// Without this reset a previous read's position would start this one partway into
				// the new buffer.
				BufReader.index = 0;
				LevelData map = new LevelData();
				byte[] fileBuffer = FileExt.ReadAllBytes(Path.Combine("Data", "Maps", mapName + ".obm"));

				{ // Map metadata
					map.MapName = BufReader.ReadString(fileBuffer);
					map.MapWidth = BufReader.ReadInt(fileBuffer);
					map.MapHeight = BufReader.ReadInt(fileBuffer);
					map.GridWidth = BufReader.ReadInt(fileBuffer);
					map.GridHeight = BufReader.ReadInt(fileBuffer);
					map.SpriteLayerIndex = BufReader.ReadInt(fileBuffer);
					map.MapMusic = BufReader.ReadString(fileBuffer);
					map.MapFlyingMusic = BufReader.ReadString(fileBuffer);
					map.MiniMapTexture = BufReader.ReadString(fileBuffer);
					map.BackdropColor = BufReader.ReadColor(fileBuffer);
					map.DontZoom = BufReader.ReadBool(fileBuffer);
					map.DontFadeInMusic = BufReader.ReadBool(fileBuffer);
					// Mirrors the WriteOpt of a point on save: one flag byte, then two ints when
					// set.
					map.DefaultPosition = ReadOpt(fileBuffer, BufReader.ReadPoint);
				}

				{ // Palettes
					map.ColorSwapPresets = ReadList(fileBuffer, ReadColorSwap);
				}

				// Rooms
				map.Rooms = ReadList(fileBuffer, ReadRoom);

				map.Collisions = ReadList(fileBuffer, ReadCollision);

				map.Layers = ReadList(fileBuffer, ReadLayer);
				map.Sprites = ReadList(fileBuffer, ReadSprite);
				map.Doors = ReadList(fileBuffer, ReadDoor);

				map.ScriptedBackdrops = ReadList(fileBuffer, ReadScriptedBackdrop);
				map.ScriptedSprites = ReadList(fileBuffer, ReadScriptedSprite);
				map.SpriteScripts = ReadList(fileBuffer, ReadSpriteScript);
				map.MapScripts = ReadList(fileBuffer, ReadMapScript);

				return map;
			}

			/// <summary>
			/// Reads Index before Id, matching WriteColorSwap.
			/// </summary>
			private static ColorSwap ReadColorSwap(byte[] buffer)
			{
				ColorSwap swap = new ColorSwap();
				swap.Index = BufReader.ReadInt(buffer);
				swap.Id = BufReader.ReadString(buffer);
				swap.FromColors = ReadList(buffer, BufReader.ReadColor);
				swap.ToColors = ReadList(buffer, BufReader.ReadColor);
				return swap;
			}

			/// <summary>
			/// Field order matches WriteRoom; the minimap rectangle and position are read with
			/// their own widths, 16 and 8 bytes.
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
				CollisionInfo info = new CollisionInfo();
				info.GridX = BufReader.ReadInt(buffer);
				info.GridY = BufReader.ReadInt(buffer);
				info.TileX = BufReader.ReadInt(buffer);
				info.TileY = BufReader.ReadInt(buffer);
				return info;
			}

			/// <summary>
			/// Mirrors WriteLayer: flagged tint, name, two scroll floats, the backdrop list, then
			/// the flagged ListType.
			/// </summary>
			private static Owlboy.GameMovements.LayerData ReadLayer(byte[] buffer)
			{
				Owlboy.GameMovements.LayerData layer = new Owlboy.GameMovements.LayerData();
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
				BackdropData layer = new BackdropData();
				layer.Texture = BufReader.ReadString(buffer);
				layer.TextureId = BufReader.ReadString(buffer);
				layer.X = BufReader.ReadInt(buffer);
				layer.Y = BufReader.ReadInt(buffer);
				layer.W = BufReader.ReadInt(buffer);
				layer.H = BufReader.ReadInt(buffer);
				layer.Angle = BufReader.ReadFloat(buffer);
				layer.Alpha = BufReader.ReadFloat(buffer);
				layer.Origin = BufReader.ReadVector2(buffer);
				layer.RepeatX = ReadNullable(buffer, BufReader.ReadBool);
				layer.RepeatY = ReadNullable(buffer, BufReader.ReadBool);
				layer.FlippedHoriz = BufReader.ReadBool(buffer);
				layer.FlippedVert = BufReader.ReadBool(buffer);
				layer.Animations = BufReader.ReadInt(buffer);
				layer.AnimSpeed = ReadOpt(buffer, BufReader.ReadInt);
				layer.ColorSwap = BufReader.ReadInt(buffer);
				layer.ScriptID = BufReader.ReadInt(buffer);
				layer.SourceRect = BufReader.ReadRect(buffer);
				layer.MovementName = BufReader.ReadString(buffer);
				// ReadArray returns null for a count of 0 or -1, so saved empty argument arrays
				// load as null.
				layer.MovementArgs = ReadArray(buffer, BufReader.ReadString);
				// This flag byte decides whether a rectangle list follows.
				bool reading = BufReader.ReadBool(buffer);
				if (reading)
				{
					layer.MaybeDefinedRects = ReadList(buffer, BufReader.ReadRect);
				}
				return layer;
			}

			private static Owlboy.GameMovements.SpriteData ReadSprite(byte[] buffer)
			{
				Owlboy.GameMovements.SpriteData sprite = new Owlboy.GameMovements.SpriteData();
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
				// A count of 0, also what a null list was written as, leaves MovementArgsList as
				// the new sprite has it.
				int movArgsCount = BufReader.ReadInt(buffer);
				if (movArgsCount > 0)
				{
					sprite.MovementArgsList = new List<string[]>(movArgsCount);
					for (int i = 0; i < movArgsCount; i++)
					{
						// Each inner array is read with ReadArray, so an empty or null one loads
						// as null but still takes a slot in the list.
						var list = ReadArray(buffer, BufReader.ReadString);
						sprite.MovementArgsList.Add(list);
					}
				}
				sprite.EventOnCheck = BufReader.ReadString(buffer);
				sprite.EventOnTouch = BufReader.ReadString(buffer);
				sprite.EventOnStart = BufReader.ReadString(buffer);
				sprite.EventOnDestroy = BufReader.ReadString(buffer);
				sprite.ColorSwap = BufReader.ReadInt(buffer);
				sprite.CustomLayer = BufReader.ReadInt(buffer);
				sprite.ScriptID = BufReader.ReadInt(buffer);
				bool reading = BufReader.ReadBool(buffer);
				if (reading)
				{
					sprite.MaybeDefinedRectangles = ReadList(buffer, BufReader.ReadRect);
				}
				return sprite;
			}

			private static Owlboy.GameMovements.DoorData ReadDoor(byte[] buffer)
			{
				Owlboy.GameMovements.DoorData door = new Owlboy.GameMovements.DoorData();
				door.X = BufReader.ReadInt(buffer);
				door.Y = BufReader.ReadInt(buffer);
				door.Width = BufReader.ReadInt(buffer);
				door.Height = BufReader.ReadInt(buffer);
				door.NewX = BufReader.ReadInt(buffer);
				door.NewY = BufReader.ReadInt(buffer);
				door.SpriteID = BufReader.ReadString(buffer);
				door.MapFileName = BufReader.ReadString(buffer);
				door.ActivateOnCollision = BufReader.ReadInt(buffer);
				door.SendToNewMap = BufReader.ReadInt(buffer);
				door.ExitCurrentMap = BufReader.ReadInt(buffer);
				door.SaveMapState = BufReader.ReadInt(buffer);
				door.Transition = BufReader.ReadInt(buffer);
				door.FlagToSet = BufReader.ReadString(buffer);
				door.FlagValueToSet = BufReader.ReadInt(buffer);
				return door;
			}

			private static BackdropScriptLocation ReadScriptedBackdrop(byte[] buffer)
			{
				// Object initializer members are assigned top to bottom, which keeps these reads
				// in file order; swapping the two lines would swap the values.
				return new BackdropScriptLocation
				{
					Backdrop = ReadBackdropId(buffer),
					ScriptId = BufReader.ReadInt(buffer)
				};
			}

			private static BackdropId ReadBackdropId(byte[] buffer)
			{
				// Same ordering rule: LayerIndex is read before LayerPosition because it was
				// written first.
				return new BackdropId
				{
					LayerIndex = BufReader.ReadInt(buffer),
					LayerPosition = BufReader.ReadInt(buffer)
				};
			}

			private static SpriteScriptLocation ReadScriptedSprite(byte[] buffer)
			{
				// Sprite index first, then script id, as written.
				return new SpriteScriptLocation
				{
					Sprite = BufReader.ReadInt(buffer),
					ScriptId = BufReader.ReadInt(buffer)
				};
			}

			private static SpriteScript ReadSpriteScript(byte[] buffer)
			{
				SpriteScript script = new SpriteScript();
				script.Constructor = BufReader.ReadString(buffer);
				script.Update = BufReader.ReadString(buffer);
				return script;
			}

			private static MapScript ReadMapScript(byte[] buffer)
			{
				MapScript script = new MapScript();
				script.Name = BufReader.ReadString(buffer);
				script.Script = BufReader.ReadString(buffer);
				return script;
			}

			/// <summary>
			/// Reads a file written by Serialize. Every top-level count is used directly as an
			/// array size, and the lists inside metas are created only for positive counts, so -1
			/// and 0 both leave them null.
			/// </summary>
			public static MapData DeserializeCompact(string mapName)
			{
				BufReader.index = 0;
				MapData map = new MapData();
				byte[] fileBuffer = FileExt.ReadAllBytes(Path.Combine("Data", "Maps", mapName + ".obm"));

				{ // Map metadata
					map.metadata.MapName = BufReader.ReadString(fileBuffer);
					map.metadata.MapWidth = BufReader.ReadInt(fileBuffer);
					map.metadata.MapHeight = BufReader.ReadInt(fileBuffer);
					map.metadata.GridWidth = BufReader.ReadInt(fileBuffer);
					map.metadata.GridHeight = BufReader.ReadInt(fileBuffer);
					map.metadata.SpriteLayerIndex = BufReader.ReadInt(fileBuffer);
					map.metadata.MapMusic = BufReader.ReadString(fileBuffer);
					map.metadata.MapFlyingMusic = BufReader.ReadString(fileBuffer);
					map.metadata.MiniMapTexture = BufReader.ReadString(fileBuffer);
					map.metadata.BackdropColor = BufReader.ReadColor(fileBuffer);
					map.metadata.DontZoom = BufReader.ReadBool(fileBuffer);
					map.metadata.DontFadeInMusic = BufReader.ReadBool(fileBuffer);
					// A raw vector with no flag; (-1, -1) is the value Pack writes for an absent
					// position.
					map.metadata.DefaultPosition = BufReader.ReadVector2(fileBuffer);
				}

				// Palettes
				{
					int paletteCount = BufReader.ReadInt(fileBuffer);
					map.palettes = new PaletteData[paletteCount];

					for (int i = 0; i < map.palettes.Length; i++)
					{
						PaletteData palette = new PaletteData();
						palette.id = BufReader.ReadString(fileBuffer);
						palette.index = BufReader.ReadInt(fileBuffer);
						// Each color array is a count followed by four bytes per color.
						int fromCount = BufReader.ReadInt(fileBuffer);
						palette.from = new Color[fromCount];
						for (int j = 0; j < palette.from.Length; j++)
						{
							palette.from[j] = BufReader.ReadColor(fileBuffer);
						}
						int toCount = BufReader.ReadInt(fileBuffer);
						palette.to = new Color[toCount];
						for (int j = 0; j < palette.to.Length; j++)
						{
							palette.to[j] = BufReader.ReadColor(fileBuffer);
						}
						map.palettes[i] = palette;
					}
				}

				{ // Door metadata
					int doorCount = BufReader.ReadInt(fileBuffer);
					map.doors = new DoorData[doorCount];
					for (int i = 0; i < map.doors.Length; i++)
					{
						DoorData door = new DoorData();
						door.X = BufReader.ReadInt(fileBuffer);
						door.Y = BufReader.ReadInt(fileBuffer);
						door.Width = BufReader.ReadInt(fileBuffer);
						door.Height = BufReader.ReadInt(fileBuffer);
						door.NewX = BufReader.ReadInt(fileBuffer);
						door.NewY = BufReader.ReadInt(fileBuffer);
						door.SpriteID = BufReader.ReadString(fileBuffer);
						door.MapFileName = BufReader.ReadString(fileBuffer);
						door.ActivateOnCollision = BufReader.ReadInt(fileBuffer);
						door.SendToNewMap = BufReader.ReadInt(fileBuffer);
						door.ExitCurrentMap = BufReader.ReadInt(fileBuffer);
						door.SaveMapState = BufReader.ReadInt(fileBuffer);
						door.Transition = BufReader.ReadInt(fileBuffer);
						door.FlagToSet = BufReader.ReadString(fileBuffer);
						door.FlagValueToSet = BufReader.ReadInt(fileBuffer);
						map.doors[i] = door;
					}
				}

				{ // Tile metadata
					int tileCount = BufReader.ReadInt(fileBuffer);
					map.tiles = new TileData[tileCount];
					for (int i = 0; i < map.tiles.Length; i++)
					{
						TileData tile = new TileData();
						tile.GridX = BufReader.ReadInt(fileBuffer);
						tile.GridY = BufReader.ReadInt(fileBuffer);
						tile.TileX = BufReader.ReadInt(fileBuffer);
						tile.TileY = BufReader.ReadInt(fileBuffer);
						map.tiles[i] = tile;
					}
				}

				{ // Room metadata
					int roomCount = BufReader.ReadInt(fileBuffer);
					map.rooms = new RoomData[roomCount];
					for (int i = 0; i < map.rooms.Length; i++)
					{
						RoomData room = new RoomData();
						room.minX = BufReader.ReadInt(fileBuffer);
						room.minY = BufReader.ReadInt(fileBuffer);
						room.maxX = BufReader.ReadInt(fileBuffer);
						room.maxY = BufReader.ReadInt(fileBuffer);
						room.sightX = BufReader.ReadInt(fileBuffer);
						room.sightY = BufReader.ReadInt(fileBuffer);
						room.priority = BufReader.ReadInt(fileBuffer);
						room.zoomValue = BufReader.ReadFloat(fileBuffer);
						room.addFocusPoint = BufReader.ReadBool(fileBuffer);
						map.rooms[i] = room;
					}
				}

				{ // Pack order metadata
					int packCount = BufReader.ReadInt(fileBuffer);
					map.packInfos = new PackInfo[packCount];
					for (int i = 0; i < map.packInfos.Length; i++)
					{
						PackInfo info = new PackInfo();
						info.packIndex = BufReader.ReadInt(fileBuffer);
						info.width = BufReader.ReadInt(fileBuffer);
						info.height = BufReader.ReadInt(fileBuffer);
						info.length = BufReader.ReadInt(fileBuffer);
						map.packInfos[i] = info;
					}
				}

				{ /////////////// Sprite metadata
					// Sprite fields are read in Serialize's order, ending with metaIndex, which is
					// -1 or a position in spriteMetas.
					int spriteCount = BufReader.ReadInt(fileBuffer);
					map.sprites = new SpriteData[spriteCount];
					for (int i = 0; i < map.sprites.Length; i++)
					{
						SpriteData sprite = new SpriteData();
						sprite.textureIndex = BufReader.ReadInt(fileBuffer);
						sprite.textureNameIndex = BufReader.ReadInt(fileBuffer);
						sprite.dest = BufReader.ReadRect(fileBuffer);
						sprite.fliph = BufReader.ReadBool(fileBuffer);
						sprite.flipv = BufReader.ReadBool(fileBuffer);
						sprite.SpriteClass = BufReader.ReadInt(fileBuffer);
						sprite.id = BufReader.ReadString(fileBuffer);
						// Sprites without a single movement name read back "" here, not null.
						sprite.movement = BufReader.ReadString(fileBuffer);
						sprite.metaIndex = BufReader.ReadInt(fileBuffer);
						map.sprites[i] = sprite;
					}
				}

				// SpriteMeta
				{
					int spriteMetaCount = BufReader.ReadInt(fileBuffer);
					map.spriteMetas = new SpriteMeta[spriteMetaCount];
					for (int i = 0; i < map.spriteMetas.Length; i++)
					{
						SpriteMeta meta = new SpriteMeta();
						meta.Angle = BufReader.ReadFloat(fileBuffer);
						meta.Alpha = BufReader.ReadFloat(fileBuffer);
						meta.Origin = BufReader.ReadVector2(fileBuffer);
						meta.ColDef = BufReader.ReadRect(fileBuffer);

						meta.MovementType = BufReader.ReadInt(fileBuffer);

						{
							// A count of -1 for null or 0 for empty reads no names and leaves
							// MovementNames null.
							int movNamesCount = BufReader.ReadInt(fileBuffer);
							if (movNamesCount > 0)
							{
								meta.MovementNames = new List<string>(movNamesCount);
								for (int g = 0; g < movNamesCount; g++)
									meta.MovementNames.Add(BufReader.ReadString(fileBuffer));
							}
						}

						{ // a little greasy, making an array if the array is non-empty, but couldn't think of an easier way
							int movArgsCount = BufReader.ReadInt(fileBuffer);
							if (movArgsCount > 0)
							{
								meta.MovementArgsList = new List<string[]>(movArgsCount);
								for (int j = 0; j < movArgsCount; j++)
								{
									// An inner count of -1 or 0 reads no strings and adds nothing
									// to the list.
									int movArgsSubCount = BufReader.ReadInt(fileBuffer);
									if (movArgsSubCount > 0)
									{
										string[] movementArgs = new string[movArgsSubCount];
										for (int g = 0; g < movArgsSubCount; g++)
											movementArgs[g] = BufReader.ReadString(fileBuffer);
										meta.MovementArgsList.Add(movementArgs);
									}
								}
							}
						}

						meta.EventOnCheck = BufReader.ReadString(fileBuffer);
						meta.EventOnTouch = BufReader.ReadString(fileBuffer);
						meta.EventOnStart = BufReader.ReadString(fileBuffer);
						meta.EventOnDestroy = BufReader.ReadString(fileBuffer);
						meta.ColorSwap = BufReader.ReadInt(fileBuffer);
						meta.CustomLayer = BufReader.ReadInt(fileBuffer);
						meta.ScriptID = BufReader.ReadInt(fileBuffer);
						{
							// -1 or 0 leaves MaybeDefinedRectangles null.
							int movRectCount = BufReader.ReadInt(fileBuffer);
							if (movRectCount > 0)
							{
								meta.MaybeDefinedRectangles = new List<Rectangle>(movRectCount);
								for (int g = 0; g < movRectCount; g++)
								{
									meta.MaybeDefinedRectangles.Add(BufReader.ReadRect(fileBuffer));
								}
							}
						}
						map.spriteMetas[i] = meta;
					}
				}

				{ // Layer metadata (scrollratio, tint, listtype, backdrop count etc)
					int layerCount = BufReader.ReadInt(fileBuffer);
					map.layerDatas = new LayerData[layerCount];
					for (int i = 0; i < map.layerDatas.Length; i++)
					{
						LayerData layer = new LayerData();
						layer.name = BufReader.ReadString(fileBuffer);
						// The compact tint has no presence flag; layers saved without a tint read
						// back as the White set by Pack.
						layer.LayerTint = BufReader.ReadColor(fileBuffer);
						layer.scroll = BufReader.ReadVector2(fileBuffer);
						layer.ListType = BufReader.ReadString(fileBuffer);

						{ // Layer backdrops
							{
								int backdropCount = BufReader.ReadInt(fileBuffer);
								layer.backdrops = new BackdropInfo[backdropCount];
								for (int j = 0; j < layer.backdrops.Length; j++)
								{
									BackdropInfo backdrop = new BackdropInfo();
									backdrop.textureIndex = BufReader.ReadInt(fileBuffer);
									backdrop.dest = BufReader.ReadRect(fileBuffer);
									backdrop.src = BufReader.ReadRect(fileBuffer);
									backdrop.flipX = BufReader.ReadBool(fileBuffer);
									backdrop.flipY = BufReader.ReadBool(fileBuffer);
									backdrop.needsSprite = BufReader.ReadBool(fileBuffer);
									backdrop.hasId = BufReader.ReadBool(fileBuffer);
									// -1 means the backdrop has no meta; any other value indexes
									// this layer's backdropMetas, read right after this loop.
									backdrop.metaIndex = BufReader.ReadInt(fileBuffer);
									layer.backdrops[j] = backdrop;
								}
							}

							{ // BackdropMeta
								int backdropMetaCount = BufReader.ReadInt(fileBuffer);
								layer.backdropMetas = new BackdropMeta[backdropMetaCount];
								for (int j = 0; j < layer.backdropMetas.Length; j++)
								{
									BackdropMeta meta = new BackdropMeta();
									meta.textureNameIndex = BufReader.ReadInt(fileBuffer);
									meta.id = BufReader.ReadString(fileBuffer);
									meta.Angle = BufReader.ReadFloat(fileBuffer);
									meta.Alpha = BufReader.ReadFloat(fileBuffer);
									meta.Origin = BufReader.ReadVector2(fileBuffer);
									meta.RepeatX = BufReader.ReadBool(fileBuffer);
									meta.RepeatY = BufReader.ReadBool(fileBuffer);
									meta.FlippedHoriz = BufReader.ReadBool(fileBuffer);
									meta.FlippedVert = BufReader.ReadBool(fileBuffer);
									meta.Animations = BufReader.ReadInt(fileBuffer);
									// -1 stands for no animation speed, as GetBackdropMeta set it.
									meta.AnimSpeed = BufReader.ReadInt(fileBuffer);
									meta.ColorSwap = BufReader.ReadInt(fileBuffer);
									meta.ScriptID = BufReader.ReadInt(fileBuffer);
									meta.MovementName = BufReader.ReadString(fileBuffer);
									// -1 for null or 0 for empty reads no strings and leaves
									// MovementArgs null.
									int movArgsLen = BufReader.ReadInt(fileBuffer);
									if (movArgsLen > 0)
									{
										meta.MovementArgs = new string[movArgsLen];
										for (int u = 0; u < movArgsLen; u++)
										{
											meta.MovementArgs[u] = BufReader.ReadString(fileBuffer);
										}
									}
								
									// Rectangles use the same count rule: only a positive count
									// creates the list.
									int rectLen = BufReader.ReadInt(fileBuffer);
									if (rectLen > 0)
									{
										meta.MaybeDefinedRects = new List<Rectangle>(rectLen);
										for (int g = 0; g < rectLen; g++)
										{
											meta.MaybeDefinedRects.Add(BufReader.ReadRect(fileBuffer));
										}
									}
									
									layer.backdropMetas[j] = meta;
								}
							}
						}

						map.layerDatas[i] = layer;
					}
				}

				return map;
			}

			// Useful for reading and writing a moreish amount of stuff we can't place into fixed arrays
			// without allocating insane amounts of memory
			private static Nullable<T> ReadNullable<T>(byte[] buffer, Func<byte[], T> read) where T : struct
			{
				// Optional has a boolean at the start to toggle on and off value reading,
				// otherwise it'd just be struct data
				bool isReading = BufReader.ReadBool(buffer);
				// One flag byte precedes the value; a zero byte means nothing else was written.
				if (isReading)
				{
					T value = read(buffer);
					return new Nullable<T>(value);
				}
				// No value was written, so the result is a null Nullable.
				return default(Nullable<T>);
			}

			/// <summary>
			/// Same flag-then-value scheme as ReadNullable, but for the Option type and without the
			/// struct constraint, so it also serves strings.
			/// </summary>
			private static GamedevUtility.Option<T> ReadOpt<T>(byte[] buffer, Func<byte[], T> read)
			{
				// Optional has a boolean at the start to toggle on and off value reading,
				// otherwise it'd just be struct data
				bool isReading = BufReader.ReadBool(buffer);
				if (isReading)
				{
					T value = read(buffer);
					return new GamedevUtility.Option<T>(value);
				}
				return default(GamedevUtility.Option<T>);
			}

			/// <summary>
			/// Writes one presence byte, then the value only when set, the form ReadOpt expects.
			/// </summary>
			private static void WriteOpt<T>(
				byte[] buffer,
				GamedevUtility.Option<T> opt,
				Action<byte[], T> write)
			{
				BufWriter.Write(buffer, opt.HasValue);
				if (opt.HasValue)
				{
					write(buffer, opt.Value);
				}
			}

			/// <summary>
			/// Nullable counterpart of WriteOpt with the same byte form.
			/// </summary>
			private static void WriteNullable<T>(
				byte[] buffer, 
				Nullable<T> opt, 
				Action<byte[], T> write) where T : struct
			{
				BufWriter.Write(buffer, opt.HasValue);
				if (opt.HasValue)
				{
					write(buffer, opt.Value);
				}
			}

			/// <summary>
			/// Reads an int count, then that many items; for example a count of 2 followed by two
			/// strings gives a two-element array, while 0 or -1 gives null.
			/// </summary>
			private static T[] ReadArray<T>(byte[] buffer, Func<byte[], T> read)
			{
				int size = BufReader.ReadInt(buffer);
				if (size > 0)
				{
					T[] ts = new T[size];
					for (int i = 0; i < size; i++)
					{
						ts[i] = read(buffer);
					}
					return ts;
				}
				else
				{
					return null;
				}
			}

			/// <summary>
			/// Same as ReadArray but builds a List presized to the count; 0 and -1 both give null.
			/// </summary>
			private static List<T> ReadList<T>(byte[] buffer, Func<byte[], T> read)
			{
				int size = BufReader.ReadInt(buffer);
				if (size > 0)
				{
					List<T> ts = new List<T>(size);
					for (int i = 0; i < size; i++)
					{
						ts.Add(read(buffer));
					}
					return ts;
				}
				else
				{
					return null;
				}
			}

			/// <summary>
			/// Writes -1 for null and the count otherwise, then each item through write; ReadList
			/// and ReadArray turn both -1 and 0 into null.
			/// </summary>
			private static void WriteList<T>(byte[] buffer, List<T> list, Action<byte[], T> write)
			{
				BufWriter.Write(buffer, list == null ? -1 : list.Count);
				if (list != null)
				{
					foreach (T item in list)
					{
						write(buffer, item);
					}
				}
			}

			/// <summary>
			/// Array version with the same -1 rule for null.
			/// </summary>
			private static void WriteList<T>(byte[] buffer, T[] list, Action<byte[], T> write)
			{
				BufWriter.Write(buffer, list == null ? -1 : list.Length);
				if (list != null)
				{
					foreach (T item in list)
					{
						write(buffer, item);
					}
				}
			}
		}

		/// <summary>
		/// Writes values into a caller-supplied array at the static index and advances it by each
		/// value's width; the array has to be large enough, since a write past its end throws
		/// IndexOutOfRangeException.
		/// </summary>
		public static class BufWriter
		{
			/// <summary>
			/// One position shared by all writers, so only one write pass can be in progress at a
			/// time.
			/// </summary>
			public static int index;

			/// <summary>
			/// Moves the write position to target without writing; the bytes between are left as
			/// they were.
			/// </summary>
			public static void SeekTo(int target)
			{
				index = target;
			}

			public static void Write(byte[] buffer, byte number)
			{
				buffer[index] = number;
				index++;
			}

			/// <summary>
			/// A point is two ints, 8 bytes, X then Y.
			/// </summary>
			public static void Write(byte[] buffer, Point pt)
			{
				Write(buffer, pt.X);
				Write(buffer, pt.Y);
			}

			/// <summary>
			/// A vector is two floats, 8 bytes, X then Y.
			/// </summary>
			public static void Write(byte[] buffer, Vector2 vec)
			{
				Write(buffer, vec.X);
				Write(buffer, vec.Y);
			}

			/// <summary>
			/// A color is four bytes in R, G, B, A order with no count.
			/// </summary>
			public static void Write(byte[] buffer, Color color)
			{
				buffer[index + 0] = color.R;
				buffer[index + 1] = color.G;
				buffer[index + 2] = color.B;
				buffer[index + 3] = color.A;
				index += 4;
			}

			/// <summary>
			/// A rectangle is four ints, 16 bytes, in X, Y, Width, Height order.
			/// </summary>
			public static void Write(byte[] buffer, Rectangle rect)
			{
				Write(buffer, rect.X);
				Write(buffer, rect.Y);
				Write(buffer, rect.Width);
				Write(buffer, rect.Height);
			}

			// https://stackoverflow.com/questions/3624409/convert-an-int-to-byte-array-and-back
			public static void Write(byte[] buffer, int number)
			{
				// Big-endian, most significant byte first: 258 is written as 00 00 01 02, and -1
				// as FF FF FF FF.
				buffer[index + 0] = (byte)((number >> 24) & 0xFF);
				buffer[index + 1] = (byte)((number >> 16) & 0xFF);
				buffer[index + 2] = (byte)((number >> 8) & 0xFF);
				buffer[index + 3] = (byte)(number & 0xFF);
				index += 4;
			}

			public static void Write(byte[] buffer, float number)
			{
				// GetBytes and ToUInt32 on the same machine give the float's bit pattern as an
				// integer, which is then written low byte first, so 1.0f becomes 00 80 3F preceded
				// by 00, that is 00 00 80 3F.
				uint endianness = BitConverter.ToUInt32(BitConverter.GetBytes(number), 0);
				buffer[index + 0] = (byte)endianness;
				buffer[index + 1] = (byte)(endianness >> 8);
				buffer[index + 2] = (byte)(endianness >> 16);
				buffer[index + 3] = (byte)(endianness >> 24);
				index += 4;
			}

			public static void Write(byte[] buffer, bool value)
			{
				// One byte, 1 for true and 0 for false.
				buffer[index++] = value ? (byte)1 : (byte)0;
			}

			public static void Write(byte[] buffer, string ascii)
			{
				// Null is written as an empty string, so it reads back as "", not null.
				string text = ascii ?? "";
				// The prefix counts UTF-8 bytes, not characters: "é" is one character but gets a
				// length of 2.
				int length = System.Text.Encoding.UTF8.GetByteCount(text);
				Write(buffer, length);
				// The bytes land at the current index, which is then advanced by the byte count,
				// not the character count.
				System.Text.Encoding.UTF8.GetBytes(text.ToCharArray(), 0, text.Length, buffer, index);
				index += length;
			}
		}

		/// <summary>
		/// Reads values from a byte array at the static index, mirroring BufWriter's widths and
		/// byte orders; reading past the array's end throws.
		/// </summary>
		public static class BufReader
		{
			/// <summary>
			/// Shared read position, so only one read pass can be in progress at a time, and each
			/// pass resets it to 0.
			/// </summary>
			public static int index;

			public static int ReadInt(byte[] buffer)
			{
				int value = 0;
				// Each byte is shifted into place and added; the parts do not overlap, so FF FF FF
				// FF sums to -16777216 + 16711680 + 65280 + 255 = -1.
				value += (buffer[index + 0]) << 24;
				value += (buffer[index + 1]) << 16;
				value += (buffer[index + 2]) << 8;
				value += (buffer[index + 3]);
				index += 4;
				return value;
			}

			public static float ReadFloat(byte[] buffer)
			{
				// Rebuilds the bit pattern low byte first, the reverse of BufWriter's float write,
				// then turns it back into a float.
				uint endianness = (uint)(
					buffer[index + 0] |
					(buffer[index + 1] << 8) |
					(buffer[index + 2] << 16) |
					(buffer[index + 3] << 24));
				index += 4;
				return BitConverter.ToSingle(BitConverter.GetBytes(endianness), 0);
			}

			public static bool ReadBool(byte[] buffer)
			{
				// Only a byte of exactly 1 reads as true; any other value reads as false.
				bool value = buffer[index] == 1;
				index++;
				return value;
			}

			public static string ReadString(byte[] buffer)
			{
				int size = ReadInt(buffer);
				// The length prefix is a byte count, so the UTF-8 decode covers exactly the bytes
				// the writer produced.
				string value = System.Text.Encoding.UTF8.GetString(buffer, index, size);
				index += size;
				return value;
			}

			public static Point ReadPoint(byte[] buffer)
			{
				// Initializer order makes X read before Y.
				return new Point { X = ReadInt(buffer), Y = ReadInt(buffer) };
			}

			public static Vector2 ReadVector2(byte[] buffer)
			{
				return new Vector2 { X = ReadFloat(buffer), Y = ReadFloat(buffer) };
			}

			public static Color ReadColor(byte[] buffer)
			{
				Color color = new Color();
				color.R = buffer[index + 0];
				color.G = buffer[index + 1];
				color.B = buffer[index + 2];
				color.A = buffer[index + 3];
				index += 4;
				return color;
			}

			public static Rectangle ReadRect(byte[] buffer)
			{
				// Initializer order keeps the reads in X, Y, Width, Height order, as written.
				return new Rectangle
				{
					X = ReadInt(buffer),
					Y = ReadInt(buffer),
					Width = ReadInt(buffer),
					Height = ReadInt(buffer)
				};
			}
		}


		/// <summary>
		/// Map-wide settings in the compact layout, written first by Serialize.
		/// </summary>
		public struct LevelMetadata
		{
			public string MapName;
			public int MapWidth;
			public int MapHeight;
			public int GridWidth;
			public int GridHeight;
			public int SpriteLayerIndex;
			public string MapMusic;
			public string MapFlyingMusic;
			public string MiniMapTexture;
			public Color BackdropColor;
			public bool DontZoom;
			public bool DontFadeInMusic;
			/// <summary>
			/// (-1, -1) marks a map without a default position.
			/// </summary>
			public Vector2 DefaultPosition;
		}

		/// <summary>
		/// Color swap preset in compact form; from and to are parallel color arrays.
		/// </summary>
		public struct PaletteData
		{
			public string id;
			public int index;
			public Color[] from;
			public Color[] to;
		}

		/// <summary>
		/// Compact copy of a door, with the same fields and the same write order as the full-layout
		/// door.
		/// </summary>
		public struct DoorData
		{
			public int X;
			public int Y;
			public int Width;
			public int Height;
			public int NewX;
			public int NewY;
			public string SpriteID;
			public string MapFileName;
			public int ActivateOnCollision;
			public int SendToNewMap;
			public int ExitCurrentMap;
			public int SaveMapState;
			public int Transition;
			public string FlagToSet;
			public int FlagValueToSet;
		}

		public struct TileData
		{
			public int GridX;
			public int GridY;
			public int TileX;
			public int TileY;
		}

		/// <summary>
		/// Room bounds and camera values kept in the compact layout; sightX and sightY hold the
		/// room's maximum sight values.
		/// </summary>
		public struct RoomData
		{
			public int minX;
			public int minY;
			public int maxX;
			public int maxY;
			public int sightX;
			public int sightY;
			public int priority;
			public float zoomValue;
			public bool addFocusPoint;
		}

		/// <summary>
		/// Per-backdrop record present for every backdrop, 44 bytes in the compact file; features
		/// beyond position, source and flips sit in a BackdropMeta.
		/// </summary>
		public struct BackdropInfo
		{
			/// <summary>
			/// Position in Pack's texture table and in MapData.packInfos.
			/// </summary>
			public int textureIndex;
			public Rectangle dest;
			public Rectangle src;
			public bool flipX;
			public bool flipY;
			/// <summary>
			/// Set only for backdrops with a meta that animate, have a script id or have a movement
			/// name.
			/// </summary>
			public bool needsSprite;
			public bool hasId;
			/// <summary>
			/// -1 for no meta, otherwise an index into the owning layer's backdropMetas.
			/// </summary>
			public int metaIndex;
		}

		/// <summary>
		/// Extra backdrop data kept only for backdrops that fail GetBackdropMeta's plain test.
		/// </summary>
		public struct BackdropMeta
		{
			public int textureNameIndex;
			public string id;
			public float Angle;
			public float Alpha;
			public Vector2 Origin;
			public bool RepeatX;
			public bool RepeatY;
			public bool FlippedHoriz;
			public bool FlippedVert;
			public int Animations;
			/// <summary>
			/// -1 means no animation speed was given.
			/// </summary>
			public int AnimSpeed;
			public int ColorSwap;
			public int ScriptID;
			public string MovementName;
			public string[] MovementArgs;
			public List<Rectangle> MaybeDefinedRects;
		}

		/// <summary>
		/// A layer's compact record: settings plus its backdrops and the metas they point to.
		/// </summary>
		public struct LayerData
		{
			public string name;
			public Color LayerTint;
			public Vector2 scroll;
			public string ListType;
			/// <summary>
			/// Every backdrop of the layer, in the layer's order.
			/// </summary>
			public BackdropInfo[] backdrops;
			/// <summary>
			/// Only the metas, indexed by BackdropInfo.metaIndex.
			/// </summary>
			public BackdropMeta[] backdropMetas;
		}

		/// <summary>
		/// Loader data for one texture, one entry per texture table position.
		/// </summary>
		public struct PackInfo
		{
			public int packIndex;
			public int width;
			public int height;
			public int length;
		}

		/// <summary>
		/// Per-sprite compact record; rarer features sit in a SpriteMeta reached through metaIndex.
		/// </summary>
		public struct SpriteData
		{
			public int textureIndex;
			public int textureNameIndex;
			public Rectangle dest;
			public bool fliph;
			public bool flipv;
			public int SpriteClass;
			public string id;
			/// <summary>
			/// Holds the movement name only when the sprite has exactly one.
			/// </summary>
			public string movement;
			/// <summary>
			/// -1 for no meta, otherwise an index into MapData.spriteMetas.
			/// </summary>
			public int metaIndex;
		}

		/// <summary>
		/// Extra sprite data with absent values already replaced by defaults such as angle 0, alpha
		/// 1 and an empty collision rectangle.
		/// </summary>
		public struct SpriteMeta
		{
			public float Angle;
			public float Alpha;
			public Vector2 Origin;
			public Rectangle ColDef;

			public int MovementType;
			public List<string> MovementNames;
			public List<string[]> MovementArgsList;
			public string EventOnCheck;
			public string EventOnTouch;
			public string EventOnStart;
			public string EventOnDestroy;
			public int ColorSwap;
			public int CustomLayer;
			public int ScriptID;
			public List<Rectangle> MaybeDefinedRectangles;
		}

		/// <summary>
		/// The complete compact map that Serialize writes and DeserializeCompact returns, its
		/// arrays in file order.
		/// </summary>
		public struct MapData
		{
			public LevelMetadata metadata;
			public PaletteData[] palettes;
			public DoorData[] doors;
			public TileData[] tiles;
			public RoomData[] rooms;
			public PackInfo[] packInfos;
			public SpriteData[] sprites;
			public SpriteMeta[] spriteMetas;
			public LayerData[] layerDatas;
		}
	}
}
