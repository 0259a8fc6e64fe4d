/*
 * Shows the first-launch language screen. The camera is fixed on "CamTarget", and a centred black
 * overlay eases from opaque to clear. NextLanguage and PreviousLanguage step the LanguageSelector,
 * and a sound plays when the highlight moves. GoToTitleScreen marks the prompt as cleared, hides
 * the cursor, sets the overlay target to 1 and sets the loading flag. Once the overlay is almost
 * opaque, Update counts down loadTimer and then calls LoadingScreen.Load, which calls
 * LoadNextScreen to add the title menu.
 */
using GamedevUtility;
using Microsoft.Xna.Framework;
using Owlboy.GameMovements.Movements;
using Owlboy.ScreenManagement;
using Owlboy.Screens;
using System;

namespace Owlboy.GameMovements.MenuMovements
{
	internal class LanguageScreenController : MenuController
	{
		private readonly TextureSprite overlay;
		private Sprite target;
		private TitleScreenBubble continueBtn;
		private LanguageSelector langSelector;
		private ISelectable lastHighlighted;
		private float targetOverlayAlpha;
		private bool loading;
		private int loadTimer = 60;
		public LanguageScreenController(MenuScreen screen, TextureSprite self) : base(screen, self)
		{
			overlay = TextureSprite.CreateSprite(screen.Sprites, "black", 32, 32, screen.Layers["aboveLayer"]);
			overlay.Alpha = 1f;
			overlay.SetDestinationRectBounds(5120, 2560);
			targetOverlayAlpha = 0f;
		}
		public override void LoadAdditionalContent()
		{
			base.LoadAdditionalContent();
			target = screen.MenuSprites["CamTarget"];
			screen.Camera.setTarget(target);
			screen.Camera.fixTarget();
			overlay.setOriginMiddle();
			overlay.SetPosition(target.X, target.Y);
			langSelector = screen.MenuSprites["LanguageSelector"].MustGetAnimator<LanguageSelector>();
			SetMenuGroup("language");
		}
		public override void Update(Sprite parent)
		{
			base.Update(parent);
			// Only the first highlighted, selectable entry counts. The sound plays only when it
			// differs from the one seen on the previous update.
			foreach (ISelectable current in selectables)
			{
				if (current.highlighted && !current.notSelectable)
				{
					if (lastHighlighted != current)
					{
						AudioManager.PlaySound("ConfirmFullscreenDialogFocusedButton", "brightSelection");
					}
					lastHighlighted = current;
					break;
				}
			}
			// Eases the alpha 10% of the remaining way toward the target on each update.
			overlay.Alpha = Utility.EaseTowards(overlay.Alpha, 0.1f, targetOverlayAlpha);
			// Once the alpha reaches 0.99 it is snapped to 1. From then on, each update takes one
			// off the 60-update timer.
			if (loading && overlay.Alpha >= 0.99f)
			{
				overlay.Alpha = 1f;
				loadTimer--;
				// The load fires exactly once: the timer keeps falling below 0 afterwards and
				// never equals 0 again.
				if (loadTimer == 0)
				{
					LoadingScreen.Load(screen.ScreenManager, LoadNextScreen, false, false, false, default(Color?), false);
				}
			}
		}
		public void GoToTitleScreen(object o)
		{
			AudioManager.PlaySound("TitleScreenEnterMenu", "flutterSelection", 34f);
			GameInfo.Options.FirstLanguagePromptCleared = true;
			screen.Camera.HideCursor = true;
			targetOverlayAlpha = 1f;
			loading = true;
		}
		public void NextLanguage(object obj)
		{
			AudioManager.PlaySound("PauseScreenTabChanged", "tabFlick");
			langSelector.NextLanguage();
		}
		private void CenterTextBubble()
		{
			Vector2 size = continueBtn.GetSize();
			continueBtn.self.X = (int)(target.CenterX - size.X / 2f);
			continueBtn.self.origin = Vector2.Zero;
		}
		public void PreviousLanguage(object obj)
		{
			AudioManager.PlaySound("PauseScreenTabChanged", "tabFlick");
			langSelector.PreviousLanguage();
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
