/*
 * Fades the game frame's back-buffer color from white to black by 2 per channel each update. It
 * then holds the cutscene bars and, after a 180-update wait, lowers ScreenFade by 1 per update.
 */
using GamedevUtility;
using Microsoft.Xna.Framework;
using Owlboy.ScreenManagement.Animators;

namespace Owlboy.GameMovements.Movements
{
	public class FadeInManager : SpriteAnimator {
		Color currentColor;
		int timer;
		public FadeInManager(Level level, TextureSprite self) : base(level, self)
		{
			currentColor = new Color(255, 255, 255);
			timer = 180;
		}

		public override void Update(Sprite parent)
		{
			base.Update(parent);
			if(!active)
				return;
			
			
			currentColor = new Color(Utility.Clamp(currentColor.R - 2, 0, 255), Utility.Clamp(currentColor.G - 2, 0, 255), Utility.Clamp(currentColor.B - 2, 0, 255));
			level.MainGameFrame.BackBufferColor = currentColor;

			// Black arrives on the 128th update, because 255 minus 2 × 127 leaves 1 and the next
			// step clamps to 0. Until then ScreenFade is held at 255 and the bar request is
			// cancelled.
			if(currentColor.R == 0)
			{
				level.CutsceneManager.RequestCutsceneBars("fadeinmanager");

				if(timer > 0)
				{
					timer -= 1;
				}
				else
				{
					level.MainGameFrame.ScreenFade -= 1;
				}
			}
			else
			{
				level.CutsceneManager.CancelCutsceneBarRequest("fadeinmanager");
				level.MainGameFrame.ScreenFade = 255;
			}
		}

	}
}
