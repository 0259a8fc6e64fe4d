/*
 * Gives Anne sprites the behaviour of a pickup item plus a shared animation set. The constructor
 * defines the named and timed animations and gives four frames their own delays. It then sets a
 * collision box that reaches from 20 left of the origin to 60 above it, and starts the sprite in
 * the idle freeze frame. Subclasses add their own origin and state on top of this.
 */
using Owlboy.GameMovements.ItemMovements;

namespace Owlboy.GameMovements.Movements
{
	public class BaseAnneMovement : PickUpItem
	{
		public BaseAnneMovement(Level level, TextureSprite self)
			: base(level, self, null)
		{
			self.CreateCustomTimingAnimations(level, 7, true);
			self.DefineAnimation(8, "talk", -1, 0, 0.12f);
			self.DefineAnimation(6, "walk", 0, 0, 0.08f);
			self.DefineAnimation(7, "hang", -1, 0, 0.12f);
			self.DefineAnimation(2, "waveArms", -1, 0, 0.04f);
			self.DefineAnimation(9, 0, 0, 0.09f, 2, "attack");
			self.DefineAnimation(10, 0, 0, 0.12f, -1, "throw");
			self.DefineAnimation(6, 0, 0, 0.12f, -1, "replaceDynamite");
			self.Animator.AddNamedFreezeFrame("idle", 0, 0);

			self.SetCustomFrameDelay(4, 3, 0.04f);
			self.SetCustomFrameDelay(4, 4, 0.24f);
			self.SetCustomFrameDelay(5, 5, 0.04f);
			self.SetCustomFrameDelay(5, 6, 0.04f);

			self.SetCollisionDefinition(-20, -60, 40, 58);
			self.Animator.PlayAnimation("idle");
		}
	}
}
