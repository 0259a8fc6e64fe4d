/*
 * Uses SnowflakeSpawner unchanged except for the layer list: snow falls only on para015 and
 * para02, with the same small texture and fall values as the first two default layers.
 */
using System.Collections.Generic;
using System.Linq;

namespace Owlboy.GameMovements.Movements
{
	public class SnowflakeSpawnerPirateship : SnowflakeSpawner
	{
		public SnowflakeSpawnerPirateship(Level level, TextureSprite self) : base(level, self)
		{
		}

		protected override SnowLayerInfo[] GetSpawnLayers()
		{
			var layerInfos = new List<SnowLayerInfo>();
			layerInfos.Add(new SnowLayerInfo("para015", "sprSnowFlake_1x1", 1, -0.1f, -0.0001f));
			layerInfos.Add(new SnowLayerInfo("para02", "sprSnowFlake_1x1", 1, -0.2f, -0.0002f));
			return layerInfos.ToArray();
		}
	}
}
