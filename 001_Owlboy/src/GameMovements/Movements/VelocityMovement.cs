/*
 * Moves the sprite by a float velocity each active update, using friction X and Y to step the
 * velocity toward zero, and can reset to a start state. Position is kept in a float pos and
 * written to the sprite each update. Friction stays zero until SetFriction is called.
 */
using GamedevUtility;
using Microsoft.Xna.Framework;
using Owlboy.GameMovements.EnemyMovements;
using Owlboy.ScreenManagement.Animators;

namespace Owlboy.GameMovements.Movements
{
	public class VelocityMovement : SpriteAnimator, IResettable
	{
		protected Vector2 friction;
		protected Vector2 velocity;
		protected Vector2 pos;
		protected Vector2 origVelocity;

		public VelocityMovement(Level level, TextureSprite self, float velocityX, float velocityY) : base(level, self)
		{
			this.velocity = new Vector2(velocityX, velocityY);
			origVelocity = velocity;
			pos = self.Pos;
		}

		public void SetFriction(float x, float y)
		{
			this.friction = new Vector2(x, y);
		}

		public void SetVelocity(Vector2 vel)
		{
			velocity = vel;
		}

		public override void Update(Sprite parent)
		{
			base.Update(parent);

			if (!active)
				return;

			pos += velocity;
			velocity = Utility.StepTowards(velocity, friction.X, friction.Y, Vector2.Zero);

			this.self.SetPosition(pos);
		}

		/// <summary>
		/// Reset takes the sprite's current position as the new start, not the one from
		/// construction, and restores the original velocity.
		/// </summary>
		public void Reset()
		{
			pos = self.Pos;
			velocity = origVelocity;
		}
	}

}
