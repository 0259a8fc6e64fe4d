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
	/// <summary>
	/// Container that also draws its own tab-style frame, sized to the sprite's destination
	/// rectangle.
	/// </summary>
	public class MenuPane : UIElement, IMenuContainer
	{
		private ContainedSprite[] containedSprites;

		private Option<string> defaultMenuItem;

		public MenuPane(MenuScreen screen, TextureSprite self, Arguments args) : base(screen, self, self.DestinationRect.Width, self.DestinationRect.Height)
		{
			defaultMenuItem = args.GetMaybe<string>("default");
			renderer.GenerateFunction = Generate;
			// Collision covers the whole pane so the pane area can be hit-tested as one block.
			self.SetCollisionDefinition(0, 0, self.DestinationRect.Width, self.DestinationRect.Height);
		}

		public override void LoadAdditionalContent()
		{
			// Unlike Container, base.LoadAdditionalContent is not called here.
			containedSprites = Container.GetSpritesContainedIn(screen, self).ToArray();
			OptionScreenController optionScreenController = (OptionScreenController)screen.Controller;
			optionScreenController.RegisterContainer(this);
		}

		private void Generate(ScaledSpriteBatch spriteBatch, Sprite parent, TextureSpriteRenderer renderer)
		{
			spriteBatch.GraphicsDevice.Clear(Color.Transparent);
			// Source tiles are 6x13 and laid side by side in the speech-bubble texture at x = 0,
			// 6, 12, 18, 24, 30.
			Rectangle rectangle = new Rectangle(0, 0, 6, 13);
			Rectangle rectangle2 = rectangle.WithX(6);
			Rectangle sourceRectangle = rectangle.WithX(12);
			Rectangle rectangle3 = rectangle.WithX(18);
			Rectangle rectangle4 = rectangle.WithX(24);
			Rectangle rectangle5 = rectangle.WithX(30);
			Rectangle destinationRect = self.DestinationRect;
			// The inner area leaves a 6-pixel column on each side and a 13-pixel row top and
			// bottom; a 100x60 pane gives an 88x34 middle.
			Rectangle rectangle6 = new Rectangle(0, 0, destinationRect.Width - 12, destinationRect.Height - 26);
			// Y of the bottom row: with a 34-high middle, 34 + 13 = 47.
			int num = rectangle6.Height + 13;
			// Order is top row, side columns and fill, then bottom row; right-hand and bottom
			// pieces reuse the left and top tiles flipped.
			DrawTabPart(spriteBatch, rectangle, sourceRectangle);
			DrawTabPart(spriteBatch, rectangle6.WithX(6).WithHeight(13), rectangle4);
			DrawTabPart(spriteBatch, rectangle.WithX(6 + rectangle6.Width), sourceRectangle, flip: true);
			DrawTabPart(spriteBatch, rectangle.WithY(13).WithHeight(rectangle6.Height), rectangle3);
			DrawTabPart(spriteBatch, rectangle.WithHeight(rectangle6.Height).WithOffset(6 + rectangle6.Width, 13), rectangle3, flip: true);
			DrawTabPart(spriteBatch, rectangle6.WithOffset(6, 13), rectangle5);
			DrawTabPart(spriteBatch, rectangle.WithY(num), rectangle2);
			DrawTabPart(spriteBatch, rectangle6.WithHeight(13).WithOffset(6, num), rectangle4, flip: false, flipY: true);
			DrawTabPart(spriteBatch, rectangle.WithOffset(6 + rectangle6.Width, rectangle6.Height + 13), rectangle2, flip: true);
		}

		public void ShowMenu(IMenuContainer toPlaceIn)
		{
			ContainedSprite[] array = containedSprites;
			foreach (ContainedSprite container in array)
			{
				container.ShowSprite(toPlaceIn);
			}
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
