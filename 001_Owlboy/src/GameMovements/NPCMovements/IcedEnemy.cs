/*
 * A frozen enemy block that rises at ySpeed and acts as an obstacle the hero can stand on and
 * spin. The first landing starts a 90-update timer, shakes the block and tints it red. When the
 * timer runs out, Break plays the break sound and an explosion and destroys the sprite; subclasses
 * extend Break to spawn what was frozen. A block whose Y falls below 750 is destroyed without
 * breaking.
 */
using GamedevUtility;
using Microsoft.Xna.Framework;
using Owlboy.GameMovements.EnemyMovements;
using Owlboy.GameMovements.Movements;
using Owlboy.ScreenManagement;
using Color = Microsoft.Xna.Framework.Color;
using Owlboy.ScreenManagement.Animators;

namespace Owlboy.GameMovements.NPCMovements {
	public class IcedEnemy : SpriteAnimator {
		protected float angle;
		protected float rotateSpeed;
		protected bool playerOnTop;
		protected Vector2 pos;
		protected ShakerMovement shakeMove;
		protected float ySpeed;
		protected Color tint;
		protected int destroyDelay = -1;

		public IcedEnemy(Level level, TextureSprite self) : base(level, self) {
			// The collision box is 50x50 and centred on the sprite, which matches the middle
			// origin set below.
			self.SetCollisionDefinition(-25, -25, 50, 50);
			self.ObstacleCollisionList = new [] { self.collisionDefinition };
			self.ObstacleEnabled = true;
			self.spriteID = "IcedEnemy" + GameInfo.UniqueSpriteId;
			self.AddToObstacleList(level);
			
			pos = self.Pos;
			self.setOriginMiddle();
			shakeMove = new ShakerMovement(level, self);
			shakeMove.AddTo(self);
			tint = Color.White;
			self.UpdateOffscreen = true;
			angle = Utility.Randomize(360);
			self.angle = Geometry.Rad(angle);
		}

		public override void Update(Sprite parent) {
			var bounds = self.collisionRect;
			// Shifting the box up 8 pixels lets a hero resting on the top edge still intersect it.
			bounds.Y-=8;
			if (level.hero.collisionRect.Intersects(bounds)) {
				if (level.heroMove.gravity.BottomCollision) {
					if (!playerOnTop) {
						AudioManager.PlaySound("IcedEnemyJumpedOn", "sndHit");
						// A value of -1 means the break timer is not running, so only the first
						// landing starts it.
						if (destroyDelay == -1) {
							destroyDelay = 90;
							AudioManager.PlaySound("IcedEnemyShake", "crushSmall");
							AudioManager.PlaySound("IcedEnemyShake2", "sndSand");
							shakeMove.SetShake(3, 3);
							tint = Color.Red;
						}
					}
					playerOnTop = true;
					level.hero.X = self.X;
					// For example, a hero speed of 2 spins the block at -3 degrees per update.
					rotateSpeed = -(level.heroMove.horizontalSpeed) * 1.5f;
				}
			}
			else {
				if (playerOnTop) {
					shakeMove.SetShake(3, 3);
					AudioManager.PlaySound("IcedEnemyPlayerJumpsOff", "sndHit");
				}
				playerOnTop = false;
				// Leftover spin decays by 0.02 per update but never drops below 2 degrees in
				// either direction.
				if (rotateSpeed > 2) {
					rotateSpeed -= 0.02f;
				}
				else if (rotateSpeed < -2) {
					rotateSpeed += 0.02f;
				}
			}
			pos.Y -= ySpeed;
			self.SetPosition(pos);
			if (self.Y < 750) {
				self.destroy();
			}

			angle += rotateSpeed;
			self.angle = Geometry.Rad(angle);
			if (angle > 360) {
				angle = 0;
			}
			if (angle < 0) {
				angle = 360;
			}

			if (tint != Color.White) {
				// Red has blue and green at 0. Adding 5 to each per update reaches 250 after 50
				// updates, which passes the 249 check and restores white.
				tint.B += 5;
				tint.G += 5;
				if (tint.B >= 249) {
					tint = Color.White;
				}
			}
			self.Tint = tint;

			if (destroyDelay > 0) {
				destroyDelay--;
				if (destroyDelay <= 0) {
					Break();
				}
			}
		}

		protected virtual void Break() {
			AudioManager.PlaySound("IcedEnemyBreak", "break");
			level.effects.CreateSmallExplosion(self.Pos, self.Layer, 0, -1);
			self.destroy();
		}

		public void SetYSpeed(float speed) {
			ySpeed = speed;
		}
	}
}
