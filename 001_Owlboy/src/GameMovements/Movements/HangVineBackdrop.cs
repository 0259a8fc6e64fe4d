/*
 * A background vine uses a single sprite's own animations instead of a separate animator, and it
 * has no flies to chase. Its collision box covers the sprite and reaches left of the origin when
 * the sprite is flipped. With a CaveWindManager in the level, animation 1 loops at a speed taken
 * from the wind. Otherwise, animation 1 plays when the hero first touches the vine or a non-fire
 * bullet hits it. Frame counts depend on which vine texture the sprite uses.
 */
using GamedevUtility;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Owlboy.GameMovements.EnemyMovements;
using Owlboy.ScreenManagement;

namespace Owlboy.GameMovements.Movements
{
	public class HangVineBackdrop : BaseEnemyMovement
	{
		bool soundPlayed;
		bool dangled;
		bool holdingOtus;

		int hp = 1;

		CaveWindManager windManager;
		float oldWindSpeed;

		public HangVineBackdrop(Level level, TextureSprite self)
		: base(level, self)
		{
			self.SetCollisionDefinition(self.collisionDefinition);
			if (self.IsFlipped)
			{
				// A flipped sprite is drawn to the left of its origin, so the box spans from
				// -Width to 0.
				self.SetCollisionDefinition(-self.Width, 0, self.Width, self.Height);
			}
			else
			{
				self.SetCollisionDefinition(0, 0, self.Width, self.Height);
			}

			self.CreateAnimations(level, 3);
			self.DefineAnimation(1, -1, 0, 0.12f, -1, ""); // idle

			// The vine1 texture has more frames than the other vine textures: 14 and 13 here
			// against 12 and 11.
			if (self.Texture == "levels\\dungeon2\\_vines\\vine1_48x89")
			{
				self.DefineAnimation(14, 0, 0, 0.12f, 2, ""); // ignite
				self.DefineAnimation(13, 0, 0, 0.12f, 0, ""); // dangle
			}
			else
			{
				self.DefineAnimation(12, 0, 0, 0.12f, 2, ""); // ignite
				self.DefineAnimation(11, 0, 0, 0.12f, 0, ""); // dangle
			}

			AlwaysPush = false;
			enemyDamage = 0;
			InvulnerableToPunch = true;

			if (self.spriteID.IsNull())
			{
				self.spriteID = "HangVine" + GameInfo.UniqueSpriteId;
			}
			level.AddToEnemyList(self);
		}

		public override void LoadAdditionalContent()
		{
			if (level.npcList.ContainsKey("CaveWindManager"))
			{
				windManager = level.npcList["CaveWindManager"].GetAnimator<CaveWindManager>();
				self.Animator.setAnimation(1, true, 0);

				// In wind mode, animation 1 loops over the texture's full frame count and starts
				// at a random frame.
				if (self.Texture == "levels\\dungeon2\\_vines\\vine1_48x89")
				{
					self.Animator.setAnimationDetails(1, 14, -1, 0, 0.12f, -1, "");
					self.Animator.CurrentFrame = 14.Randomize();
				}
				else
				{
					self.Animator.setAnimationDetails(1, 12, -1, 0, 0.12f, -1, "");
					self.Animator.CurrentFrame = 12.Randomize();
				}

				self.Animator.active = true;
			}

			base.LoadAdditionalContent();
		}

		public override void bulletDamage(BulletMovements.BulletMovement bullet, Sprite parent, int damage, bool isProjectile, BulletMovements.LightweightBullet newBullet = null)
		{
			// hp starts at 1, so only the first fire bullet takes this branch; after that hp is 0
			// and every bullet goes straight to the base handler.
			if (hp > 0)
			{
				bulletCollision = BulletCollisionType.Destroy;
				if (bullet.fireDamage > 0)
				{
					hp = 0;
					AudioManager.PlaySound("HangVineBackdropHit", "Flame");
				}
				else
				{
					// Non-fire bullets pass through and trigger Dangle.
					bulletCollision = BulletCollisionType.Nothing;
					Dangle();
				}
			}

			base.bulletDamage(bullet, parent, damage, isProjectile, null);
		}

		public override void Update(Sprite parent)
		{
			base.Update(parent);
			if (active)
			{
				if (windManager != null)
				{
					// The sway speed drops as wind rises: 0.2 - WindSpeed/35.
					self.Animator.setAnimationSpeed(1, 0.2f - windManager.WindSpeed / 35f);
				}
				else
				{
					// dangled makes a contact trigger once; it resets only when the hero's box
					// stops intersecting the vine.
					if (!dangled)
					{
						if (level.hero.collisionRect.Intersects(self.collisionRect))
						{
							Dangle();
						}
					}
					else
					{
						if (!level.hero.collisionRect.Intersects(self.collisionRect))
						{
							dangled = false;
						}
					}
				}
			}
		}

		public void Dangle()
		{
			// Dangle only starts from the idle animation 0.
			if (self.Animator.CurrentAnimation == 0)
			{
				dangled = true;
				self.Animator.setAnimation(1, true, 0);
			}
		}

		public override void OnDestroy(Sprite parent)
		{
			base.OnDestroy(parent);
			if (holdingOtus)
			{
				holdingOtus = false;
				level.heroMove.maxRunningSpeed = 3.0f;
			}
		}
	}
}
