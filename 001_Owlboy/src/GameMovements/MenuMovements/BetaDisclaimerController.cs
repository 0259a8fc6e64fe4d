/*
 * Shows the beta disclaimer menu and moves on to the title screen when the player presses Back or
 * Start. The camera is fixed on the "CamTarget" sprite, and a large black overlay is centred on
 * it. The overlay starts opaque and its alpha steps down each update, so the screen fades in from
 * black. The loading flag makes sure that only the first press calls LoadingScreen.Load. The
 * loading screen then calls LoadNextScreen, which adds the title menu.
 */
using GamedevUtility;
using Microsoft.Xna.Framework;
using Owlboy.GameMovements.Movements;
using Owlboy.ScreenManagement;
using Owlboy.Screens;
using System;

namespace Owlboy.GameMovements.MenuMovements
{
	internal class BetaDisclaimerController : MenuController
	{
		private readonly TextureSprite overlay;
		private bool loading;
		public BetaDisclaimerController(MenuScreen screen, TextureSprite self) : base(screen, self)
		{
			overlay = TextureSprite.CreateSprite(screen.Sprites, "black", 32, 32, screen.Layers["aboveLayer"]);
			overlay.Alpha = 1f;
			// Stretches the 32x32 black sprite to 5120x2560 so that, once it is centred on the
			// camera target in LoadAdditionalContent, it covers the view.
			overlay.SetDestinationRectBounds(5120, 2560);
		}
		public override void LoadAdditionalContent()
		{
			base.LoadAdditionalContent();
			Sprite camTarget = screen.MenuSprites["CamTarget"];
			screen.Camera.setTarget(camTarget);
			screen.Camera.fixTarget();
			overlay.setOriginMiddle();
			overlay.SetPosition(camTarget.X, camTarget.Y);
			PaddedLabel betaLabel = screen.MenuSprites["You are on a public beta!"].MustGetAnimator<PaddedLabel>();
			betaLabel.Tint = Color.Yellow;
			foreach (Sprite menuSprite in screen.MenuSprites.Values)
			{
				PaddedLabel menuLabel = menuSprite.TryGetAnimator<PaddedLabel>().OrElse(null);
				if (menuLabel != null)
				{
					menuLabel.mBitmapFont.Value.SetAlign(Align.Center);
				}
			}
		}
		public override void Update(Sprite parent)
		{
			base.Update(parent);
			// Moves the alpha by 0.02 toward 0 each update, so the fade from the initial 1 takes
			// about 50 updates.
			overlay.Alpha = Utility.StepTowards(overlay.Alpha, 0.02f, 0f);
			PaddedLabel paddedLabel = screen.MenuSprites["Continue"].MustGetAnimator<PaddedLabel>();
			// The prompt is rewritten every update, so it follows a switch between mouse and pad
			// input while the screen is open.
			paddedLabel.Text = (Input.mouseControl ? "Press Enter or Esc to continue" : "Press Start to Continue");
			Input state = Input.State;
			if (state.BackPressed || state.StartPressed)
			{
				// Without this flag, a press on a later frame would start a second load while the
				// first is still running.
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
