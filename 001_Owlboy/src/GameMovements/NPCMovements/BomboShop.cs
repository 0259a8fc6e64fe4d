/*
 * Runs a shop overlay. Activate picks three item icons plus a leave button and adds them to the
 * GUI layer. Update lays them out in a row, tracks which one the mouse is over and pulses its
 * scale. Pressing X over the leave button sets LeftShop, which clears the icons and returns the
 * camera focus to the hero. While the shop is inactive, Update returns right after the base
 * update.
 */
namespace Owlboy.GameMovements.NPCMovements
{
  using System;
  using System.Collections.Generic;
  using GameMovements.Movements;
  using GameMovements.PlayerMovements;
  using Microsoft.Xna.Framework;
  using Owlboy.ScreenManagement;
  using Owlboy.ScreenManagement.Animators;

  public class BomboShop : SpriteAnimator
  {
    public BomboShop(Level level, TextureSprite self) : base(level, self)
    {
      // Every icon is built up front from one items sheet laid out in 11 columns on a 32-pixel
      // grid; icon i sits at column i % 11 and row i / 11, so icon 13 uses the cell at (64, 32).
      itemIcons = new TextureSprite[44];
      shopItems = new List<TextureSprite>();
      self.Animator.setAnimation("drum", false, 0);
      for (var i = 0; i < 44; i++)
      {
        itemIcons[i] = new TextureSprite(_spriteHandler, "items", 30, 30);
        itemIcons[i].setOriginMiddle();
        itemIcons[i].LoadTexture();
        itemIcons[i].Y = 60;
        var column = i % NUM_ITEMS_PER_ROW;
        var row = i / NUM_ITEMS_PER_ROW;
        itemIcons[i].TexRenderer.SourceRect = new Rectangle(32 * column, 32 * row, 30, 30);
      }

      leaveBtn = new TextureSprite(_spriteHandler, "items", 30, 30);
      leaveBtn.setOriginMiddle();
      leaveBtn.LoadTexture();
      leaveBtn.Y = 60;
      // The leave button reuses the same sheet, at the cell (288, 32).
      var leaveColumn = 9;
      var leaveRow = 1;
      leaveBtn.TexRenderer.SourceRect = new Rectangle(32 * leaveColumn, 32 * leaveRow, 30, 30);
      focusPoint = new FocusPointMovement(level.sprites, self, 400, false);
    }

    public bool LeftShop
    {
      get => leftShop;
      set
      {
        leftShop = value;
        // Setting true deactivates the shop, removes the icons from the GUI layer and hands the
        // camera back to the hero; setting false only stores the flag.
        if (leftShop)
        {
          active = false;
          RemoveShopItems();
          focusPoint.FocusOnHero();
        }
      }
    }

    /// <summary>
    /// The item arguments index the 44 prebuilt icons, so each must be 0 to 43. Old icons are
    /// removed first, so calling again replaces the selection. The leave button is always the
    /// fourth entry, which the X check in ActivateAndControlItem relies on.
    /// </summary>
    public void Activate(int item1, int item2, int item3)
    {
      active = true;
      LeftShop = false;
      RemoveShopItems();
      shopItems.Add(itemIcons[item1]);
      shopItems.Add(itemIcons[item2]);
      shopItems.Add(itemIcons[item3]);
      shopItems.Add(leaveBtn);
      foreach (var picture in shopItems)
      {
        // The collision box is centred on the origin, so the mouse hit test covers the whole icon.
        picture.SetCollisionDefinition(-picture.Width / 2, -picture.Height / 2, picture.Width, picture.Height);
        level.guiLayer.AddSprite(picture);
      }
    }

    public override void Update(Sprite parent)
    {
      base.Update(parent);
      if (!active)
      {
        if (self.IsInsideView(level))
        {
          level.gameEvents.isEmpty();
        }

        return;
      }

      focusPoint.ActivateAndFocus();
      if (shopItems.Count > 0)
      {
        // The fixed positions assume exactly four entries, as Activate always adds.
        shopItems[0].X = 80;
        shopItems[1].X = 160;
        shopItems[2].X = 240;
        shopItems[3].X = 320;
        if (Input.mouseControl)
        {
          selectedItem = MouseGetSelectedItem();
        }
        else
        {
          selectedItem = ControllerGetSelectedItem();
        }

        ActivateAndControlItem();
      }

      // The selection is stored after it is chosen so that the next update can tell when the hover
      // target changed.
      lastSelectedItem = selectedItem;
      scaleStep += .1f;
    }

    private void RemoveShopItems()
    {
      foreach (var picture in shopItems)
      {
        level.guiLayer.Remove(picture);
      }

      shopItems.Clear();
    }

    private void ActivateAndControlItem()
    {
      foreach (var picture in shopItems)
      {
        picture.SetScale(1f);
      }

      // A new selection restarts the pulse from scale 1.
      if (selectedItem != lastSelectedItem)
      {
        scaleStep = 0f;
      }

      if (selectedItem >= 0)
      {
        // The scale swings between 0.8 and 1.2; scaleStep grows by 0.1 per update, so one full
        // cycle takes about 63 updates.
        var scale = (float) (1.0 + Math.Sin(scaleStep) * .200000002980232);
        shopItems[selectedItem].SetScale(scale);
      }
      else
      {
        scaleStep = 0f;
      }

      var state = Input.State;
      if (state.X)
      {
        if (selectedItem == 3)
        {
          LeftShop = true;
        }
      }
    }

    private int ControllerGetSelectedItem()
    {
      return -1;
    }

    /// <summary>
    /// Returns the index of the last entry whose collision rectangle contains the mouse position,
    /// or -1 if none does.
    /// </summary>
    private int MouseGetSelectedItem()
    {
      var selectedIndex = -1;
      var x = (int) Input.mousePos.X;
      var y = (int) Input.mousePos.Y;
      for (var i = 0; i < shopItems.Count; i++)
      {
        var textureSprite = shopItems[i];
        if (textureSprite.collisionRect.Contains(x, y))
        {
          selectedIndex = i;
        }
      }

      return selectedIndex;
    }

    private const int NUM_ITEMS_PER_ROW = 11;

    private const int NUM_ITEM_ROWS = 4;

    private readonly TextureSprite[] itemIcons;

    private List<TextureSprite> shopItems;

    private TextureSprite leaveBtn;

    private int selectedItem;

    private int lastSelectedItem;

    private float scaleStep;

    private readonly FocusPointMovement focusPoint;

    private bool leftShop;
  }
}
