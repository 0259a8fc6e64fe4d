/*
 * Groups menu sprites under an invisible region so they can be shown or hidden together at a
 * position relative to a container. ContainedSprite records a sprite's offset from its container
 * when it is captured, and ShowSprite reapplies that offset to whichever container it is placed
 * in. At content load, Container collects the visible sprites lying inside its first defined
 * rectangle and registers itself with the OptionScreenController. ShowMenu and HideMenu then
 * toggle that fixed set.
 */
using System.Collections.Generic;
using System.Linq;
using GamedevUtility;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Owlboy.Localization;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Renderers;
using Owlboy.Screens;
using Steamworks;

namespace Owlboy.GameMovements.MenuMovements
{
	public class ContainedSprite
	{
		public Sprite sprite;

		private readonly Vector2 offset;

		public ContainedSprite(Sprite sprite, Sprite container)
		{
			this.sprite = sprite;
			// Captured once. A sprite at (120,80) in a container at (100,50) stores (20,30) and is
			// later shown at toPlaceIn's position plus (20,30).
			offset = sprite.Pos - container.Pos;
		}

		public void ShowSprite(IMenuContainer toPlaceIn)
		{
			sprite.Visible = true;
			sprite.SetPosition(toPlaceIn.self.Pos + offset);
		}

		public void HideSprite()
		{
			sprite.Visible = false;
		}
	}

	public class Container : MenuSpriteAnimator, IMenuContainer
	{
		private readonly Option<string> defaultMenuItem;

		private ContainedSprite[] sprites;

		public Container(MenuScreen screen, TextureSprite self, Arguments args) : base(screen, self)
		{
			defaultMenuItem = args.GetMaybe<string>("default");
			self.Visible = false;
		}

		public override void LoadAdditionalContent()
		{
			base.LoadAdditionalContent();
			// The set is fixed at load, so sprites added or moved afterwards are not included. The
			// cast throws if the controller is not an OptionScreenController.
			sprites = GetSpritesContainedIn(screen, self).ToArray();
			OptionScreenController optionScreenController = (OptionScreenController)screen.Controller;
			optionScreenController.RegisterContainer(this);
		}

		public static IEnumerable<ContainedSprite> GetSpritesContainedIn(MenuScreen screen, Sprite container)
		{
			foreach (Sprite sprite in screen.MenuSprites.Values)
			{
				// A sprite qualifies only if it is visible at this moment and its whole
				// destination rect lies within definedRectangles[0]. The container itself is
				// excluded.
				if (sprite.Visible && container.definedRectangles[0].Contains(sprite.DestinationRect) && sprite != container)
				{
					yield return new ContainedSprite(sprite, container);
				}
			}
		}

		public void ShowMenu(IMenuContainer toPlaceIn)
		{
			ContainedSprite[] array = sprites;
			foreach (ContainedSprite container in array)
			{
				container.ShowSprite(toPlaceIn);
			}
			// The default item is selected only when the player is not using the mouse.
			if (defaultMenuItem.HasValue && !Input.mouseControl)
			{
				screen.Controller.SelectMenuItem(defaultMenuItem.Value);
			}
		}

		public void HideMenu()
		{
			ContainedSprite[] array = sprites;
			foreach (ContainedSprite container in array)
			{
				container.HideSprite();
			}
		}
	}
}
