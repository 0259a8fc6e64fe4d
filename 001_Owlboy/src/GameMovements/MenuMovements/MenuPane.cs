/*
 * Draws a panel that can be resized, assembled as a 3x3 grid of 6x13 source pieces, and shows or
 * hides the menu sprites that lie inside it. The constructor hooks Generate into the UIElement
 * renderer and sizes the collision box to the destination rect. At content load, the contained
 * sprites are collected the same way Container does it, and the pane registers with the
 * OptionScreenController. ShowMenu and HideMenu behave as they do in Container.
 */
using System.Linq;
using GamedevUtility;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Owlboy.GameMovements.Movements;
using Owlboy.Localization;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Renderers;
using Owlboy.Screens;
using Steamworks;

namespace Owlboy.GameMovements.MenuMovements
{
	public class MenuPane : UIElement, IMenuContainer
	{
		private ContainedSprite[] containedSprites;

		private Option<string> defaultMenuItem;

		public MenuPane(MenuScreen screen, TextureSprite self, Arguments args) : base(screen, self, self.DestinationRect.Width, self.DestinationRect.Height)
		{
			defaultMenuItem = args.GetMaybe<string>("default");
			renderer.GenerateFunction = Generate;
			self.SetCollisionDefinition(0, 0, self.DestinationRect.Width, self.DestinationRect.Height);
		}

		public override void LoadAdditionalContent()
		{
			// The set of contained sprites is fixed here. The cast throws if the controller is not
			// an OptionScreenController.
			containedSprites = Container.GetSpritesContainedIn(screen, self).ToArray();
			OptionScreenController optionScreenController = (OptionScreenController)screen.Controller;
			optionScreenController.RegisterContainer(this);
		}

		private void Generate(ScaledSpriteBatch spriteBatch, Sprite parent, TextureSpriteRenderer renderer)
		{
			spriteBatch.GraphicsDevice.Clear(Color.Transparent);
			// Source columns at x 6, 12, 18, 24 and 30 hold the bottom corner, top corner, side,
			// edge and fill, each 6x13. The middle area is (W-12)x(H-26). For a 100x60 pane, the
			// middle is 88x34, the bottom row starts at y 47 and the right column at x 94.
			Rectangle cornerDest = new Rectangle(0, 0, 6, 13);
			Rectangle bottomCornerSource = cornerDest.WithX(6);
			Rectangle topCornerSource = cornerDest.WithX(12);
			Rectangle sideSource = cornerDest.WithX(18);
			Rectangle edgeSource = cornerDest.WithX(24);
			Rectangle fillSource = cornerDest.WithX(30);
			Rectangle destinationRect = self.DestinationRect;
			Rectangle middleDest = new Rectangle(0, 0, destinationRect.Width - 12, destinationRect.Height - 26);
			int bottomRowY = middleDest.Height + 13;
			DrawTabPart(spriteBatch, cornerDest, topCornerSource);
			DrawTabPart(spriteBatch, middleDest.WithX(6).WithHeight(13), edgeSource);
			DrawTabPart(spriteBatch, cornerDest.WithX(6 + middleDest.Width), topCornerSource, flip: true);
			// The side pieces stretch vertically over the middle height, and the right side is
			// flipped horizontally.
			DrawTabPart(spriteBatch, cornerDest.WithY(13).WithHeight(middleDest.Height), sideSource);
			DrawTabPart(spriteBatch, cornerDest.WithHeight(middleDest.Height).WithOffset(6 + middleDest.Width, 13), sideSource, flip: true);
			DrawTabPart(spriteBatch, middleDest.WithOffset(6, 13), fillSource);
			DrawTabPart(spriteBatch, cornerDest.WithY(bottomRowY), bottomCornerSource);
			// The bottom edge is the top edge flipped vertically. The bottom corners have their
			// own source, with the right one mirrored horizontally.
			DrawTabPart(spriteBatch, middleDest.WithHeight(13).WithOffset(6, bottomRowY), edgeSource, flip: false, flipY: true);
			DrawTabPart(spriteBatch, cornerDest.WithOffset(6 + middleDest.Width, middleDest.Height + 13), bottomCornerSource, flip: true);
		}

		public void ShowMenu(IMenuContainer toPlaceIn)
		{
			ContainedSprite[] array = containedSprites;
			foreach (ContainedSprite container in array)
			{
				container.ShowSprite(toPlaceIn);
			}
			// As in Container, the default item is selected only when the mouse is not in use.
			if (defaultMenuItem.HasValue && !Input.mouseControl)
			{
				screen.Controller.SelectMenuItem(defaultMenuItem.Value);
			}
		}

		public void HideMenu()
		{
			ContainedSprite[] array = containedSprites;
			foreach (ContainedSprite container in array)
			{
				container.HideSprite();
			}
		}
	}
}
