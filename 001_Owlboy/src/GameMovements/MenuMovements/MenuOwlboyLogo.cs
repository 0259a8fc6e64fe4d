/*
 * Replays the logo's non-looping animation by rewinding it to frame 0. The first replay comes
 * after 240 updates, and later ones come every 300 updates.
 */
using Owlboy.Screens;
using Owlboy.ScreenManagement.Animators;

namespace Owlboy.GameMovements.MenuMovements
{
	public class MenuOwlboyLogo : MenuIdle
	{
		private int animDelay;
		private LightweightAnimator anims;

		public MenuOwlboyLogo(MenuScreen screen, TextureSprite self) : base(screen, self)
		{
			animDelay = 240;
		}

		public override void LoadAdditionalContent()
		{
			// This must run before Update, which uses anims.
			anims = self.MustGetAnimator<LightweightAnimator> ();
			anims.SetLoop (false);

			base.LoadAdditionalContent ();
		}

		public override void Update(Sprite parent)
		{
			animDelay--;

			if (animDelay <= 0)
			{
				animDelay = 300;
				anims.CurrentFrame = 0;
			}

			base.Update (parent);
		}
	}
}
