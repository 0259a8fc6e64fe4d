/*
 * Bubble particle with its own 9-frame animation. While active, it rises and sways after the base
 * particle update has run.
 */
using GamedevUtility;
using Microsoft.Xna.Framework;
using Owlboy.GameMovements.Movements;
using Owlboy.ScreenManagement.Animators;

namespace Owlboy.GameMovements.PlayerMovements
{
	public class PoisonBubble : BaseParticle
	{
		private float sinstep;

		public PoisonBubble(Level level, TextureSprite self)
			: base(level, self)
		{
			sinstep = (float)Rad.Random;
			LightweightAnimator slowanimator = new LightweightAnimator(level, self, 9, 0.09f, activeOnStart: true, updateWithHero: false);
			self.AddAnimator(slowanimator);
		}

		public override void Update(Sprite parent)
		{
			base.Update(parent);
			if (active)
			{
				// Lift of 0.04 followed by 0.9 damping settles the speed where v = 0.9(v − 0.04),
				// that is at -0.36 per Update.
				velocity.Y -= 0.04f;
				velocity *= 0.9f;
				UpdatePos();
				self.offsetX = (int)(Geometry.Sin(sinstep) * 10f);
				sinstep += 0.02f;
			}
		}

		public override void Reset()
		{
			base.Reset();
			self.zOrder = level.hero.zOrder + 1;
		}
	}
}
