/*
 * Links a list of sprites into a chain in which each element follows the next one along that
 * element's path, using one TraceSpritePath per pair. The last element is the head and is moved
 * elsewhere. Update ticks the followers from the last pair to the first, so each element moves
 * after the one it follows has moved in the same update.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using GamedevUtility;
using Owlboy.GameMovements.Movements;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;

namespace Owlboy.GameMovements.Movements
{
	public class TracedChainMovement : SpriteAnimator
	{
		List<TextureSprite> elements;
		List<TraceSpritePath> traceMovements;

		int distance;

		public TracedChainMovement(Level level, List<TextureSprite> elements, int distance)
			: base(level)
		{
			this.elements = elements;

			this.traceMovements = new List<TraceSpritePath>();
			this.ChainDistance = distance;
		}

		public int ChainDistance
		{
			get
			{
				return this.distance;
			}
			set
			{
				this.distance = value;

				// Each set replaces the followers with a new set built for the current distance.
				this.traceMovements.Clear();
				// With fewer than two elements no followers are built. Rebuilding also means every
				// follower starts with an empty recorded path.
				for (int i = 0; i < this.elements.Count - 1; i++)
				{
					var self = this.elements[i];
					var target = this.elements[i + 1];

					this.traceMovements.Add(new TraceSpritePath(this.level, self, target, distance));
				}
			}
		}

		public override void Update(Sprite parent)
		{
			base.Update(parent);

			if (!active)
			{
				return;
			}

			for (int i = this.traceMovements.Count - 1; i >= 0; i--)
			{
				var traceMovement = this.traceMovements[i];

				traceMovement.Tick();
			}
		}

		/// <summary>
		/// Like TraceSpritePath.Tick, this runs one update regardless of active and leaves the
		/// chain inactive.
		/// </summary>
		public void Tick()
		{
			this.active = true;

			this.Update(self);

			this.active = false;
		}
	}
}
