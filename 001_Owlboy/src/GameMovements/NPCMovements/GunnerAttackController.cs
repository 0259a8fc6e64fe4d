/*
 * Weapons for a gunner character, each turning a firing position and angle into bullet sprites.
 * GunnerWeaponBase holds the level and the weapon sprite. GunnerWeaponGeddy adds a two-animation
 * sprite, a fixed origin, a shaker and the owning MechanicMovement, whose bullet layer, upgrade
 * flag and water fill the variants read. The Blue, Normal and Red variants follow the same steps
 * in CreateBullet: play a sound, spawn a muzzle flash, create the bullet and a flair, attach the
 * bullet's movement and animator, give it the next bullet id and register it. The bullet is
 * destroyed at once if it starts inside a solid tile, and each variant returns a list holding that
 * one bullet.
 */
using System.Collections.Generic;
using GamedevUtility;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Owlboy.GameMovements.BulletMovements;
using Owlboy.GameMovements.EnemyMovements;
using Owlboy.GameMovements.Movements;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;
using Owlboy.ScreenManagement.SpriteClasses;
using Owlboy.Shaders;

namespace Owlboy.GameMovements.NPCMovements {
	public abstract class GunnerWeaponBase {
		protected Level level;
		public TextureSprite self { get; protected set; }

		/// <summary>
		/// Returns the bullets spawned for one shot, so a weapon could create several. pos is the
		/// spawn point and angle becomes the bullet's rotation.
		/// </summary>
		public abstract List<TextureSprite> CreateBullet(Point pos, float angle);

		protected GunnerWeaponBase(Level level, TextureSprite self) {
			this.level = level;
			this.self = self;
		}
	}

	public abstract class GunnerWeaponGeddy : GunnerWeaponBase {
		protected MechanicMovement geddyMove;
		public GeddyWeaponSystem weaponSystem { get; protected set; }
		public ShakerMovement shakeMove { get; private set; }

		protected GunnerWeaponGeddy(Level level, TextureSprite self, MechanicMovement geddyMove) : base(level, self) {
			self.CreateAnimations(level, 2, false, null);
			// The weapon sprite turns about the point (3, 12).
			self.origin = new Vector2(3f, 12f);
			shakeMove = new ShakerMovement(level, self);
			self.AddAnimator(shakeMove);
			this.geddyMove = geddyMove;
		}
	}

	/// <summary>
	/// Fires a single GeddyBulletCharged shot, tinted pale blue, in the Charge weapon system.
	/// </summary>
	public class GunnerWeaponGeddyBlue : GunnerWeaponGeddy {
		public GunnerWeaponGeddyBlue(Level level, TextureSprite self, MechanicMovement geddyMove) : base(level, self, geddyMove) {
			weaponSystem = GeddyWeaponSystem.Charge;
		}

		public override List<TextureSprite> CreateBullet(Point pos, float angle) {
			AudioManager.PlaySound("GeddyWeaponBlueCharge", "sndBulletChargeShot");
			// The muzzle flash gets a random rotation and removes itself through
			// FadeOutAndDestroy.
			TextureSprite muzzleFlash = TextureSprite.CreateSprite(level, "Effects\\muzzle2_27x101", 27, 101, pos.X, pos.Y, level.spriteLayer);
			muzzleFlash.AddAnimator(new FadeOutAndDestroy(level.sprites, 0.33f, muzzleFlash));
			muzzleFlash.angle = Geometry.Rad(Utility.Randomize(360));
			muzzleFlash.setOriginMiddle();
			muzzleFlash.zOrder = 9999999;
			TextureSprite bullet = TextureSprite.CreateSprite(level, "Bullets\\sprMechanicBulletCharged_49x27_strip5", 49, 27, pos.X, pos.Y, geddyMove.BulletLayer);
			// 32x32 collision box centred on the bullet, because the origin is set to the middle
			// on the next line.
			bullet.SetCollisionDefinition(new Rectangle(-16, -16, 32, 32));
			bullet.setOriginMiddle();
			bullet.Tint = new Color(180, 180, 255);
			bullet.zOrder = 9999999;
			bullet.UpdateOffscreen = true;
			bullet.angle = angle;
			// The flair is a separate animated sprite at the muzzle with a random rotation, and it
			// is not returned to the caller.
			TextureSprite flair = TextureSprite.CreateSprite(level, "Effects\\flairGreen_35x37_strip12", 35, 37, pos.X, pos.Y, geddyMove.BulletLayer);
			flair.setOriginMiddle();
			flair.angle = Utility.ToRadians(Utility.Randomize(360));
			flair.AddAnimator(new LightweightAnimator(level, flair, 12, 0.1f, true, false));
			flair.Tint = new Color(180, 180, 255);
			GeddyBulletCharged bulletMove = new GeddyBulletCharged(level, bullet, false, false, 25);
			bullet.AddAnimator(bulletMove);
			bullet.AddAnimator(new LightweightAnimator(level, bullet, 5, 0.1f, false, true));
			// The level counter is incremented first, so each bullet gets a distinct id such as
			// "bullet12".
			level.currentBulletId++;
			bullet.spriteID = "bullet" + level.currentBulletId;
			bullet.AddToBulletList(level);
			// A bullet spawned inside a solid tile plays its destroy effect and is removed
			// straight away, yet it is still returned in the list.
			if (level.col.IsObstacleTile(bullet.X, bullet.Y, level.collisions)) {
				bulletMove.CreateDestroyEffect();
				bullet.destroy();
			}
			return new List<TextureSprite> {
				bullet
			};
		}
	}

	public class GunnerWeaponGeddyNormal : GunnerWeaponGeddy {
		public GunnerWeaponGeddyNormal(Level level, TextureSprite self, MechanicMovement geddyMove) : base(level, self, geddyMove) {
			weaponSystem = GeddyWeaponSystem.Normal;
			// Draws one zOrder step above the owner's sprite.
			self.zOrder = geddyMove.self.zOrder + 1;
		}

		public override List<TextureSprite> CreateBullet(Point pos, float angle) {
			// Picks one of the numbered small laser sounds at random.
			int laserNumber = 1 + Utility.Randomize(4);
			AudioManager.PlaySound("GeddyWeaponNormalCreate", "laserSml" + laserNumber, 2f);
			TextureSprite muzzleFlash = TextureSprite.CreateSprite(level, "Effects\\muzzle2_27x101", 27, 101, pos.X, pos.Y, level.spriteLayer);
			muzzleFlash.AddAnimator(new FadeOutAndDestroy(level.sprites, 0.33f, muzzleFlash));
			muzzleFlash.angle = Geometry.Rad(Utility.Randomize(360));
			muzzleFlash.setOriginMiddle();
			muzzleFlash.zOrder = 9999999;
			TextureSprite bullet;
			// Upgraded shots use a larger sprite and a 20x20 box instead of 16x16.
			if (geddyMove.GeddyUpgraded) {
				bullet = TextureSprite.CreateSprite(level, "Bullets\\sprRoundBulletUpgrade_14x8_strip8", 14, 8, pos.X, pos.Y, geddyMove.BulletLayer);
				bullet.SetCollisionDefinition(new Rectangle(-10, -10, 20, 20));
			} else {
				bullet = TextureSprite.CreateSprite(level, "Bullets\\sprRoundBullet_8x8_strip8", 8, 8, pos.X, pos.Y, geddyMove.BulletLayer);
				bullet.SetCollisionDefinition(new Rectangle(-8, -8, 16, 16));
			}
			bullet.setOriginMiddle();
			bullet.zOrder = 9999999;
			bullet.UpdateOffscreen = true;
			bullet.angle = angle;
			TextureSprite flair = TextureSprite.CreateSprite(level, "Effects\\flairGreen_35x37_strip12", 35, 37, pos.X, pos.Y, geddyMove.BulletLayer);
			flair.setOriginMiddle();
			flair.angle = Utility.ToRadians(Utility.Randomize(360));
			flair.AddAnimator(new LightweightAnimator(level, flair, 12, 0.05f, true, false));
			// Base speed 15 and fade-in 8; upgraded shots get 18 and 12.
			int speed = 15;
			float fadeInSpeed = 8f;
			if (geddyMove.GeddyUpgraded) {
				speed = 18;
				fadeInSpeed = 12f;
			}
			GeddyRoundBullet bulletMove = new GeddyRoundBullet(level, bullet, false, false, speed, fadeInSpeed);
			bullet.AddAnimator(bulletMove);
			bullet.AddAnimator(new LightweightAnimator(level, bullet, 8, 0.1f, false, true));
			level.currentBulletId++;
			bullet.spriteID = "bullet" + level.currentBulletId;
			bullet.AddToBulletList(level);
			if (level.col.IsObstacleTile(bullet.X, bullet.Y, level.collisions)) {
				bulletMove.CreateDestroyEffect();
				bullet.destroy();
			}
			// While the owner's water module holds any fill, each shot sprays water, calls
			// UseWaterFill on the owner, gains 10 water damage and is tinted blue along with its
			// flair.
			if (geddyMove.WaterModuleFill > 0f) {
				level.effects.CreateWaterParticleSpray(pos.X, pos.Y, 20, 0f, 360f, 16, 2f, 3f, 0.2f, 0.025f, 0.05f, 0, 2f, 0f);
				geddyMove.UseWaterFill();
				bulletMove.AsBulletMovement.waterDamage = 10;
				bullet.Tint = new Color(64, 64, 255);
				AudioManager.PlaySound("GeddyWeaponNormalFillWaterModule", "splashShort");
				flair.Tint = new Color(64, 64, 255);
			}
			return new List<TextureSprite> {
				bullet
			};
		}
	}

	/// <summary>
	/// Rapid weapon system: a plain round bullet driven by GeddyRoundBulletRed.
	/// </summary>
	public class GunnerWeaponGeddyRed : GunnerWeaponGeddy {
		public GunnerWeaponGeddyRed(Level level, TextureSprite self, MechanicMovement geddyMove) : base(level, self, geddyMove) {
			weaponSystem = GeddyWeaponSystem.Rapid;
		}

		public override List<TextureSprite> CreateBullet(Point pos, float angle) {
			AudioManager.PlaySound("GeddyWeaponRedCreate", "laserHvy1", 3f + Utility.Randomize(2f));
			TextureSprite muzzleFlash = TextureSprite.CreateSprite(level, "Effects\\muzzle2_27x101", 27, 101, pos.X, pos.Y, level.spriteLayer);
			muzzleFlash.AddAnimator(new FadeOutAndDestroy(level.sprites, 0.33f, muzzleFlash));
			muzzleFlash.angle = Geometry.Rad(Utility.Randomize(360));
			muzzleFlash.setOriginMiddle();
			muzzleFlash.zOrder = 9999999;
			TextureSprite bullet = TextureSprite.CreateSprite(level, "Bullets\\sprRoundBullet_8x8_strip8", 8, 8, pos.X, pos.Y, geddyMove.BulletLayer);
			bullet.SetCollisionDefinition(new Rectangle(-8, -8, 16, 16));
			bullet.setOriginMiddle();
			bullet.zOrder = 9999999;
			bullet.UpdateOffscreen = true;
			bullet.angle = angle;
			TextureSprite flair = TextureSprite.CreateSprite(level, "Effects\\flairGreen_35x37_strip12", 35, 37, pos.X, pos.Y, geddyMove.BulletLayer);
			flair.setOriginMiddle();
			flair.angle = Utility.ToRadians(Utility.Randomize(360));
			flair.AddAnimator(new LightweightAnimator(level, flair, 12, 0.05f, true, false));
			// Unlike the flairs of the other variants, this flair gets a hue shader, which is
			// loaded and switched on here.
			flair.Shader = new HueShader(level.sprites, 6.7f, true);
			flair.Shader.LoadEffect();
			flair.TexRenderer.SetUseEffect(true);
			GeddyRoundBulletRed bulletMove = new GeddyRoundBulletRed(level, bullet);
			bullet.AddAnimator(bulletMove);
			bullet.AddAnimator(new LightweightAnimator(level, bullet, 8, 0.1f, false, true));
			level.currentBulletId++;
			bullet.spriteID = "bullet" + level.currentBulletId;
			bullet.AddToBulletList(level);
			if (level.col.IsObstacleTile(bullet.X, bullet.Y, level.collisions)) {
				bulletMove.CreateDestroyEffect();
				bullet.destroy();
			}
			return new List<TextureSprite> {
				bullet
			};
		}
	}
}
