/*
 * A pooled ice shard that shows a random frame from the row at source y 90 and falls under a
 * gravity movement that collides only with floors. It drifts sideways by its own velocity until it
 * lands, then stops spinning and sliding. After its fade delay it loses 0.025 alpha per frame,
 * which takes 40 frames from full, and then destroys itself.
 */
using GamedevUtility;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;
using Owlboy.GameMovements.Movements;
using Owlboy.ScreenManagement.Animators;
using Owlboy.ScreenManagement;

namespace Owlboy.GameMovements.EnemyMovements
{
	public class IceShardParticle : SpriteAnimator, IResettable
	{
		/// <summary>
		/// Float x accumulator, so fractional speeds add up before being cast to the integer sprite
		/// x.
		/// </summary>
		Vector2 pos;
		Vector2 velocity;
		float rotateSpeed;
		readonly Gravity grav;
		int fadeDelay;

		public IceShardParticle(Level level, TextureSprite self)
		: base(level, self)
		{
			self.setOriginMiddle();
			self.SetSourceRectY(90);
			self.SetSourceRectX(self.Width * Utility.Randomize(7));
			self.SetCollisionDefinition(-4, -4, 8, 8);
			grav = MovementCreator.CreateGravityMovement(self, level);
			grav.ObstacleList = null;
			grav.OnlyFloors = true;
			grav.MaxPull = grav.PullDelay = 0.2f;
			grav.AddTo(self);
			fadeDelay = 60 + Utility.Randomize(60);
		}

		public override void Update(Sprite parent)
		{
			if (grav.collision[Gravity.DOWN])
			{
				rotateSpeed = 0;
				velocity.X = 0;
			}

			pos.X += velocity.X;

			self.X = (int)pos.X;
			self.angle += rotateSpeed;

			fadeDelay--;
			if (fadeDelay <= 0 && self.Alpha > 0)
			{
				self.Alpha -= 0.025f;
				if (self.Alpha <= 0)
				{
					self.UpdateOffscreen = false;
					self.destroy();
				}
			}

			base.Update(parent);
		}

		public void Reset()
		{
			self.UpdateOffscreen = true;
			pos            = self.Pos;
			self.Alpha = 1;
			var spd        = 3f + Utility.Randomize(2f);
			var ang        = 225f + Utility.Randomize(90f);
			velocity       = Geometry.ToVector(spd, Geometry.Rad(ang));
			// Gravity takes the vertical part as its starting force, while Update applies only the
			// horizontal part.
			grav.force     = velocity.Y;
			rotateSpeed = 7f + Utility.Randomize(3f);

			if (Utility.Randomize(100) < 50)
			{
				rotateSpeed = -rotateSpeed;
			}

			// Spin is chosen in degrees and its sign is flipped on a 50 percent roll before it is
			// converted to radians per frame.
			rotateSpeed = Geometry.Rad(rotateSpeed);
			fadeDelay = 60 + Utility.Randomize(60);
		}

		public void SetVelocity(float spd, float ang)
		{
			velocity = Geometry.ToVector(spd, ang);
			grav.force = velocity.Y;
		}
	}
}
