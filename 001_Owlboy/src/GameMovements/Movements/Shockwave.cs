/*
 * Shockwave generates a screen-sized texture and a matching colour buffer and puts the texture on
 * the sprite's renderer. Its Update only runs the base. SlowmoParticle is a tumbling particle kept
 * between two X bounds. It starts pushed away from a point 100 above the middle of its bounds.
 * Each step it falls under gravity, loses speed to drag proportional to its speed, reacts at the
 * bounds and rotates, all scaled by a delta that comes from an optional FPS provider.
 */
using Microsoft.Xna.Framework.Graphics;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;
using GamedevUtility;
using Microsoft.Xna.Framework;
using System;

namespace Owlboy.GameMovements.Movements
{
	public class Shockwave : SpriteAnimator
	{
		private readonly Texture2D texture;
		private readonly Color[] colors;
		private int radius = 0;

		public Shockwave(Level level, TextureSprite self) : base(level, self)
		{
			var resolution = GameInfo.GameResolution.AsPoint();
			texture = TextureHandler.GenerateTexture(resolution.X, resolution.Y, level.sprites.GameScreen.LoadHandle);
			colors = new Color[resolution.X * resolution.Y];

			self.TexRenderer._texture[0] = texture;
		}

		public override void Update(Sprite parent)
		{
			base.Update(parent);
		}
	}


	public class SlowmoParticle : SpriteAnimator
	{
		private Vector2 pos;
		private Vector2 velocity;
		private float grav;
		private float surfaceArea;
		private Rad rotateSpeed;
		int min, max;

		public SlowmoParticle(Level level, TextureSprite self, int min, int max) : base(level, self)
		{
			this.grav = 0.16f;
			this.surfaceArea = 0.008f + Utility.Randomize(0.02f);
			this.pos = self.Pos;
			self.UpdateOffscreen = true;
			int middleX = min + (max - min) / 2;
			// Direction from 100 above the middle to the particle, so particles right of the
			// middle fly right. Example: min 0 and max 200 give a middle of 100.
			float dir = Geometry.PointDirection(middleX, pos.Y - 100, pos.X, pos.Y);
			this.velocity = Geometry.ToVector(Utility.Randomize(6f), dir);
			this.velocity.Y /= 2f;
			this.min = min;
			this.max = max;
			this.rotateSpeed = Rad.Random * 0.01f + 0.01f;
		}

		public Option<IFPSProvider> IFPSProvider { get; set; }

		private float CalculateDelta()
		{
			if (this.IFPSProvider.HasValue)
			{
				var f = this.IFPSProvider.Value;
				return f.FPS / 60;
			}
			else
			{
				return 1;
			}
		}

		public override void Update(Sprite parent)
		{
			base.Update(parent);
			if (!active)
				return;

			// Without a provider the delta is 1, so movement runs at its base rate.
			float delta = CalculateDelta();
			Vector2 originalVelocity = velocity * delta;
			float originalGravity = grav * delta;
			// Drag points against the velocity, with a length equal to the speed times
			// surfaceArea.
			float originalResistance = originalVelocity.Length() * surfaceArea;
			Vector2 resistance = Geometry.ToVector(-originalResistance, Geometry.GetAngle(velocity));
			Vector2 strictlyResistance = resistance * delta;

			velocity.Y += originalGravity;
			velocity += strictlyResistance;
			if (pos.X > max)
			{
				velocity.X *= -0.9f;
				velocity.X = Utility.Max(velocity.X, -0.1f);
				pos.X = Utility.Max(pos.X, max - 1);
				rotateSpeed -= (0.1f - Utility.Randomize(0.2f));
			}
			if (pos.X < min)
			{
				velocity.X *= 0.9f;
				velocity.X = Utility.Min(velocity.X, 0.1f);
				pos.X = Utility.Min(pos.X, min + 1);
				rotateSpeed += 0.1f + Utility.Randomize(0.2f);
			}
			pos += velocity * delta;
			self.SetPosition(pos);
			self.angle += (float)(rotateSpeed * delta);
		}
	}
}
