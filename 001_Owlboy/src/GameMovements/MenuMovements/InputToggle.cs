/*
 * Shows a 47x33 icon for either controller or keyboard-and-mouse input, built on Button but with
 * its own renderer, hit test and click detection. The constructor replaces the bubble renderer
 * with a GenericRenderer that calls this class's Draw. CheckClick detects releases itself from raw
 * mouse and first-gamepad state, comparing against the previous call. Update hides the toggle and
 * makes it unselectable whenever no controller is connected.
 */
using System;
using GamedevUtility;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Owlboy.GameMovements.Movements;
using Owlboy.Localization;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Renderers;
using Owlboy.Screens;
using Steamworks;

namespace Owlboy.GameMovements.MenuMovements
{
	public class InputToggle : Button
	{
		private readonly Texture2D controller;

		private readonly Texture2D keyboard;

		private MouseState lastMouse;

		private GamePadState lastGamePad;

		public InputToggle(MenuScreen screen, TextureSprite self, Arguments args) : base(screen, self, args)
		{
			controller = TextureHandler.GetTexture("Menus\\_Options\\controllerButton_47x33", CurrentLoadHandle);
			keyboard = TextureHandler.GetTexture("Menus\\_Options\\kbmButton_47x33", CurrentLoadHandle);
			controller.Name = "ControllerTexture";
			keyboard.Name = "KeyboardTexture";
			GenericRenderer genericRenderer = new GenericRenderer(self, Draw);
			self.SpriteRenderer = genericRenderer;
			self.SetDestinationRectBounds(47, 33);
			self.SetSourceRectBounds(47, 33);
			// Sets the collision box to the destination rect in local coordinates, moved down by
			// 30.
			self.SetCollisionDefinition(self.DestinationRect.WithOffset(-self.Pos).WithOffset(0, 30));
		}

		protected override void CheckHighlighted()
		{
			if (Input.mouseControl && self.Visible)
			{
				Rectangle destinationRect = self.DestinationRect;
				Point point = Input.adjustedMousePos.AsPoint();
				// Unlike Button, this tests the whole destination rect with no vertical shift.
				highlighted = destinationRect.Contains(point);
			}
		}

		protected override void CheckClick()
		{
			// A release counts when the button was pressed in the previous call and is released
			// now. The previous states are stored on every call, highlighted or not.
			MouseState mouseState = Mouse.GetState();
			// Only the PlayerIndex.One gamepad is read.
			GamePadState padState = GamePad.GetState(PlayerIndex.One);
			if (highlighted)
			{
				bool xReleased = padState.Buttons.X == ButtonState.Released && lastGamePad.Buttons.X == ButtonState.Pressed;
				bool aReleased = padState.Buttons.A == ButtonState.Released && lastGamePad.Buttons.A == ButtonState.Pressed;
				bool mouseReleased = mouseState.LeftButton == ButtonState.Released && lastMouse.LeftButton == ButtonState.Pressed;
				bool padReleased = xReleased || aReleased;
				bool isClicked = mouseReleased || padReleased;
				if (!notSelectable && highlighted && isClicked)
				{
					Click();
				}
			}
			lastMouse = mouseState;
			lastGamePad = padState;
		}

		public override void Update(Sprite parent)
		{
			base.Update(parent);
			// base.Update has already stepped the alpha using the old Hide and targetAlpha. The
			// values set here therefore take effect from the next Update.
			Hide = !group.Contains(screen.Controller.currentMenuGroup) || !Input.controllerConnected;
			notSelectable = !Input.controllerConnected;
			// Fully opaque while highlighted and half-faded otherwise.
			targetAlpha = (highlighted ? 1f : 0.5f);
		}

		public override Option<Rectangle> SelectRectangle => self.DestinationRect;

		protected override string GetString()
		{
			return "";
		}

		private void Draw(ScaledSpriteBatch spriteBatch, Sprite parent, TextureSpriteRenderer render)
		{
			// Falls back to the keyboard-and-mouse icon when that input is forced or no controller
			// is connected.
			bool useControllerIcon = !Input.forceMouseAndKeyboard && Input.controllerConnected;
			// The renderer is given a one-element array holding the chosen texture path, rather
			// than the Texture2D fields loaded in the constructor.
			string[] texture = ((!useControllerIcon) ? new string[1] { "Menus\\_Options\\kbmButton_47x33" } : new string[1] { "Menus\\_Options\\controllerButton_47x33" });
			render.Texture = texture;
			render.DrawSpriteAtPosition(spriteBatch, parent, self.X, self.Y);
		}
	}
}
