/*
 * Sets up a book sprite with a close clip and a looping float clip, plus two custom frame delays
 * of 0.12 where the rest use 0.06. It starts frozen on the named idle frame.
 */
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;
using Owlboy.GameMovements.EnemyMovements;

namespace Owlboy.GameMovements.Movements
{
	internal class Tome : SpriteAnimator
	{
		public Tome(Level level, TextureSprite self) : base(level, self)
		{
			self.CreateCustomTimingAnimations(level, 2);
			self.DefineAnimation(5, 0, 0, 0.06f, animName: "close");
			self.DefineAnimation(8, -1, 0, 0.06f, animName: "float");
			self.SetCustomFrameDelay(1, 0, 0.12f);
			self.SetCustomFrameDelay(1, 4, 0.12f);
			self.Animator.AddNamedFreezeFrame("idle", 0, 4);
			self.Animator.PlayAnimation("idle");
		}
	}
}
