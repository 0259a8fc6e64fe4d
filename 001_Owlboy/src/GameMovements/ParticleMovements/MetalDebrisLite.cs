/*
 * Throws a piece of metal debris from the position captured by Reset with a random speed, angle
 * and spin. Each update adds 0.2 gravity, capping the fall speed at 12, then moves and spins the
 * piece and lowers alpha by 0.005. At that rate the piece is destroyed after about 200 updates.
 */
using GamedevUtility;
using Microsoft.Xna.Framework;
using Owlboy.GameMovements.EnemyMovements;
using Owlboy.ScreenManagement.Animators;

namespace Owlboy.GameMovements.ParticleMovements
{
	public class MetalDebrisLite : SpriteAnimator, IResettable
	{
		Vector2 pos;
		Vector2 velocity;
		float rotateSpeed;
		
		public MetalDebrisLite(Level level, TextureSprite self)
			: base(level, self)
		{
			// Shows a random frame of the strip by shifting the source rectangle a whole sprite
			// width times a random index.
			self.SetSourceRectX(self.Width * Utility.Randomize(3));
		}

		public override void Update(Sprite parent)
		{
			velocity.Y += 0.2f;
			if (velocity.Y > 12)
				velocity.Y = 12f;

			pos += velocity;
			self.SetPosition(pos);
			self.angle += rotateSpeed;

			if (self.Alpha > 0)
			{
				self.Alpha -= 0.005f;
				if (self.Alpha <= 0)
				{
					// Turns off the off-screen updating that Reset turned on.
					self.UpdateOffscreen = false;
					self.destroy();
				}
			}
			base.Update(parent);
		}

		public void Reset()
		{
			self.UpdateOffscreen = true;
			this.pos = self.Pos;
			this.self.Alpha = 1;
			var throwSpeed = 6 + Utility.Randomize(2f);
			var throwAngle = 225 + Utility.Randomize(90f);
			this.velocity = Geometry.ToVector(throwSpeed, Geometry.Rad(throwAngle));
			// The spin is drawn in degrees, given a random sign, then turned into radians per
			// update.
			this.rotateSpeed = 2 + Utility.Randomize(2f);
			if (Utility.Randomize(100) < 50)
				this.rotateSpeed = -this.rotateSpeed;
			this.rotateSpeed = Geometry.Rad(this.rotateSpeed);
		}
	}
}
