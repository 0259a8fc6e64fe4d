using GamedevUtility;
using Microsoft.Xna.Framework;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;
using System.Collections.Generic;

namespace Owlboy.GameMovements.Movements {
	/// <summary>
	/// Similar to the IslandDestroyer, but will blow up when the purple monkey is near. 
	/// </summary>
	public class IslandDestroyerWhole : SpriteAnimator {
		string layerName;								//Layer name in the level that contains the backdrops to destroy
		List<string> rockIds;							//These backdrops will be destroyed
		Pool<ReuseSprite> rockPool;
		public IslandDestroyerWhole(Level level, TextureSprite self, Arguments args) : base(level, self) {
			// args[0] is the layer; every later arg is a backdrop ID to hide.
			layerName = args[0];
			rockIds = new List<string>();

			for (int i = 1; i < args.Count; i++) {
				string id = args[i];
				rockIds.Add(id);
			}
			level.interactiveObjectList.Add(this);
			// The pool is shared under "islandRockParticle" with up to 75 sprites, so placing 15
			// particles per rock uses the pool instead of creating new sprites.
			rockPool = Pool.SharedSprites<IslandRockParticle>("islandRockParticle", level, 75, "Levels\\Strato\\fallingRockSmall_28x22_strip6", 28, 22);
		}

		/// <summary>The rocks know how to split, when the rectangles are right.
		/// So this only has to trigger the visual effect of breaking through the islands.</summary>
		public void BlowUp() {
			foreach (var rockId in rockIds) {
				var layer = level.layerDictionary[layerName];
				int tileIndex = level.storedBackdrops[layerName + "-" + rockId];
				var tile = layer.tiles[tileIndex];
				// Particles are placed at the tile's centre even if it was already hidden.
				if (tile.visible) {
					tile.visible = false;
					layer.tiles[tileIndex] = tile;
				}
				
				//2. The rockParticles. Use a pool to not to constantly generate new spritetextures.
				for (int i = 0; i < 15; i++) {
											//Scatter the particles in a 32px circle.
					var position = tile.destRect.Center.AsVector2() + Geometry.ToVector(32, Geometry.Rad(Utility.Randomize(360f)));
					rockPool.PlaceParticle(position, self.Layer);
					level.effects.CreateSmallExplosion(position, self.Layer);
				}

				// Only the first defined rectangle loses its collision, and that happens once per
				// rock ID.
				level.col.RemoveCollisionArea(self.definedRectangles[0]);	
			}
			// The destroyer is single-use and removes itself after one blow-up.
			self.destroy();
		}
	}
}
