/*
 * Draws mirror images of tracked sprites below a floor line, through a custom renderer installed
 * on its own sprite. The first defined rectangle gives the floor's Y, its centre X and the
 * full-brightness half-width; the right edge of the second sets where reflections have faded out.
 * LoadAdditionalContent collects named level sprites, and Update drops those whose sprite is
 * marked for deletion. Draw briefly flips each sprite, draws it mirrored, then restores its state.
 */
using System;
using System.Collections.Generic;
using GamedevUtility;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Owlboy.GameMovements.Movements;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;
using Owlboy.ScreenManagement.Renderers;
using Owlboy.ScreenManagement.SpriteClasses;

namespace Owlboy.GameMovements.EnemyMovements
{
	
	internal class GlassyFloor : SpriteAnimator
	{
		private readonly FastClearList<Reflection> toDelete;

		private readonly List<Reflection> reflectableSprites;

		private readonly int middle;

		private readonly int fullBrightnessDist;

		private readonly int maxDist;

		private readonly int floorLevel;

		public GlassyFloor(Level level, TextureSprite self) : base(level, self)
		{
			Rectangle floorRect = self.definedRectangles[0];
			Rectangle fadeRect = self.definedRectangles[1];
			floorLevel = floorRect.Y;
			middle = floorRect.Center.X;
			fullBrightnessDist = floorRect.Right - middle;
			maxDist = fadeRect.Right - middle;
			toDelete = new FastClearList<Reflection>(10);
			reflectableSprites = new List<Reflection>(20);
			self.Visible = true;
			self.SpriteRenderer = new GenericRenderer(self, new Action<ScaledSpriteBatch, Sprite, TextureSpriteRenderer>(Draw));
			level.AddToInteractors(this);
		}

		public override void LoadAdditionalContent()
		{
			base.LoadAdditionalContent();
			this.reflectableSprites.Add(GetReflection(level, "hero", 0));
			this.reflectableSprites.Add(GetReflection(level, "Alphonse", 0));
			this.reflectableSprites.Add(GetReflection(level, "Spiderguy", 0));
			this.reflectableSprites.Add(GetReflection(level, "Mechanic", 0));
			this.reflectableSprites.Add(GetReflection(level, "Molstrom", 0));
			this.reflectableSprites.Add(GetReflection(level, "Owlboy", 0));
		}

		/// <summary>
		/// Fetches a stored sprite by name and attaches a Reflection animator to it.
		/// </summary>
		private static Reflection GetReflection(Level level, string name, int footY)
		{
			TextureSprite sprite = (TextureSprite)level.storedSprites[name];
			Reflection reflection = new Reflection(level, sprite);
			sprite.AddAnimator(reflection);
			return reflection;
		}

		public void AddReflectionSprite(TextureSprite sprite, int footY = 0)
		{
			Reflection item = new Reflection(level, sprite);
			reflectableSprites.Add(item);
		}

		public override void Update(Sprite parent)
		{
			// Entries to drop are gathered first and removed afterwards, since the list cannot
			// change while it is being enumerated.
			toDelete.Clear();
			using (List<Reflection>.Enumerator enumerator = reflectableSprites.GetEnumerator())
			{
				while (enumerator.MoveNext())
				{
					Reflection reflection = enumerator.Current;
					if (reflection.self.ShouldDelete())
					{
						toDelete.Add(reflection);
					}
				}
			}
			foreach (Reflection reflection2 in toDelete)
			{
				reflectableSprites.Remove(reflection2);
			}
		}

		private void Draw(ScaledSpriteBatch sb, Sprite parent, TextureSpriteRenderer render)
		{
			foreach (Reflection reflection in reflectableSprites)
			{
				if (!reflection.Disabled)
				{
					TextureSprite self = reflection.self;
					int spriteY = self.Y;
					// Drawing with offset 2 × distToFloor mirrors the sprite across the floor
					// line.
					int distToFloor = floorLevel - spriteY - self.offsetY;
					SpriteEffects flipped = self.flipped;
					float alpha = self.Alpha;
					float angle = self.angle;
					int x = 0;
					// The sprite's flip, angle and alpha are overwritten only for this draw and
					// restored right after, so its normal rendering is unaffected.
					float flippedAngle = -(float)Rad.Pi + self.angle;
					float reflectedAlpha = this.GetReflectedAlpha(self);
					self.IsFlipped = !self.IsFlipped;
					self.UnsafeSetAngle(-flippedAngle);
					self.Alpha = reflectedAlpha;
					self.TexRenderer.DrawSprite(sb, self, x, distToFloor + distToFloor);
					self.flipped = flipped;
					self.Alpha = alpha;
					self.angle = angle;
				}
			}
		}

		/// <summary>
		/// Alpha is 0.565 within fullBrightnessDist of the centre, then falls linearly toward 0 at
		/// maxDist, scaled by the sprite's alpha. With centre 100, full-brightness distance 100 and
		/// maxDist 200, a sprite at X 250 is 150 away, so amount is 0.5 and alpha is 0.2825.
		/// </summary>
		private float GetReflectedAlpha(Sprite sprite)
		{
			float maxAlpha = 0.565f;
			int distFromMiddle = Utility.Abs(sprite.X - middle);
			float reflectedAlpha;
			if (distFromMiddle < fullBrightnessDist)
			{
				reflectedAlpha = maxAlpha;
			}
			else
			{
				float amount = (float)(distFromMiddle - fullBrightnessDist) / (maxDist - fullBrightnessDist);
				reflectedAlpha = Tween.ByFunction(maxAlpha, 0f, amount, Tween.LinearTween);
			}
			reflectedAlpha *= sprite.Alpha;
			return reflectedAlpha;
		}
	}

	internal class Reflection : SpriteAnimator
	{
		/// <summary>
		/// When true, Draw skips this sprite's reflection.
		/// </summary>
		public bool Disabled;

		public Reflection(Level level, TextureSprite self) : base(level, self)
		{
		}
	}
}
