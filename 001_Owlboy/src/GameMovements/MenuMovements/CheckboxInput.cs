/*
 * A Yes/No checkbox that flips isChecked and calls a controller method on a confirm press while
 * highlighted. The constructor picks the target: with "option" it calls the controller's
 * "CheckOption" and, on an option screen, reads its start state from that controller. Otherwise it
 * calls the "checkedChanged" method, and with neither argument it throws. Update does its own
 * highlight and confirm handling in place of MenuInput's.
 */
using System;
using GamedevUtility;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Renderers;
using Owlboy.Screens;

namespace Owlboy.GameMovements.MenuMovements
{

	public class CheckboxInput : MenuInput, IOptionCheckbox {

		public bool isChecked { get; set; }
		public string optionName { get; set; }

		private readonly ControllerMethodCall onClick;

		public CheckboxInput(MenuScreen screen, TextureSprite self, Arguments args) : base(screen, self, args, 30) {
			Option<string> option = args.GetMaybe<string>("option");
			Option<string> func = args.GetMaybe<string>("checkedChanged");

			if (option.HasValue) {
				optionName = option.Value;
				onClick = new ControllerMethodCall(screen, "CheckOption", this);

				// Start state comes from the option controller; on other controllers it stays
				// false.
				if (screen.Controller is OptionScreenController optionController)
					isChecked = optionController.ShouldBeChecked(this);
			} else if (func.HasValue) {
				onClick = new ControllerMethodCall(screen, func.Value, this);
			} else {
				throw new ArgumentException("You must provide either an option for the checkbox to toggle (option:), or set a " +
											"checkedChanged-method.");
			}

			// Height is set after the base constructor, which already sized the collision box from
			// the earlier height.
			self.SetDestinationRectHeight(25);
		}

		public override void Update(Sprite parent) {
			if (!self.Visible) {
				selected = false;
				return;
			}

			Input input = Input.State;
			var mousePos = Input.adjustedMousePos.AsPoint();

			if (Input.mouseControl)
				highlighted = self.CollidesWith(mousePos);

			if (highlighted) {
				if (input.XReleased || input.AReleased) {
					// Flipped before the call, so the called method sees the new value.
					isChecked = !isChecked;
					onClick.Call();
				}
			} else {
				// A confirm press anywhere else clears the selection.
				if (input.XReleased || input.AReleased) {
					selected = false;
				}
			}

		}

		protected override string GetString() => !isChecked ? "No" : "Yes";

	}

}
