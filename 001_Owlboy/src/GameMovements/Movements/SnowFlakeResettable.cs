/*
 * Moves one snowflake sprite with decaying sideways speed, vertical acceleration capped at
 * maxVelocity, and the windStrength of an optional SnowflakeSpawnerBase. The sprite is destroyed
 * when it leaves the camera's close area or finishes fading. Reset copies the sprite's position
 * into pos, so the sprite must be placed before Reset runs.
 */
using GamedevUtility;
using Microsoft.Xna.Framework;
using Owlboy.GameMovements.EnemyMovements;
using Owlboy.ScreenManagement.Animators;

namespace Owlboy.GameMovements.Movements
{
	class SnowFlakeResettable : SpriteAnimator, IResettable
	{
		public float maxVelocity = -2;
		public float gravity = -0.001f;
		public float scroll = 1.0f;
		public Vector2 pos;
		public Vector2 velocity;
		public bool deleteWhenOutside;
		int fadeTimer = 600;
		SnowflakeSpawnerBase master;

		public SnowFlakeResettable(Level level, TextureSprite self) : base(level, self)
		{
			deleteWhenOutside = true;
		}

		public void SetVelocity(Vector2 newVelocity)
		{
			velocity = newVelocity;
		}

		public void SetSnowSpawner(SnowflakeSpawnerBase snowflakeMaster)
		{
			master = snowflakeMaster;
		}

		public override void Update(Sprite parent)
		{
			if (active)
			{
				//Make x wind decelerate.
				if (velocity.X > 0)
				{
					velocity.X -= 0.01f;
					if (velocity.X <= 0)
					{
						velocity.X = 0;
					}
				}
				else if (velocity.X < 0)
				{
					velocity.X += 0.01f;
					if (velocity.X >= 0)
					{
						velocity.X = 0;
					}
				}

				//Normal gravity.
				if (velocity.Y > maxVelocity)
				{
					// Gravity and maxVelocity are negative. Starting from 0 at -0.001 per tick,
					// velocity.Y reaches the -2 cap after 2000 ticks.
					velocity.Y += gravity;
				}

				pos += velocity;
				if (master != null)
				{
					pos.X += master.windStrength;
				}

				self.X = (int) pos.X;
				self.Y = (int) pos.Y;

				if (deleteWhenOutside && !level.cam.IsCloseWithinView(self.X, self.Y))
				{
					self.destroy();
				}

				// After 600 ticks, alpha drops 0.0025 per tick, so a flake at alpha 1 disappears
				// 400 ticks later.
				fadeTimer--;
				if (fadeTimer <= 0)
				{
					self.Alpha -= 0.0025f;
					if (self.Alpha <= 0)
					{
						self.destroy();
					}
				}
			}
		}

		public void Reset()
		{
			self.Alpha = 1;
			self.UpdateOffscreen = true;
			pos = self.Pos;
			self.IsFlipped = Utility.Randomize(2) == 0;
		}
	}
}
