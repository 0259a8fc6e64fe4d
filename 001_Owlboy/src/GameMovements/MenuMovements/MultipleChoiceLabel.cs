/*
 * A centered label that cycles through a fixed list of choices taken from its unnamed arguments
 * and shows the current one as its text. NextChoice and PreviousChoice wrap around. SetChoice by
 * string leaves the choice unchanged if nothing matches. Update reassigns the text whenever the
 * label's locale differs from the current language.
 */
using GamedevUtility;
using Owlboy.Localization;
using Owlboy.ScreenManagement;
using Owlboy.Screens;

namespace Owlboy.GameMovements.MenuMovements
{

	public class MultipleChoiceLabel : PaddedLabel {

		public readonly string[] choices;
		private int currentChoice;

		public MultipleChoiceLabel(MenuScreen screen, TextureSprite self, Arguments args) : base(screen, self) {
			choices = args.UnnamedArgs;
			currentChoice = 0;

			Text = CurrentChoice;
			mBitmapFont.Value.SetAlign(Align.Center);
			TextAlign = Align.Center;
		}

		public void NextChoice() {
			currentChoice++;

			// Wraps forward: with 3 choices, index 2 goes to 3 and then back to 0.
			if (currentChoice >= choices.Length) currentChoice = 0;

			Text = CurrentChoice;
		}

		public void PreviousChoice() {
			currentChoice--;

			// Wraps back: index 0 goes to -1 and then to the last index, 2 with 3 choices.
			if (currentChoice < 0) currentChoice = choices.Length - 1;

			Text = CurrentChoice;
		}

		public void SetChoice(string actual) {
			for (var i = 0; i < choices.Length; i++) {
				string choice = choices[i];
				// The first exact string match is used.
				if (choice == actual) {
					SetChoice(i);
					return;
				}
			}
		}

		public void SetChoice(int index) {
			currentChoice = index;

			Text = CurrentChoice;
		}

		public string CurrentChoice => choices[currentChoice];

		public override void Update(Sprite parent) {
			base.Update(parent);

			if (locale != Localizer.Lang.Language) 
				Text = CurrentChoice;

		}

	}

}
