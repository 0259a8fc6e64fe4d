using GamedevUtility;
using Microsoft.Xna.Framework;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;
using System.Collections.Generic;

namespace Owlboy.GameMovements.Movements {
	/// <summary>
	///Triggered by bullets with reference rectangles in the destructible areas.
	///Each backdrop is to be destroyed by its own reference rectangle.
	///Signals enemies within 50px of the rocks about the terrain change, as a "splatter" radius.	
	/// </summary>
	public class IslandDestroyer : SpriteAnimator {
		string layerName;
		List<DestructibleIsland> islands;
		struct DestructibleIsland {
			public string ID;
			public Rectangle InsideRect;
			public Rectangle[] RemoveRects;
		}

		List<RemovedTile> removedTiles;
		struct RemovedTile {
			public Tile tile;
			public int x;
			public int y;

			public RemovedTile(Tile tile, int x, int y) {
				this.tile = tile;
				this.x = x;
				this.y = y;
			}
		}
		Rectangle boundingRect;

		/// <summary>
		/// args[0] is the layer name. Each island then takes a text ID followed by a number, which
		/// is how many removal rectangles it has. The number ends that island's entry.
		/// </summary>
		public IslandDestroyer(Level level, TextureSprite self, Arguments args) : base(level, self) {
			DestructibleIsland island = new DestructibleIsland();
			islands = new List<DestructibleIsland>();
			removedTiles = new List<RemovedTile>();
			layerName = args[0];
			Option<int> removeCount;
			string arg;
			//Skipping the first arg.
			for (int i = 1; i < args.Count; i++) {
				arg = args[i];
				removeCount = Parse.MaybeInt(arg);
				if (!removeCount.HasValue) {        //Not a number, but instead a string.
					// An ID without a following count is never added to the list.
					island.ID = arg;    //This is different to how the islands became, as this is an rock structure that can be deleted.
				}
				else {
					//At this point we should have the entire island done, cause we know the length of the remainder
					island.RemoveRects = new Rectangle[removeCount.Value];
					islands.Add(island);
					island = new DestructibleIsland(); //Create a new island
				}
			}
			//Here we have the ID's in place. Add the references for the rectangles.
			int rectIterator = 0;
			// definedRectangles are consumed in order. Each island takes one inside rectangle,
			// then its removal rectangles. For example, args "L, A, 2, B, 1" need 1+2+1+1 = 5
			// rectangles.
			for (int i = 0; i < islands.Count; i++) {
				var island_ = islands[i];
				island_.InsideRect = self.definedRectangles[rectIterator++];
				for (int ri = 0; ri < island_.RemoveRects.Length; ri++) {
					island_.RemoveRects[ri] = self.definedRectangles[rectIterator++];
				}
				islands[i] = island_;
			}

			Rectangle[] rectSources = new Rectangle[islands.Count];
			for (int i = 0; i < islands.Count; i++) {
				var item = islands[i];
				rectSources[i] = item.InsideRect;
			}

			// Bounding box of all inside rectangles, used as a cheap reject before the per-island
			// checks.
			boundingRect = Geometry.BoundingBox(rectSources);
			level.interactiveObjectList.Add(this);
		}

		/// <summary>
		///Triggered by bullets with reference rectangles in the destructible areas.
		///Each backdrop is to be destroyed by its own reference rectangle.
		///Signals enemies within 50px of the rocks about the terrain change, as a "splatter" radius.	
		/// </summary>
		public Point? TryBlowUp(Rectangle bullet) {
			if (!boundingRect.Intersects(bullet))
				return null;

			// When several islands break at once, the centre of the last one broken is returned.
			// Null means nothing new broke.
			Point? point = null;
			foreach (var breakingIsland in islands) {
				var insideRect = breakingIsland.InsideRect;
				if (insideRect.Intersects(bullet)) {
					var layer = level.layerDictionary[layerName];
					int tileIndex = level.storedBackdrops[layerName + "-" + breakingIsland.ID];
					var tile = layer.tiles[tileIndex];
					// Hiding the backdrop tile marks the island as broken, so a second hit on it
					// removes nothing further.
					if (tile.visible) {
						tile.visible = false;
						// The tile is a struct copy and must be written back to the array for the
						// change to take effect.
						layer.tiles[tileIndex] = tile;
						foreach (var removeRect in breakingIsland.RemoveRects) {
							level.col.RemoveCollisionArea(removeRect);
						}
						point = insideRect.Center;
					}
				}
			}
			// Enemies are signalled on every hit inside the bounding box, even if no island broke.
			Rectangle rockScatteringRect = boundingRect.WithInflate(50, 50);
			var mightBeCloseEnemies = level.enemySearcher.GetCloseSprites(rockScatteringRect);
			foreach (var possibleEnemyClose in mightBeCloseEnemies) {
				if (possibleEnemyClose.CollidesWith(rockScatteringRect)) {
					var myAnimator = possibleEnemyClose.TryGetAnimator<IReactToTerrain>();
					if (myAnimator) {
						myAnimator.Value.SignalTerrainChange();
					}
				}
			}
			return point;
		}
	}
}
