/*
 * Moves its sprite vertically at a speed that StepTowards adjusts each update from accel and
 * maxSpeed. Both values are read from the first two arguments, replacing the field defaults.
 */
using Microsoft.Xna.Framework;
using Owlboy.GameMovements;
using Owlboy.ScreenManagement.Animators;

namespace Owlboy.GameMovements.EnemyMovements
{
	public class BreakingParalaxx : SpriteAnimator
	{
		public BreakingParalaxx(Level level, TextureSprite self, Arguments args) : base(level, self)
		{
			pos = self.Pos;
			accel = GamedevUtility.Parse.AsFloat(args[0]);
			maxSpeed = GamedevUtility.Parse.AsFloat(args[1]);
		}

		public override void Update(Sprite parent)
		{
			ySpeed = GamedevUtility.Utility.StepTowards(ySpeed, accel, maxSpeed);
			// pos keeps the fractional Y, so speeds under one pixel still add up before self.Y is
			// truncated.
			pos.Y += ySpeed;
			self.Y = (int)pos.Y;
			base.Update(parent);
		}

		private Vector2 pos;
		private float ySpeed;
		private float accel = 0.0002f;
		private float maxSpeed = 0.5f;
	}
}
