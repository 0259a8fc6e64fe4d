/*
 * A sprite-textured menu button whose collision width equals the sprite's width, with an optional
 * localized label drawn on its center. A click calls the controller method named by the required
 * "onclick" argument, unless Inactive is set, in which case an error sound plays instead. Update
 * translates the label and records the language used. Draw shows the text only while that language
 * still matches, so the text is missing before the first Update and just after a language change.
 */
using GamedevUtility;
using Microsoft.Xna.Framework;
using Owlboy.Screens;
using Owlboy.Localization;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Renderers;

namespace Owlboy.GameMovements.MenuMovements
{

	public class TexturedButton : MenuInput {

		private readonly ControllerMethodCall method;

		private Option<string> label;

		private string translatedText;
		private string locale;

		public bool Inactive;

		public TexturedButton(MenuScreen screen, TextureSprite self, Arguments args) : base(screen, self, args, self.Width) {
			label = args.GetMaybe<string>("label");
			string func = args.Get<string>("onclick");
			// Any "font" argument, whatever its value, switches to the "Unlocalized" font.
			if (args.GetMaybe<string>("font").HasValue)
				ne = TextureHandler.GetFont("Unlocalized", CurrentLoadHandle);

			method = new ControllerMethodCall(screen, func, this);
		}

		/// <summary>
		/// Setting Text changes the key that is translated on the next Update.
		/// </summary>
		public string Text {
			get => label.OrElse("");
			set => label = value;
		}

		protected override string GetString() {
			return label.OrElse("");
		}

		protected override void OnClick() {
			if (Inactive) {
				AudioManager.PlaySound("TexturedButtonInactiveError", "sndError");
				return;
			}
			method.Call();
		}

		public override void Update(Sprite parent) {
			base.Update(parent);
			if (label.HasValue) {
				translatedText = Localizer.Lang.GetString(label.Value);
				locale = Localizer.Lang.Language;
			}

		}

		protected override void Draw(ScaledSpriteBatch spriteBatch, Sprite parent, TextureSpriteRenderer renderer) {
			// Non-highlighted buttons get a light gray tint (230, 230, 230) just for this draw,
			// and the old tint is restored afterwards.
			Color cache = self.Tint;
			if (!highlighted)
				self.Tint = Color.FromNonPremultiplied(230, 230, 230, 255);
			
			renderer.DrawSpriteAtPosition(spriteBatch, parent, self.X, self.Y);
			
			if (!highlighted)
				self.Tint = cache;

			if (label.HasValue) {
				if (locale == Localizer.Lang.Language) {
					Vector2 size = ne.Measure(translatedText);
					Rectangle rect = self.DestinationRect;
					// Text is centered on the destination rect.
					Vector2 textPivot = rect.Center.AsVector2() - size / 2;
					Color textColor = Inactive ? Color.Gray : Color.Black;
					ne.DrawOnMap(spriteBatch, translatedText, textPivot, textColor, 1);
				}
			}
		}


	}

}
