/*
 * A plain menu button that shows its sprite ID as text and, when clicked through MenuInput.Update,
 * calls the controller method named by the optional "onclick" argument.
 */
using GamedevUtility;
using Microsoft.Xna.Framework;
using Owlboy.ScreenManagement.Renderers;
using Owlboy.Screens;

namespace Owlboy.GameMovements.MenuMovements
{

	public class InputButton : MenuInput {

		private readonly Option<ControllerMethodCall> method;

		public InputButton(MenuScreen screen, TextureSprite self, Arguments args) : base(screen, self, args, 30) {
			Option<string> func = args.GetMaybe<string>("onclick");

			if (func.HasValue)
				method = new ControllerMethodCall(screen, func.Value, this);

			// Height is changed after the base constructor has already sized the collision box
			// from the earlier height.
			self.SetDestinationRectHeight(25);
		}

		protected override string GetString() => self.spriteID;

		/// <summary>
		/// A click when no onclick was given does nothing.
		/// </summary>
		protected override void OnClick() {
			if (method.HasValue)
				method.Value.Call();
		}

	}

}
