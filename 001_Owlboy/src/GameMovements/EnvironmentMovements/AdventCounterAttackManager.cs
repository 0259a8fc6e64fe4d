/*
 * Fires counter-attack bullets from fixed turret points placed over four parallax backdrop tiles.
 * The constructor turns each point's tile-relative offset into a layer position using the
 * backdrop's destination rectangle. Update then counts every point's delay down; when it reaches
 * zero, FireBullet spawns an AdventCounterAttackBullet on the matching "Back" layer and the delay
 * is re-randomized. Nothing fires while the game frame is exiting.
 */
using GamedevUtility;
using Microsoft.Xna.Framework;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;
using System.Collections.Generic;

namespace Owlboy.GameMovements.EnvironmentMovements
{
	class AdventCounterAttackManager : SpriteAnimator
	{
		public struct TurretPoint
		{
			public float angle;
			public int x, y;
			public int delay;

			public TurretPoint(float angle, int x, int y, int delay = 60)
			{
				this.angle = angle;
				this.x = x;
				this.y = y;
				this.delay = Utility.Randomize(delay);
			}
		}

		private const int BaseShootCooldown = 40;

		private List<TurretPoint[]> turretPointLayers;

		private int shootCooldown;

		private string[] layers;

		public AdventCounterAttackManager(Level level, TextureSprite self)
			: base(level, self)
		{
			self.UpdateOffscreen = true;
			// Indexed in step with baseTileNames and turretPointLayers; "cityparallax3" is used by
			// two entries.
			layers = new[]{ "cityparallax2", "cityparallax3", "cityparallax3", "cityparallax4" };
			var baseTileNames = new[]{ "advent-1", "advent-2", "advent-3", "advent-4" };

			// This layer has no turret points, so it never fires.
			var layer1 = new TurretPoint[0];
			var layer2 = new[]
			{
				new TurretPoint(-60, 30, 102),
				new TurretPoint(-100, 293, 103),
				new TurretPoint(-100, 392, 94),
				new TurretPoint(-80, 191, 87),
				new TurretPoint(-70, 294, 88)
			};
			var layer3 = new[]
			{
				new TurretPoint(-60, 90, 123),
				new TurretPoint(-100, 558, 79),
				new TurretPoint(-110, 463, 79)
			};
			var layer4 = new[]
			{
				new TurretPoint(-50, 147, 101),
				new TurretPoint(-130, 465, 69),
				new TurretPoint(-80, 653, 83),
				new TurretPoint(-110, 464, 64)
			};

			turretPointLayers = new List<TurretPoint[]>();
			turretPointLayers.Add(layer1);
			turretPointLayers.Add(layer2);
			turretPointLayers.Add(layer3);
			turretPointLayers.Add(layer4);

			for (var i = 0; i < 4; i++)
			{
				var layer = layers[i];
				var baseTileName = baseTileNames[i];
				var backname = layer + "-" + baseTileName;
				var backIndex = level.storedBackdrops[backname];
				var backdrop = level.layerDictionary[layer].tiles[backIndex];
				var backPos = new Point(backdrop.destRect.X, backdrop.destRect.Y);
				var turretLayer = turretPointLayers[i];
				for (var j = 0; j < turretLayer.Length; j++)
				{
					var p = turretLayer[j];
					// Rebuilding the point also redraws its delay from the default 60. Example:
					// offset (30, 102) on a backdrop at (500, 200) becomes (530, 302).
					turretLayer[j] = new TurretPoint(p.angle, p.x + backPos.X, p.y + backPos.Y);
				}
			}
			shootCooldown = BaseShootCooldown;
		}

		public override void Update(Sprite parent)
		{
			base.Update(parent);

			if (!active)
				return;

			if (level.MainGameFrame.IsExiting)
				return;

			for (var i = 0; i < turretPointLayers.Count; i++)
			{
				var turretLayer = turretPointLayers[i];
				for (var j = 0; j < turretLayer.Length; j++)
				{
					var point = turretLayer[j];
					if (point.delay > 0)
					{
						point.delay--;
						if (point.delay == 0)
						{
							var layerName = layers[i];
							var listOption = level.layerDictionary.GetMaybe(layerName + "Back");
							// If no matching Back layer exists, the shot is skipped but the delay
							// still resets.
							if (listOption.HasValue)
								FireBullet(point, listOption.Value);
							point.delay = 60 + Utility.Randomize(120);
						}
					}
					// TurretPoint is a struct, so the changed copy must be stored back or the
					// countdown would never advance.
					turretLayer[j] = point;
				}
			}
		}

		private void FireBullet(TurretPoint point, SpriteList layer)
		{
			var x = point.x;
			var y = point.y;
			// BaseShootCooldown also serves as the spread width: a turret at -100 degrees shoots
			// at -120 plus up to 40.
			var bulletAngle = point.angle - 20 + Utility.Randomize(BaseShootCooldown);
			var sprite = TextureSprite.CreateSprite(level, "Bullets\\sprTempAdventBullet_94x5", 94, 5, x, y, layer);
			sprite.angle = Geometry.Rad(bulletAngle);
			sprite.setOriginMiddle();
			// A left-middle origin makes the beam extend from the turret point along its angle.
			sprite.SetOriginX(0);

			sprite.AddAnimator(new AdventCounterAttackBullet(level, sprite, bulletAngle, layer));
		}
	}
}
