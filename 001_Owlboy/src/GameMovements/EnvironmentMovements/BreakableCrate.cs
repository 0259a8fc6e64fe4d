/*
 * Makes a destructible crate that acts as an obstacle and an enemy target, and can reveal a pirate
 * hiding spot. When a "pirate" argument is given, the hiding spot is built in the constructor from
 * the crate's own defined rectangles; otherwise it is looked up by its "hidingSpot" name in
 * LoadAdditionalContent. Every breaking path ends in Break, which destroys the sprite and spawns
 * dust, debris and sounds.
 */
using GamedevUtility;
using Microsoft.Xna.Framework;
using Owlboy.GameMovements.BulletMovements;
using BulletMovement = Owlboy.GameMovements.BulletMovements.BulletMovement;
using Owlboy.GameMovements.EnemyMovements;
using Owlboy.GameMovements.Movements;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;
using Owlboy.Shaders;

namespace Owlboy.GameMovements.EnvironmentMovements
{
	public class BreakableCrate : BaseEnemyMovement
	{
		readonly Option<string> hidingSpotName;
		HidingSpot hidingSpot;

		public BreakableCrate(Level level, TextureSprite self, Arguments args)
			: base(level, self)
		{
			hidingSpotName = args.GetMaybe<string>("hidingSpot");
			var pirateName = args.GetMaybe<string>("pirate");
			// Building the hiding spot from the crate's own rectangles needs at least one defined
			// rectangle; with none, only the named lookup remains.
			if (pirateName.HasValue && self.definedRectangles != null && self.definedRectangles.Count > 0)
			{
				hidingSpot = new HidingSpot(level, self, pirateName.Value, self.definedRectangles);
			}

			if (Utility.IsNull(self.spriteID))
			{
				self.spriteID = "BreakableCrate" + GameInfo.UniqueSpriteId;
			}

			// Set collision rect definition
			if (self.origin == Vector2.Zero)
			{
				// Wasn't centered
				if (self.IsFlipped)
					self.SetCollisionDefinition(-self.Width, 0, self.Width, self.Height);
				else
					self.SetCollisionDefinition(0, 0, self.Width, self.Height);
			}
			else
			{
				// With a centered origin, the box spans half the width on each side and rises the
				// full height above the origin.
				self.SetCollisionDefinition(-self.Width / 2, -self.Height, self.Width, self.Height);
			}
			var rect = self.collisionDefinition;
			// The obstacle rectangle is 5 pixels smaller on every side, so a 40x30 collision box
			// blocks as 30x20.
			rect.Inflate(-5, -5);
			self.SetObstacleRect(rect);
			self.ObstacleEnabled = true;

			health = 3;

			self.Shader = new FullColorShader(_spriteHandler, Color.White);
			PermanentDeath = false;
			// A lower bottom edge gives a larger zOrder; a bottom of 500 yields -9500.
			self.zOrder = -(10000 - self.collisionRect.Bottom);
			level.AddToObstacleList(self);
			level.AddToEnemyList(self);
			level.AddToInteractors(this);
			knockBackAmount = 1;
		}

		public override void LoadAdditionalContent()
		{
			base.LoadAdditionalContent();
			if (hidingSpot == null)
			{
				if (hidingSpotName.HasValue)
					hidingSpot = level.storedSprites[hidingSpotName.Value].MustGetAnimator<HidingSpot>();
			}
			else
			{
				hidingSpot.LoadAdditionalContent();
			}
		}

		public override bool HurtEnemy(int damage, string action, SpriteAnimator otherMovement)
		{
			if (action == "anneWhack")
			{
				// The break direction follows the attacker's facing: 180 degrees when flipped,
				// otherwise 0.
				var angle = otherMovement.self.IsFlipped ? Geometry.Rad(180) : 0;
				level.effects.CreateHitLines(self.X, self.Y, 2);
				level.cam.SetWildShake(4, 0.2f, 3);
				Break(angle);
			}
			if (action == "PirateBullet" && otherMovement is PirateBullet)
			{
				var bullet = (PirateBullet)otherMovement;
				Break((float)bullet.GetAngle());
			}
			// The base handler still runs after Break.
			return base.HurtEnemy(damage, action, otherMovement);
		}

		public override void bulletDamage(BulletMovement bullet, Sprite parent, int damage, bool isProjectile, LightweightBullet newBullet = null)
		{
			if (bullet != null)
			{
				switch (bullet.GetBulletType)
				{
					// These bullets break the crate at once, whatever its health.
					case BulletType.GeddyHammer:
					case BulletType.SurvivorCrutch:
						Break(bullet.Angle);
						break;
					case BulletType.AlphonseLighter:
						break;
					default:
						// Example: at 3 health a 2-damage bullet leaves 1 and only shakes and
						// flashes the crate; the next such hit breaks it.
						health -= bullet.GetDamage(DamageResistance.None);
						if (health <= 0)
						{
							Break(bullet.Angle);
						}
						else
						{
							SetShakeAmount(3, 0);
							CreateHitSteamEffect(self.CenterX, self.CenterY, bullet.Angle, 180, 2, 8, null, 99999);
							AudioManager.PlaySound("breakableCrateHit", "sndHit");
							flashDelay = 7;
						}
						break;
				}
			}
			base.bulletDamage(bullet, parent, damage, isProjectile, newBullet);
		}

		public override void Update(Sprite parent)
		{
			base.Update(parent);

			UpdateFlashEffect();
		}

		public bool CollidesWith(Sprite sprite)
		{
			return self.CollidesWith(sprite);
		}

		public void Break(float angle)
		{
			if (hidingSpot != null)
			{
				hidingSpot.MakeVisibleToPirate();
			}
			for (var i = 0; i < 3; i++)
			{
				level.effects.CreateDustEffect(self.X, self.Y, 40, self.Layer);
			}
			self.destroy();
			AudioManager.PlaySound("breakableCrateBreak", "sndCrack");
			AudioManager.PlaySound("breakableCrateBreak", "sndExplosionSmall2");
			level.effects.CreateWoodDebris(self.CenterX, self.CenterY, self.Layer, 0, 15, 8, 180, 3, 2);
		}
	}
}
