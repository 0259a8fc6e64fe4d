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
	/// <summary>
	/// A gun that creates its shots at a point and angle and returns the sprites it made.
	/// </summary>
	public abstract class GunnerWeaponBase {
		protected Level level;
		public TextureSprite self { get; protected set; }

		public abstract List<TextureSprite> CreateBullet(Point pos, float angle);

		protected GunnerWeaponBase(Level level, TextureSprite self) {
			this.level = level;
			this.self = self;
		}
	}

	/// <summary>
	/// Shared setup for the companion's guns: two animations, pivot at (3, 12), and a shaker.
	/// </summary>
	public abstract class GunnerWeaponGeddy : GunnerWeaponBase {
		protected MechanicMovement geddyMove;
		public GeddyWeaponSystem weaponSystem { get; protected set; }
		public ShakerMovement shakeMove { get; private set; }

		protected GunnerWeaponGeddy(Level level, TextureSprite self, MechanicMovement geddyMove) : base(level, self) {
			self.CreateAnimations(level, 2, false, null);
			self.origin = new Vector2(3f, 12f);
			shakeMove = new ShakerMovement(level, self);
			self.AddAnimator(shakeMove);
			this.geddyMove = geddyMove;
		}
	}

	public class GunnerWeaponGeddyBlue : GunnerWeaponGeddy {
		public GunnerWeaponGeddyBlue(Level level, TextureSprite self, MechanicMovement geddyMove) : base(level, self, geddyMove) {
			weaponSystem = GeddyWeaponSystem.Charge;
		}

		/// <summary>
		/// Charged shot: one-off muzzle flash, bullet with a 32x32 hitbox at speed 25, and a
		/// looping flair.
		/// </summary>
		public override List<TextureSprite> CreateBullet(Point pos, float angle) {
			AudioManager.PlaySound("GeddyWeaponBlueCharge", "sndBulletChargeShot");
			TextureSprite textureSprite = TextureSprite.CreateSprite(level, "Effects\\muzzle2_27x101", 27, 101, pos.X, pos.Y, level.spriteLayer);
			textureSprite.AddAnimator(new FadeOutAndDestroy(level.sprites, 0.33f, textureSprite));
			textureSprite.angle = Geometry.Rad(Utility.Randomize(360));
			textureSprite.setOriginMiddle();
			// Very high zOrder draws the flash and bullet above the other sprites.
			textureSprite.zOrder = 9999999;
			TextureSprite textureSprite2 = TextureSprite.CreateSprite(level, "Bullets\\sprMechanicBulletCharged_49x27_strip5", 49, 27, pos.X, pos.Y, geddyMove.BulletLayer);
			textureSprite2.SetCollisionDefinition(new Rectangle(-16, -16, 32, 32));
			textureSprite2.setOriginMiddle();
			textureSprite2.Tint = new Color(180, 180, 255);
			textureSprite2.zOrder = 9999999;
			// Bullets keep updating offscreen so they still move and hit things out of view.
			textureSprite2.UpdateOffscreen = true;
			textureSprite2.angle = angle;
			TextureSprite textureSprite3 = TextureSprite.CreateSprite(level, "Effects\\flairGreen_35x37_strip12", 35, 37, pos.X, pos.Y, geddyMove.BulletLayer);
			textureSprite3.setOriginMiddle();
			textureSprite3.angle = Utility.ToRadians(Utility.Randomize(360));
			textureSprite3.AddAnimator(new LightweightAnimator(level, textureSprite3, 12, 0.1f, true, false));
			textureSprite3.Tint = new Color(180, 180, 255);
			GeddyBulletCharged bulletMove = new GeddyBulletCharged(level, textureSprite2, false, false, 25);
			textureSprite2.AddAnimator(bulletMove);
			textureSprite2.AddAnimator(new LightweightAnimator(level, textureSprite2, 5, 0.1f, false, true));
			// Each bullet gets a new ID from the level counter, which gives it a unique spriteID.
			level.currentBulletId++;
			textureSprite2.spriteID = "bullet" + level.currentBulletId;
			textureSprite2.AddToBulletList(level);
			// A bullet that starts inside a solid tile is destroyed at once with its destroy
			// effect.
			if (level.col.IsObstacleTile(textureSprite2.X, textureSprite2.Y, level.collisions)) {
				bulletMove.CreateDestroyEffect();
				textureSprite2.destroy();
			}
			return new List<TextureSprite> {
				textureSprite2
			};
		}
	}

	public class GunnerWeaponGeddyNormal : GunnerWeaponGeddy {
		public GunnerWeaponGeddyNormal(Level level, TextureSprite self, MechanicMovement geddyMove) : base(level, self, geddyMove) {
			weaponSystem = GeddyWeaponSystem.Normal;
			self.zOrder = geddyMove.self.zOrder + 1;
		}

		/// <summary>
		/// Normal shot, larger and faster when upgraded: 20x20 hitbox, speed 18 and fade-in 12,
		/// against 16x16, 15 and 8.
		/// </summary>
		public override List<TextureSprite> CreateBullet(Point pos, float angle) {
			// Picks a random sound from laserSml1 to laserSml4.
			int num = 1 + Utility.Randomize(4);
			AudioManager.PlaySound("GeddyWeaponNormalCreate", "laserSml" + num, 2f);
			TextureSprite textureSprite = TextureSprite.CreateSprite(level, "Effects\\muzzle2_27x101", 27, 101, pos.X, pos.Y, level.spriteLayer);
			textureSprite.AddAnimator(new FadeOutAndDestroy(level.sprites, 0.33f, textureSprite));
			textureSprite.angle = Geometry.Rad(Utility.Randomize(360));
			textureSprite.setOriginMiddle();
			textureSprite.zOrder = 9999999;
			TextureSprite textureSprite2;
			if (geddyMove.GeddyUpgraded) {
				textureSprite2 = TextureSprite.CreateSprite(level, "Bullets\\sprRoundBulletUpgrade_14x8_strip8", 14, 8, pos.X, pos.Y, geddyMove.BulletLayer);
				textureSprite2.SetCollisionDefinition(new Rectangle(-10, -10, 20, 20));
			} else {
				textureSprite2 = TextureSprite.CreateSprite(level, "Bullets\\sprRoundBullet_8x8_strip8", 8, 8, pos.X, pos.Y, geddyMove.BulletLayer);
				textureSprite2.SetCollisionDefinition(new Rectangle(-8, -8, 16, 16));
			}
			textureSprite2.setOriginMiddle();
			textureSprite2.zOrder = 9999999;
			textureSprite2.UpdateOffscreen = true;
			textureSprite2.angle = angle;
			TextureSprite textureSprite3 = TextureSprite.CreateSprite(level, "Effects\\flairGreen_35x37_strip12", 35, 37, pos.X, pos.Y, geddyMove.BulletLayer);
			textureSprite3.setOriginMiddle();
			textureSprite3.angle = Utility.ToRadians(Utility.Randomize(360));
			textureSprite3.AddAnimator(new LightweightAnimator(level, textureSprite3, 12, 0.05f, true, false));
			int speed = 15;
			float fadeInSpeed = 8f;
			if (geddyMove.GeddyUpgraded) {
				speed = 18;
				fadeInSpeed = 12f;
			}
			GeddyRoundBullet bulletMove = new GeddyRoundBullet(level, textureSprite2, false, false, speed, fadeInSpeed);
			textureSprite2.AddAnimator(bulletMove);
			textureSprite2.AddAnimator(new LightweightAnimator(level, textureSprite2, 8, 0.1f, false, true));
			level.currentBulletId++;
			textureSprite2.spriteID = "bullet" + level.currentBulletId;
			textureSprite2.AddToBulletList(level);
			if (level.col.IsObstacleTile(textureSprite2.X, textureSprite2.Y, level.collisions)) {
				bulletMove.CreateDestroyEffect();
				textureSprite2.destroy();
			}
			// A filled water module uses some of its fill on this shot, giving 10 water damage and
			// a blue tint.
			if (geddyMove.WaterModuleFill > 0f) {
				level.effects.CreateWaterParticleSpray(pos.X, pos.Y, 20, 0f, 360f, 16, 2f, 3f, 0.2f, 0.025f, 0.05f, 0, 2f, 0f);
				geddyMove.UseWaterFill();
				bulletMove.AsBulletMovement.waterDamage = 10;
				textureSprite2.Tint = new Color(64, 64, 255);
				AudioManager.PlaySound("GeddyWeaponNormalFillWaterModule", "splashShort");
				textureSprite3.Tint = new Color(64, 64, 255);
			}
			return new List<TextureSprite> {
				textureSprite2
			};
		}
	}

	public class GunnerWeaponGeddyRed : GunnerWeaponGeddy {
		public GunnerWeaponGeddyRed(Level level, TextureSprite self, MechanicMovement geddyMove) : base(level, self, geddyMove) {
			weaponSystem = GeddyWeaponSystem.Rapid;
		}

		/// <summary>
		/// Rapid shot: same round bullet with a red movement; a hue shader recolours the flair.
		/// </summary>
		public override List<TextureSprite> CreateBullet(Point pos, float angle) {
			AudioManager.PlaySound("GeddyWeaponRedCreate", "laserHvy1", 3f + Utility.Randomize(2f));
			TextureSprite textureSprite = TextureSprite.CreateSprite(level, "Effects\\muzzle2_27x101", 27, 101, pos.X, pos.Y, level.spriteLayer);
			textureSprite.AddAnimator(new FadeOutAndDestroy(level.sprites, 0.33f, textureSprite));
			textureSprite.angle = Geometry.Rad(Utility.Randomize(360));
			textureSprite.setOriginMiddle();
			textureSprite.zOrder = 9999999;
			TextureSprite textureSprite2 = TextureSprite.CreateSprite(level, "Bullets\\sprRoundBullet_8x8_strip8", 8, 8, pos.X, pos.Y, geddyMove.BulletLayer);
			textureSprite2.SetCollisionDefinition(new Rectangle(-8, -8, 16, 16));
			textureSprite2.setOriginMiddle();
			textureSprite2.zOrder = 9999999;
			textureSprite2.UpdateOffscreen = true;
			textureSprite2.angle = angle;
			TextureSprite textureSprite3 = TextureSprite.CreateSprite(level, "Effects\\flairGreen_35x37_strip12", 35, 37, pos.X, pos.Y, geddyMove.BulletLayer);
			textureSprite3.setOriginMiddle();
			textureSprite3.angle = Utility.ToRadians(Utility.Randomize(360));
			textureSprite3.AddAnimator(new LightweightAnimator(level, textureSprite3, 12, 0.05f, true, false));
			textureSprite3.Shader = new HueShader(level.sprites, 6.7f, true);
			textureSprite3.Shader.LoadEffect();
			textureSprite3.TexRenderer.SetUseEffect(true);
			GeddyRoundBulletRed bulletMove = new GeddyRoundBulletRed(level, textureSprite2);
			textureSprite2.AddAnimator(bulletMove);
			textureSprite2.AddAnimator(new LightweightAnimator(level, textureSprite2, 8, 0.1f, false, true));
			level.currentBulletId++;
			textureSprite2.spriteID = "bullet" + level.currentBulletId;
			textureSprite2.AddToBulletList(level);
			if (level.col.IsObstacleTile(textureSprite2.X, textureSprite2.Y, level.collisions)) {
				bulletMove.CreateDestroyEffect();
				textureSprite2.destroy();
			}
			return new List<TextureSprite> {
				textureSprite2
			};
		}
	}
}
