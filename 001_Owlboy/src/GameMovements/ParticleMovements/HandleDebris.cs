/*
 * Throws a debris sprite from the position captured by Reset with a random speed, angle and spin.
 * Each update adds 0.2 gravity, moves and rotates the sprite, and lowers alpha by 0.001. At that
 * rate a sprite starting at alpha 1 is destroyed after about 1000 updates.
 */
using GamedevUtility;
using Microsoft.Xna.Framework;
using Owlboy.GameMovements.EnemyMovements;
using Owlboy.ScreenManagement.Animators;

namespace Owlboy.GameMovements.ParticleMovements
{
	public class HandleDebris : SpriteAnimator, IResettable
	{
		Vector2 pos;
		Vector2 velocity;
		float rotateSpeed;
		
		public HandleDebris(Level level, TextureSprite self)
			: base(level, self)
		{
			self.UpdateOffscreen = true;
			self.SetOrigin(13, 12);
		}

		public override void Update(Sprite parent)
		{
			velocity.Y += 0.2f;
			if (velocity.X > 12)
				velocity.X = 12f;

			pos += velocity;
			self.SetPosition(pos);
			self.angle += rotateSpeed;

			if (self.Alpha > 0)
			{
				self.Alpha -= 0.001f;
				if (self.Alpha <= 0)
				{
					self.destroy();
				}
			}
			base.Update(parent);
		}

		public void Reset()
		{
			this.pos = self.Pos;
			this.self.Alpha = 1;
			// Each throw starts from the same -90 degree rotation.
			this.self.angle = -Geometry.Rad(90);
			var throwSpeed = 6 + Utility.Randomize(2f);
			var throwAngle = 225 + Utility.Randomize(90f);
			this.velocity = Geometry.ToVector(throwSpeed, Geometry.Rad(throwAngle));
			// The spin is drawn in degrees, given a random sign, then converted to radians per
			// update.
			this.rotateSpeed = 15 + Utility.Randomize(5f);
			if (Utility.Randomize(100) < 50)
				this.rotateSpeed = -this.rotateSpeed;
			this.rotateSpeed = Geometry.Rad(this.rotateSpeed);
		}
	}
}
