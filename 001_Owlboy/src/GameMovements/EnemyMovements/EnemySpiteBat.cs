/*
 * A bat enemy that walks along a floor, wall or ceiling chosen by its start angle, fires five
 * spikes when the hero comes near, and, while the level is airlocked, wakes up and flies after the
 * hero. The constructor builds five animations on its own animator and snaps the sprite against
 * the matching surface. Update then switches behaviour on the current animation index, which acts
 * as its state: 4 is the one-frame start pose, 1 walking, 2 attacking, 3 waking and 0 flying. The
 * gravity's collision flags, refreshed by the level's Check calls, decide when it turns round or
 * stops.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Owlboy.GameMovements.Movements;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;
using Owlboy.ScreenManagement.SpriteClasses;

namespace Owlboy.GameMovements.EnemyMovements
{
	public class EnemySpiteBat : BaseEnemyMovement
	{
		private readonly Gravity gravity;

		private readonly TextureSpriteAnimator anims;
		private TextureSprite hero;
		private int walkCooldown;
		private bool projectileLaunched;

		public EnemySpiteBat(SpriteHandler sprHandler, TextureSprite self, float angle, Gravity gravity) : base(sprHandler, self)
		{
			this.gravity = gravity;
			enemyDamage = 25;
			hero = level.hero;
			anims = new TextureSpriteAnimator(sprHandler, 5);
			// Each slot gets a frame count and a speed, and animation 4, a single frame, plays
			// first.
			anims.setAnimationDetails(0, 6, -1, 0, 0.12f, -1, "", 0, null);
			anims.setAnimationDetails(1, 8, -1, 0, 0.12f, -1, "", 0, null);
			anims.setAnimationDetails(2, 8, 0, 0, 0.1f, -1, "", 0, null);
			anims.setAnimationDetails(3, 4, 0, 0, 0.12f, -1, "", 0, null);
			anims.setAnimationDetails(4, 1, 0, 0, 0.12f, -1, "", 0, null);
			anims.setAnimation(4, true, 0);
			anims.active = true;
			self.AddAnimator(anims);
			self.angle = MathHelper.ToRadians(angle);
			// Only angle 0 leaves gravity on to drop the bat. Angle 180 moves it up one pixel at a
			// time until the top check reports contact, 90 moves it left until the left check
			// does, and every other angle moves it right.
			if (angle == 0f || angle == 180f)
			{
				if (angle == 0f)
				{
					gravity.active = true;
					return;
				}
				while (!gravity.collision[1])
				{
					self.Y--;
					level.col.CheckTop(self, gravity, null);
				}
				return;
			}
			else if (angle == 90f)
			{
				while (!gravity.collision[2])
				{
					self.X--;
					level.col.CheckLeft(self, gravity, null);
				}
				return;
			}
			else
			{
				while (!gravity.collision[0])
				{
					self.X++;
					level.col.CheckRight(self, gravity, null);
				}
			}
		}

		public override void Update(Sprite parent)
		{
			base.Update(parent);
			if (!active || !level.CheckEnemyEnabled(parent))
			{
				return;
			}
			if (level.sprGunner != null && parent.collisionRect.Intersects(level.sprGunner.collisionRect))
			{
				level.CurrentGunnerMovement.TeleportOutOfDanger();
			}
			// In airlocked mode, a bat in the start pose or walking begins waking when the hero
			// comes within 128 units. Once the waking animation ends, it flies with angle 0 and
			// gravity off.
			if (level.airlocked)
			{
				if (anims.CurrentAnimation == 1 || anims.CurrentAnimation == 4)
				{
					Vector2 heroPos = new Vector2(hero.X, hero.Y);
					Vector2 batPos = new Vector2(self.X, self.Y);
					if (Vector2.Distance(heroPos, batPos) < 128f)
					{
						anims.setAnimation(3, true, 0);
					}
				}
				if (anims.CurrentAnimation == 3 && anims.AnimationFinished)
				{
					anims.setAnimation(0, true, 0);
					self.angle = 0f;
					gravity.active = false;
				}
				// Flying chases the hero one pixel per axis per frame, settling 42 units above the
				// hero, and flips to face the direction it moves.
				if (anims.CurrentAnimation == 0)
				{
					if (hero.X < self.X)
					{
						self.X--;
						parent.flipped = SpriteEffects.None;
					}
					if (hero.X > self.X)
					{
						self.X++;
						parent.flipped = SpriteEffects.FlipHorizontally;
					}
					if (hero.Y < self.Y + 42)
					{
						self.Y--;
					}
					if (hero.Y > self.Y + 42)
					{
						self.Y++;
						return;
					}
				}
			}
			else
			{
				// Leaving airlocked mode mid-flight drops it straight back to the start pose with
				// gravity on.
				if (anims.CurrentAnimation == 0)
				{
					anims.setAnimation(4, true, 0);
					gravity.active = true;
					return;
				}
				// The spike volley fires once on frame 3 of the attack. projectileLaunched stays
				// set until another frame is shown, so a frame held across several updates fires
				// only once.
				if (anims.CurrentAnimation == 2 && anims.CurrentFrame == 3)
				{
					if (!projectileLaunched)
					{
						// Angles are in degrees added to the bat's own angle, spreading five
						// spikes 45 degrees apart from 180 to 360.
						CreateSpikeProjectile(270);
						CreateSpikeProjectile(225);
						CreateSpikeProjectile(315);
						CreateSpikeProjectile(180);
						CreateSpikeProjectile(360);
						projectileLaunched = true;
					}
				}
				else
				{
					projectileLaunched = false;
				}
				// After an attack nothing else runs for 120 frames; walkCooldown counts down only
				// while the level is not airlocked.
				if (walkCooldown > 0)
				{
					walkCooldown--;
					return;
				}
				Vector2 heroPos = new Vector2(hero.X, hero.Y);
				Vector2 batPos = new Vector2(self.X, self.Y);
				if (Vector2.Distance(heroPos, batPos) < 128f)
				{
					anims.setAnimation(2, true, 0);
					walkCooldown = 120;
					return;
				}
				// The four checks refresh gravity.collision before the walking code reads it.
				level.col.CheckLeft(self, gravity, null);
				level.col.CheckRight(self, gravity, null);
				level.col.CheckTop(self, gravity, null);
				level.col.CheckBottom(self, gravity, null);
				// Each overlapping turner flips facing, so overlapping two flips it twice and
				// leaves facing unchanged.
				foreach (EnemyTurner enemyTurner in level.enemyTurnerList)
				{
					if (self.collisionRect.Intersects(enemyTurner.self.collisionRect))
					{
						if (self.flipped == SpriteEffects.None)
						{
							self.flipped = SpriteEffects.FlipHorizontally;
						}
						else
						{
							self.flipped = SpriteEffects.None;
						}
					}
				}
				// The angle in whole degrees picks the surface flag it needs: 3 at 0, 2 at 90, 1
				// at 180 and 0 at 270. Without that flag it does nothing. Otherwise it walks one
				// pixel per frame and turns round instead of moving when the flag ahead is set.
				switch ((int)MathHelper.ToDegrees(parent.angle))
				{
					case 0:
						if (!gravity.collision[3])
						{
							return;
						}
						if (anims.CurrentAnimation != 1)
						{
							anims.setAnimation(1, true, 0);
						}
						if (self.flipped == SpriteEffects.FlipHorizontally)
						{
							if (gravity.collision[0])
							{
								self.flipped = SpriteEffects.None;
								return;
							}
							self.X++;
							return;
						}
						else
						{
							if (gravity.collision[2])
							{
								self.flipped = SpriteEffects.FlipHorizontally;
								return;
							}
							self.X--;
							return;
						}
					case 90:
						if (!gravity.collision[2])
						{
							return;
						}
						if (anims.CurrentAnimation != 1)
						{
							anims.setAnimation(1, true, 0);
						}
						if (self.flipped == SpriteEffects.None)
						{
							if (gravity.collision[1])
							{
								self.flipped = SpriteEffects.FlipHorizontally;
								return;
							}
							self.Y--;
							return;
						}
						else
						{
							if (gravity.collision[3])
							{
								self.flipped = SpriteEffects.None;
								return;
							}
							self.Y++;
							return;
						}
					case 180:
						if (!gravity.collision[1])
						{
							return;
						}
						if (anims.CurrentAnimation != 1)
						{
							anims.setAnimation(1, true, 0);
						}
						if (self.flipped == SpriteEffects.None)
						{
							if (gravity.collision[0])
							{
								self.flipped = SpriteEffects.FlipHorizontally;
								return;
							}
							self.X++;
							return;
						}
						else
						{
							if (gravity.collision[2])
							{
								self.flipped = SpriteEffects.None;
								return;
							}
							self.X--;
							return;
						}
					case 270:
						if (gravity.collision[0])
						{
							if (anims.CurrentAnimation != 1)
							{
								anims.setAnimation(1, true, 0);
							}
							if (self.flipped == SpriteEffects.FlipHorizontally)
							{
								if (gravity.collision[1])
								{
									self.flipped = SpriteEffects.None;
									return;
								}
								self.Y--;
								return;
							}
							else
							{
								if (gravity.collision[3])
								{
									self.flipped = SpriteEffects.FlipHorizontally;
									return;
								}
								self.Y++;
							}
						}
						break;
				}
			}
		}

		/// <summary>
		/// Spawns a separate, centred 17 by 9 spike sprite at the bat's position, moving at speed 4
		/// along the given angle added to the bat's angle.
		/// </summary>
		public void CreateSpikeProjectile(float projectileAngle)
		{
			TextureSprite e = new TextureSprite(_spriteHandler, "Levels\\Dungeon3\\sprSpiteBatSpike_17x9", 17, 9);
			e.SpriteRenderer.loadTexture();
			e.setOriginMiddle();
			e.AddAnimator(new EnemyProjectile(_spriteHandler, e, self.X, self.Y, self.angle + MathHelper.ToRadians(projectileAngle), 4f, 20));
			level.spriteLayer.AddSprite(e);
		}
	}
}
