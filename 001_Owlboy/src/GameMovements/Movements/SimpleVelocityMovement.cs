/*
 * Moves the sprite at a constant velocity made from a speed and angle, building up fractions so
 * slow speeds still change the integer position.
 */
using GamedevUtility;
using Microsoft.Xna.Framework;
using Owlboy.ScreenManagement.Animators;

namespace Owlboy.GameMovements.Movements
{
	public class SimpleVelocityMovement : SpriteAnimator
	{
		public Vector2 move;
		Vector2 cumulative;

		public SimpleVelocityMovement(Level level, TextureSprite self, GamedevUtility.Rad angle, float speed) : base(level, self)
		{
			this.move = Geometry.ToVector(speed, angle);
		}

		public override void Update(Sprite parent)
		{
			base.Update(parent);
			// Whole pixels are applied and the remainder is kept: with move.X at 0.4, X advances
			// on the third update (0.4, 0.8, 1.2), leaving 0.2.
			this.cumulative += move;
			this.self.X += (int)cumulative.X;
			this.self.Y += (int)cumulative.Y;
			this.cumulative.X -= (int)cumulative.X;
			this.cumulative.Y -= (int)cumulative.Y;
		}
	}
}
