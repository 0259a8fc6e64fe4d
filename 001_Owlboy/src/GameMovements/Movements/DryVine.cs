/*
 * A barbed vine that can be burned away. A fire bullet touching its pixels, or a fireBlast action,
 * calls Burn. Burn stops contact damage, queues a delayed burn for each other dry vine whose
 * collision rectangle overlaps this one, and removes its defined collision rectangle and the
 * thorns there. While it burns, each update darkens the tint and throws flame and smoke particles.
 * Once the tint is black it fades the alpha, then destroys the sprite with a dust burst.
 */
using GamedevUtility;
using Microsoft.Xna.Framework;
using Owlboy.GameMovements.BulletMovements;
using Owlboy.GameMovements.EnemyMovements;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;

namespace Owlboy.GameMovements.Movements
{
	public class DryVine : BarbedVine
	{
		readonly Pool<ReuseSprite> flameParticles;
		StratoThornsManager thornsManager;
		bool isBurning;
		Vector2 centerPos;
		SpriteList flameLayer;

		float tintValue = 255;

		public DryVine(Level level, TextureSprite self) : base(level, self)
		{
			// The collision definition is the full drawn rectangle made relative to the sprite
			// position, so collisionRect covers the whole image.
			Rectangle sr = self.RealDestRect;
			sr.Offset(-self.X, -self.Y);
			self.SetCollisionDefinition(sr);

			// centerPos is taken once here, and every burning effect is placed around it.
			centerPos = self.collisionRect.Center.AsVector2();

			sndReflect = "jumpHard";

			// Unnamed vines get a generated spriteID before being added to the enemy list.
			if (self.spriteID.IsNull())
				self.spriteID = "dryVine" + GameInfo.UniqueSpriteId;

			Stationary = true;
			level.AddToEnemyList(self);
			flameLayer = self.Layer;

			// Flame particles come from a level-wide shared pool keyed flameBurst, sized 50 and
			// filled with PremakeFlameBurst.
			flameParticles = level.sharedPools.Get("flameBurst", 50, level.effects.PremakeFlameBurst);
		}

		public override void LoadAdditionalContent()
		{
			base.LoadAdditionalContent();
			// Registering as interactive is what lets Burn on a neighbouring vine find this one
			// through GetInteractiveAnimators.
			level.Interactors.AddToInteractiveList(this);
			if (level.layerDictionary.ContainsKey("torchFlameLayer"))
				flameLayer = level.layerDictionary["torchFlameLayer"];
			thornsManager = level.GetAnimator<StratoThornsManager>("ThornsManager");
		}

		public override void Update(Sprite parent)
		{
			base.Update(parent);

			if (isBurning)
			{
				// The tint falls from 255 by 5 per tick, so it reaches 0 after 51 burning ticks;
				// the ignite sound plays once, on that tick.
				if (tintValue > 0)
				{
					tintValue -= 5;

					if (tintValue <= 0f)
					{
						AudioManager.PlaySound("DryVineIgnite", "flameSpark", -6f);
						tintValue = 0;
					}

					int tintValInt = (int)tintValue;
					self.Tint = new Color(tintValInt, tintValInt, tintValInt);
				}

				if (level.ticks % 5 == 0)
				{
					// Each offset is 24 minus a random value up to 48, which scatters particles
					// roughly 24 pixels either side of the centre.
					Vector2 effectPos = centerPos +
					new Vector2(24 - Utility.Randomize(48),
					24 - Utility.Randomize(48));
					flameParticles.PlaceParticle(effectPos, flameLayer);

					effectPos = centerPos +
					new Vector2(24 - Utility.Randomize(48),
					24 - Utility.Randomize(48));
					level.effects.CreateSmallSmoke(effectPos, self.Layer);
					SetShakeAmount(2, 2, true);
				}

				if (level.ticks % 10 == 0)
				{
					AudioManager.PlaySound("DryVineBurning", "kickoff");
					level.MainGameFrame.SetScreenFlashEffect(Color.Red, .25f, .025f);
				}

				// Once the tint is black, alpha drops .05 per tick; from full alpha that is about
				// ten ticks to 0.5, when the dust burst plays and the sprite is destroyed.
				if (tintValue <= 0)
				{
					self.Alpha -= .05f;

					if (self.Alpha <= 0.5f)
					{
						Point effectPos = centerPos.AsPoint();
						for (int i = 0; i < 10; i++)
						{
							Rad angle = new Rad(Geometry.Rad(Utility.Randomize(360f)));
							float randomSpeed = 8 + Utility.Randomize(16f);
							float randomScale = .25f + Utility.Randomize(1.25f);
							level.effects.CreateDustEffectInDirection(effectPos.X, effectPos.Y, angle, randomSpeed, randomScale, level.spriteLayer, -.05f, .75f, 1f, .05f);
						}

						self.destroy();
					}
				}
			}
		}

		public override void bulletDamage(BulletMovements.BulletMovement bullet, Sprite parent, int damage, bool isProjectile, LightweightBullet newBullet = null)
		{
			// A burning vine no longer reacts to bullets here, though the base handler still runs.
			if (!isBurning)
			{
				if (bullet.fireDamage > 0)
				{
					// A fire bullet must pass the pixel-precise check, not just overlap the vine's
					// rectangle.
					bool collideCheck = collision.CollidesWith(bullet.self.collisionRect);

					if (collideCheck)
					{
						AudioManager.PlaySound("DryVineHitByFlame", "impact");
						Burn();
					}
				}
				else
				{
					// Other bullets that still deal damage after fire resistance are reflected,
					// with shake and sound, unless the vine is already shaking from an earlier
					// hit.
					int reflectDamage = bullet.GetDamage(DamageResistance.Fire);

					if (reflectDamage > 0)
					{
						if (this.shakeX <= 0)
						{
							bulletCollision = BulletCollisionType.Reflect;
							SetShakeAmount(2, 2, true);
							AudioManager.PlaySound("DryVineReflect", "jumpHard");
						}
					}
				}
			}
			base.bulletDamage(bullet, parent, damage, isProjectile, newBullet);
		}

		public override bool HurtEnemy(int damage, string action, SpriteAnimator otherMovement)
		{
			// Only fireBlast is handled; every other action returns false without calling the base
			// handler.
			if (action == "fireBlast")
			{
				if (!isBurning)
				{
					AudioManager.PlaySound("DryVineHitByFlame", "impact");
					Burn();
				}

				return true;
			}
			return false;
		}

		void Burn()
		{
			// The isBurning guard makes Burn run only once, so the spread cannot bounce back and
			// forth between overlapping vines.
			if (isBurning == false)
			{
				isBurning = true;

				isDangerous = false;
				this.InvulnerableToPunch = true;

				Point effectPos = centerPos.AsPoint();
				for (int i = 0; i < 10; i++)
				{
					Rad angle = new Rad(Geometry.Rad(Utility.Randomize(360f)));
					float randomSpeed = 8 + Utility.Randomize(16f);
					float randomScale = .25f + Utility.Randomize(1.25f);

					level.effects.CreateDustEffectInDirection(effectPos.X, effectPos.Y, angle, randomSpeed, randomScale, level.spriteLayer, -.05f, .75f, 1f, .05f);
				}

				level.MainGameFrame.SetScreenFlashEffect(Color.Red, .25f, .025f);

				// Each overlapping vine that is not yet burning gets its Burn queued after a delay
				// of 15, so fire moves along a chain one vine at a time.
				self.ObstacleEnabled = false;
				var dryVines = level.GetInteractiveAnimators<DryVine>();
				foreach (DryVine v in dryVines)
				{
					if (v.self.collisionRect.Intersects(self.collisionRect) &&
					v.isBurning == false && v.self != self)
					{
						v.BurnAfterAWhile(v);
					}
				}

				// The first defined rectangle is removed from the level collisions, and
				// thornsManager drops the thorns in that same rectangle.
				if (self.definedRectangles != null)
				{
					Rectangle rect = self.definedRectangles[0];
					level.RemoveCollisions(rect);

					thornsManager.RemoveThorns(rect);
				}
			}
		}

		void BurnAfterAWhile(DryVine vine)
		{
			Delay(15, vine.Burn);
		}
	}
}
