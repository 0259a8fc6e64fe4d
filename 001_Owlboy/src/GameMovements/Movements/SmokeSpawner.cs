/*
 * Emits smoke particles from a per-level SmokeParticleCreator every Frequency ticks while active,
 * at this sprite's position unless X or Y override it. Target sprite IDs from args are resolved in
 * LoadAdditionalContent and passed to every released particle. Tick lets a caller emit one step
 * while the spawner stays inactive.
 */
using System.Collections.Generic;
using GamedevUtility;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;

namespace Owlboy.GameMovements.Movements
{
	public class SmokeSpawner : SpriteAnimator
	{
		readonly SmokeParticleCreator smokeCreator;
		IEnumerable<Sprite> customTargets;
		string[] customTargetIDs;
		int timer;

		public SmokeSpawner(Level level, TextureSprite self) : base(level, self)
		{
			_spriteHandler.AddCustomTexture("wispySmoke_52x58_strip10");
			Frequency = 1;
			TicksTillStopped = 120;
			smokeCreator = SmokeParticleCreator.GetOrNew(level);
		}

		public SmokeSpawner(Level level, TextureSprite self, string[] args) : this(level, self)
		{
			customTargetIDs = args;
		}

		public override void LoadAdditionalContent()
		{
			base.LoadAdditionalContent();
			if (customTargetIDs != null)
			{
				var sprites = new List<Sprite>();
				foreach (var id in customTargetIDs)
				{
					var sprite = level.storedSprites[id];
					sprites.Add(sprite);
				}
				customTargets = sprites;
				// The IDs are cleared after resolving, so a repeated call keeps the resolved list.
				customTargetIDs = null;
			}
		}

		/// <summary>
		/// In radians
		/// </summary>
		public float Angle { get; set; }
		public float Force { get; set; }
		public int Frequency { get; set; }
		public int? X { get; set; }
		public int? Y { get; set; }
		public float TicksTillStopped { get; set; }
		
		public override void Update(Sprite parent)
		{
			base.Update(parent);
			if (!active) return;

			// Frequency must be at least 1, because timer % 0 throws. With Frequency 3, particles
			// spawn when timer is 0, 3, 6 and so on.
			if (timer % Frequency == 0)
			{
				SpawnSmokeParticle();
			}
			timer++;
		}

		void SpawnSmokeParticle()
		{
			var x = X ?? self.X;
			var y = Y ?? self.Y;
			var smoke = smokeCreator.PutSpriteOnLayer(x, y, self.Layer);
			if (smoke.HasValue)
			{
				smoke.Value.ReleaseWithForce(Force, new Rad(Angle), TicksTillStopped, customTargets);
			}
		}

		public void Tick()
		{
			active = true;
			Update(self);
			active = false;
		}
	}
}
