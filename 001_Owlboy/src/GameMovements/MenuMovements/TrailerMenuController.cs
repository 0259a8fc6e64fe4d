/*
 * Runs the trailer menu. It hides the camera crosshair and cursor, and it leaves through
 * GoToDemoScene when Start or Back is pressed or 60 updates after the trailer's Cinema finishes.
 */
using Owlboy.Screens;
using Owlboy.ScreenManagement.Animators;
using Owlboy.GameMovements.Movements;

using Microsoft.Xna.Framework;
using GamedevUtility;
using Microsoft.Xna.Framework.Input;

namespace Owlboy.GameMovements.MenuMovements
{
	public class TrailerMenuController : MenuController
	{
		private readonly Cinema trailer;
		private int titleScreenDelay;

		public TrailerMenuController(MenuScreen screen, TextureSprite self) : base(screen, self)
		{
			// Needs a menu sprite named Trailer that carries a Cinema animator.
			trailer = screen.MenuSprites ["Trailer"].MustGetAnimator<Cinema> ();

			titleScreenDelay = 60;

			screen.Sprites.Camera.CrossHairSprite.Alpha = 0f;
			screen.Sprites.Camera.HideCursor = true;
		}

		public override void Update(Sprite parent)
		{
			base.Update (parent);
			TextureSprite hairSprite = screen.Sprites.Camera.CrossHairSprite;
			// Fades any crosshair alpha by 0.2 per update and keeps the crosshair invisible.
			hairSprite.Alpha = Utility.StepTowards (hairSprite.Alpha, 0.2f, 0f);
			screen.Camera.CrossHairSprite.Visible = false;

			Input input = Input.State;
			if (input.StartPressed || input.BackPressed)
			{
				GoToDemoScene ();
			}

			if (trailer.IsFinished)
			{
				if (titleScreenDelay > 0)
				{
					// The counter stays at 0 after it fires, so the timed exit happens only once.
					titleScreenDelay--;
					if (titleScreenDelay <= 0)
					{
						GoToDemoScene ();
					}
				}
			}
		}

		private void GoToDemoScene()
		{
			// Stops playback, clears the session's skip flags, sets GameInfo.exitGame and then
			// exits this screen.
			trailer.Stop ();
			GameInfo.ScreenManager.GameSession.ClearSkipFlags ();
			GameInfo.exitGame = true;

			screen.ExitScreen ();
		}
	}
}
