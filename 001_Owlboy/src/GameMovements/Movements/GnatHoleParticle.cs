/*
 * A glowing particle that rises faster each tick, up to 6 pixels per tick, while swaying around a
 * target X. It destroys itself once it leaves the view.
 */
using GamedevUtility;
using Microsoft.Xna.Framework;
using Owlboy.ScreenManagement.Animators;

namespace Owlboy.GameMovements.Movements
{
	public class GnatHoleParticle : SpriteAnimator
	{
		public GnatHoleParticle(Level level, TextureSprite self, float targetX) : base(level, self)
		{
			this.targetX = targetX;
			velocity = new Vector2(2 - Utility.Randomize(4), -1);
			pos = self.Pos;
		}
		
		public override void Update(Sprite parent)
		{
			if (active)
			{
				float acceleration = 0.1f + Utility.Randomize(0.2f);
				// Horizontal speed is neither damped nor clamped, so the particle overshoots
				// targetX and swings back and forth.
				if (pos.X > targetX)
				{
					velocity.X -= acceleration;
				}
				else
				{
					velocity.X += acceleration;
				}
				
				velocity.Y -= acceleration;
				velocity.Y = Utility.Clamp(velocity.Y, -6f, 6f);

				pos += velocity;
				self.SetPosition(pos);
				if (!self.IsInsideView(level))
				{
					self.destroy();
				}
			}

			base.Update(parent);
		}

		private float targetX;
		private Vector2 pos, velocity;
	}
}
