/*
 * A breakable tortoise statue with 2 health, whose breakage is stored in a level flag keyed by
 * FlagId. If that flag is already set when the statue is built, it destroys itself at once.
 * bulletDamage lets spin attacks and projectiles damage it and makes other bullets ricochet.
 * HurtEnemy handles spectre rolls, hero rolls and breakable rocks. Both paths go through
 * DamageStatue: a non-fatal hit shakes the statue, sheds pieces, switches to the cracked animation
 * and sets flashDelay. The fatal hit sets the flag, plays effects, drops coins and destroys the
 * sprite. bulletDamage ignores bullets while flashDelay is positive, but HurtEnemy does not check
 * it.
 */
using System;
using GamedevUtility;
using Microsoft.Xna.Framework;
using Owlboy.GameMovements.BulletMovements;
using Owlboy.GameMovements.EnemyMovements;
using Owlboy.GameMovements.ItemMovements;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;
using Owlboy.Shaders;

namespace Owlboy.GameMovements.Movements {
	public class TortoiseStatueBreakable : BaseEnemyMovement, ICoinSpawner {
		public TortoiseStatueBreakable(Level level, TextureSprite self) : base(level, self) {
			// A sprite with no ID is given one, so that FlagId has something to key on.
			if (Utility.IsNull(self.spriteID)) {
				self.spriteID = "TortoiseBreakable" + GameInfo.UniqueSpriteId;
			}
			// The flag was set when the statue broke on an earlier visit. Returning here skips all
			// textures, collisions and list registration.
			if (level.Flags[FlagId] > 0) {
				self.destroy();
				return;
			}
			// The current statue texture decides which break texture set is added.
			if (self.Texture == "Levels\\DungeonVellie\\statueTurtle01") {
				self.AddTextures(level, "Levels\\DungeonVellie\\", "statueTurtle01Break");
			} else {
				self.AddTextures(level, "Levels\\DungeonVellie\\", "statueTurtle02Break");
			}
			self.CreateAnimations(level, 2);
			self.DefineAnimation(1, -1, 0, 0.12f, -1, "");
			self.DefineAnimation(1, -1, 0, 0.12f, -1, "");

			flashEffect = new FullColorShader(_spriteHandler, "solidColor", Color.White);
			reflectShader = new ReflectShader(_spriteHandler, self, 0.04f, 0.02f);
			// When flipped, the 48-wide box starts 48 pixels left of the origin, so it extends to
			// the other side.
			if (self.IsFlipped == true) {
				self.SetCollisionDefinition(-48, 6, 48, 70);
			} else {
				self.SetCollisionDefinition(0, 6, 48, 70);
			}
			// The obstacle box is a copy of the collision box. Inflate(-6, -3) shrinks the array
			// element in place, so 48x70 becomes 36x64.
			self.ObstacleCollisionList = new Rectangle[1];
			self.ObstacleCollisionList[0] = self.collisionDefinition;
			self.ObstacleCollisionList[0].Inflate(-6, -3);
			level.AddToNpcList(self);
			level.AddToObstacleList(self);
			level.AddToEnemyList(self);
			self.ObstacleEnabled = true;
			// Two damaging hits break the statue, unless a spectre roll cuts this short.
			health = 2;
			knockBackAmount = 1;
		}

		public override void bulletDamage(BulletMovements.BulletMovement bullet, Sprite parent, int damage, bool isProjectile, LightweightBullet newBullet = null) {
			if (health > 0 && flashDelay <= 0) {
				// Spin attacks and any projectile cause damage. Every other bullet only shakes the
				// statue and is reflected.
				if (bullet.bulletType == BulletType.HeroSpinAttack || isProjectile) {
					DamageStatue();
				} else {
					SetShakeAmount(1 + Utility.Randomize(1), 0);
					AudioManager.PlaySound("TortoiseStatueBreakableRicochet", "ricochet");
					bulletCollision = BulletCollisionType.Reflect;
				}
				base.bulletDamage(bullet, parent, damage, isProjectile);
			} else {
				// While the statue is broken or in its hit delay, bullets get a Nothing collision.
				bulletCollision = BulletCollisionType.Nothing;
			}
		}

		public override bool HurtEnemy(int damage, string action, SpriteAnimator otherMovement) {
			// A spectre roll lowers health to 1 before DamageStatue, so this one hit breaks the
			// statue; a broken one stays at 0.
			if (action == "spectreRoll") {
				health = Math.Min(health, 1);
				DamageStatue();
				return true;
			}
			// A hero roll and a breakable rock each remove one point of health and report success.
			// Any other action is passed to the base class.
			if (action == "heroRoll") {
				DamageStatue();
				return true;
			}
			if (action == "breakablerock") {
				DamageStatue();
				return true;
			}
			return base.HurtEnemy(damage, action, otherMovement);
		}

		private void DamageStatue() {
			// This guard stops a broken statue from repeating its death effects.
			if (health > 0) {
				health--;
				if (health <= 0) {
					// The flag is set before destroy, so the constructor removes the statue on the
					// next load.
					level.Flags[FlagId] = 1;
					level.CoinMaker.SaveCoinValue(5);
					AudioManager.PlaySound("TortoiseStatueBreakableDamage", "sndEnemyDeath");
					AudioManager.PlaySound("TortoiseStatueBreakableDamage", "explode");
					CreateTortoisePieces(30);
					CreateHitSteamEffect(self.CenterX, self.CenterY, 0, 180, 5, 8 + Utility.Randomize(8));
					flashEffect.SetColor(Color.Red);
					self.ObstacleEnabled = false;
					level.cam.SetWildShake(6, 0.25f, 3);
					for (int i = 0; i < 5; i++) {
						// Subtracting a random value from CenterX + 32 centres the scatter on the
						// statue.
						int explodeX = self.CenterX + 32 - Utility.Randomize(64);
						int explodeY = self.CenterY + 32 - Utility.Randomize(64);
						Vector2 explodePos = new Vector2(explodeX, explodeY);
						level.effects.CreateSmallExplosion(explodePos, level.spriteLayer);
					}
					int numCopper = NumCopper;
					// One copper coin is placed for each unit of NumCopper, so 5 in all.
					for (int i = 0; i < numCopper; i++) {
						level.CoinMaker.PlaceCopperCoin(this, self.CenterX, self.CenterY, level.spriteLayer, true, 2, 1);
					}
					self.destroy();

				} else {
					SetShakeAmount(3, 0);
					AudioManager.PlaySound("TortoiseStatueBreakableHit", "sndHit");
					CreateHitSteamEffect(self.CenterX, self.CenterY, 0, Utility.Randomize(360f), 3, 8 + Utility.Randomize(8));
					// bulletDamage ignores bullets until flashDelay drops back to 0 or below.
					flashDelay = 12;
					CreateTortoisePieces(15);
					self.Animator.setAnimation(1);
				}
			}
		}
		/// <summary>
		/// The flash effect is updated before the base update on every frame.
		/// </summary>
		public override void Update(Sprite parent) {
			UpdateFlashEffect();
			base.Update(parent);
		}
		/// <summary>
		/// Each piece starts near the centre, with a random depth order and rotation, and fades out
		/// after one delay step. It is thrown at a speed of 4 plus up to 6, at an angle of 180
		/// degrees plus up to 180.
		/// </summary>
		private void CreateTortoisePieces(int numberOfPieces) {
			for (int i = 0; i < numberOfPieces; i++) {
				TextureSprite effect = TextureSprite.CreateSprite(level, "Effects\\sprTortoisePiece_11x17_strip2", 11, 17, self.CenterX + 32 - Utility.Randomize(64), self.CenterY + GamedevUtility.Utility.Randomize(32), level.spriteLayer, true);
				effect.setOriginMiddle();
				effect.zOrder = (10000 + GamedevUtility.Utility.Randomize(10000));
				effect.angle = GamedevUtility.Utility.ToRadians(GamedevUtility.Utility.Randomize(360));
				effect.SetCollisionDefinition(-6, -6, 12, 12);
				// This picks sourceX 0 or 11, one of the two 11-pixel-wide frames in the strip.
				int sourceX = 11 * Utility.Round(GamedevUtility.Utility.Randomize(1));
				effect.SetSourceRect(sourceX, 0, 11, 17);

				FadeOutAndDestroy fades = new FadeOutAndDestroy(_spriteHandler, 0.05f, effect);
				fades.delaySteps = 1;
				effect.AddAnimator(fades);
				int initSpeed = 4 + Utility.Randomize(6);
				float initAngle = Utility.ToRadians(180f + Utility.Randomize(180f));
				Vector2 velocity = Geometry.ToVector(initSpeed, initAngle);
				ParticleMovement pm = new ParticleMovement(level, effect, true, 0, 0, 0, 0.12f);
				pm.grav.active = true;
				pm.grav.force = velocity.Y;
				pm.grav.ObstacleList = null;
				pm.hspeed = velocity.X;
				pm.rotateSpeed = 2 - Utility.Randomize(4);
				pm.frictionX = 0.2f;
				pm.PlaySound = false;
				effect.AddAnimator(pm);
			}
		}
		/// <summary>
		/// These are the ICoinSpawner counts: 5 copper, and no silver or blue.
		/// </summary>
		public int NumCopper {
			get {
				return 5;
			}
		}
		public int NumSilver {
			get {
				return 0;
			}
		}
		public int NumBlue {
			get {
				return 0;
			}
		}
		/// <summary>
		/// Adding the level file name keeps statues with the same sprite ID in different levels on
		/// separate flags.
		/// </summary>
		public string FlagId => self.spriteID + "_" + level.fileName;
	}
}
