using GamedevUtility;
using Microsoft.Xna.Framework;
using Owlboy.GameMovements.Movements;
using Owlboy.ScreenManagement;
using Owlboy.Screens;
using System;

namespace Owlboy.GameMovements.MenuMovements
{
	/// <summary>
	/// Public-beta notice shown before the title screen; Start or Back continues.
	/// </summary>
	internal class BetaDisclaimerController : MenuController
	{
		private readonly TextureSprite overlay;
		private bool loading;
		public BetaDisclaimerController(MenuScreen screen, TextureSprite self) : base(screen, self)
		{
			overlay = TextureSprite.CreateSprite(screen.Sprites, "black", 32, 32, screen.Layers["aboveLayer"]);
			overlay.Alpha = 1f;
			overlay.SetDestinationRectBounds(5120, 2560);
		}
		public override void LoadAdditionalContent()
		{
			base.LoadAdditionalContent();
			Sprite sprite = screen.MenuSprites["CamTarget"];
			screen.Camera.setTarget((ICameraTarget)sprite);
			screen.Camera.fixTarget();
			overlay.setOriginMiddle();
			overlay.SetPosition(sprite.X, sprite.Y);
			PaddedLabel paddedLabel = screen.MenuSprites["You are on a public beta!"].MustGetAnimator<PaddedLabel>();
			paddedLabel.Tint = Color.Yellow;
			foreach (Sprite sprite2 in screen.MenuSprites.Values)
			{
				PaddedLabel paddedLabel2 = sprite2.TryGetAnimator<PaddedLabel>().OrElse(null);
				if (paddedLabel2 != null)
				{
					paddedLabel2.mBitmapFont.Value.SetAlign(Align.Center);
				}
			}
		}
		public override void Update(Sprite parent)
		{
			base.Update(parent);
			// Fades the black overlay out linearly, 0.02 per frame, so about 50 frames from fully
			// black.
			overlay.Alpha = Utility.StepTowards(overlay.Alpha, 0.02f, 0f);
			PaddedLabel paddedLabel = screen.MenuSprites["Continue"].MustGetAnimator<PaddedLabel>();
			// The prompt text follows the current input mode and is refreshed every frame so it
			// changes when the mode switches.
			paddedLabel.Text = (Input.mouseControl ? "Press Enter or Esc to continue" : "Press Start to Continue");
			Input state = Input.State;
			if (state.BackPressed || state.StartPressed)
			{
				// Guards against starting the load again while the button stays held or is pressed
				// repeatedly.
				if (!loading)
				{
					loading = true;
					LoadingScreen.Load(GameInfo.ScreenManager, LoadNextScreen, false, false, false, default(Color?), false);
				}
			}
		}
		private void LoadNextScreen(object sender, EventArgs e)
		{
			GameInfo.ScreenManager.AddScreen(new MenuScreen("Menus/titleScreen", CurrentLoadHandle)
			{
				TransitionOffTime = TimeSpan.FromSeconds(2.0)
			}, -1);
		}
	}
}
