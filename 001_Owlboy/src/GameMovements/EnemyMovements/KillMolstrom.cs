/*
 * Dissolves a sprite into smoke. Each tick it steps the tint toward black and sprays five smoke
 * particles from opaque points of the current frame, moving outward, with camera shake. Poof adds
 * a burst of 50 double-size particles and destroys the sprite. Frame pixels are read back from the
 * texture and cached per texture and source-rectangle pair, so when the animation returns to a
 * frame its data is reused instead of fetched again.
 */
using System.Collections.Generic;
using GamedevUtility;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Owlboy.GameMovements.Movements;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;

namespace Owlboy.GameMovements.EnemyMovements
{
	internal class KillMolstrom : SpriteAnimator
	{
		private struct AnimKey
        {
			public Texture2D tex;
			public Rectangle src;

			public AnimKey(Texture2D tex, Rectangle src)
            {
				this.tex = tex;
				this.src = src;
            }
        }

		private struct SpawnInfo
        {
			public Color[] colors;
			public Range range;

			public SpawnInfo(Color[] colors, Range range)
            {
				this.colors = colors;
				this.range = range;
            }
        }

		/// <summary>
		/// Pooled black smoke that moves by its velocity each tick, is drawn stretched along that
		/// velocity, and destroys itself once it is out of view.
		/// </summary>
		private class MolstromSmoke : Particle
		{
			private readonly Pool<MolstromSmoke> pool;

			private float scale;

			private bool m_larger;

			public MolstromSmoke(Level level, TextureSprite self, Pool<MolstromSmoke> pool)
				: base(level, self)
			{
				this.pool = pool;
				scale = 1;
				self.Tint = Color.Black;
				self.SetScale(scale);
				self.setOriginMidLeft();
				self.UpdateOffscreen = true;
			}

			public bool larger
			{
				get => m_larger;
				set
				{
					m_larger = value;
					scale = value ? 2 : 1;
				}
			}

			public override void Update(Sprite parent)
			{
				base.Update(parent);
				pos += velocity;
				self.SetPosition(pos);
				// The destination rectangle is four times wider and a quarter as tall, times
				// scale: an 11×10 frame draws 44×2, or 88×5 when larger.
				var dimx = (int)(self.Width * 4 * scale);
				var dimy = (int)(self.Height / 4f * scale);
				self.SetDestinationRectBounds(dimx, dimy);
				self.angle = Geometry.GetAngle(velocity);
				if (!self.IsInsideView(level))
					self.destroy();
			}

			public override void Requeue()
			{
				// Resets size and origin before the particle goes back to the pool, so a reused
				// particle starts at normal scale.
				larger = false;
				self.setOriginMidLeft();
				self.SetScale(scale);
				pool.Requeue(this);
			}
		}

		private readonly Pool<MolstromSmoke> particles;

		private readonly Dictionary<AnimKey, SpawnInfo> cache = new Dictionary<AnimKey, SpawnInfo>();

		private Color[] colors;
		private Range pixelRange;

		private Vector2 epicentre;

		private int spawnParticleDelay;

		private int soundDelay;
		private float soundDelayPer;
		private float currentPitch;

		private Texture2D lastTexture;
		private Rectangle lastSrc;

		public KillMolstrom(Level level, TextureSprite self, Vector2 epicentre) : base(level, self)
		{
            this.epicentre = epicentre;
            particles = Pool.CreateAnims<MolstromSmoke>(
				level,
				200,
				"Effects\\smallSmoke_11x10", 11, 10
			);
            colors = GetColors();
            pixelRange = GetMinMax(colors);
            cache[Key] = Info;
        }

        private MultipleDimensionSpriteRenderer Renderer => (MultipleDimensionSpriteRenderer)self.SpriteRenderer;
		private AnimKey Key => new AnimKey(Texture, Source);
		private SpawnInfo Info => new SpawnInfo(colors, pixelRange);

        private Texture2D Texture => Renderer.TextureToDraw;
        private Rectangle Source => Renderer.CurrentSourceRect;

		private Color[] GetColors()
		{
			var src = Source;
			Color[] colors = new Color[src.Width * src.Height];
			Texture.GetData(0, src, colors, 0, src.Width * src.Height);
			lastTexture = Texture;
			lastSrc = src;
			return colors;
		}

		/// <summary>
		/// Finds the first and last rows that hold any non-transparent pixel, scanning from the top
		/// and then from the bottom. Setting the outer index out of range ends each scan after its
		/// first hit. A fully transparent frame leaves both values at 0.
		/// </summary>
		private Range GetMinMax(Color[] colors)
		{
			Range range = new Range(0, 0);
			int width = Source.Width;
			int height = Source.Height;
			for (int i = 0; i < height; i++)
			{
				for (int j = 0; j < width; j++)
				{
					int index = i * width + j;
					if (colors[index].A != 0)
					{
						range.min = i;
						i = height;
						break;
					}
				}
			}
			for (int k = height - 1; k >= 0; k--)
			{
				for (int l = 0; l < width; l++)
				{
					int index = k * width + l;
					if (colors[index].A != 0)
					{
						range.max = k;
						k = -1;
						break;
					}
				}
			}
			return range;
		}

		public override void Update(Sprite parent)
		{
			base.Update(parent);
			if (!active)
				return;
			self.Tint = Utility.StepTowards(self.Tint, 8, Color.Black);
			if (self.Tint == Color.Black)
			{
				--soundDelay;
				if (soundDelay <= 0)
				{
					soundDelay = (int)soundDelayPer + Utility.Randomize(20);
					soundDelayPer -= 0.5f;
					currentPitch += 0.02f;
				}
			}
			--spawnParticleDelay;
			if (spawnParticleDelay <= 0)
			{
				if (level.ticks % 3 == 0)
					level.cam.SetWildShake(4, 0.2f, 3);
				// A delay of 1 is used up on the next tick, so five particles spawn every tick.
				spawnParticleDelay = 1;
				for (int index = 0; index < 5; ++index)
					SpawnParticle();
			}
		}

		public void Poof()
		{
			AudioManager.PlaySound("MolstromDies", "sndDashAttack");
			for (int index = 0; index < 50; ++index)
				SpawnParticle(true);
			level.cam.SetWildShake(20, 0.2f);
			self.destroy();
		}

		private void SpawnParticle(bool larger = false)
		{
			// Pixels and the row range are swapped only when the rendered texture or source
			// rectangle has changed since the last read, taken from the cache or from a fresh
			// read.
			if (lastTexture != Texture || lastSrc != Source)
			{
				AnimKey key = Key;
				if (!cache.ContainsKey(key))
				{
					colors = GetColors();
					pixelRange = GetMinMax(colors);
					cache[key] = Info;
                }
				else
                {
					var info = cache[key];
					colors = info.colors;
					pixelRange = info.range;
                }
			}
			Vector2 pos = GetPosOnTextureEdge();

			Option<MolstromSmoke> smokeOpt = particles.PlaceParticle(pos, self.Layer);
			if (smokeOpt.HasValue)
			{
				MolstromSmoke smoke = smokeOpt.Value;
				epicentre.X = 3900;
				epicentre.Y = 100;
				// Velocity is 10 units per tick along the direction from the epicentre to the
				// spawn point, so the smoke moves away from it.
				float angle = Geometry.PointDirection(epicentre, pos);
				Vector2 dir = Geometry.ToVector(10, angle);
				smoke.larger = larger;
				smoke.SetVelocity(dir);
			}
		}

		private Vector2 GetPosOnTextureEdge()
		{
			// Picks a row between the first and last opaque rows, then the first and last opaque
			// pixels in that row, and a column between them. Adding the position and subtracting
			// the origin moves the result from frame coordinates into world space.
			int height = pixelRange.min + Utility.Randomize(pixelRange.max - pixelRange.min);
			int width = Source.Width;
			int start = 0;
			int end = width;
			int iteration = 1;
			int foundStart = -1;
			int foundEnd = -1;

			for (int i = start; i != end; i += iteration)
			{
				int index = height * width + i;
				if (colors[index].A != 0)
				{
					if (foundStart == -1)
						foundStart = i;
					else
						foundEnd = i;
				}
			}

			int x = foundStart + Utility.Randomize(foundEnd - foundStart);
			Vector2 pColor = new Vector2(x, height);
			return pColor + self.Pos - self.origin;
		}
	}
}
