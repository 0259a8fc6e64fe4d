/*
 * A sprite-textured Yes/No checkbox whose sprite alpha shows its state: 1 when checked, 0.4 when
 * unchecked but highlighted, and 0 otherwise. The target is resolved in LoadAdditionalContent, not
 * the constructor. "option" routes toggles to the controller's "CheckOption" and seeds isChecked
 * from an option controller, "checkedChanged" names another method, and neither throws. Update
 * refreshes the localized text, optionally re-reads the state when "poll" is set, toggles on a
 * confirm while highlighted, and eases alpha toward its goal.
 */
using System;
using GamedevUtility;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Owlboy.Localization;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Renderers;
using Owlboy.Screens;

namespace Owlboy.GameMovements.MenuMovements
{

	public class TexturedCheckbox : MenuInput, IOptionCheckbox {

		private Option<string> mOption;
		private Option<string> mMethod;
		private ControllerMethodCall onClick;

		private string text;
		private string currentLocale;

		private bool poll;

		public string optionName { get; set; }
		public bool isChecked { get; set; }

		/// <summary>
		/// Width 0 gives the base collision box no width, so Update tests the destination rect for
		/// mouse highlight instead.
		/// </summary>
		public TexturedCheckbox(MenuScreen screen, TextureSprite self, Arguments args) : base(screen, self, args, 0) {
			mOption = args.GetMaybe<string>("option");
			mMethod = args.GetMaybe<string>("checkedChanged");
			// Polling is off unless "poll" is given as true.
			poll = args.GetMaybe<bool>("poll").OrElse(false);
		}

		public override void LoadAdditionalContent() {
			base.LoadAdditionalContent();

			if (mOption.HasValue) {
				optionName = mOption.Value;
				onClick = new ControllerMethodCall(screen, "CheckOption", this);

				if (screen.Controller is OptionScreenController optionController)
					isChecked = optionController.ShouldBeChecked(this);
			} else if (mMethod.HasValue) {
				onClick = new ControllerMethodCall(screen, mMethod.Value, this);
			} else {
				throw new ArgumentException("You must provide either an option for the checkbox to toggle (option:), or set a " +
											"checkedChanged-method.");
			}

			// Alpha is set directly at load, so it starts at its goal instead of easing in.
			float alpha = 1f;
			if (!isChecked)
				if (highlighted)
					alpha = 0.4f;
				else
					alpha = 0f;

			self.Alpha = alpha;

			text = Localizer.Lang.GetString(GetString());
			currentLocale = Localizer.Lang.Language;
		}

		public override void Update(Sprite parent) {

			if (!self.Visible) {
				selected = false;
				return;
			}

			currentLocale = Localizer.Lang.Language;
			// The "Yes" or "No" key is translated again each frame.
			text = Localizer.Lang.GetString(GetString());

			if (poll) {
				// With poll on, the controller's state overrides isChecked every frame.
				if (screen.Controller is OptionScreenController optionController)
					isChecked = optionController.ShouldBeChecked(this);
			}

			Input input = Input.State;
			var mousePos = Input.adjustedMousePos.AsPoint();

			if (Input.mouseControl) {
				Rectangle pos = self.DestinationRect;
				highlighted = pos.Contains(mousePos);
			}

			if (highlighted) {
				if (input.XReleased || input.AReleased) {
					// Flipped before the call, so the called method sees the new value.
					isChecked = !isChecked;
					onClick.Call();
				}
			} else {
				if (input.XReleased || input.AReleased) {
					selected = false;
				}
			}

			float alpha = 1f;
			if (!isChecked)
				if (highlighted)
					alpha = 0.4f;
				else
					alpha = 0f;

			// Moves alpha gradually toward the goal rather than jumping to it.
			self.Alpha = Utility.EaseTowards(self.Alpha, 0.2f, alpha);
		}

		protected override void Draw(ScaledSpriteBatch spriteBatch, Sprite parent, TextureSpriteRenderer renderer) {
			Color cache = self.Tint;
			if (!highlighted)
				self.Tint = Color.FromNonPremultiplied(230, 230, 230, 255);
			
			renderer.DrawSpriteAtPosition(spriteBatch, parent, self.X, self.Y);
			
			if (!highlighted)
				self.Tint = cache;

			// Text is skipped if the language changed since the last Update.
			if (Localizer.Lang.Language == currentLocale) {
				Rectangle rect = self.DestinationRect;
				Vector2 textPivot = rect.Center.AsVector2() - ne.Measure(text) / 2;
				ne.DrawOnMap(spriteBatch, text, textPivot, Color.Black, 1);
			}
		}

		protected override string GetString() => !isChecked ? "No" : "Yes";

	}

}
