/*
 * A popup effect that stays hidden until Show places it and resets its alpha to 1. Each Update
 * then lowers alpha by 0.05, so the popup fades out over 20 ticks and hides itself.
 */
using Owlboy.ScreenManagement.Animators;

namespace Owlboy.GameMovements.EnemyMovements
{
	public class SpotEffect : SpriteAnimator
	{
		public SpotEffect(Level level, TextureSprite self) : base(level, self)
		{
			self.CreateAnimations(level, 1);
			self.DefineAnimation(5, 0, 0, 0.1f);
			self.setOriginMiddle();
			self.Visible = false;
		}

		public void Show(int x, int y)
		{
			self.Visible = true;
			self.Alpha = 1f;
			self.SetPosition(x, y);
			self.Animator.setAnimation(0, true, 0);
		}

		public void Hide()
		{
			self.spriteID = "TEST";
			self.Visible = false;
		}

		public override void Update(Sprite parent)
		{
			if (self.Alpha > 0f)
			{
				self.Alpha -= 0.05f;
				if (self.Alpha <= 0f)
				{
					self.Visible = false;
				}
			}
			base.Update(parent);
		}
	}
}
