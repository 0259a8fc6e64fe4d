/*
 * Emits a slow cloud puff in front of the hero every 150 frames while the hero overlaps any of the
 * sprite's defined rectangles, with no damage or tint, and does nothing while the CurrentHat flag
 * is 3.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using GamedevUtility;
using Owlboy.GameMovements.ItemMovements;
using Owlboy.ScreenManagement.Animators;
using Owlboy.ScreenManagement;
using System;

namespace Owlboy.GameMovements.EnemyMovements
{
	public class ColdPoofArea : SpriteAnimator
	{
		int delay;
		Pool<ReuseSprite> cloudParticles;

		public ColdPoofArea(Level level, TextureSprite self)
		:base(level, self)
		{
			self.UpdateOffscreen = true;
		}

		public override void LoadAdditionalContent()
		{
			cloudParticles = level.sharedPools.Get("cloudParticles", 5, level.effects.PremakeCloudParticle);
			base.LoadAdditionalContent();
		}

		public override void Update(Sprite parent)
		{
			if (level.Flags["CurrentHat"] == 3) return;
			bool playerInside = false;

			foreach (var rect in self.definedRectangles)
			{
				if (level.hero.CollidesWith(rect))
				{
					playerInside = true;
					break;
				}
			}

			if (playerInside)
			{
				// delay starts at 0, so the first puff appears on the first frame inside. It is
				// not reset on exit, so the countdown resumes where it stopped.
				delay--;

				if (delay <= 0)
				{
					delay = 150;
					// The puff starts 8 pixels to the hero's facing side and 48 above, and moves
					// at angle 0, or at 180 degrees when the hero is flipped.
					var offsetX = 8;
					var dir = 0f;
					if (level.hero.IsFlipped)
					{
						offsetX = -8;
						dir = Geometry.Rad(180f);
					}
					var pos = new Vector2(level.hero.X + offsetX, level.hero.Y - 48);
					var cloud = cloudParticles.PlaceParticle(pos, level.spriteLayer);

					if (cloud.HasValue)
					{
						var cloudPart =  cloud.Value.MustGetAnimator<CloudParticle>();
						var spd = 0.25f + Utility.Randomize(0.1f);
						var vec = Geometry.ToVector(spd, dir);

						cloudPart.SetFriction(0.01f, 0.01f);
						cloudPart.SetVelocity(vec, 0.005f);
						cloudPart.self.angle = Geometry.Rad(90 * Utility.Randomize(4));
						cloudPart.self.zOrder = int.MaxValue;
					}
				}
			}
		}
	}
}
