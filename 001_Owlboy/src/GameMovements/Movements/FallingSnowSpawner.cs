/*
 * Runs a recycled pool of 200 snowflake sprites that fall from a band above the spawner toward the
 * first defined rectangle, land, fade and are reused. The constructor builds the pool and pre-runs
 * Update, so snow is already falling on the first frame. Update releases one pooled flake every
 * few ticks and returns faded flakes to the pool. Each flake's FallingSnowFlake animator keeps its
 * own velocity and landed state, and Reset must run before a flake is released again.
 */
using System.Collections.Generic;
using System.Linq;
using GamedevUtility;
using Microsoft.Xna.Framework;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;

namespace Owlboy.GameMovements.Movements
{
	public class FallingSnowSpawner : SpriteManager
	{
		readonly string[] snowflakeTextures = new[] { "sprSnowFlake_1x1", "sprSnowFlake_2x2", "sprSnowFlake_3x3" };
		readonly List<Sprite> notSpawned;
		int delay;

		public FallingSnowSpawner(Level level, TextureSprite self) : base(level, self)
		{
			// ToList runs the lazy iterator once; enumerating CreateFlakes again would build 200
			// new sprites.
			notSpawned = CreateFlakes().ToList();
			// Pre-warm: delay starts at 0, so flakes are released on calls 1, 4, 7 … 199, which
			// puts 67 flakes in motion before the first real frame.
			for (var i = 0; i < 200; i++)
			{
				Update(self);
			}
		}

		IEnumerable<Sprite> CreateFlakes()
		{
			for (var i = 0; i < 200; i++)
			{
				var data = snowflakeTextures.GetRandomItem();
				var flagSpriteInfo = data.AsSpriteInfo();
				var sprite = TextureSprite.CreateSprite(level, data, flagSpriteInfo.Width.Value, flagSpriteInfo.Height.Value, self.Layer);
				var breatheAnimator = new FallingSnowFlake(level, sprite, self.definedRectangles[0]);
				sprite.AddAnimator(breatheAnimator);
				yield return sprite;
			}
		}

		public override void Update(Sprite parent)
		{
			delay--;
			if (delay <= 0)
			{
				var temp = notSpawned.LastOrDefault();
				if (temp != null)
				{
					notSpawned.RemoveAt(notSpawned.Count - 1);

					var displacedRect = self.Pos.WithOffset(0, -50).WithInflate(100, 5);
					var randomPos = Utility.RandomPosition(displacedRect);
					temp.SetPosition(randomPos);
					temp.MustGetAnimator<FallingSnowFlake>().Reset();

					AddSprite(temp);
					// Three ticks between releases. When the pool is empty, delay stays expired,
					// so the next flake returned to the pool goes out at once.
					delay = 3;
				}
			}

			toDraw.Clear();
			toRemove.Clear();
			foreach (var child in managedSprites)
			{
				UpdateSprite(child);
				AddToDrawList(child);
			}

			// A second pass moves flakes whose alpha is exactly zero into toRemove and back into
			// notSpawned, so faded sprites return to the pool.
			foreach (var child in managedSprites)
			{
				if (child.Alpha == 0)
				{
					toRemove.Add(child);
					notSpawned.Add(child);
				}
			}

			RemoveDestroyedSprites();
		}

		class FallingSnowFlake : BaseParticle
		{
			readonly Rectangle landRect;
			bool landed;

			public FallingSnowFlake(Level level, TextureSprite self, Rectangle landRect) : base(level, self)
			{
				this.landRect = landRect;
			}

			public override void Update(Sprite parent)
			{
				base.Update(parent);
				if (!landed)
				{
					// Gravity 0.16 with damping 0.93 settles the fall speed near 0.16*0.93/0.07 ≈
					// 2.1 per tick, before the random 0.3 jitter.
					velocity.Y += 0.16f;
					velocity += Geometry.ToVector(0.3f, Rad.Random);
					velocity *= 0.93f;

					if (ob.Y > landRect.Y - 200)
					{
						velocity.X -= 0.1f;
					}
					if (ob.X < landRect.X)
					{
						self.Alpha = Utility.StepTowards(self.Alpha, 0.02f, 0);
					}

					UpdatePos();

					if (self.Y > landRect.Y)
					{
						landed = true;
						self.offsetY = Utility.Randomize(5);
						self.SetScale(1.5f);
					}
				}
				else
				{
					self.Alpha = Utility.StepTowards(self.Alpha, 0.02f, 0);
				}
			}

			/// <summary>
			/// Clears the landed state, speed, offset and scale left over from the flake's previous
			/// fall before it is placed again.
			/// </summary>
			public override void Reset()
			{
				base.Reset();
				landed = false;
				velocity = Vector2.Zero;
				self.Alpha = 5;
				self.offsetY = 0;
				self.SetScale(1f);
			}
		}
	}
}
