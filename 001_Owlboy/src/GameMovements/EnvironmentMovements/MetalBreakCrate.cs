/*
 * Makes a metal crate under gravity that acts as an obstacle and an enemy and reflects bullets. It
 * explodes only from a hammer bullet or an "explode" hurt action. Hit is a separate health path
 * that destroys the crate after a short delay, without the explosion effects.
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
	public class MetalBreakCrate : BaseEnemyMovement
	{
		Rad destroyAngle;

		public MetalBreakCrate(Level level, TextureSprite self)
			: base(level, self)
		{
			// Converts the drawn rectangle to sprite-local coordinates, shifts it down 8 pixels
			// and shrinks it by 4 horizontally and 7 vertically on each side. The same box serves
			// for both collision and obstacle.
			var rect = self.RealDestRect.WithOffset(-self.Pos - self.origin + new Vector2(0, 8)).WithInflate(-4, -7);
			self.SetCollisionDefinition(rect);
			self.SetObstacleRect(rect);
			self.ObstacleEnabled = true;
			Gravity grav = MovementCreator.CreateGravityMovement(self, level);
			self.AddAnimator(grav);
			self.Shader = new FullColorShader(_spriteHandler, Color.White);
			self.UseEffect = false;
			bulletCollision = BulletCollisionType.Reflect;

			reflectShader = new ReflectShader(_spriteHandler, self, 0.04f, null);

			knockBackAmount = 0.25f;
			health = 5;
			if (string.IsNullOrEmpty(self.spriteID))
				self.spriteID = GameInfo.UniqueSpriteId;
			level.AddToEnemyList(self);
			level.AddToObstacleList(self);
			IgnoreLockOn = true;
			level.effects.PrepareMetalDebris(50);

		}

		public override void bulletDamage(BulletMovement bullet, Sprite parent, int damage, bool isProjectile, LightweightBullet newBullet = null)
		{
			if (bullet.bulletType == BulletType.GeddyHammer)
			{
				Explode();
			}
			else if (bullet.bulletType != BulletType.AlphonseLighter)
			{
				SetShakeAmount(0, 3);
				AudioManager.PlaySound("metalBreakCrateHit", "jumpHard");
			}
			base.bulletDamage(bullet, parent, damage, isProjectile, newBullet);
		}

		public override bool HurtEnemy(int damage, string action, SpriteAnimator otherMovement)
		{
			if (action == "explode" && !self.ShouldDelete())
			{
				Explode();
				return true;
			}
			// Every other action is ignored, and the base handler is not called.
			return false;
		}

		public void Hit(Rad angle)
		{
			flashDelay = 7;
			SetShakeAmount(2, 2);
			// Example: starting from 5 health, the fifth Hit queues destruction through Delay(4,
			// ...).
			health--;
			if (health <= 0)
			{
				destroyAngle = angle;
				Delay(4, self.destroy);
			}
		}

		public override void Update(Sprite parent)
		{
			base.Update(parent);

			UpdateFlashEffect();
		}

		void Explode()
		{
			AudioManager.PlaySound("metalBreakCrateExplode", "explode");
			level.cam.SetWildShake(12, 0.5f, 3);

			for (var i = 0; i < 10; i++)
			{
				level.effects.CreateSmallExplosion(Utility.RandomPos(self.RealDestRect), self.Layer);
			}

			for (var i = 0; i < 15; i++)
			{
				var rect = self.RealDestRect;
				var center = rect.Center;
				// destroyAngle is set only by a fatal Hit; otherwise the debris uses its default
				// value.
				level.effects.CreateMetalDebris(center.X, center.Y, self.Layer, 130, 1, 0, (float)destroyAngle, 3, 2);
			}
			self.destroy();
		}
	}
}
