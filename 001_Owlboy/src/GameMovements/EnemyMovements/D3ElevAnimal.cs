/*
 * Gives the Gawk and Torque in the elevator shaft their shared behaviour. Each one rises under a
 * constant upward pull with drag and bounces off obstacle tiles sideways. It reacts to hits from
 * three bullet types and destroys itself once it is entirely above the camera. The two concrete
 * classes only set a 40×40 collision box centred on the origin and a "hurt" animation, then call
 * UpdateVelocityAndPos after the base update every frame.
 */
namespace Owlboy.GameMovements.EnemyMovements {
	using Owlboy.Shaders;
	using BulletMovements;
	using GamedevUtility;
	using Microsoft.Xna.Framework;
	using Movements;
	using Owlboy.ScreenManagement;
	using BulletMovement = Owlboy.GameMovements.BulletMovements.BulletMovement;

	public abstract class D3ElevAnimal : BaseParticle {
		protected float rotateSpeed;
		/// <summary>
		/// Sets contact damage to 20, gives each instance a fresh unique sprite id and applies a
		/// white full-colour shader.
		/// </summary>
		protected D3ElevAnimal(Level level, TextureSprite self) : base(level, self) {
			enemyDamage = 20;
			self.spriteID = GameInfo.UniqueSpriteId;
			self.Shader = new FullColorShader(_spriteHandler, Color.White);
		}

		public override void bulletDamage(BulletMovement bullet, Sprite parent, int damage, bool isProjectile, LightweightBullet newBullet = null) {
			base.bulletDamage(bullet, parent, damage, isProjectile, newBullet);

			switch (bullet.bulletType) {
				case BulletType.GeddyBullet:
				case BulletType.AlphonseShotgunBlast:
					var plain = bullet.bulletType == BulletType.GeddyBullet;

					//deal damage
					health = plain ? health - 1 : 0;
					flashDelay = 7;
					SetShakeAmount(2f, 2f);
					CreateHitSteamEffect(self.X, self.Y, (float)Rad.Random);

					//stay airborne
					velocity += Geometry.ToVector(plain ? 2 : 6, bullet.self.angle);

					//play sound
					AudioManager.PlayRandomSound("sndHit", "sndHit2");
					break;
				// The spin attack only flashes, shakes and pushes by 4; it deals no health damage
				// here.
				case BulletType.HeroSpinAttack:
					flashDelay = 7;
					SetShakeAmount(2, 2);

					velocity += Geometry.ToVector(4, bullet.self.angle);

					AudioManager.PlayRandomSound("sndHit", "sndHit2");
					break;
			}

			if (health <= 0) {
				CreateDeathEffect("sndEnemyDeath", 2, 0, new Vector2(2f, 2f));
			}
		}

		protected void UpdateVelocityAndPos() {
			// Constant upward pull and 1% drag per tick. Collision runs before UpdatePos, so a
			// reversed X velocity already applies this frame.
			velocity.Y -= 0.04f;
			velocity *= 0.99f;
			TryCollide();
			UpdatePos();

			// Destroyed only once the bottom of its drawn rect is above the camera's top edge.
			if (self.RealDestRect.Bottom < level.cam.Top()) {
				self.destroy();
			}
		}

		protected void TryCollide() {
			// Probes a single point at mid-height of the leading edge, and only on the side the
			// animal is moving toward.
			var rect = self.collisionRect;
			//moving right
			var rightCol = velocity.X > 0 && level.col.IsObstacleTile(rect.Right, rect.Center.Y);
			//moving left
			var leftCol = velocity.X < 0 && level.col.IsObstacleTile(rect.Left, rect.Center.Y);

			if (!(leftCol || rightCol)) return;
			// Bounces back at 90% speed, so 3 becomes -2.7; the one-pixel nudge below moves it off
			// the tile.
			velocity.X = -velocity.X * 0.9f;

			if (leftCol) {
				rotateSpeed -= 0.05f;
				// Forces spin to at least 0.05 toward the left: 0.03 first drops to -0.02, then
				// clamps to -0.05.
				rotateSpeed = Utility.Min(rotateSpeed, -0.05f);
				ob.X++;
			}

			if (rightCol) {
				rotateSpeed += 0.05f;
				rotateSpeed = Utility.Max(rotateSpeed, 0.05f);
				ob.X--;
			}
		}

		public override void Reset() {
			base.Reset();
			self.angle = (float)Rad.PiOverTwo;
			// Starts at PiOverTwo with a small random spin, and is added to the level's enemy list
			// on every reset.
			rotateSpeed = (float)Rad.Between(-0.05f, 0.05f);
			level.AddToEnemyList(self);
		}

	}

	public class D3ElevGawk : D3ElevAnimal {
		public D3ElevGawk(Level level, TextureSprite self) : base(level, self) {
			self.SetCollisionDefinition(-20, -20, 40, 40);
			self.Animator = AnimationCreator.CreateNewGawkAnims(level, self);
			self.Animator.PlayAnimation("hurt", false);
		}

		public override void Update(Sprite parent) {
			base.Update(parent);
			UpdateVelocityAndPos();
		}
	}

	public class D3ElevTorque : D3ElevAnimal {
		public D3ElevTorque(Level level, TextureSprite self) : base(level, self) {
			self.SetCollisionDefinition(-20, -20, 40, 40);
			self.Animator = AnimationCreator.CreateThrowerAnims(level, self, true);
			self.Animator.PlayAnimation("hurt", false);
		}

		public override void Update(Sprite parent) {
			base.Update(parent);
			UpdateVelocityAndPos();
		}
	}

}
