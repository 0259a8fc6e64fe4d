/*
 * Runs the Buccanary shop NPC. The constructor builds item sprites, a curtain, a cloud, a cursor
 * and a description pane. Each frame the NPC faces the hero and refills usable items, and while
 * the in_store flag is 1 it lets the player pick and buy items by mouse or directional buttons.
 * chosenItem indexes items, and moves skip empty or hidden slots. Each purchase attempt ends the
 * visit by setting in_store to 0 and queuing a buccanary event. lastInput is stored last, so
 * presses count only on their first frame.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Owlboy.ScreenManagement.Animators;
using Owlboy.ScreenManagement.Renderers;
using Owlboy.Screens;
using Owlboy.GameEvents;
using Owlboy.SavedGames;
using Owlboy.GameMovements.Movements;

namespace Owlboy.GameMovements.NPCMovements
{
    public class BuccanaryMovement : SpriteAnimator
    {
        /// <summary>
        /// Slot of HAT_GEDDY in items. initItemPositions reads items at this index, so the slot
        /// must hold a sprite.
        /// </summary>
        const int DefaultItemIndex = 3; //The index of the first item initially displayed on default 
        Sprite hero;
        TextureSpriteAnimator cursorAnim;
        SpriteHandler spriteHandler;
        GameEventHandler events;
        /// <summary>
        /// Input from the previous Update. Comparing it with the current input turns held buttons
        /// into one-frame presses.
        /// </summary>
        InputHandler lastInput;

        Sprite cursor;
        /// <summary>
        /// Eleven slots, of which only 0, 1, 3 and 4 are filled by initItemSprites. Every loop and
        /// the selection moves skip the null ones.
        /// </summary>
        TextureSprite[] items;

        int chosenItem;

        Sprite itemDescPane;
        TextSprite nameText;
        TextSprite descText;
        /// <summary>
        /// Resting Y of each item, recorded after initItemSprites lifts it by 2. A highlight raises
        /// the item 1 above this, and resets put it back.
        /// </summary>
        int[] origY;
        /// <summary>
        /// True until the mouse first hovers an item. In mouse mode it keeps the current chosenItem
        /// highlighted.
        /// </summary>
        bool showDefault;

        /// <summary>
        /// Recomputed each mouse-mode frame. It lets a click buy the hovered item and not leave the
        /// store.
        /// </summary>
        bool mouseOverItem;
        float mouseOrgX;
        float mouseOrgY;

        public static List<bool> itemsUnlocked;

        #region Constructor/Initialization Methods

        public BuccanaryMovement(SpriteHandler spriteHandler, GameEventHandler gameEvents, Dictionary<string, EventQueue> availableEvents, TextureSprite self)
            : base(spriteHandler, self)
        {
            initItemSprites();

            // The current money is stored under this flag only the first time a shop is built, and
            // later constructions keep the first value.
            if (MainGameFrame.CurrentPlayerInfo.gameFlags.ContainsKey("current_rings_gathered") == false)
            {
                MainGameFrame.CurrentPlayerInfo.gameFlags.Add("current_rings_gathered", MainGameFrame.CurrentPlayerInfo.money);
            }

            hero = MainGameFrame.heroSprite;
            this.spriteHandler = MainGameFrame.sprites;
            // Gives the first Update's press checks a previous state to compare against.
            lastInput = spriteHandler.currentInput;
            events = gameEvents;

            // Sized after initItemSprites has created items and filled by initItems, so these
            // three steps must stay in this order.
            origY = new int[items.Length];

            initItems();
            initItemPositions();

            // Registers the two events that purchases and exits queue through
            // MainGameFrame.availableEvents.
            spriteHandler.AddCustomEvent("buccanary_purchase");
            spriteHandler.AddCustomEvent("buccanary_nopurchase");
        }

        #endregion

        #region Update Methods

        public override void Update(Sprite parent)
        {
            base.Update(parent);

            //Flip Image:
            if (hero.X > self.X)
            {
                self.flipped = SpriteEffects.FlipHorizontally;
            }
            else
            {
                self.flipped = SpriteEffects.None;
            }

            // Refilling runs every frame, whether or not the store is open.
            checkItemRefill(); //Refill items if necessary

            InputHandler currInput = spriteHandler.currentInput;
            Dictionary<string, int> gameFlags = MainGameFrame.CurrentPlayerInfo.gameFlags;

            // If the flag is missing or holds any value other than 1, the else branch resets the
            // shop UI.
            if (gameFlags.ContainsKey("in_store") && gameFlags["in_store"] == 1)
            {
                bool itemHighlighted = false;
                CameraMovement camera = MainGameFrame.cameraMain;

                // Subtracting 128, half the pane's 256 width, centres it on screen. Example:
                // screen left 0 and width 640 put the pane at X 192.
                itemDescPane.X = camera.getLeftScreenX() + camera.getRealScreenWidth() / 2 - 128;
                itemDescPane.Y = 220;
                // Both texts are centre-aligned on the pane's midpoint, with the name 4 below its
                // top and the description 10 below the name.
                int textCenter = itemDescPane.X + itemDescPane.DestinationRect.Width / 2;
                nameText.X = textCenter;
                nameText.Y = itemDescPane.Y + 4;
                descText.X = textCenter;
                descText.Y = nameText.Y + 10;

                if (InputHandler.mouseControl)
                {
                    mouseOverItem = false;

                    float mX = currInput.AdjustedMouse.X;
                    float mY = currInput.AdjustedMouse.Y;

                    // Each item returns to its resting Y, then gets a strict hit box from X to
                    // X+14 and Y-10 to Y+30; the first visible hit wins. Example: CANTEEN_1 rests
                    // at X 94, Y 172, so it is hit when 94 < mX < 108 and 162 < mY < 202.
                    for (int i = 0; i < items.Length; i++)
                    {
                        if (items[i] != null)
                        {
                            items[i].Y = origY[i];
                            if (mX > items[i].X && mX < items[i].X + 14 &&
                            mY > items[i].Y - 10 && mY < items[i].Y + 30 && items[i].Visible && !itemHighlighted)
                            {
                                highlightItem(i);
                                chosenItem = i;
                                itemHighlighted = true;
                                showDefault = false;
                                mouseOverItem = true;

                                break;
                            }
                        }
                    }

                    // Pressing any keyboard key switches mouse mode to button navigation for that
                    // frame, taking priority over the hover click below.
                    KeyboardState kbState = Keyboard.GetState();
                    if (kbState.GetPressedKeys().Length > 0)
                    {
                        // The old item drops to its resting Y before the selection moves, so only
                        // the new one stays lifted.
                        items[chosenItem].Y = origY[chosenItem];
                        // Right, LT, or the stick crossing 0.5 moves forward and wraps from 10 to
                        // 0. The do-while always ends, because initItems makes CANTEEN_1 in slot 0
                        // visible. Example: with slots 0, 3 and 4 visible, right from 4 lands on
                        // 0.
                        if ((currInput.Buttons.right == ButtonState.Pressed && lastInput.Buttons.right == ButtonState.Released) || (currInput.Buttons.LT == ButtonState.Pressed && lastInput.Buttons.LT == ButtonState.Released)
                            || (currInput.LeftThumbstick.X >=0.5f) && (lastInput.LeftThumbstick.X < 0.5f))
                        {
                            do
                            {
                                if (chosenItem + 1 >= items.Length)
                                {
                                    chosenItem = 0;
                                }
                                else
                                {
                                    chosenItem++;
                                }
                            }
                            while (items[chosenItem] == null || items[chosenItem].Visible == false);
                        }
                        // Left, RT, or the stick crossing -0.5 moves backward, wrapping from 0 to
                        // 10 and skipping empty or hidden slots the same way.
                        if ((currInput.Buttons.left == ButtonState.Pressed && lastInput.Buttons.left == ButtonState.Released) || (currInput.Buttons.RT == ButtonState.Pressed && lastInput.Buttons.RT == ButtonState.Released)
                            || (currInput.LeftThumbstick.X <= -0.5f) && (lastInput.LeftThumbstick.X > -0.5f))
                        {
                            do
                            {
                                if (chosenItem - 1 < 0)
                                {
                                    chosenItem = items.Length - 1;
                                }
                                else
                                {
                                    chosenItem--;
                                }
                            }
                            while (items[chosenItem] == null || items[chosenItem].Visible == false);
                        }
                        // A or X buys the chosen item, but only if its spriteID matches the name
                        // of some entry in ItemDefinitions.
                        if ((currInput.Buttons.A == ButtonState.Pressed && lastInput.Buttons.A == ButtonState.Released) || (currInput.Buttons.X == ButtonState.Pressed && lastInput.Buttons.X == ButtonState.Released))
                        {
                            foreach (ItemData item in MainGameFrame.ItemDefinitions.Values)
                            {
                                if (item.name.Equals(items[chosenItem].spriteID))
                                {
                                    buyItem();
                                    break;
                                }
                            }
                        }
                        else if (currInput.Buttons.A == ButtonState.Pressed && lastInput.Buttons.A == ButtonState.Released)
                        {
                            gameFlags["in_store"] = 0;
                            MainGameFrame.availableEvents["buccanary_nopurchase"].AddNextEvent(events, new EventFinishedArgs());
                        }

                        // The cursor is first placed on the item, and highlightItem then applies
                        // its per-slot offsets.
                        cursor.X = items[chosenItem].X;
                        cursor.Y = items[chosenItem].Y;
                        cursor.Visible = true;
                        highlightItem(chosenItem);
                    }
                    else if (mouseOverItem)
                    {
                        if ((currInput.Buttons.A == ButtonState.Pressed && lastInput.Buttons.A == ButtonState.Released) || (currInput.Buttons.X == ButtonState.Pressed && lastInput.Buttons.X == ButtonState.Released))
                        {
                            foreach (ItemData item in MainGameFrame.ItemDefinitions.Values)
                            {
                                if (item.name.Equals(items[chosenItem].spriteID))
                                {
                                    buyItem();
                                    break;
                                }
                            }
                        }
                    }
                    else if ((currInput.Buttons.A == ButtonState.Pressed && lastInput.Buttons.A == ButtonState.Released) || (currInput.Buttons.X == ButtonState.Pressed && lastInput.Buttons.X == ButtonState.Released))
                    {
                        gameFlags["in_store"] = 0;
                        MainGameFrame.availableEvents["buccanary_nopurchase"].AddNextEvent(events, new EventFinishedArgs());
                    }

                    // Until the mouse first hovers an item, the default selection stays lifted and
                    // described.
                    if (showDefault)
                    {
                        highlightItem(chosenItem);
                    }

                    mouseOrgX = mX;
                    mouseOrgY = mY;
                }
                else
                {
                    items[chosenItem].Y = origY[chosenItem];
                    if ((currInput.Buttons.right == ButtonState.Pressed && lastInput.Buttons.right == ButtonState.Released) || (currInput.Buttons.LT == ButtonState.Pressed && lastInput.Buttons.LT == ButtonState.Released)
                            || (currInput.LeftThumbstick.X >= 0.5f) && (lastInput.LeftThumbstick.X < 0.5f))
                    {
                        do
                        {
                            if (chosenItem + 1 >= items.Length)
                            {
                                chosenItem = 0;
                            }
                            else
                            {
                                chosenItem++;
                            }
                        }
                        while (items[chosenItem] == null || items[chosenItem].Visible == false);
                    }
                    if ((currInput.Buttons.left == ButtonState.Pressed && lastInput.Buttons.left == ButtonState.Released) || (currInput.Buttons.RT == ButtonState.Pressed && lastInput.Buttons.RT == ButtonState.Released)
                        || (currInput.LeftThumbstick.X <= -0.5f) && (lastInput.LeftThumbstick.X > -0.5f))
                    {
                        do
                        {
                            if (chosenItem - 1 < 0)
                            {
                                chosenItem = items.Length - 1;
                            }
                            else
                            {
                                chosenItem--;
                            }
                        }
                        while (items[chosenItem] == null || items[chosenItem].Visible == false);
                    }
                    if (currInput.Buttons.A == ButtonState.Pressed && lastInput.Buttons.A == ButtonState.Released)
                    {
                        foreach (ItemData item in MainGameFrame.ItemDefinitions.Values)
                        {
                            if (item.name.Equals(items[chosenItem].spriteID))
                            {
                                buyItem();
                                break;
                            }
                        }
                    }
                    else if (currInput.Buttons.A == ButtonState.Pressed && lastInput.Buttons.A == ButtonState.Released)
                    {
                        gameFlags["in_store"] = 0;
                        MainGameFrame.availableEvents["buccanary_nopurchase"].AddNextEvent(events, new EventFinishedArgs());
                    }

                    cursor.X = items[chosenItem].X;
                    cursor.Y = items[chosenItem].Y;
                    cursor.Visible = true;
                    highlightItem(chosenItem);
                }
            }
            else
            {
                // Outside the store, the selection returns to the default item and the cursor,
                // pane and texts are hidden. showDefault is restored so the next visit starts
                // highlighted.
                chosenItem = DefaultItemIndex;
                cursor.Visible = false;
                itemDescPane.Visible = false;
                nameText.Visible = false;
                descText.Visible = false;               
                showDefault = true;
            }

            // This must stay last in Update, so the next frame's press checks compare against this
            // frame's input.
            lastInput = currInput;
        }
        #endregion

        #region Private Methods
        /// <summary>
        /// Lifts the item 1 above its resting Y and offsets the cursor by slot. Slots above 1 use
        /// (X, Y+1), slot 0 uses (X-5, Y+6) and slot 1 uses (X, Y+4).
        /// </summary>
        private void highlightItem(int itemIndex)
        {
            items[itemIndex].Y = origY[itemIndex] - 1;

            if (itemIndex > 1)
            {
                cursor.X = items[itemIndex].X;
                cursor.Y = items[itemIndex].Y + 1;
                cursor.Visible = true;
            }
            else if (itemIndex == 0)
            {
                cursor.X = items[itemIndex].X - 5;
                cursor.Y = items[itemIndex].Y + 5 + 1;
                cursor.Visible = true;
            }
            else
            {
                cursor.X = items[itemIndex].X;
                cursor.Y = items[itemIndex].Y + 3 + 1;
                cursor.Visible = true;
            }

            if (cursor.Visible)
            {
                itemDescPane.Visible = true;
                nameText.Visible = true;
                descText.Visible = true;
                // Label and description are looked up by spriteID, so every shop sprite's ID must
                // be a key in ItemDefinitions.
                nameText.setText(MainGameFrame.ItemDefinitions[items[itemIndex].spriteID].label);
                descText.setText(MainGameFrame.ItemDefinitions[items[itemIndex].spriteID].description);
            }
            else
            {
                itemDescPane.Visible = false;
                nameText.Visible = false;
                descText.Visible = false;
            }

            // The camera follows the cursor, so the view tracks the selection.
            MainGameFrame.cameraMain.setTarget(cursor);
        }

        /// <summary>
        /// Looks for the chosen item in the player's inventory. An owned item with quantity 1 or
        /// more sets inventoryFull and queues buccanary_nopurchase. An owned item with quantity
        /// below 1, or one not owned, counts as a purchase. Only HAT_ items are added and equipped
        /// here; others only queue buccanary_purchase. Both outcomes set in_store to 0. Example:
        /// HAT_GEDDY not owned gets AddItem with 1, SetHat and the purchase event.
        /// </summary>
        private void buyItem()
        {
            bool itemInInventory = false;

            foreach (CurrentItemData item in MainGameFrame.CurrentPlayerInfo.CurrentItems)
            {
                if (item.itemName == items[chosenItem].spriteID)
                {
                    itemInInventory = true;
                    
                    Dictionary<string, int> gameFlags = MainGameFrame.CurrentPlayerInfo.gameFlags;
                    if (item.quantity < 1)
                    {
                        if (items[chosenItem].spriteID.StartsWith("HAT_"))
			            {
				            MainGameFrame.CurrentPlayerInfo.AddItem(items[chosenItem].spriteID, 1);
					        MainGameFrame.heroMovement.hat.SetHat(items[chosenItem].spriteID);
			            }

                        gameFlags["in_store"] = 0;
                        MainGameFrame.availableEvents["buccanary_purchase"].AddNextEvent(events, new EventFinishedArgs());
                    }
                    else
                    {
                        if (gameFlags.ContainsKey("inventoryFull") == false)
                        {
                            gameFlags.Add("inventoryFull", 1);
                        }
                        else
                        {
                            gameFlags["inventoryFull"] = 1;
                        }
                        gameFlags["in_store"] = 0;
                        MainGameFrame.availableEvents["buccanary_nopurchase"].AddNextEvent(events, new EventFinishedArgs());
                    }

                    // Only the first inventory entry with a matching name is considered.
                    break;
                }
            }

            if (!itemInInventory)
			{
				Dictionary<string, int> gameFlags = MainGameFrame.CurrentPlayerInfo.gameFlags;
				if (items[chosenItem].spriteID.StartsWith("HAT_"))
				{
					MainGameFrame.CurrentPlayerInfo.AddItem(items[chosenItem].spriteID, 1);
					MainGameFrame.heroMovement.hat.SetHat(items[chosenItem].spriteID);
				}
				gameFlags["in_store"] = 0;
				MainGameFrame.availableEvents["buccanary_purchase"].AddNextEvent(events, new EventFinishedArgs());
			}

        }

        private void initItemSprites()
        {
            // Four items are cut from one sheet by SourceRect at x 0, 15, 45 and 63. Slots 2 and 5
            // to 10 stay null.
            items = new TextureSprite[11];
            //CANTEEN1
            TextureSprite itemSprite = new TextureSprite("Levels\\BuccanaryShop\\imgBuccanaryShopItems", 15, 29);
            itemSprite.SpriteRenderer.loadTexture();
            itemSprite.spriteID = "CANTEEN_1";
            itemSprite.X = 94;
            itemSprite.Y = 174;
            TextureSpriteRenderer renderer = itemSprite.SpriteRenderer as TextureSpriteRenderer;
            renderer.SourceRect = new Rectangle(0, 0, 15, 29);
            items[0] = itemSprite;

            //CANTEEN2
            itemSprite = new TextureSprite("Levels\\BuccanaryShop\\imgBuccanaryShopItems", 15, 29);
            itemSprite.SpriteRenderer.loadTexture();
            itemSprite.spriteID = "CANTEEN_2";
            itemSprite.X = 105;
            itemSprite.Y = 171;
            renderer = itemSprite.SpriteRenderer as TextureSpriteRenderer;
            renderer.SourceRect = new Rectangle(15, 0, 15, 29);
            items[1] = itemSprite;

            //GEDDY-HAWT
            itemSprite = new TextureSprite("Levels\\BuccanaryShop\\imgBuccanaryShopItems", 17, 29);
            itemSprite.SpriteRenderer.loadTexture();
            itemSprite.spriteID = "HAT_GEDDY";
            itemSprite.X = 254;
            itemSprite.Y = 148;
            renderer = itemSprite.SpriteRenderer as TextureSpriteRenderer;
            renderer.SourceRect = new Rectangle(45, 0, 17, 29);
            items[3] = itemSprite;

            //TALL-BOI-HAT
            itemSprite = new TextureSprite("Levels\\BuccanaryShop\\imgBuccanaryShopItems", 18, 29);
            itemSprite.SpriteRenderer.loadTexture();
            itemSprite.spriteID = "HAT_ALPHONSE";
            itemSprite.X = 278;
            itemSprite.Y = 162;
            renderer = itemSprite.SpriteRenderer as TextureSpriteRenderer;
            renderer.SourceRect = new Rectangle(63, 0, 18, 29);
            items[4] = itemSprite;

            // Every created item is lifted 2 and hidden before joining the sprite layer; initItems
            // then decides which become visible.
            for (int i = 0; i < 11; i++)
            {
                if (items[i] != null)
                {
                    items[i].Y -= 2;
                    items[i].Visible = false;
                    MainGameFrame.spriteLayer.AddSprite(items[i]);
                }
            }

            /* NPC Sprite */

            TextureSprite sprite;

            // The curtain NPC gets two single-frame animations plus a BuccanaryCurtain movement
            // that receives the same animator.
            sprite = new TextureSprite("Levels\\BuccanaryShop\\sprBuccanaryCurtain", 18, 102);
            sprite.SpriteRenderer.loadTexture();
            sprite.X = 405;
            sprite.Y = 151;

            TextureSpriteAnimator animator = new TextureSpriteAnimator(MainGameFrame.sprites, 2);
            animator.active = true;
            animator.setAnimationDetails(0, 1, 0, 0, 0.0f);
            animator.setAnimationDetails(1, 1, 0, 0, 0.0f);
            animator.setAnimation(0, true);
            sprite.SpriteAnimators.Add(animator);

            BuccanaryCurtain curtainMovement = new BuccanaryCurtain(MainGameFrame.sprites, animator);
            sprite.SpriteAnimators.Add(curtainMovement);

            MainGameFrame.spriteLayer.AddSprite(sprite);

            /* Cloud */
            TextureSprite cloud = new TextureSprite("Levels\\Level1\\cloud02", 424, 133);
            cloud.SpriteRenderer.loadTexture();
            cloud.X = 64;
            cloud.Y = 32;

            CloudMovement cloudMove = new CloudMovement(MainGameFrame.sprites, 0.1f, MainGameFrame.cameraMain.currentRoom, cloud.X, 424);
            cloud.SpriteAnimators.Add(cloudMove);

            // The cloud goes on the first layer in listOfLayers, while the items and curtain go on
            // MainGameFrame.spriteLayer.
            MainGameFrame.listOfLayers[0].AddSprite(cloud);
        }

        /// <summary>
        /// Initializes the items being sold by Buccanary inside the game
        /// </summary>
        private void initItems()
        {
            if (itemsUnlocked == null)
            {
                itemsUnlocked = new List<bool>();
            }

            List<bool> previousList = itemsUnlocked;

            Dictionary<string, int> gameFlags = MainGameFrame.CurrentPlayerInfo.gameFlags;

            for (int i = 0; i < items.Length; i++)
            {
                itemsUnlocked.Add(false);
                if (items[i] != null)
                {
                    // Resting Y is read here, after the 2-unit lift from initItemSprites.
                    origY[i] = items[i].Y;


                    // HAT_GEDDY becomes visible when gunnerUnlockList holds "Mechanic", and
                    // HAT_ALPHONSE when it holds "Alphonse". Otherwise they stay hidden.
                    foreach (string gunner in MainGameFrame.gunnerUnlockList)
                    {
                        if (items[i].spriteID == "HAT_GEDDY" && gunner == "Mechanic")
                        {
                            items[i].Visible = true;

                            if (itemsUnlocked[i])
                            {
                                itemsUnlocked[i] = true;
                            }
                        }
                        else if (items[i].spriteID == "HAT_ALPHONSE" && gunner == "Alphonse")
                        {
                            items[i].Visible = true;

                            if (itemsUnlocked[i])
                            {
                                itemsUnlocked[i] = true;
                            }
                        }
                    }

                    // CANTEEN_1 is always made visible, which guarantees the selection loops in
                    // Update find a visible slot.
                    if (items[i].spriteID == "CANTEEN_1")
                    {
                        items[i].Visible = true;
                    }
                }
            }

            if (previousList != itemsUnlocked)
            {
                if (gameFlags.ContainsKey("newItemUnlocked") == false)
                {
                    gameFlags.Add("newItemUnlocked", 1);
                }
                else
                {
                    gameFlags["newItemUnlocked"] = 1;
                }
            }
        }

        private void initItemPositions()
        {
            // The local cursor is stored in the field further down. Its origin is then shifted by
            // 10 on each axis so it sits around the item.
            TextureSprite cursor = new TextureSprite("levels\\BuccanaryShop\\sprBuccanaryShopCursor_240x39", 40, 39);
            cursor.SpriteRenderer.loadTexture();
            cursor.spriteID = "buccanaryCursor";
            
            chosenItem = DefaultItemIndex;
            cursor.X = items[chosenItem].X;
            cursor.Y = items[chosenItem].Y;
            cursor.Visible = false;
            cursor.origin.X += 10;
            cursor.origin.Y += 10;
            this.cursor = cursor;

            cursor.X = items[chosenItem].X;
            cursor.Y = items[chosenItem].Y;
            cursor.Visible = true;
            showDefault = true;
            mouseOverItem = false;

            // Six-frame cursor animation at 0.1 per step, attached to the cursor sprite.
            cursorAnim = new TextureSpriteAnimator(spriteHandler, 1);
            cursorAnim.setAnimationDetails(0, 6, -1, 0, 0.1f);
            cursorAnim.active = true;
            cursor.SpriteAnimators.Add(cursorAnim);

            MainGameFrame.spriteLayer.AddSprite(cursor);

            itemDescPane = new TextureSprite("imgItemDescPane", 256, 32);
            itemDescPane.SpriteRenderer.loadTexture();
            itemDescPane.Visible = false;

            // The pane and both texts go on the last layer in listOfLayers.
            SpriteList layer = MainGameFrame.listOfLayers[MainGameFrame.listOfLayers.Count - 1];

            layer.AddSprite(itemDescPane);

            nameText = new TextSprite("GulimBold");
            nameText.SpriteRenderer.loadTexture();
            nameText.textColor = new Color(152, 0, 48);
            nameText.fontAlign = FontAlign.fa_center;
            nameText.setText("?");
            nameText.Visible = false;

            descText = new TextSprite("Gulim");
            descText.SpriteRenderer.loadTexture();
            descText.textColor = new Color(64, 64, 64);
            descText.fontAlign = FontAlign.fa_center;
            descText.setText("?");
            descText.Visible = false;

            layer.AddSprite(nameText);
            layer.AddSprite(descText);
        }

        private void checkItemRefill()
        {
            bool refilled = false;

            // This local list of the player's items hides the items field inside this method.
            List<CurrentItemData> items = MainGameFrame.CurrentPlayerInfo.CurrentItems;
            Dictionary<string, int> gameFlags = MainGameFrame.CurrentPlayerInfo.gameFlags;

            for (int i = 0; i < items.Count; i++)
            {
                if (!items[i].canUse)
                {
                    // The entry is copied out, changed and written back into the list, so the
                    // change lands whichever kind of type CurrentItemData is.
                    CurrentItemData item = items[i];
                    item.canUse = true;
                    items[i] = item;

                    refilled = true;
                }
            }

            // refilledItem is set to 1 only on a frame where some item was refilled; otherwise it
            // is left as it was.
            if (refilled)
            {
                if (gameFlags.ContainsKey("refilledItem"))
                {
                    gameFlags["refilledItem"] = 1;
                }
                else
                {
                    gameFlags.Add("refilledItem", 1);
                }
            }
        }

        #endregion
    }
}
