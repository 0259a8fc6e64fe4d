/*
 * Shows a question mark. Show makes it visible on animation 0 for 60 ticks, then switches to
 * animation 1. When that finishes, the sprite hides and Update does nothing until the next Show.
 */
using Owlboy.ScreenManagement.Animators;

namespace Owlboy.GameMovements.EnemyMovements
{
	public class QuestionMarkEffect : SpriteAnimator
	{
		public QuestionMarkEffect(Level level, TextureSprite self) : base(level, self)
		{
			// The 120 set here is replaced by 60 whenever Show runs.
			this.fadeTimer = 120;
			this.self.CreateAnimations(level, 2, true, null);
			this.self.DefineAnimation(3, 0, 0, 0.12f, -1, "", null);
			this.self.DefineAnimation(2, 0, 0, 0.12f, -1, "", null);
			this.self.Visible = false;
		}

		public override void Update(Sprite parent)
		{
			if (!this.active)
			{
				return;
			}
			if (this.fadeTimer > 0)
			{
				this.fadeTimer--;
				if (this.fadeTimer <= 0)
				{
					this.self.Animator.setAnimation(1);
				}
			}
			if (this.self.Animator.CurrentAnimation == 1 && this.self.Animator.AnimationFinished)
			{
				this.self.Visible = false;
				this.active = false;
			}
			base.Update(parent);
		}

		public void Show()
		{
			this.self.Visible = true;
			this.self.Animator.setAnimation(0);
			this.fadeTimer = 60;
			this.active = true;
		}

		private int fadeTimer;
	}
}
