/*
 * Shatters any given sprite into masked particles, in the same way as the breakable door but
 * without health or events. The constructor builds a queue of numParticles particles copied from
 * the target's texture and spreads them over four mask frames. Callers set ExplodeAngle and
 * ExplodeForce, then call DestroyTarget, which removes the target and launches the queued parts
 * from random points in spawnRect. Particles come back through Requeue to be reused.
 */
using System;
using System.Collections.Generic;
using GamedevUtility;
using Microsoft.Xna.Framework;
using Owlboy.GameMovements.EnemyMovements;
using Owlboy.GameMovements.ItemMovements;
using static GamedevUtility.Option;

namespace Owlboy.GameMovements.Movements
{
	public class Breaker : IParticleCreator
	{
		private Queue<IRecycler> parts;

		private readonly Level level;

		private readonly TextureSprite toBreak;

		private readonly int numParticles;

		private int partsPerMaskFrame;
		
		private int currentMaskFrame;

		private readonly Rectangle spawnRect;

		public Breaker(Level level, TextureSprite toBreak, Rectangle spawnRect, int numParticles, string mask)
		{
			this.level = level;
			this.toBreak = toBreak;
			this.numParticles = numParticles;
			this.spawnRect = spawnRect;
			partsPerMaskFrame = PartsPerMaskFrame;
			// The queue enumerates the lazy CreateParticles right away, so the per-frame counter
			// has to be set first. With 8 particles, ceil(8/4.0) = 2 particles share each mask
			// frame.
			parts = new Queue<IRecycler>(CreateParticles(NumParticles));
		}

		public Rad ExplodeAngle { get; set; }

		public Rad ExplodeVariance { get; set; }

		public float ExplodeForce { get; set; }

		private int PartsPerMaskFrame => (int) Math.Ceiling(NumParticles / 4.0);

		private int NumParticles => numParticles;

		private IEnumerable<IRecycler> CreateParticles(int count)
		{
			for (int i = 0; i < count; i++)
			{
				var newSprite = TextureSprite.FromSameTexturedSprite(level, toBreak, true);
				newSprite.destroy();
				var particle = new MaskedSpriteParticle(level, newSprite, this, currentMaskFrame);
				partsPerMaskFrame--;
				if (partsPerMaskFrame == 0)
				{
					partsPerMaskFrame = PartsPerMaskFrame;
					currentMaskFrame++;
				}
				newSprite.AddAnimator(particle);
				yield return particle;
			}
		}

		public void DestroyTarget(System.Action destroyer = null)
		{
			// A destroyer supplied by the caller replaces the default toBreak.destroy(); the
			// particles are placed in either case.
			if (destroyer == null) toBreak.destroy();
			else destroyer();
			for (int i = 0; i < NumParticles; i++)
			{
				PlacePart();
			}
		}

		private void PlacePart()
		{
			var maybePart = Option.GetMaybe(parts);
			maybePart.Try(part =>
			{
				part.self.SetRandomPosition(spawnRect);
				part.self.Layer = toBreak.Layer;
				part.self.Recover();
				part.Place();
				var bitPart = (MaskedSpriteParticle) part;
				// The angle gets a small random offset (Rad.Random scaled by 0.2), and the force
				// is scaled by Utility.Randomize(2f).
				bitPart.SetVelocity(ExplodeAngle + Rad.Random * 0.2f, ExplodeForce * Utility.Randomize(2f));
			});
		}

		public void Requeue(IRecycler recycler)
		{
			parts.Enqueue(recycler);
		}
	}
}
