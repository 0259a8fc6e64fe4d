/*
 * Builds the Buccanary shop's row of item icons and handles highlighting, tooltips and activation
 * for each icon. The constructor creates each icon through AddItem, which sets the button
 * arguments, the locked or unlocked look, and an unlock effect for a just-gained item. It then
 * lays the icons out in a line centred on the row sprite. Each ItemIcon fetches the
 * BuccanaryMenuController lazily, writes the shared currentSelectedIndex while highlighted, and
 * starts level events to inspect, equip or unlock. The row's Update sets that index to -1 when no
 * icon is highlighted, and the icons then slide back to rest.
 */
using GamedevUtility;
using Microsoft.Xna.Framework;
using Owlboy.GameMovements.EnemyMovements;
using Owlboy.GameMovements.Movements;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Renderers;
using Owlboy.ScreenManagement.SpriteClasses;
using Owlboy.Screens;
using System.Collections.Generic;
namespace Owlboy.GameMovements.MenuMovements
{
	public class BuccanaryItemRow : MenuSpriteAnimator
	{
		/// <summary>
		/// A textured button with an empty-slot background and a lock brace. It registers itself as
		/// a watcher of its own sprite so both extra sprites follow the icon.
		/// </summary>
		private class ItemIcon : TexturedButton, ISpriteWatcher
		{
			public string headline;
			public string description;
			public int cost;
			public int hatId = -1;
			/// <summary>
			/// The icon's 1-based slot number, compared against the controller's
			/// currentSelectedIndex to decide which way this icon slides.
			/// </summary>
			private int index;
			private readonly TextureSprite emptyBackground;
			private readonly TextureSprite unlockedBrace;
			private BuccanaryMenuController controller;
			private ShakerYMovement shakeYMove;
			/// <summary>
			/// The number of updates left during which the full-colour shader flash stays on.
			/// </summary>
			private int flashDelay;
			public bool canEquip;
			public bool isCloak;
			public bool isHidden;
			public ItemIcon(MenuScreen screen, int index, TextureSprite self, Arguments args) : base(screen, self, args)
			{
				this.index = index;
				emptyBackground = TextureSprite.CreateSprite(_spriteHandler, "Menus\\_Buccanary\\empty_28x28", 28, 28, self.X, self.Y, self.Layer, true);
				// A zOrder of -1000, together with layer sorting, keeps the empty slot drawn
				// behind the icon.
				emptyBackground.zOrder = -1000;
				self.Layer.sortList = true;
				unlockedBrace = TextureSprite.CreateSprite(_spriteHandler, "Menus\\_Buccanary\\lock_28x37", 28, 37, self.X, self.Y, self.Layer, true);
				// The brace is 37 pixels tall against the icon's 28, and this Y origin lines the
				// taller sprite up with the icon.
				unlockedBrace.SetOriginY(5);
				unlockedBrace.Visible = false;
				// Lets RegisterMovement copy the icon's new position to the background and the
				// brace whenever the icon moves.
				self.AddWatcher(this);
				shakeYMove = new ShakerYMovement(screen.GameLevel, self);
				shakeYMove.AddTo(self);
				self.Shader = new Shaders.FullColorShader(_spriteHandler);
				self.Shader.LoadEffect();
			}
			/// <summary>
			/// The tint is reset to white whatever the argument is; only the brace visibility
			/// follows it.
			/// </summary>
			public void SetUnlocked(bool unlocked)
			{
				self.Tint = Color.White;
				unlockedBrace.Visible = unlocked;
			}
			public void UnlockEffect()
			{
				shakeYMove.SetShakeAmount(3f, true);
				AudioManager.PlaySound("itemunlockbuccmenu", "sndHit");
				unlockedBrace.Visible = true;
				self.Tint = Color.White;
				// With 7, the flash stays on for six updates and switches off on the seventh, when
				// the counter reaches 0.
				flashDelay = 7;
			}
			public override void Update(Sprite parent)
			{
				base.Update(parent);
				self.Alpha = 1f;
				if (flashDelay > 0)
				{
					flashDelay--;
					self.UseEffect = flashDelay > 0;
				}
				if (controller != null)
				{
					// Icons slide 1 pixel per update. With no selection, or on the selected icon,
					// they return to offset 0. Icons before the selection move to -6 and icons
					// after it move to +6. For example, with icon 4 selected, icons 1 to 3 shift
					// left and icons 5 to 9 shift right.
					if (controller.currentSelectedIndex == -1 || controller.currentSelectedIndex == index)
					{
						self.offsetX = Utility.StepTowards(self.offsetX, 1, 0);
					}
					else if (controller.currentSelectedIndex > index)
					{
						self.offsetX = Utility.StepTowards(self.offsetX, 1, -6);
					}
					else if (controller.currentSelectedIndex < index)
					{
						self.offsetX = Utility.StepTowards(self.offsetX, 1, 6);
					}
				}
				else
				{
					// The controller is fetched on the first update; screen.Controller must be a
					// BuccanaryMenuController or this cast throws.
					controller = (BuccanaryMenuController)screen.Controller;
				}
				// Copying the offset makes the background and brace shake and slide together with
				// the icon.
				emptyBackground.Offset = self.Offset;
				unlockedBrace.Offset = self.Offset;
				if (highlighted)
				{
					// A hidden item that is still locked shows "???" for its name and text, but
					// its real cost.
					if (isHidden && !unlockedBrace.Visible)
					{
						controller.SetDescription("???", "???", cost);
					}
					else
					{
						controller.SetDescription(headline, description, cost);
					}
					controller.currentSelectedIndex = index;
					// Unlocked equippable items get an equip prompt, or unequip for the cloak
					// while it is worn. Otherwise the prompt is unlock only when the player can
					// afford the item and its cost equals the nextItemUnlockAtRing flag. For
					// example, with 800 money and the flag at 750, the 750 item offers unlock and
					// the 1000 item offers inspect.
					if (canEquip && unlockedBrace.Visible)
					{
						if (Input.mouseControl)
						{
							if (isCloak && screen.GameLevel.heroMove.SpectreCloakEquipped)
							{
								screen.GameLevel.guiUpdater.SetTooltipLeft("unequip", "mouseLeft", "", true, false, false);
							}
							else
							{
								screen.GameLevel.guiUpdater.SetTooltipLeft("equip", "mouseLeft", "", true, false, false);
							}
						}
						else if (isCloak && screen.GameLevel.heroMove.SpectreCloakEquipped)
						{
							screen.GameLevel.guiUpdater.SetTooltipLeft("unequip", "A", "", true, false, false);
						}
						else
						{
							screen.GameLevel.guiUpdater.SetTooltipLeft("equip", "A", "", true, false, false);
						}
					}
					else if (Input.mouseControl)
					{
						if (screen.GameLevel.CurrentPlayerInfo.money >= cost && cost == screen.GameLevel.Flags["nextItemUnlockAtRing"])
						{
							screen.GameLevel.guiUpdater.SetTooltipLeft("unlock", "mouseLeft", "", true, false, true);
						}
						else
						{
							screen.GameLevel.guiUpdater.SetTooltipLeft("inspect", "mouseLeft", "", true, false, true);
						}
					}
					else if (screen.GameLevel.CurrentPlayerInfo.money >= cost && cost == screen.GameLevel.Flags["nextItemUnlockAtRing"])
					{
						screen.GameLevel.guiUpdater.SetTooltipLeft("unlock", "A", "", true, false, true);
					}
					else
					{
						screen.GameLevel.guiUpdater.SetTooltipLeft("inspect", "A", "", true, false, true);
					}
					bool isActivated = false;
					Input state = Input.State;
					// In mouse mode activation is read from XPressed; with a pad it is read from
					// APressed.
					if (Input.mouseControl)
					{
						if (state.XPressed)
						{
							isActivated = true;
						}
					}
					else if (state.APressed)
					{
						isActivated = true;
					}
					if (isActivated)
					{
						// The started event reads this flag to know which item it acts on.
						screen.GameLevel.Flags["currentInspectItem"] = index;
						// The checks run in order: equip an unlocked equippable item (the cloak
						// goes to inspect instead), then inspect an unlocked item, then try to
						// unlock the affordable next item, then show the hidden-item event or
						// inspect.
						if (canEquip && unlockedBrace.Visible)
						{
							if (isCloak)
							{
								LevelCreator.StartEvent(screen.GameLevel, "Buccanary\\inspectItem");
								return;
							}
							LevelCreator.StartEvent(screen.GameLevel, "Buccanary\\equipItem");
							return;
						}
						else if (unlockedBrace.Visible)
						{
							LevelCreator.StartEvent(screen.GameLevel, "Buccanary\\inspectItem");
							return;
						}
						else if (screen.GameLevel.CurrentPlayerInfo.money >= cost && cost == screen.GameLevel.Flags["nextItemUnlockAtRing"])
						{
							LevelCreator.StartEvent(screen.GameLevel, "buccanary_checkUnlock");
							return;
						}
						else
						{
							if (isHidden)
							{
								LevelCreator.StartEvent(screen.GameLevel, "Buccanary\\itemHidden");
								return;
							}
							LevelCreator.StartEvent(screen.GameLevel, "Buccanary\\inspectItem");
						}
					}
				}
			}
			protected override void Draw(ScaledSpriteBatch spriteBatch, Sprite parent, TextureSpriteRenderer renderer)
			{
				// Draws only the icon texture at the sprite's position, through the given
				// renderer.
				renderer.DrawSpriteAtPosition(spriteBatch, parent, self.X, self.Y);
			}
			/// <summary>
			/// Returns an empty string; the icon has no text of its own.
			/// </summary>
			protected override string GetString()
			{
				return "";
			}
			public void RegisterMovement(Sprite spr)
			{
				emptyBackground.SetPosition(spr.Pos);
				unlockedBrace.SetPosition(spr.Pos);
			}
			public void DeleteSprite(Sprite spr)
			{
			}
		}
		private const int TotalNumItems = 9;
		private readonly List<ItemIcon> icons;
		private Level level;
		private BuccanaryMenuController controller;
		public BuccanaryItemRow(MenuScreen screen, TextureSprite self) : base(screen, self)
		{
			level = screen.GameLevel;
			icons = new List<ItemIcon>();
			AddItem(1, "Cool Canteen", "Filled with soup! Increases your maximum health!", 0, "canteen_28x28", "Canteen1Unlocked", false, false);
			AddItem(2, "Dorky Hat", "A dorky hat. So useless!", 500, "geddyhat_28x28", "buccGeddyHat", true, false);
			AddItem(3, "Nice Canteen", "It's so nice! Increases your maximum health!", 750, "canteen2_28x28", "Canteen2Unlocked", false, false);
			AddItem(4, "Gallant Hat", "For the most gallant! So stylish!", 1000, "alphonsehat_28x28", "buccAlphonseHat", true, true);
			AddItem(5, "Great Canteen", "The greatest canteen! Increases your health! WOW!", 1250, "canteen3_28x28", "Canteen3Unlocked", false, false);
			AddItem(6, "Scope", "Attachable blaster unit. For maximum range!", 1500, "scope_28x28", "ScopeUnlocked", false, false);
			AddItem(7, "Wollen Hat", "It's a head cozy!", 1750, "twighat_28x28", "buccTwigHat", true, true);
			AddItem(8, "Fire Drive", "Attachable musket unit. For maximum fire!", 2000, "exhaust_28x28", "FireDriveUnlocked", false, false);
			AddItem(9, "Spectre Cloak", "Glitters of the night!", 1000000000, "cloak_28x28", "SpectreUnlocked", false, false);
			int iconSpacing = 33;
			// Centres the row on the row sprite. With 9 icons, 9 * 33 / 2 = 148, so the icons sit
			// at X - 148 through X + 116 in steps of 33.
			int iconX = self.X - icons.Count * iconSpacing / 2;
			foreach (ItemIcon current in icons)
			{
				current.self.X = iconX;
				current.self.Y = self.Y;
				iconX += iconSpacing;
			}
		}
		private ItemIcon AddItem(int index, string name, string description, int cost, string texture, string unlockFlag, bool canEquip = false, bool hidden = false)
		{
			TextureSprite textureSprite = TextureSprite.CreateSprite(_spriteHandler, "Menus\\_Buccanary\\" + texture, 28, 28, 0, 0, self.Layer, true);
			// onclick names BuyItem, a method of BuccanaryMenuController. group:buccanary matches
			// the group that the controller selects through SetMenuGroup.
			string args = string.Format("onclick:BuyItem,index:{0},group:buccanary,left:{1},right:{2}", index, Utility.Min(index - 1, 0), Utility.Max(index + 1, 9));
			ItemIcon itemIcon = new ItemIcon(screen, index, textureSprite, (Arguments)args)
			{
				headline = name,
				description = description,
				cost = cost,
				canEquip = canEquip,
				isHidden = hidden
			};
			textureSprite.AddAnimator(itemIcon);
			// Plays the unlock effect only for the item just gained, while buccanaryItemGained is
			// 1. ExitMenu sets that flag to 9999, so the effect does not replay the next time the
			// shop opens.
			if (level.Flags["buccanaryItemGained"] == 1 && level.Flags["buccanaryItem"] == index && level.CurrentPlayerInfo.money >= cost)
			{
				itemIcon.UnlockEffect();
			}
			if (level.Flags[unlockFlag] > 0)
			{
				itemIcon.SetUnlocked(true);
			}
			else
			{
				// Locked items are greyed out. Hidden ones switch to the texture frame that starts
				// at x 28.
				textureSprite.Tint = Color.Gray;
				if (hidden)
				{
					textureSprite.SetSourceRectX(28);
				}
			}
			// The cloak is recognised by its name and becomes equippable only once SpectreUnlocked
			// is exactly 1.
			if (name == "Spectre Cloak")
			{
				itemIcon.isCloak = true;
				if (screen.GameLevel.Flags["SpectreUnlocked"] == 1)
				{
					itemIcon.canEquip = true;
				}
			}
			icons.Add(itemIcon);
			return itemIcon;
		}
		public override void LoadAdditionalContent()
		{
			// Update needs this controller; it is assigned here, before base loading.
			controller = (BuccanaryMenuController)screen.Controller;
			base.LoadAdditionalContent();
		}
		public override void Update(Sprite parent)
		{
			bool anyHighlighted = false;
			foreach (ItemIcon current in icons)
			{
				if (current.highlighted)
				{
					anyHighlighted = true;
				}
			}
			if (!anyHighlighted)
			{
				// With no icon highlighted the shared index goes back to -1, and every icon then
				// eases its offset back to 0.
				controller.currentSelectedIndex = -1;
			}
			base.Update(parent);
		}
	}
}
