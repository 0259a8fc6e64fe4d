/*
 * Runs the shopkeeper NPC and the shop's item display. The constructor reads level flags to decide
 * which items to build, and every item sprite gets a ShopItem animator. Each item is entered in
 * three collections kept in step: an X-sorted selection list, an index-to-item map and an
 * index-to-name map. Update moves the shopkeeper vertically according to the current BuccState,
 * while ControlShop and Draw use the selected item to pick events and draw its info bubble. Public
 * methods such as JumpToDoor, AddItemGainedToShop and IncreaseHeroHealth change this state and
 * persist results through level.Flags.
 */
using System;
using System.Collections.Generic;
using GamedevUtility;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Owlboy.GameMovements.EnemyMovements;
using Owlboy.GameMovements.ItemMovements;
using Owlboy.GameMovements.MenuMovements;
using Owlboy.GameMovements.Movements;
using Owlboy.Screens;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;
using Owlboy.ScreenManagement.Renderers;
using Owlboy.Shaders;

namespace Owlboy.GameMovements.NPCMovements
{
    /// <summary>
    /// Animator for the shopkeeper sprite. Through INPC, interacting starts whatever event name is
    /// stored in the sprite's eventOnCheck string.
    /// </summary>
    public class BuccanaryShop : SpriteAnimator, INPC
    {
        /// <summary>
        /// Vertical motion mode. Update moves posY and self.Y differently for each value, and Idle
        /// leaves the sprite where it is.
        /// </summary>
        enum BuccState
        {
            Idle,
            JumpBehindCounter,
            PeekFromCounter,
            UpFromCounter,
            Hiding,
            PeekOut,
            JumpToDoor
        }

        /// <summary>
        /// Identifies what an item grants. GetUnlockFlag appends "Unlocked" to the value's name, so
        /// Canteen1 gives "Canteen1Unlocked", the same flag the constructor checks.
        /// </summary>
        enum Purchase
        {
            Canteen1,
            Canteen2,
            Canteen3,
            GeddyHat,
            AlphonseHat,
            TwigHat,
            SpectreCloak,
            Lantern,
            Scope,
            FireDrive,
            SpindleSack
        }

        /// <summary>
        /// Per-item animator. It holds the display text and price, fades the item in when it first
        /// appears, and after Unlock bobs the item above the hero's head.
        /// </summary>
        class ShopItem : Particle
        {
            enum State
            {
                Shopping,
                Unlocked
            }

            /// <summary>
            /// Restored in the constructor from the flag "itemInspected" plus the index. Draw shows
            /// the name, description and price only when this is true, and "???" otherwise.
            /// </summary>
            public bool IsInspected
            {
                get;
                private set;
            }

            public readonly string description;
            public readonly Purchase unlock;
            /// <summary>
            /// Draw shows -1 as "???", 0 as "Complementary", and any other value as "&lt;n&gt;
            /// Buccanary Coins".
            /// </summary>
            public readonly int price;
            private readonly BuccanaryShop shop;
            private readonly Vector2 origPos;
            /// <summary>
            /// Read by Draw as the brightness input for the glowing circles behind the bubble.
            /// </summary>
            public float ratio;
            /// <summary>
            /// Phase of the sine bob used after unlocking; it grows by 0.02 each frame.
            /// </summary>
            private float sinstep;
            /// <summary>
            /// Frames left before an unlocked item reappears over the hero.
            /// </summary>
            private int timer;
            private State state;
            /// <summary>
            /// Key of this item in the shop's dictionaries and in its itemInspected flag.
            /// ControlShop compares it with itemUnlockedMax to decide whether the item can be
            /// equipped.
            /// </summary>
            public int ItemIndex
            {
                get;
                private set;
            }
			
			/// <summary>
			/// Attached once in the constructor and reused by AppearInShop and Shake.
			/// </summary>
			private ShakerMovement shakeMove;
			
			/// <summary>
			/// While true, Update only advances the fade-in and skips the state switch.
			/// </summary>
			private bool isAppearing = false;

            /// <summary>
            /// Set only by SetCanEquip, which the hat creators call. ControlShop copies it into the
            /// shop's canEquip to choose between the equip and inspect events.
            /// </summary>
            public bool CanEquip
            {
                get;
                private set;
            }

            public ShopItem(Level level, TextureSprite self, BuccanaryShop shop,
                int itemIndex, string description, Purchase unlock, int price, string itemTex)
                : base(level, self)
            {
                this.description = description;
                this.unlock = unlock;
                this.price = price;
                this.shop = shop;
                ItemIndex = itemIndex;

                origPos = self.Pos;

                // While the item fades in, Update sets this shader's Alpha to 1 minus the sprite's
                // alpha, so the shader's Alpha falls from 1 to 0 as the sprite becomes opaque.
                self.Shader = new BlendColorShader(_spriteHandler, Color.White, 0f);
				
				shakeMove = new ShakerMovement(level, self);
				shakeMove.AddTo(self);
				
				// Restores the inspected state that SetInspected saved on an earlier visit.
				if (level.Flags["itemInspected" + itemIndex.ToString()] == 1)
				{
					IsInspected = true;
				}
            }

            public void SetCanEquip()
            {
                CanEquip = true;
            }

            /// <summary>
            /// Plays two sounds, makes the sprite fully transparent and starts a shake. Update then
            /// raises alpha by 0.05 per frame, so the item is fully shown after 20 updates.
            /// </summary>
            public void AppearInShop()
            {
                AudioManager.PlaySound("shopItemAppear", "click", 4f);
                AudioManager.PlaySound("shopItemAppear", "seedDrop", 6f);
                self.Alpha = 0f;
                isAppearing = true;
                shakeMove.SetShake(3f, 3f);
            }

            public void Shake()
            {
                shakeMove.SetShake(3f, 3f);
            }

            public bool Highlighted
            {
                get;
                set;
            }

            /// <summary>
            /// Hides the item and switches to Unlocked. After 60 updates, Update shows it again
            /// above the hero.
            /// </summary>
            public void Unlock()
            {
                self.Visible = false;
                timer = 60;
                state = State.Unlocked;
            }

            public override void OnDestroy(Sprite parent)
            {
                base.OnDestroy(parent);
            }

            /// <summary>
            /// Writes the flag first so that a later shop constructor sets IsInspected again.
            /// </summary>
            public void SetInspected()
            {
                level.Flags["itemInspected" + ItemIndex.ToString()] = 1;
                IsInspected = true;
            }

            /// <summary>
            /// While appearing, alpha climbs 0.05 per frame and the shader effect stays on. When
            /// alpha reaches 1 it is clamped, the flag is cleared and the effect is turned off.
            /// </summary>
            public override void Update(Sprite parent)
            {
                base.Update(parent);
				
				if (isAppearing == true)
                {
                    self.Alpha += 0.05f;
                    var blendShader = (BlendColorShader)self.Shader;
                    blendShader.Alpha = 1.0f - self.Alpha;
                    self.UseEffect = true;
                    if (self.Alpha >= 1.0f)
                    {
                        self.Alpha = 1.0f;
                        isAppearing = false;
                        self.UseEffect = false;
                    }
                }
				else
				{
					switch (state)
					{
						case State.Shopping:
							break;
						// When the timer reaches zero, the item follows the hero's X each frame.
						// Its Y is the hero's top plus 10 plus sin(sinstep)*5, so it bobs within 5
						// px of a point 10 px below that edge.
						case State.Unlocked:
                            self.UseEffect = false;
							timer--;
							if (timer <= 0)
							{
								sinstep += 0.02f;

								self.Visible = true;
								self.X = level.hero.X;
								self.Y = (int)(level.hero.RealDestRect.Top + 10 + Geometry.Sin(sinstep) * 5);
							}

							break;
					}
                }
            }

            /// <summary>
            /// Empty override, so requeueing does nothing for shop items.
            /// </summary>
            public override void Requeue()
            {
            }
        }

        /// <summary>
        /// Event names passed to StartEvent. The constructor registers the no-purchase, inspect and
        /// equip events with AddEvent.
        /// </summary>
        private const string PurchaseEvent = "Buccanary/purchase";
        private const string NoPurchaseEvent = "Buccanary/noPurchase";
        private const string NotEnoughMoneyEvent = "Buccanary/notEnoughMoney";
        private const string InspectEvent = "Buccanary//inspectItem";
        private const string EquipEvent = "Buccanary//equipItem";

        private BuccState state = BuccState.Idle;
        /// <summary>
        /// Vertical velocity in pixels per frame for the two jump states. A negative value moves
        /// up, and 0.5 is added each frame while airborne.
        /// </summary>
        private float jumpForce = 0f;
        /// <summary>
        /// Fractional Y accumulator. Small steps such as 0.2 add up here before being truncated
        /// into the integer self.Y.
        /// </summary>
        private float posY;
        private bool exitShop = false;
        /// <summary>
        /// Readonly, but the constructor replaces it with (336, 336). Draw centres the glow circles
        /// on it.
        /// </summary>
        private readonly Vector2 roomCenter = new Vector2(320f, 356f);
        private readonly Texture2D speechBubbleTexture;
        private readonly Font headerFont;
        private readonly Font textFont;
        /// <summary>
        /// Position in itemSelectList, which is sorted by X, so +1 selects the next item to the
        /// right. ControlShop wraps it around the list length.
        /// </summary>
        private int selectedItemIndex;
        /// <summary>
        /// Raw value of the buccanaryItem flag, copied to the itemUnlockedMax flag in
        /// AddItemGainedToShop.
        /// </summary>
        private int unlockedMax;
        /// <summary>
        /// Pickup animation made by the last HeroGainItem call; RemoveHeroGainItem destroys it.
        /// </summary>
        private ItemGainedMovement heroItemMove;
        /// <summary>
        /// Selection order of items, re-sorted by X after most additions and after every removal.
        /// </summary>
        private List<ShopItem> itemSelectList;
        /// <summary>
        /// Item index to item. Dictionary.Add throws on a duplicate key, so each index can be
        /// created only once while it is present.
        /// </summary>
        private Dictionary<int, ShopItem> itemList;
        /// <summary>
        /// Item index to sprite name. AddItemGainedToShop checks it so the same item is not built
        /// twice.
        /// </summary>
        private Dictionary<int, string> shopList;
        /// <summary>
        /// Decides whether the action button starts the equip event or the inspect event. It is
        /// recomputed only when the selection changes.
        /// </summary>
        private bool canEquip = false;
        /// <summary>
        /// Menu controller stored by SetShopScreen. CloseBuccanaryMenu does nothing while it is
        /// null.
        /// </summary>
        private BuccanaryMenuController shopScreen;
        /// <summary>
        /// Created by EquipGun. Update places it next to the shopkeeper during animation 5 and
        /// hides it otherwise.
        /// </summary>
        private TextureSprite sprGun;

        /// <summary>
        /// Restores the shopkeeper and shop contents from level flags, then registers events. The
        /// order matters: the three collections must exist before any item creator runs.
        /// </summary>
        public BuccanaryShop(Level level, TextureSprite self) : base(level, self)
        {
            IsFlyingInteraction = true;
            IsInteractable = true;
            Tooltip = "talk";
            posY = self.Y;
            state = BuccState.Idle;

            // Snaps straight to the hidden height instead of animating there from the placed
            // position.
            if (level.Flags["BuccanaryHiding"] > 0)
            {
                HideInsta();
            }
            AddEvent("Buccanary\\storeFish");
            
            // Once the shopkeeper has left, the shopkeeper sprite is hidden. A fish bowl NPC is
            // added whose interaction starts the storeFish event registered above.
            if (level.Flags["BuccanaryLeft"] == 1)
            {
                self.Visible = false;

                TextureSprite sprFish = TextureSprite.CreateSprite(level, "fish", 64, 64, 320 + 72, 322, self.Layer);
                sprFish.zOrder = self.zOrder + 1;
                sprFish.setOriginBottom();
                var fishBowl = new FishBowl(level, sprFish);
                fishBowl.AddTo(sprFish);
                sprFish.spriteID = "Fish";
                sprFish.AddToNPCList(level);
                sprFish.AlterableStrings["eventOnCheck"] = "Buccanary\\storeFish";
                sprFish.SetCollisionDefinition(-24, -32, 48, 64);
            }

            speechBubbleTexture = TextureHandler.GetTexture("speechBubble", _spriteHandler.GameScreen.LoadHandle);
            headerFont = TextureHandler.GetFont("GulimBold", _spriteHandler.GameScreen.LoadHandle);
            textFont = TextureHandler.GetFont("SpriteFont1", _spriteHandler.GameScreen.LoadHandle);
            itemList = new Dictionary<int, ShopItem>();
            shopList = new Dictionary<int, string>();
            itemSelectList = new List<ShopItem>();

            // Canteens use indices 1, 3 and 5 and take source X 0, 15 and 30 from the shared item
            // sheet.
            if (level.Flags["Canteen1Unlocked"] == 1)
            {
                CreateItemFromShopItemTexture(Purchase.Canteen1, 1, "Cool Canteen", 15, 29, 94, 174, 00, "Filled with soup! Increases your health!", 0, "canteen_1");
            }
            if (level.Flags["Canteen2Unlocked"] == 1)
            {
                CreateItemFromShopItemTexture(Purchase.Canteen2, 3, "Nice Canteen", 15, 29, 105, 171, 15, "It's so nice! Increases your health!", 750, "canteen_2");
            }
            if (level.Flags["Canteen3Unlocked"] == 1)
            {
                CreateItemFromShopItemTexture(Purchase.Canteen3, 5, "Great Canteen", 15, 29, 115, 195, 30, "The greatest canteen! Increases your health! WOW!", 1250, "canteen_3");
            }

            // CurrentHat values 1, 2 and 3 stand for the Geddy, Alphonse and Twig hats. A hat that
            // is currently worn is left off the rack, and CheckEquippedHat and RemoveHatFromRack
            // use the same numbering.
            if (level.Flags["buccGeddyHat"] == 1 && level.Flags["CurrentHat"] != 1)
            {
                CreateGeddyHat();
            }
            if (level.Flags["buccAlphonseHat"] == 1 && level.Flags["CurrentHat"] != 2)
            {
                CreateAlphonseHat();
            }
            if (level.Flags["buccTwigHat"] == 1 && level.Flags["CurrentHat"] != 3)
            {
                CreateTwigHat();
            }
            if (level.Flags["ScopeUnlocked"] == 1)
            {
                CreateGeddyUpgrade();
            }
            if (level.Flags["FireDriveUnlocked"] == 1)
            {
                CreateAlphonseUpgrade();
            }
            if (level.Flags["SpindleSackUnlocked"] == 1)
            {
                CreateSpindleSack();
            }
            // Built on every construction under index 10. CreateSpectreCloak hides it when
            // spectreCloakEquip is set.
            CreateSpectreCloak(10);
            if (level.Flags["BuccanaryLeft"] > 0)
            {
                CreateApron();
            }

            roomCenter = new Vector2(336f, 320f + 16f);

            // A 200x200 sprite on aboveLayer whose renderer calls Draw, so the info bubble is
            // drawn on that layer.
            var bucc = TextureSprite.CreateSprite(level, "white", 200, 200, level.layerDictionary["aboveLayer"]);
            bucc.SpriteRenderer = new GenericRenderer(bucc, Draw);
            self.AlterableStrings["eventOnCheck"] = "buccanary_welcome";
            // With active false, MaybeCurrentItem is empty, so Draw draws nothing and ControlShop
            // skips input until something sets active.
            active = false;

            AddEvent(NoPurchaseEvent);
            AddEvent(InspectEvent);
            AddEvent(EquipEvent);
            AddEvent("buccanary_checkUnlock");
        }

        /// <summary>
        /// Runs the base load first, then destroys the stored CloakInspect sprite once the GotCloak
        /// flag is set.
        /// </summary>
        public override void LoadAdditionalContent()
        {
            base.LoadAdditionalContent();
            if (level.Flags["GotCloak"] > 0)
            {
                level.storedSprites["CloakInspect"].destroy();
            }
        }

        /// <summary>
        /// The gun sprite starts at the shopkeeper's position with the lowest zOrder and a shake.
        /// Update then keeps it beside the shopkeeper.
        /// </summary>
        public void EquipGun()
        {
            sprGun = TextureSprite.CreateSprite(level, "Levels\\BuccanaryShop\\buccanaryGun_58x24", 58, 24,
                self.X, self.Y, self.Layer);
            sprGun.zOrder = Int32.MinValue;

            self.Animator.setAnimation("wield", false);
            AudioManager.PlaySound("BuccanaryGun", "reload");

            ShakerMovement shakeMove = new ShakerMovement(level, sprGun);
            shakeMove.SetShake(3, 3);
            shakeMove.AddTo(sprGun);
        }

        public void Hide()
        {
            state = BuccState.Hiding;
        }

        /// <summary>
        /// Sets posY as well as self.Y so the Hiding step in Update starts from the hidden height
        /// and does not move.
        /// </summary>
        public void HideInsta()
        {
            state = BuccState.Hiding;
            self.Y = 320 + 46; // YAY MAGIC NUMBER
            posY = 320 + 46; // YAY MAGIC NUMBER
        }

        public void PeekOut()
        {
            state = BuccState.PeekOut;
        }

        /// <summary>
        /// Starts a jump with velocity -7. Each frame adds 0.5 before moving, so the sprite rises
        /// 45.5 px over 13 frames, then falls until Y 348, where Update lands it and hides it.
        /// </summary>
        public void JumpToDoor()
        {
            state = BuccState.JumpToDoor;
            AudioManager.PlaySound("JumpBuccanary", "impact");
            level.cam.SetWildShake(12, 0.5f, 3);
            jumpForce = -7;
            exitShop = true;
        }

        public void SetShopScreen(BuccanaryMenuController shop)
        {
            shopScreen = shop;
        }

        /// <summary>
        /// Finds the cloak through the npcList key registered in CreateSpectreCloak. It makes the
        /// cloak visible even if spectreCloakEquip had hidden it, and does nothing if the key is
        /// absent.
        /// </summary>
        public void ShowSpectreCloak()
        {
            if (level.npcList.ContainsKey("Spectre Cloak"))
            {
                AudioManager.PlaySound("shopItemAppear", "click", 4f);
                AudioManager.PlaySound("shopItemAppear", "seedDrop", 6f);
                var sprCloak = level.npcList["Spectre Cloak"];
                var shopItem = sprCloak.MustGetAnimator<ShopItem>();
                shopItem.Shake();
                sprCloak.Visible = true;
            }
        }

        /// <summary>
        /// Hat items use indices 2, 4 and 7 and source X 45, 63 and 81 on the shared sheet. A price
        /// of -1 makes Draw show "???" for the price.
        /// </summary>
        ShopItem CreateGeddyHat()
        {
            var shopItem = CreateItemFromShopItemTexture(Purchase.GeddyHat, 2, "Dorky hat", 17, 29, 254, 145, 45, "Dorky hat. It's so useless!", -1, "hat_geddy");
            shopItem.SetCanEquip();
            return shopItem;
        }

        ShopItem CreateAlphonseHat()
        {
            var shopItem = CreateItemFromShopItemTexture(Purchase.AlphonseHat, 4, "Gallant hat", 18, 29, 278, 162, 63, "For the most gallant! So stylish!", 1000, "hat_alphonse");
            shopItem.SetCanEquip();
            shopItem.self.zOrder = Int32.MinValue;
            return shopItem;
        }

        ShopItem CreateTwigHat()
        {
            var shopItem = CreateItemFromShopItemTexture(Purchase.TwigHat, 7, "Wollen hoody", 18, 23, 306, 163, 81, "It's a head cozy!", -1, "hat_spiderguy");
            shopItem.SetCanEquip();
            return shopItem;
        }

        /// <summary>
        /// Uses its own texture, index 6 and X 446 on shopItemLayer, and is placed in selection
        /// order by the sort.
        /// </summary>
        ShopItem CreateGeddyUpgrade()
        {
            SpriteList shopItemLayer = level.layerDictionary["shopItemLayer"];
            TextureSprite item = TextureSprite.CreateSprite(_spriteHandler, "Levels\\BuccanaryShop\\buccItemGeddyUpgrade", 17, 24, 286 + 160, 229, shopItemLayer);
            item.spriteID = "Scope";
            item.setOriginMiddle();
            ShopItem shopItem = new ShopItem(level, item, this, 6, "Scope", Purchase.Scope, -1, "geddy_upgrade");
            item.AddAnimator(shopItem);
            itemSelectList.Add(shopItem);
            itemList.Add(6, shopItem);
            shopList.Add(6, item.spriteID);
            itemSelectList.Sort(SortByX);
            return shopItem;
        }

        /// <summary>
        /// Index 8 on shopItemLayer2, built the same way as CreateGeddyUpgrade.
        /// </summary>
        ShopItem CreateAlphonseUpgrade()
        {
            SpriteList shopItemLayer = level.layerDictionary["shopItemLayer2"];
            TextureSprite item = TextureSprite.CreateSprite(_spriteHandler, "Levels\\BuccanaryShop\\buccItemFireDrive", 19, 27, 307 + 160, 262, shopItemLayer);
            item.spriteID = "Scope";
            item.setOriginMiddle();
            ShopItem shopItem = new ShopItem(level, item, this, 8, "Fire Drive", Purchase.FireDrive, -1, "alphonse_upgrade");
            item.AddAnimator(shopItem);
            itemSelectList.Add(shopItem);
            itemList.Add(8, shopItem);
            shopList.Add(8, item.spriteID);
            itemSelectList.Sort(SortByX);
            return shopItem;
        }

        /// <summary>
        /// Only a decorative sprite. It is not added to any collection, so it can't be selected.
        /// </summary>
        public void CreateApron()
        {
            SpriteList shopItemLayer = level.layerDictionary["shopItemLayer2"];
            TextureSprite item = TextureSprite.CreateSprite(_spriteHandler, "Levels\\BuccanaryShop\\buccItemApron", 15, 39, 281 + 160, 288, shopItemLayer);
            item.spriteID = "Apron";
            item.setOriginMiddle();
        }

        /// <summary>
        /// Stored in the dictionaries under key 9, the key AddItemGainedToShop checks before
        /// creating it.
        /// </summary>
        ShopItem CreateSpindleSack()
        {
            SpriteList shopItemLayer = level.layerDictionary["shoplayer"];
            TextureSprite item = TextureSprite.CreateSprite(_spriteHandler, "Items\\spindlesack", 32, 32, 283 + 160, 275, shopItemLayer);
            item.spriteID = "Spindlesack";
            item.setOriginMiddle();
            ShopItem shopItem = new ShopItem(level, item, this, 11, "Spindlesack", Purchase.SpindleSack, -1, "spindlesack");
            item.AddAnimator(shopItem);
            itemSelectList.Add(shopItem);
            itemList.Add(9, shopItem);
            shopList.Add(9, item.spriteID);
            return shopItem;
        }

        /// <summary>
        /// Creates a fresh asset cache for the menu and pushes a popup screen that uses it.
        /// </summary>
        public void OpenBuccanaryMenu()
        {
            LoadHandle handle = TextureHandler.CreateAssetCache("buccanaryMenu");
            GameInfo.ScreenManager.AddScreen(new PopupMenuScreen("Menus//buccanaryMenu", handle));
        }

        public void CloseBuccanaryMenu()
        {
            if (shopScreen != null)
            {
                shopScreen.ExitMenu();
            }
        }

        /// <summary>
        /// Spawns 25 glow particles at random offsets near the top-left of the view. It then raises
        /// max health by 25, heals to the new maximum and moves the health bar down.
        /// </summary>
        public void IncreaseHeroHealth()
        {
            for (int i = 0; i < 25; i++)
            {
                int x = level.cam.ViewRect.X + 40 + GamedevUtility.Utility.Randomize(60);
                int y = level.cam.ViewRect.Y + 15 + GamedevUtility.Utility.Randomize(10);
                level.CoinMaker.glowParticles.PlaceParticle(x, y, level.topmostLayer);
            }
            level.guiRender.moveHealthBarDown = true;
            level.CurrentPlayerInfo.MaxHealth += 25;
            level.CurrentPlayerInfo.HealTo(level.CurrentPlayerInfo.MaxHealth);
        }

        /// <summary>
        /// Reads the item number granted by the shopkeeper from the buccanaryItem flag. It stores
        /// that raw number, 0 included, as itemUnlockedMax, which ControlShop uses to allow
        /// equipping. The number is then mapped to an item to build and fade in. For example, 3
        /// sets itemUnlockedMax to 3 and builds the Nice Canteen unless key 3 is already present.
        /// </summary>
        public void AddItemGainedToShop()
        {
            int itemIndex = level.Flags["buccanaryItem"];
            unlockedMax = itemIndex;
            level.Flags["itemUnlockedMax"] = unlockedMax;
            // 0 is treated as 1 only for choosing what to build, after the unmodified value has
            // already been stored.
            if (itemIndex == 0)
            {
                itemIndex = 1;
            }
            if (!shopList.ContainsKey(itemIndex))
            {
                ShopItem shopItem = null;
                // Only numbers 1, 3, 5, 6, 8 and 9 build anything. Any other number leaves
                // shopItem null, and nothing appears.
                switch (itemIndex)
                {
                    case 1:
                        shopItem = CreateItemFromShopItemTexture(Purchase.Canteen1, 1, "Cool Canteen",
                        15, 29, 94, 174, (15 * 0),
                        "Filled with soup! Increases your health!", 0, "canteen_1");
                        break;

                    case 3:
                        shopItem = CreateItemFromShopItemTexture(Purchase.Canteen2, 3, "Nice Canteen",
                        15, 29, 105, 171, (15 * 1),
                        "It's so nice! Increases your health!", 750, "canteen_2");
                        break;

                    case 5:
                        shopItem = CreateItemFromShopItemTexture(Purchase.Canteen3, 5, "Great Canteen",
                        15, 29, 115, 195, (15 * 2),
                        "The greatest canteen! Increases your health! WOW!", 1500, "canteen_3");
                        break;

                    case 6:
                        shopItem = CreateGeddyUpgrade();
                        break;

                    case 8:
                        shopItem = CreateAlphonseUpgrade();
                        break;

                    case 9:
                        shopItem = CreateSpindleSack();
                        break;
                }
                if (shopItem != null)
                {
                    shopItem.AppearInShop();
                }
            }
        }

        /// <summary>
        /// Adds the item to the player's inventory, then creates a hidden 32x32 pickup sprite 4 px
        /// right of and 74 px above the hero. Its source rect comes from the item definition
        /// offsets, so an unknown itemName fails at the ItemDefinitions lookup.
        /// </summary>
        public ItemGainedMovement HeroGainItem(string itemName)
        {
            level.CurrentPlayerInfo.AddItem(itemName, 1);
            TextureSprite sprItemPickup = TextureSprite.CreateSprite(level, "sprItemPickups", 32, 32, level.hero.X + 4,
            level.hero.Y - 74, level.spriteLayer, true);
            sprItemPickup.setOriginMiddle();
            sprItemPickup.SetCollisionDefinition(-8, -8, 8, 8);
            var x = level.ItemDefinitions[itemName].xOffset;
            var y = level.ItemDefinitions[itemName].yOffset;
            sprItemPickup.SetSourceRect(x, y, 32, 32);
            this.heroItemMove = new ItemGainedMovement(level, sprItemPickup, level.hero);
            sprItemPickup.AddAnimator(heroItemMove);
            sprItemPickup.Visible = false;
            return heroItemMove;
        }

        /// <summary>
        /// Does nothing if HeroGainItem has never been called.
        /// </summary>
        public void RemoveHeroGainItem()
        {
            if (heroItemMove != null)
            {
                heroItemMove.Destroy();
            }
        }

        /// <summary>
        /// Sets the upgrade only when a Mechanic NPC exists and carries a MechanicMovement
        /// animator; otherwise it does nothing.
        /// </summary>
        public void UpgradeGeddy()
        {
            if (level.npcList.ContainsKey("Mechanic"))
            {
                var mechanic = level.npcList["Mechanic"];
                var mechanicMove = mechanic.TryGetAnimator<MechanicMovement>();
                if (mechanicMove.HasValue)
                {
                    mechanicMove.Value.GeddyUpgraded = true;
                }
            }
        }

        /// <summary>
        /// Same pattern as UpgradeGeddy, for the Alphonse NPC and its GunnerAlphonseMovement.
        /// </summary>
        public void UpgradeAlphonse()
        {
            if (level.npcList.ContainsKey("Alphonse"))
            {
                var alphonse = level.npcList["Alphonse"];
                var alphonseMove = alphonse.TryGetAnimator<GunnerAlphonseMovement>();
                if (alphonseMove.HasValue)
                {
                    alphonseMove.Value.isShotgunUpgrade = true;
                }
            }
        }

        public bool HasItems
        {
            get
            {
                return itemList.Count > 0;
            }
        }

        /// <summary>
        /// Empty while the shop is inactive. Otherwise it looks up selectedItemIndex in the sorted
        /// list through GetMaybe, which returns an Option.
        /// </summary>
        Option<ShopItem> MaybeCurrentItem
        {
            get
            {
                return active
                    ? itemSelectList.GetMaybe(selectedItemIndex)
                    : (Option<ShopItem>)null;
            }
        }

        /// <summary>
        /// Per frame: keeps the money display on, places the gun, picks the sprite height from the
        /// current Y, then advances the vertical state.
        /// </summary>
        public override void Update(Sprite parent)
        {
            base.Update(parent);

            level.guiUpdater.ShowMoneyThisStep = true;

            if (sprGun != null)
            {
                // The gun is placed 34 px to the side the shopkeeper faces and 45 px up, and takes
                // the same flip. In any other animation it is hidden.
                if (self.Animator.CurrentAnimation == 5)
                {
                    if (self.IsFlipped)
                    {
                        sprGun.SetPosition(self.X + 34, self.Y - 45);
                    }
                    else
                    {
                        sprGun.SetPosition(self.X - 34, self.Y - 45);
                    }
                    sprGun.IsFlipped = self.IsFlipped;
                    sprGun.zOrder = Int32.MinValue;
                }
                else
                {
                    sprGun.Visible = false;
                }
            }

            // Above Y 346 the shopkeeper uses a 60 px tall source and destination; at 347 and
            // below, both are cut to 30 px.
            if (self.Y > 320 + 26)
            {
                self.SetSourceRectHeight(30);
                self.SetDestinationRectHeight(30);
            }
            else
            {
                self.SetSourceRectHeight(60);
                self.SetDestinationRectHeight(60);
            }

            switch (state)
            {
                case BuccState.JumpBehindCounter:
                    // Once Y reaches 366, it is clamped there with zero velocity. Adding 0
                    // afterwards leaves it resting.
                    if (self.Y >= 320 + 46) // YAY MAGIC NUMBERS
                    {
                        jumpForce = 0;
                        posY = 320 + 46; // YAY MAGIC NUMBERS
                        self.Y = 320 + 46; // YAY MAGIC NUMBERS
                        jumpForce = 0;
                    }
                    else
                    {
                        jumpForce += 0.5f;
                    }
                    posY += jumpForce;
                    self.Y = (int)posY;
                    break;
                case BuccState.PeekFromCounter:
                    // Steps posY 0.2 per frame toward Y 340, so rising from the hidden 366 takes
                    // about 130 frames. PeekOut uses the same target at 0.5 per frame, and Hiding
                    // goes to 366 at 0.5 per frame.
                    posY = Utility.StepTowards(posY, 0.2f, 320 + 20); // YAY MAGIC NUMBERS
                    self.Y = (int)posY;
                    break;
                case BuccState.Hiding:
                    posY = Utility.StepTowards(posY, 0.5f, 320 + 46); // YAY MAGIC NUMBERS
                    self.Y = (int)posY;
                    break;
                case BuccState.PeekOut:
                    posY = Utility.StepTowards(posY, 0.5f, 320 + 20); // YAY MAGIC NUMBERS
                    self.Y = (int)posY;
                    break;
                case BuccState.UpFromCounter:
                    // Moves up one pixel per frame and stops at Y 323.
                    if (self.Y > 320 + 3)
                    {
                        self.Y--;
                    }
                    break;
                case BuccState.JumpToDoor:
                    if (self.Y >= 320 + 28)
                    {
                        // The Visible check makes the flash, sound and camera shake happen once.
                        // Afterwards the sprite stays hidden and its velocity stays at zero.
                        if (self.Visible == true)
                        {
                            posY = 320 + 28;
                            self.Y = 320 + 28;
                            jumpForce = 0;
                            self.Visible = false;
                            level.MainGameFrame.SetScreenFlashEffect(Color.White, 0.75f, 0.1f);
                            AudioManager.PlaySound("ExitDoorBucc", "crush");
                            level.cam.SetWildShake(6, 0.25f, 3);
                        }
                    }
                    else
                    {
                        jumpForce += 0.5f;
                    }
                    posY += jumpForce;
                    self.Y = (int)posY;
                    break;
            }
        }

		
		public void JumpBehindCounter()
		{
			AudioManager.PlaySound("JumpBuccanary", "impact");
			level.cam.SetWildShake(16, 0.5f, 3);
			jumpForce = -7;
			state = BuccState.JumpBehindCounter;
		}
		
        public void PeekFromCounter()
        {
            state = BuccState.PeekFromCounter;
        }

        public void UpFromCounter()
        {
            state = BuccState.UpFromCounter;
        }

        /// <summary>
        /// Handles shop input while active and then refreshes item highlights. Left and down move
        /// the selection left; right and up move it right; on a gamepad the triggers also step.
        /// </summary>
        private void ControlShop()
        {
            if (active)
            {
                if (Input.mouseControl)
                {
                    level.guiUpdater.SetTooltipRight("leave", "mouseRight");
                    if (canEquip)
                    {
                        level.guiUpdater.SetTooltipLeft("equip", "mouseLeft");
                    }
                    else
                    {
                        level.guiUpdater.SetTooltipLeft("inspect", "mouseLeft");
                    }
                }
                else
                {
                    level.guiUpdater.SetTooltipRight("blast", "RT");
                    level.guiUpdater.SetTooltipLeft("throw", "LT");
                }

                Input input = Input.State;
                int prevSelectedItemIndex = selectedItemIndex;
                if (input.UpPressed || input.RightPressed)
                {
                    selectedItemIndex++;
                }
                if (input.DownPressed || input.LeftPressed)
                {
                    selectedItemIndex--;
                }
                if (!Input.mouseControl)
                {
                    if (input.RTPressed)
                    {
                        selectedItemIndex++;
                    }
                    if (input.LTPressed)
                    {
                        selectedItemIndex--;
                    }
                }
                // Wraps the index by one list length. With 5 items, -1 becomes 4 and 5 becomes 0.
                if (selectedItemIndex < 0)
                {
                    selectedItemIndex += itemSelectList.Count;
                }
                if (selectedItemIndex >= itemSelectList.Count)
                {
                    selectedItemIndex -= itemSelectList.Count;
                }

                if (selectedItemIndex != prevSelectedItemIndex)
                {
                    if (MaybeCurrentItem.HasValue)
                    {
                        var current = MaybeCurrentItem.Value;
                        var itemIndex = current.ItemIndex;
                        // An item can be equipped only if its index does not exceed
                        // itemUnlockedMax. For example, with itemUnlockedMax 3 the hat at index 4
                        // shows the inspect action.
                        if (level.Flags["itemUnlockedMax"] >= itemIndex)
                        {
                            canEquip = current.CanEquip;
                        }
                        else
                        {
                            canEquip = false;
                        }
                    }
                }

                if (input.XPressed || input.APressed)
                {
                    if (MaybeCurrentItem.HasValue)
                    {
                        var current = MaybeCurrentItem.Value;
                        var itemIndex = current.ItemIndex;
                        // The currentInspectItem flag is written before the event starts so the
                        // event can read which item was chosen. The item is then marked inspected.
                        level.Flags["currentInspectItem"] = itemIndex;
                        if (canEquip)
                        {
                            StartEvent(EquipEvent);
                        }
                        else
                        {
                            StartEvent(InspectEvent);
                        }
                        current.SetInspected();
                    }
                }

                if (input.BPressed)
                {
                    // Deactivates first, so MaybeCurrentItem is empty in the same frame, then
                    // starts the no-purchase event.
                    active = false;
                    StartEvent(NoPurchaseEvent);
                }
            }

            // All highlights are cleared before the current item's is set, so at most one item is
            // highlighted.
            foreach (var kvp in itemList)
            {
                var item = kvp.Value;
                item.Highlighted = false;
            }

            if (MaybeCurrentItem.HasValue)
            {
                var current = MaybeCurrentItem.Value;
                current.Highlighted = true;
            }
        }

        /// <summary>
        /// Puts the worn hat back on the rack with a shake. It must be called only when that hat is
        /// not already in the shop, because Dictionary.Add throws on a duplicate index.
        /// </summary>
        public void CheckEquippedHat()
        {
            if (level.Flags["CurrentHat"] == 1)
            {
                var shopItem = CreateGeddyHat();
                shopItem.Shake();
            }
            if (level.Flags["CurrentHat"] == 2)
            {
                var shopItem = CreateAlphonseHat();
                shopItem.Shake();
            }
            if (level.Flags["CurrentHat"] == 3)
            {
                var shopItem = CreateTwigHat();
                shopItem.Shake();
            }
        }

        /// <summary>
        /// Maps CurrentHat 1, 2 and 3 to the item indices 2, 4 and 7 used by the hat creators.
        /// </summary>
        public void RemoveHatFromRack()
        {
            if (level.Flags["CurrentHat"] == 1)
            {
                RemoveItem(2);
            }
            if (level.Flags["CurrentHat"] == 2)
            {
                RemoveItem(4);
            }
            if (level.Flags["CurrentHat"] == 3)
            {
                RemoveItem(7);
            }
        }

		
		/// <summary>
		/// Removes the item from all three collections and destroys its sprite. A missing index is
		/// ignored, and the sort runs in both cases.
		/// </summary>
		private void RemoveItem(int itemIndex)
		{
			if (itemList.ContainsKey(itemIndex))
            {
                var shopItem = itemList[itemIndex];
                itemSelectList.Remove(shopItem);
                shopList.Remove(itemIndex);
                itemList.Remove(itemIndex);
                shopItem.self.destroy();
            }
            itemSelectList.Sort(SortByX);
		}
				
        /// <summary>
        /// Draws, relative to the camera, glowing circles at roomCenter and then a nine-part speech
        /// bubble with the selected item's name, description and price. It draws nothing when there
        /// is no selection.
        /// </summary>
        private void Draw(ScaledSpriteBatch sb, Sprite parent, TextureSpriteRenderer render)
        {
            if (MaybeCurrentItem.HasValue)
            {
                var item = MaybeCurrentItem.Value;

                // The bubble texture holds six 6x13 tiles side by side, taken from X 0, 6, 12, 18,
                // 24 and 30.
                int cornerWidth = 6;
                int cornerHeight = 13;
                var corner1 = new Rectangle(0, 0, cornerWidth, cornerHeight);
                var corner2 = corner1.WithX(cornerWidth);
                var corner3 = corner1.WithX(cornerWidth * 2);
                var corner4 = corner1.WithX(cornerWidth * 3);
                var corner5 = corner1.WithX(cornerWidth * 4);
                var corner6 = corner1.WithX(cornerWidth * 5);

                Vector2 headerSizeVec = headerFont.MeasureString(item.self.spriteID);
                // The description size is offset by the header height, so its Y is the combined
                // height of the two text lines.
                Vector2 descriptionSizeVec = textFont.MeasureString(item.description).WithOffset(0f, headerSizeVec.Y);
                float size = descriptionSizeVec.X;
                // The bubble is at least 300 px wide. A 240 px description gives size 300 and a
                // middle width of 306, starting at X -153.
                if (size < 300f)
                {
                    size = 300f;
                }

                int height = (int)descriptionSizeVec.Y - cornerHeight;
                int speechBubbleMiddleWidth = (int)size + cornerWidth;
                int speechBubbleMiddleHeight = 100;
                var speechBubbleMiddle = new Rectangle(
                                                        -speechBubbleMiddleWidth / 2,
                                                        speechBubbleMiddleHeight,
                                                        speechBubbleMiddleWidth,
                                                        height);
                int hMiddle = speechBubbleMiddle.Height + cornerHeight;
                var corner1Bubble = corner1.WithOffset(-speechBubbleMiddleWidth / 2, speechBubbleMiddleHeight);


                Color roomColor = Color.DarkRed;
                Color roomColor2 = Color.Orange;
                var bright = item.ratio;

                var whiteCircleTex = TextureHandler.GetTexture("whiteCircle_256x256", _spriteHandler.GameScreen.LoadHandle);
                // circleSize is 256 times a tween between 0 and 0.1 driven by ratio*0.3, and rings
                // are spaced 4 px apart. At circleSize 25.6, scaleFactor is about 0.156, which
                // gives 7 rings shading from DarkRed outside to Orange inside.
                var circleSize1 = Tween.ByFunction(0.0f, 0.1f, Utility.Clamp(bright * 0.3f, 0f, 1f), Tween.EaseOutSine);
                var circleSize = 256.0f * circleSize1;
                var scaleFactor = 1.0f / ((circleSize) / 4);
                for (float scale = 1.0f; scale >= 0.0f; scale -= scaleFactor)
                {
                    var size2 = circleSize * scale;
                    var currentColor = Tween.ByFunction(roomColor, roomColor2, 1.0f - scale, Tween.LinearTween);
                    sb.Draw(
                        whiteCircleTex,
                        roomCenter.WithInflate(size2, size2),
                        new Rectangle(0, 0, 256, 256),
                        currentColor
                    );
                }

                // Define the speech bubble content outline (so that the bubble has borders).
                DrawSpeechBubblePart(sb, corner1Bubble, corner3);
                DrawSpeechBubblePart(sb, speechBubbleMiddle.WithOffset(cornerWidth, 0).WithHeight(cornerHeight), corner5);
                DrawSpeechBubblePart(sb, corner1Bubble.WithOffset((cornerWidth * 2) + speechBubbleMiddle.Width, 0), corner3, flip: true);
                DrawSpeechBubblePart(sb, corner1Bubble.WithOffset(0, cornerHeight).WithHeight(speechBubbleMiddle.Height), corner4);
                DrawSpeechBubblePart(sb, corner1Bubble.WithOffset((cornerWidth * 2) + speechBubbleMiddle.Width, cornerHeight).WithHeight(speechBubbleMiddle.Height), corner4, flip: true);
                DrawSpeechBubblePart(sb, speechBubbleMiddle.WithOffset(cornerWidth, cornerHeight), corner6);
                DrawSpeechBubblePart(sb, corner1Bubble.WithOffset(0, hMiddle), corner2);
                DrawSpeechBubblePart(sb, speechBubbleMiddle.WithOffset(cornerWidth, hMiddle).WithHeight(cornerHeight), corner5, flipY: true);
                DrawSpeechBubblePart(sb, corner1Bubble.WithOffset((cornerWidth * 2) + speechBubbleMiddle.Width, speechBubbleMiddle.Height + cornerHeight), corner2, flip: true);

                // Header at the bubble's left plus 8. The description is centred in the bubble
                // below the header, and the price anchor is the bubble's horizontal centre.
                var textPos = new Vector2(speechBubbleMiddle.X + 8, speechBubbleMiddle.Y + (cornerHeight / 2));
                var descPos = new Vector2(
                                            speechBubbleMiddle.X + cornerWidth + (speechBubbleMiddleWidth / 2) - (descriptionSizeVec.X / 2),
                                            speechBubbleMiddle.Y + (cornerHeight / 2) + headerSizeVec.Y
                                            );
                Vector2 priceVec = new Vector2(
                                        speechBubbleMiddle.X + cornerWidth + (speechBubbleMiddleWidth / 2),
                                        speechBubbleMiddle.Y + (cornerHeight / 2)
                                        );
                int priceNumber = item.price;
                var priceString = priceNumber.ToString() + " Buccanary Coins";
                Vector2 priceStringSize = textFont.MeasureString(priceString);
                // Right-aligns the price. Its X is the anchor plus half the width minus the
                // measured string width, so the text ends at the bubble's right side.
                Vector2 priceStringPos = priceVec.WithOffset((size / 2) - priceStringSize.X, -3f);
                var step = level.ticks * 0.2f;
                // The price colour swings between green and dark green with sin(ticks*0.2).
                var priceColor = Tween.ByFunction(Color.Green, Color.DarkGreen, Geometry.Sin(step), Tween.LinearTween);

                Vector2 altDescPos = new Vector2(priceVec.X - 14f, descPos.Y);
                if (item.IsInspected)
                {
                    sb.DrawString(headerFont, item.self.spriteID, textPos + level.cam.Pos, Color.Black);
                    sb.DrawString(textFont, item.description, descPos + level.cam.Pos, Color.Black);
                    if (item.price == -1)
                    {
                        sb.DrawString(textFont, "???", new Vector2(speechBubbleMiddle.X + cornerWidth + (speechBubbleMiddleWidth / 2) + (size / 2) - 16, priceVec.Y - 3) + level.cam.Pos, priceColor);
                    }
                    else if (item.price == 0)
                    {
                        sb.DrawString(textFont, "Complementary", new Vector2(speechBubbleMiddle.X + cornerWidth + (speechBubbleMiddleWidth / 2) + (size / 2) - 74, priceVec.Y - 3) + level.cam.Pos, priceColor);
                    }
                    else
                    {
                        sb.DrawString(textFont, priceString, priceStringPos + level.cam.Pos, priceColor);
                    }
                }
                else
                {
                    sb.DrawString(headerFont, "???", new Vector2(priceVec.X - 17f, textPos.Y) + level.cam.Pos, DefinedColors.bubbleText);
                    sb.DrawString(textFont, "???", altDescPos + level.cam.Pos, DefinedColors.bubbleText);
                }
            }
        }

        /// <summary>
        /// Offsets the part by the camera position. If flip is set, horizontal flip takes
        /// precedence and flipY is ignored.
        /// </summary>
        private void DrawSpeechBubblePart(ScaledSpriteBatch spriteBatch, Rectangle dest, Rectangle src, bool flip = false, bool flipY = false)
        {
            dest = dest.WithOffset(level.cam.Pos);
            var spriteEffects = flip
                                ? SpriteEffects.FlipHorizontally
                                : flipY
                                    ? SpriteEffects.FlipVertically
                                    : SpriteEffects.None;
            spriteBatch.Draw(speechBubbleTexture, dest, src, Color.White, 0f, Vector2.Zero, spriteEffects, 0f);
        }

        /// <summary>
        /// Builds an item from the shared sheet and adds it to all three collections. x and y are
        /// shifted by 103 and 108, so (94, 174) lands at (197, 282), and srcX picks the frame. A
        /// duplicate itemIndex makes Dictionary.Add throw.
        /// </summary>
        ShopItem CreateItemFromShopItemTexture(Purchase purchase, int itemIndex, string spriteID, int width,
                int height, int x, int y, int srcX, string description, int price, string itemTex)
        {
            x += 103;
            y += 108;
            SpriteList shopItemLayer = level.layerDictionary["shopItemLayer"];
            TextureSprite item = TextureSprite.CreateSprite(level, "Levels\\BuccanaryShop\\imgBuccanaryShopItems", width, height, x, y, shopItemLayer);
            item.spriteID = spriteID;
            item.TexRenderer.SetSourceRectX(srcX);
            item.setOriginMiddle();
            ShopItem shopItem = new ShopItem(level, item, this, itemIndex, description, purchase, price, itemTex);
            item.AddAnimator(shopItem);
            itemSelectList.Add(shopItem);
            itemList.Add(itemIndex, shopItem);
            shopList.Add(itemIndex, spriteID);
            // Re-sorting keeps the selection order matching left-to-right screen position after
            // each addition.
            itemSelectList.Sort(SortByX);
            return shopItem;
        }

        /// <summary>
        /// Orders items by ascending X.
        /// </summary>
        int SortByX(ShopItem a, ShopItem b)
        {
            return a.self.X.CompareTo(b.self.X);
        }

        ShopItem CreateSpectreCloak(int itemIndex)
        {
            // Placed on the main sprite layer with a 4-frame animation. Adding it to the NPC list
            // is what lets ShowSpectreCloak find it by name.
            TextureSprite item = TextureSprite.CreateSprite(_spriteHandler, "Levels\\BuccanaryShop\\sprSpectreCloack_19x35_strip4", 19, 35, 273 + 160, 179, level.spriteLayer, true);
            item.spriteID = "Spectre Cloak";
            item.setOriginMiddle();
            item.CreateAnimations(level);
            item.DefineAnimation(4, -1, 0, 0.2f, -1);
            ShopItem shopItem = new ShopItem(level, item, this, itemIndex, "A wonderous and mysterious Owl Cloak!", Purchase.SpectreCloak, -1, "spectre_cloak");
            item.AddAnimator(shopItem);
            itemSelectList.Add(shopItem);
            itemList.Add(itemIndex, shopItem);
            shopList.Add(itemIndex, item.spriteID);
            level.AddToNpcList(item);
            itemSelectList.Sort(SortByX);
            if (level.Flags["spectreCloakEquip"] > 0)
            {
                item.Visible = false;
            }
            return shopItem;
        }

        /// <summary>
        /// Builds an item with a 5-frame animation at speed 0.12 and adds it to the three
        /// collections under the given index.
        /// </summary>
        ShopItem CreateLantern(int itemIndex)
        {
            TextureSprite item = TextureSprite.CreateSprite(_spriteHandler, "Levels\\BuccanaryShop\\lantern_24x34_strip5", 24, 34, 238 + 160, 256, level.spriteLayer, true);
            item.spriteID = "Lantern";
            item.setOriginMiddle();
            item.CreateAnimations(level);
            item.DefineAnimation(5, -1, 0, 0.12f, -1);
            ShopItem shopItem = new ShopItem(level, item, this, itemIndex, "A bright and shiny lantern!", Purchase.Lantern, -1, "lantern");
            item.AddAnimator(shopItem);
            itemSelectList.Add(shopItem);
            itemList.Add(itemIndex, shopItem);
            shopList.Add(itemIndex, item.spriteID);
            itemSelectList.Sort(SortByX);
            return shopItem;
        }

		
		/// <summary>
		/// For example, FireDrive gives "FireDriveUnlocked", a name the constructor checks.
		/// </summary>
		private static string GetUnlockFlag(Purchase purchase)
		{
			return purchase.ToString() + "Unlocked";
		}
		
        #region INPC and Interaction

        public string Tooltip
        {
            get;
            private set;
        }

        public string SecondaryTooltip
        {
            get; private set;
        }

        public bool IsInteractable
        {
            get;
            private set;
        }

        public bool IsFlyingInteraction
        {
            get;
            private set;
        }


        /// <summary>
        /// Starts whatever event eventOnCheck names. The constructor sets it to buccanary_welcome,
        /// and StartEvent receives whatever value it holds at the time of the call.
        /// </summary>
        public void Interact()
        {
            StartEvent(self.AlterableStrings["eventOnCheck"]);
        }

        #endregion
    }
}
