/*
 * Drives a sprite through a knockback arc. Knockback sets a velocity from force and angle, turns
 * this animator on and turns off any Gravity animator on the sprite. Each Update adds gravity,
 * eases both axes toward zero by friction, and moves the sprite in whole pixels, carrying the
 * fractional rest in cumulativeMove. Hitting an obstacle or platform tile while moving down ends
 * the knockback and turns Gravity back on.
 */
using GamedevUtility;
using Microsoft.Xna.Framework;
using Owlboy.ScreenManagement.Animators;

namespace Owlboy.GameMovements.EnemyMovements
{
	public class Knockbacked : SpriteAnimator
	{
		private Vector2 cumulativeMove;

		public float Gravity;
		public Vector2 Friction;
		public Vector2 Velocity;
		
		public Knockbacked(Level level, TextureSprite self)
			: base(level, self)
		{
			Gravity = 0.16f;
			Friction = new Vector2(0.02f, 0.02f);
			active = false;
		}

		public void Knockback(float force, Rad angle)
		{
			Velocity = force.ToVector(angle);
			active = true;

			Option<Owlboy.GameMovements.Movements.Gravity> maybeGravity = self.TryGetAnimator<Owlboy.GameMovements.Movements.Gravity>();
			if (maybeGravity.HasValue)
			{
				var grav = maybeGravity.Value;
				grav.active = false;
			}
		}

		public override void Update(Sprite parent)
		{
			base.Update(parent);
			if (!active)
				return;

			Velocity.Y += Gravity;
			Velocity.X = Velocity.X.StepTowards(Friction.X, 0.0f);
			Velocity.Y = Velocity.Y.StepTowards(Friction.Y, 0.0f);

			cumulativeMove += Velocity;
			// The cast truncates toward zero: 1.7 moves one pixel and keeps 0.7, while -1.7 moves
			// -1 and keeps -0.7.
			int velX = (int)cumulativeMove.X;
			int velY = (int)cumulativeMove.Y;
			cumulativeMove.X -= velX;
			cumulativeMove.Y -= velY;

			Rectangle collBounds = self.collisionRect;
			Point adjustedCenter = self.Center;
			
			bool collided = false;
			// Moves one pixel per pass while stepping velY toward zero, so a downward move stops
			// at the first blocked pixel.
			for (; velY != 0 && !collided; velY = velY.StepTowards(1, 0))
			{
				if (velY > 0)
				{
					collBounds = self.collisionRect;
					adjustedCenter = self.Center;
					for (int i = collBounds.Center.Y; i < collBounds.Bottom + 1; ++i)
					{
						if (level.col.IsObstacleOrPlatformTile(adjustedCenter.X, i))
						{
							collided = true;
							break;
						}
					}
				}

				if (!collided)
					self.Y = (velY > 0) ? self.Y + 1 : self.Y - 1;
			}

			self.X += velX;
			if (collided)
			{
				Velocity = Vector2.Zero;
				active = false;

				Option<Owlboy.GameMovements.Movements.Gravity> maybeGravity = self.TryGetAnimator<Owlboy.GameMovements.Movements.Gravity>();
				if (maybeGravity.HasValue)
				{
					var grav = maybeGravity.Value;
					grav.active = true;
				}
			}
		}
	}
}
