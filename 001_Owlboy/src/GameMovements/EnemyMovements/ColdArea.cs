/*
 * While the hero overlaps any of the sprite's defined rectangles, this area moves a shared tint
 * value toward blue on the hero and the health bar. Once the tint reaches its floor, it hurts the
 * hero at a fixed frame interval, and every fourth hit also shakes the bar and puffs a cloud.
 * Leaving the area resets the bar shake once and fades the tint back to white. Nothing runs while
 * the CurrentHat flag is 3.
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
	public class ColdArea : SpriteAnimator
	{
		int hurtTimer;
		int soundDelay;
		bool isInside;
		/// <summary>
		/// Red and green tint channel: 255 gives white through Color(t, t, 255), and lower values
		/// make the hero bluer.
		/// </summary>
		byte t = 255;
		Pool<ReuseSprite> cloudParticles;

		public ColdArea(Level level, TextureSprite self)
		:base(level, self)
		{
			self.UpdateOffscreen = true;
		}

		public override void LoadAdditionalContent()
		{
			cloudParticles = level.sharedPools.Get("cloudParticles", 75, level.effects.PremakeCloudParticle);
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
				isInside = true;
				t = Utility.StepTowards(t, (byte)1, (byte)150);

				// Damage starts only once the tint is at or below 150. Because hurtTimer starts at
				// 0, the first hurt lands on that same frame.
				if (t <= 150)
				{
					t = 150;
					hurtTimer--;

					if (hurtTimer <= 0)
					{
						level.guiUpdater.healthBar.SetShakeMagnitude(1);
					
						// soundDelay starts at 0, so the first hurt takes this branch. After the
						// reset to 4, the next three hurts count down to 3, 2 and 1 and take the
						// plain branch, so with hurtTimer at 15 this shaking hit recurs every 60
						// frames.
						soundDelay--;
						if(soundDelay <= 0)
						{
							level.guiUpdater.healthBar.SetWillShake(true);
							level.heroMove.HurtPlayer(3, false, true, false, 0, null, 0, 0, 0, 0, false, "turn1", false);
							soundDelay = 4;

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
								var spd = 0.5f + Utility.Randomize(0.25f);
								var vec = Geometry.ToVector(spd, dir);

								cloudPart.SetFriction(0.01f, 0.01f);
								cloudPart.SetVelocity(vec, 0.01f);
								cloudPart.SetRotateSpeed(Geometry.Rad(1f + Utility.Randomize(1f)));
								cloudPart.self.zOrder = int.MaxValue;
							}
						}
						else
						{
							level.guiUpdater.healthBar.SetWillShake(false);
							level.heroMove.HurtPlayer(3, false, true, false);
						}

						hurtTimer = 15;
					}
				}

				var color = new Color(t, t, 255);
				level.hero.Tint = color;
				level.guiUpdater.healthBar.SetBarTint(t, t, 255);
			}
			else
			{
				// isInside makes this shake reset run once per exit rather than on every frame
				// spent outside.
				if (isInside)
				{
					isInside = false;
					level.guiUpdater.healthBar.SetWillShake(false);
					level.guiUpdater.healthBar.SetShakeMagnitude(4);
				}
				
				//Fade from blue to white
				if (t < 255)
				{
					t = Utility.StepTowards(t, (byte)2, (byte)255);
					var color = new Color(t, t, 255);
					level.guiUpdater.healthBar.SetBarTint(t, t, 255);
					level.hero.Tint = color;
				}
			}
		}
	}
}
