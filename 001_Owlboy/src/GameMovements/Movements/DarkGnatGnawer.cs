/*
 * An enemy gnat that swarms around a target sprite. It accelerates toward a random offset from the
 * target's center, faces along its velocity and hurts the hero on contact. Scatter switches it to
 * flying straight off from the target until it leaves the view, at which point it destroys itself.
 */
using System;
using GamedevUtility;
using Microsoft.Xna.Framework;
using Owlboy.GameMovements.EnemyMovements;

namespace Owlboy.GameMovements.Movements
{
	public class DarkGnatGnawer : BaseEnemyMovement
	{
		public DarkGnatGnawer(Level level, TextureSprite self, TextureSprite sprTarget) : base(level, self)
		{
			// Each axis starts with a speed of 1 to 3 and a random sign.
			velocity.X = 1 + Utility.Randomize(2);
			velocity.Y = 1 + Utility.Randomize(2);
			if (Utility.Randomize(2) == 0)
			{
				velocity.X = -velocity.X;
			}
			if (Utility.Randomize(2) == 0)
			{
				velocity.Y = -velocity.Y;
			}
			this.sprTarget = sprTarget;
			pos = new Vector2(self.X, self.Y);
			changeTargetPosTimer = 90 + Utility.Randomize(90);
		}
		
		public void Scatter()
		{
			float direction = Geometry.PointDirection(sprTarget.Pos, self.Pos);
			velocity = Geometry.ToVector(4 + Utility.Randomize(1), direction);
			self.UpdateOffscreen = true;
			deleteOffScreen = true;
		}
				
		public override void Update(Sprite parent)
		{
			if (active)
			{
				if (deleteOffScreen)
				{
					if (!self.IsInsideView(level))
					{
						self.destroy();
					}
				}
				else
				{
					changeTargetPosTimer--;
					if (changeTargetPosTimer <= 0)
					{
						changeTargetPosTimer = 15 + Utility.Randomize(10);
						// New offsets come every 15 to 25 ticks and fall within 24 pixels either
						// side horizontally and 8 vertically. Before the first pick the offset is
						// zero, so the gnat heads for the target's center.
						targetPos = new Vector2(24 - Utility.Randomize(48), 8 - Utility.Randomize(16));
					}
					var acceleration = 0.1f + Utility.Randomize(0.2f);
					if (pos.X > sprTarget.CenterX + targetPos.X)
					{
						velocity.X -= acceleration;
					}
					else
					{
						velocity.X += acceleration;
					}
					if (pos.Y > sprTarget.CenterY + targetPos.Y)
					{
						velocity.Y -= acceleration;
					}
					else
					{
						velocity.Y += acceleration;
					}
					self.angle = Geometry.GetAngle(velocity);
					var hero = level.hero;
					if (hero.collisionRect.Contains(self.Position))
					{
						level.heroMove.HurtPlayer(10, false, false, false, 15, null, 0, 0, 0, 0, false, "sndHit");
					}
				}
				// Clamping each axis to 4 also trims a near-horizontal or near-vertical scatter
				// speed of up to 5 down to 4.
				velocity.X = Utility.Clamp(velocity.X, -4f, 4f);
				velocity.Y = Utility.Clamp(velocity.Y, -4f, 4f);
				pos += velocity;
				self.SetPosition(pos);
			}

			base.Update(parent);
		}
		
		private TextureSprite sprTarget;
		private int changeTargetPosTimer;
		private Vector2 pos;
		private Vector2 velocity;
		private Vector2 targetPos;
		private bool deleteOffScreen;
	}
}
