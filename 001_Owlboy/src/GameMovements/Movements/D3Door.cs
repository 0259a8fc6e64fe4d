/*
 * Plays a door's three-stage animation. OpenAnim starts stage 0; Update waits 60 ticks after stage
 * 0 finishes before starting stage 1, then 60 ticks after stage 1 finishes before starting the
 * last stage.
 */
using Owlboy.GameMovements.EnemyMovements;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;

namespace Owlboy.GameMovements.Movements
{
	public class D3Door : SpriteAnimator
	{
		public D3Door(Level level, TextureSprite self) : base(level, self)
		{
			self.CreateAnimations(level, 3, false, null);
			self.DefineAnimation(20, 0, 0, 0.12f);
			self.DefineAnimation(5, 0, 0, 0.16f);
			self.DefineAnimation(10, 0, 0, 0.16f);
			waitDelay1 = 60;
			waitDelay2 = 60;
		}

		public void OpenAnim()
		{
			self.Animator.setAnimation(0, true, 0);
			self.Animator.active = true;
		}

		public override void Update(Sprite parent)
		{
			if (self.Animator.active && self.Animator.AnimationFinished)
			{
				if (self.Animator.CurrentAnimation == 0)
				{
					waitDelay1--;

					if (waitDelay1 <= 0)
					{
						self.Animator.setAnimation(1);
						// Returning right after the switch keeps the stage 1 countdown from
						// starting on the same tick.
						return;
					}
				}

				if (self.Animator.CurrentAnimation == 1)
				{
					waitDelay2--;

					if (waitDelay2 <= 0)
					{
						self.Animator.setAnimation(2);
						return;
					}
				}
			}
		}
		
		/// <summary>
		/// These are set only in the constructor, so a repeated OpenAnim finds them spent and skips
		/// the waits.
		/// </summary>
		private int waitDelay1, waitDelay2;
	}
}
