/*
 * A throwable mask item that slides across the floor, bounces off walls and can be launched into
 * enemies. While it lies free, Update moves it one pixel at a time, checks collision after each
 * step, and handles wall rebounds, ceilings and landing. When a grounded mask is struck by a hero
 * attack, or hit by a GeddyBullet through bulletDamage, it sets PlayerThrown and is launched. From
 * then on, every Update hurts any nearby enemy it collides with. While carried, it follows the
 * hero's facing and shows throw and drop tooltips. PickUpItem's Update runs last on every call.
 */
using System;
using GamedevUtility;
using Microsoft.Xna.Framework;
using Owlboy.GameMovements.BulletMovements;
using Owlboy.GameMovements.EnemyMovements;
using Owlboy.GameMovements.ItemMovements;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;
using Owlboy.ScreenManagement.SpriteClasses;

namespace Owlboy.GameMovements.Movements {
	public class TortoiseMaskMovement : PickUpItem, IShootable {
		public bool IgnoreAim => true;
		/// <summary>
		/// pos keeps the fractional X position, and self.X only ever receives its truncated value,
		/// so speeds below one pixel per frame still add up over time.
		/// </summary>
		Vector2 velocity;
		Vector2 pos;
		TextureSpriteAnimator anims;
		ShakerMovement shakeMove;
		public TortoiseMaskMovement(Level level, TextureSprite self, TextureSprite tortoise, float velocityX, Gravity grav) : base(level, self, grav, 14, 0, 32, false, 0) {
			CarryOffsetY = 2;
			CarryOffsetX = 4;
			ResizeCollisions = true;
			collisionSound = "sndBoulderLand";
			collisionEffect = CollisionEffectType.Heavy;
			pos = new Vector2(self.X, self.Y);
			anims = new TextureSpriteAnimator(level, self, 2);
			anims.setAnimationDetails(0, 8, -1, 0, 0.12f, -1, "");
			anims.setAnimationDetails(1, 9, 0, 0, 0.12f, -1, "");
			anims.active = true;
			self.AddAnimator(anims);
			velocity.X = velocityX;
			IsThrowable = true;
			SpeedMax = 8;
			shakeMove = new ShakerMovement(level, self);
			shakeMove.AddTo(self);
			self.AddToEnemyList(level);
		}

		public override void Update(Sprite parent) {
			if (active && PlayerThrown == false && IsPickedUp == false) {
				// This fills grav.collision. The per-side checks below show the index order: 0 is
				// right, 1 is top, 2 is left and 3 is the bottom.
				level.col.CheckAllSides(self, grav, null);
				if (velocity.X < 0 && grav.collision[2] == false) {
					float count = 0;
					// Each step moves at most one pixel and then re-checks the left side, so a
					// wall is caught before the mask passes into it. For example, velocity.X = -2
					// gives two one-pixel steps.
					while (Utility.Abs(count) < Utility.Abs(velocity.X)) {
						float velocityIncrement = Math.Max(velocity.X, -1);
						count += velocityIncrement;
						pos.X += velocityIncrement;
						self.X = (int)pos.X;
						level.col.CheckLeft(self, grav, null);
						if (grav.collision[2]) {
							if (self.IsInsideView(level)) {
								CreateLandingDust(self.collisionRect.Left, self.CenterY, Utility.ToRadians(90));
								level.cam.SetShakeAmount(1.00f, 0.25f);
								AudioManager.PlaySound("TortoiseMaskCollide", collisionSound, -3);
							}
							// On a wall hit, the last step is undone and the mask rebounds at
							// speed 2. The right-moving block below runs afterwards, so it can
							// already carry the rebound in this same Update.
							pos.X -= velocityIncrement;
							velocity.X = 2;
							self.X = (int)pos.X;
						}
					}
				}
				if (velocity.X > 0 && grav.collision[0] == false) {
					float count = 0;
					while (Utility.Abs(count) < Utility.Abs(velocity.X)) {
						float velocityIncrement = Math.Min(velocity.X, 1);
						count += velocityIncrement;
						pos.X += velocityIncrement;
						self.X = (int)pos.X;
						level.col.CheckRight(self, grav, null);
						if (grav.collision[0]) {
							if (self.IsInsideView(level)) {
								CreateLandingDust(self.collisionRect.Right, self.CenterY, Utility.ToRadians(270));
								level.cam.SetShakeAmount(1.00f, 0.25f);
								AudioManager.PlaySound("TortoiseMaskCollision", collisionSound, -3);
							}
							pos.X -= velocityIncrement;
							velocity.X = -2;
							self.X = (int)pos.X;
						}
					}
				}
				// While a ceiling overlaps, the mask moves down one pixel per pass and is given a
				// downward force of 2. CheckTop refreshes collision[1] so the loop can end.
				while (grav.collision[1]) {
					self.Y++;
					grav.force = 2;
					level.col.CheckTop(self, grav, null);
					if (self.IsInsideView(level)) {
						CreateLandingDust(self.CenterX, self.collisionRect.Top, Utility.ToRadians(180));
						level.cam.SetShakeAmount(1.00f, 0.25f);
						AudioManager.PlaySound("TortoiseMaskCollision", collisionSound, -3);
					}
				}
				// The check on the current animation makes the landing stop, dust, shake and sound
				// happen once per landing, not on every grounded frame.
				if (grav.collision[3] && anims.CurrentAnimation != 1) {
					velocity.X = 0;
					anims.setAnimation(1);
					if (self.IsInsideView(level)) {
						CreateLandingDust(self.CenterX, self.collisionRect.Bottom, 0);
						level.cam.SetShakeAmount(3, 0.50f);
						AudioManager.PlaySound("TortoiseMaskCollision", collisionSound, 0);
					}
				}

				// An attacking hero who overlaps a grounded mask launches it. The 315-degree angle
				// becomes 225 when the hero is to its right, mirroring the throw. self.Y-- lifts
				// it off the floor first.
				if (self.collisionRect.Intersects(hero.collisionRect) && level.heroMove.attackAnimationActive && grav.BottomCollision) {
					PlayerThrown = true;
					self.Y--;
					float angle = Geometry.Rad(315);
					if (hero.X > self.X) {
						angle = Geometry.Rad(225);
					}
					Launch(angle, 0.5f);
					anims.setAnimation(0, true);
					level.effects.CreateHitSteamEffect(self.X, self.CenterY, 0, 180, 3, 8, self.Layer, 99999);
					shakeMove.SetShakeAmount(3, 0);
					AudioManager.PlaySound("ShieldSpun", "sndHit");
				}
			} else if (IsPickedUp) {
				// The sprite's flip is kept opposite to the hero's.
				self.IsFlipped = !level.hero.IsFlipped;
				anims.setAnimation(0);
				anims.CurrentFrame = 4;
				// Resyncing pos.X means free movement resumes from wherever the carried sprite was
				// left.
				pos.X = self.X;
				if (!Input.mouseControl) {
					level.guiUpdater.SetTooltipRight("throw", "RT");
					level.guiUpdater.SetTooltipRightTop("aim", "thumbstick");
					level.guiUpdater.SetTooltipLeft("drop", "LT");
				} else {
					level.guiUpdater.SetTooltipRight("throw", "mouseRight");
				}
			}
			// Each enemy that collides with a launched mask is hurt with the "TortoiseShield"
			// action. If that call returns true, the mask destroys itself.
			if (PlayerThrown) {
				FastClearList<Sprite> list = level.enemySearcher.GetCloseSprites(self.collisionRect);
				foreach (Sprite enemy in list) {
					if (enemy.CollidesWith(self)) {
						Option<BaseEnemyMovement> baseEnemyMovementOrNull = enemy.TryGetAnimator<BaseEnemyMovement>();
						if (baseEnemyMovementOrNull.HasValue) {
							bool staffDestroyed = baseEnemyMovementOrNull.Value.HurtEnemy(0, "TortoiseShield", this);
							if (staffDestroyed) {
								self.destroy();
							}
						}
					}
				}
			}
			base.Update(parent);
		}
		

		/// <summary>
		/// Only set to Destroy, by a GeddyBullet hit on a grounded mask; otherwise it keeps its
		/// previous value.
		/// </summary>
		public BulletCollisionType bulletCollision {
			get;
			private set;
		}

		public void bulletDamage(BulletMovements.BulletMovement bullet, Sprite parent, int damage, bool isProjectile, LightweightBullet newBullet = null) {
			BulletMovements.BulletType bulletType = bullet.GetBulletType;
			// This mirrors the attack launch in Update, but with a weaker launch of 0.35.
			if (bulletType == BulletMovements.BulletType.GeddyBullet && grav.BottomCollision) {
				PlayerThrown = true;
				self.Y--;
				float angle = Geometry.Rad(315);
				if (hero.X > self.X) {
					angle = Geometry.Rad(225);
				}
				Launch(angle, 0.35f);
				anims.setAnimation(0);
				level.effects.CreateHitSteamEffect(self.X, self.CenterY, 0, 180, 3, 8, self.Layer, 99999);
				shakeMove.SetShakeAmount(0, 3);
				AudioManager.PlaySound("ShieldSpun", "sndHit");
				bulletCollision = BulletCollisionType.Destroy;
			}
		}

		/// <summary>
		/// This always returns false, so HurtEnemy calls never damage the mask.
		/// </summary>
		public bool HurtEnemy(int damage, string action = null, SpriteAnimator otherMovement = null) {
			return false;
		}
	}
}
