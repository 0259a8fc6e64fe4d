/*
 * A pooled dark gnat that chases the hero's center, accelerating up to 8 pixels per tick on each
 * axis, until Hide is set. It then eases away from the hero and fades out, destroying itself when
 * it is invisible or out of view. Reset returns it to the chase with full alpha, its sprite's
 * position and a random velocity.
 */
using GamedevUtility;
using Microsoft.Xna.Framework;
using Owlboy.GameMovements.EnemyMovements;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;

namespace Owlboy.GameMovements.Movements
{
	public class DarkGnatHiding : SpriteAnimator, IResettable
	{
		public DarkGnatHiding(Level level, TextureSprite self) : base(level, self)
		{
			self.setOriginMiddle();
			self.CreateAnimations(level, 1, true, null);
			self.DefineAnimation(6, -1, 0, 0.06f);
			self.SetCollisionDefinition(-8, -8, 16, 16);
		}

		public override void Update(Sprite parent)
		{
			if (Hide)
			{
				if (self.X > level.hero.CenterX)
				{
					// Steps of 0.1 push each axis toward a speed of 4 directed away from the hero.
					velocity.X = Utility.StepTowards(velocity.X, 0.1f, 4f);
				}
				else
				{
					velocity.X = Utility.StepTowards(velocity.X, 0.1f, -4f);
				}
				if (self.Y > level.hero.CenterY)
				{
					velocity.Y = Utility.StepTowards(velocity.Y, 0.1f, 4f);
				}
				else
				{
					velocity.Y = Utility.StepTowards(velocity.Y, 0.1f, -4f);
				}
				// At 0.005 per tick, a fully opaque gnat fades out in 200 ticks.
				self.Alpha -= 0.005f;
				if (self.Alpha <= 0 || !self.IsInsideView(level))
				{
					self.destroy();
				}
			}
			else 
			{
				var acceleration = 0.3f + Utility.Randomize(0.2f);
				if (pos.X > level.hero.CenterX)
				{
					velocity.X -= acceleration;
				}
				else
				{
					velocity.X += acceleration;
				}
				if (pos.Y > level.hero.CenterY)
				{
					velocity.Y -= acceleration;
				}
				else
				{
					velocity.Y += acceleration;
				}
				
				velocity.X = Utility.Clamp(velocity.X, -8f, 8f);
				velocity.Y = Utility.Clamp(velocity.Y, -8f, 8f);

				self.IsFlipped = velocity.X < 0;
			}
			
			pos += velocity;
			self.SetPosition(pos);
		}
		
		public void Reset()
		{
			Hide = false;

			// Taking pos from the sprite makes movement resume from wherever the sprite now
			// stands, not from the last position this animator wrote.
			pos = self.Pos;
			self.Alpha = 1f;
			velocity.X = 1f + Utility.Randomize(2f);
			velocity.Y = 1f + Utility.Randomize(2f);
			if (Utility.Randomize(2) == 1)
			{
				velocity.X = -velocity.X;
			}
			if (Utility.Randomize(2) == 1)
			{
				velocity.Y = -velocity.Y;
			}
		}

		private Vector2 velocity;
		private Vector2 pos;
		
		public bool Hide;
	}
}
