/*
 * Short-lived smoke puff that plays its animation at a slightly randomized speed while drifting
 * upward, and destroys itself near the animation's end. Reset restores the tint and a random alpha
 * so the puff can be reused, and SetVelocity replaces the initial upward drift.
 */
using GamedevUtility;
using Owlboy.GameMovements.EnemyMovements;
using Owlboy.ScreenManagement.Animators;

namespace Owlboy.GameMovements.Movements
{
	public class CannonSmokeParticle : SpriteAnimator, IResettable
	{
		public CannonSmokeParticle(Level level, TextureSprite self) : base(level, self)
		{
			self.UpdateOffscreen = true;
			anim = new LightweightAnimator(level, self, 18, 0.1f + Utility.Randomize(0.02f), false, false);
			self.AddAnimator(anim);
			velocityMove = new VelocityMovement(level, self, 0f, -(16f + Utility.Randomize(24f)));
			velocityMove.SetFriction(1f, 1f);
			self.AddAnimator(velocityMove);
		}

		public void Reset()
		{
			self.Tint = Microsoft.Xna.Framework.Color.White;
			self.Alpha = 0.75f + Utility.Randomize(0.25f);
			self.UpdateOffscreen = true;
		}

		public void SetVelocity(float angle, float speed)
		{
			// Speed and angle become a vector that replaces the upward velocity set in the
			// constructor.
			Microsoft.Xna.Framework.Vector2 v = Geometry.ToVector(speed, angle);
			velocityMove.SetVelocity(v);
		}

		public override void Update(Sprite parent)
		{
			// Destroys the puff once the frame reaches MaxFrame - 1.
			if (anim.CurrentFrame >= anim.MaxFrame - 1)
			{
				self.destroy();
			}
			base.Update(parent);
		}

		private VelocityMovement velocityMove;

		private LightweightAnimator anim;
	}
}
