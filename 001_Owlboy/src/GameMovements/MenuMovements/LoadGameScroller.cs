/*
 * Builds the load-game menu as a vertical stack of save slots that slide in from the right and
 * scroll as a group. LoadGameScroller creates one invisible anchor sprite per slot and attaches a
 * LoadSlot animator to it. Each LoadSlot clones the menu sprites lying over the shared load and
 * save template rectangles onto itself, and each clone gets a FollowLoadSlot that copies the
 * anchor's position plus a fixed offset every update. A LoadSlot reads its save and shows one of
 * two layouts: the filled load layout (Continue, Erase, money, health, gunner icons) or the empty
 * save layout (Start New Game, error text). Where an anchor, and so its clones, is drawn comes
 * from three things: the scroller's eased offset, the slot's own eased Y and its slide-in tween.
 */
using GamedevUtility;
using Owlboy.GameMovements.Movements;
using Owlboy.SavedGames;
using Owlboy.Screens;
using Owlboy.ScreenManagement.Renderers;
using Microsoft.Xna.Framework;
using System.Collections.Generic;
using System.Linq;
using Owlboy.ScreenManagement;

namespace Owlboy.GameMovements.MenuMovements
{
    public class LoadGameScroller : MenuSpriteAnimator
    {
        private const int NumSlots = 4;
        /// <summary>
        /// Slots in top-to-bottom order. IsTopMost, IsBottomMost and DeleteGame all index into this
        /// list, and EraseGame can remove its first entry.
        /// </summary>
        private readonly List<LoadSlot> loadSlots;
        private BackButton backBubble;
        /// <summary>
        /// offset eases toward targetOffset in Update and is copied, truncated to int, into every
        /// slot's offsetY.
        /// </summary>
        private float offset;
        private float targetOffset;

        /// <summary>
        /// Keeps the scroller updating while offscreen, hooks Draw and Generate into a
        /// GenericRenderer and registers the sprite in its layer's RendertargetModifiedSprites
        /// list.
        /// </summary>
        public LoadGameScroller(MenuScreen screen, TextureSprite self) : base(screen, self)
        {
            loadSlots = new List<LoadSlot>();
            self.UpdateOffscreen = true;
            self.Visible = true;
            self.spriteID = "LoadGameScroller";
            self.SpriteRenderer = new GenericRenderer(self, Draw)
            {
                CreateRenderTargetFunction = Generate
            };

            self.Layer.RendertargetModifiedSprites.Add(self);
        }

        /// <summary>
        /// Creates NumSlots slots stacked 72 pixels apart, finds the back button, then starts the
        /// staggered slide-in. With self.Y = 100 the slots sit at 100, 172, 244 and 316. Slot
        /// numbers and select indices are both i + 1, so the first slot reads save 1 and owns menu
        /// indices 2 and 3.
        /// </summary>
        public override void LoadAdditionalContent()
        {
            base.LoadAdditionalContent();
            var template = screen.MenuSprites["LoadSlotTemplate"];

            const int offsetY = 0;
            const int spacing = 72;

            SaveGameManager saveGameManager = new SaveGameManager(null);

            // Create load slots
            for (int i = 0; i < NumSlots; i++)
            {
                var x = self.X;
                var y = self.Y + offsetY + spacing * i;

                CreateAndAddSlot(x, y, i + 1, i + 1);
            }
            // Update sets backBubble.Hide, so this lookup has to run before the first Update.
            backBubble = screen.MenuSprites["Back to main menu"].MustGetAnimator<BackButton>();
            PanIn();
        }

        /// <summary>
        /// Creates a hidden 32x32 anchor sprite at (x, y) and attaches a LoadSlot to it. The slot's
        /// index is its 0-based position in loadSlots at creation, separate from the slotNum used
        /// to pick the save.
        /// </summary>
        private void CreateAndAddSlot(int x, int y, int slotNum, int selectIndex, bool isDebug = false)
        {
            var layer = self.Layer;
            var slotSprite = TextureSprite.CreateSprite(_spriteHandler, "white", 32, 32, x, y, layer, true);
            slotSprite.Visible = false;
            slotSprite.Layer = layer;
            var index = loadSlots.Count;
            var slotAnim = new LoadSlot(screen, slotSprite, this, slotNum, index, slotSelectIndex: selectIndex, isDebug);
            slotSprite.AddAnimator(slotAnim);
            loadSlots.Add(slotAnim);
        }

        /// <summary>
        /// Each slot in list order gets a delay 0.25 larger than the one before, so lower slots
        /// start sliding in later. LoadSlot.Update turns the delay into a negative tween ratio.
        /// </summary>
        public void PanIn()
        {
            float offset = 0;
            foreach (LoadSlot slot in loadSlots)
            {
                slot.MoveInFromRight(offset);
                offset += 0.25f;
            }
        }

        /// <summary>
        /// Each slot reads its saved game through its own SaveGameManager and switches its layout
        /// to match.
        /// </summary>
        public void ReadSlots()
        {
            foreach (var slot in loadSlots)
                slot.ReadSlot();
        }

        /// <summary>
        /// Both checks compare by reference against the current ends of the list, so their answers
        /// change once EraseGame drops the first entry.
        /// </summary>
        public bool IsTopMost(LoadSlot slot)
        {
            return loadSlots[0] == slot;
        }

        public bool IsBottomMost(LoadSlot slot)
        {
            return loadSlots.Last() == slot;
        }

        /// <summary>
        /// slot is a position in loadSlots, not a save number. Passing null makes that slot
        /// schedule EraseGame and switch to the empty layout.
        /// </summary>
        public void DeleteGame(int slot)
        {
            loadSlots[slot].SetSavedGame(null);
        }

        /// <summary>
        /// Eases offset toward targetOffset at rate 0.2 and pushes the truncated value to every
        /// slot.
        /// </summary>
        public override void Update(Sprite parent)
        {
            base.Update(parent);
            const int spaceBetween = 5;
            var slotTemplate = screen.MenuSprites["LoadSlotTemplate"];
            var slotHeight = slotTemplate.DestinationRect.Height + spaceBetween;

            offset = Utility.EaseTowards(offset, 0.2f, targetOffset);
            // The back button is hidden whenever the scroll target is below -1. At -1 or higher it
            // shows.
            var hideBubble = targetOffset < -1f;
            backBubble.Hide = hideBubble;

            // Offset each slot
            foreach (var slot in loadSlots)
                slot.offsetY = (int) offset;
        }

        /// <summary>
        /// Neither render callback draws anything. A slot's visuals come from its cloned sprites.
        /// </summary>
        private void Generate(ScaledSpriteBatch spriteBatch, Sprite parent, TextureSpriteRenderer render)
        {
        }

        private void Draw(ScaledSpriteBatch spriteBatch, Sprite parent, TextureSpriteRenderer render)
        {
        }

        /// <summary>
        /// Animator for one save slot. Its sprite is an invisible anchor, and the visible parts are
        /// clones kept in two groups: loadSlotSprites for a slot holding a save, saveSlotSprites
        /// for an empty or unreadable one. SetSavedGame and EraseGame switch between the groups.
        /// </summary>
        public class LoadSlot : MenuSpriteAnimator
        {
            /// <summary>
            /// slotNum picks the save file and is appended to clone IDs. index is the 0-based list
            /// position at creation and is stored on each clone.
            /// </summary>
            public readonly int slotNum;
            public readonly int index;

            private readonly IFont floatFont;
            private readonly IFont moneyFont;
            private readonly LoadGameScroller scroller;

            private readonly List<TextureSprite> loadSlotSprites;
            private readonly List<TextureSprite>  saveSlotSprites;

            private readonly SaveGameManager saveManager;

            private TextureSprite[] gunnerIcons;
            private Label freeSlotText;
            private Label moneyText;
            private Label levelName;
            private LoadMenuHealthbar healthBar;
            private Button loadGame;
            private Button deleteGame;
            private Button startNewGameBtn;
            private PaddedLabel errorLabel;
       
            private LoadSlotTemplate loadSlotTemplate;
            private LoadSlotTemplate saveSlotTemplate;

            /// <summary>
            /// offsetY comes from the scroller. origY eases toward targetOrigY, which EraseGame
            /// reduces to move slots up, and the drawn Y is origY + offsetY.
            /// </summary>
            public int offsetY;
            private float origX;
            private float origY;
            private float targetOrigY;

            /// <summary>
            /// Starts at minus the slide-in delay and rises by 0.04 per update. It is the tween
            /// ratio for X.
            /// </summary>
            private float moveInFromRightRatio;

            /// <summary>
            /// Base of this slot's pair of select indices: slotSelectIndex * 2 for Continue or
            /// Start New Game, and slotSelectIndex * 2 + 1 for Erase.
            /// </summary>
            private int slotSelectIndex;
            private bool isDebug;
            /// <summary>
            /// Set by ReadSlot when the loader reports failure. EraseGame keeps the error label
            /// visible only then.
            /// </summary>
            private bool failedToLoad;


            /// <summary>
            /// The anchor's starting position becomes both the slide-in end point and the initial Y
            /// target.
            /// </summary>
            public LoadSlot(MenuScreen screen, TextureSprite self, LoadGameScroller scroller, int slotNum, int index, int slotSelectIndex, bool isDebug = false) : base(screen, self)
            {
                this.scroller = scroller;
                this.slotNum = slotNum;
                this.index = index;
                this.slotSelectIndex = slotSelectIndex;
                this.isDebug = isDebug;
                moneyFont = BitmapFonts.MoneyFont;
                floatFont = BitmapFonts.PaddedFloatFont;

                saveManager = new SaveGameManager(null);

                origX = self.X;
                targetOrigY = origY = self.Y;

                loadSlotSprites = new List<TextureSprite>();
                saveSlotSprites = new List<TextureSprite>();
            }

            public void MoveInFromRight(float delay)
            {
                // A delay of 0.25 gives a ratio of -0.25, which takes about 7 updates (0.25 / 0.04
                // = 6.25) to climb back to 0.
                moveInFromRightRatio = -delay;
            }

            /// <summary>
            /// Sizes the anchor to the load template and clones every menu sprite overlapping
            /// either template onto this slot. Special sprites are wired by their template
            /// spriteID, and the save is read last to choose the visible group. The back button's
            /// select index is the wrap target for up from the top slot and down from the bottom
            /// slot.
            /// </summary>
            public override void LoadAdditionalContent()
            {
                base.LoadAdditionalContent();

                saveSlotTemplate = screen.MenuSprites["SaveSlotTemplate"].MustGetAnimator<LoadSlotTemplate>();
                loadSlotTemplate = screen.MenuSprites["LoadSlotTemplate"].MustGetAnimator<LoadSlotTemplate>();

                var templateRect = loadSlotTemplate.self.DestinationRect;
                self.SetDestinationRectWidth(templateRect.Width);
                self.SetDestinationRectHeight(templateRect.Height);

                var backToMainMenu = screen.MenuSprites["Back to main menu"].MustGetAnimator<BackButton>();
                var target = backToMainMenu.selectIndex;

                // The three gunner icons in fixed order. SetSavedGame shows each one according to
                // its unlock flag.
                gunnerIcons = new TextureSprite[3];

                foreach (var nonCast in SpritesInLoadTemplate())
                {
                    var sprite = CloneToSlot((TextureSprite) nonCast, loadSlotTemplate);

                    // The clone's own ID gets a slot suffix, so the template ID is stored here for
                    // EraseGame to match on.
                    sprite.AlterableStrings["origSpriteID"] = nonCast.spriteID;

                    loadSlotSprites.Add(sprite);

                    // Clones start hidden. The template backgrounds are made visible at alpha 0,
                    // and SetSavedGame or EraseGame later reveal the right group.
                    sprite.Visible = false;
                    switch (nonCast.spriteID)
                    {
                        case var spriteID when spriteID == "LoadSlotTemplate":
                            sprite.Visible = true;
                            sprite.Alpha = 0f;
                            break;
                        case var spriteID when spriteID == "gunner-1":
                            gunnerIcons[0] = sprite;
                            break;
                        case var spriteID when spriteID == "gunner-2":
                            gunnerIcons[1] = sprite;
                            break;
                        case var spriteID when spriteID == "gunner-3":
                            gunnerIcons[2] = sprite;
                            break;
                        case var spriteID when spriteID == "Money":
                            var moneySprite = new BitmapFontSprite(_spriteHandler, moneyFont);
                            moneyText = new Label(screen, sprite, moneySprite)
                            {
                                TextAlign = Align.Right
                            };
                            sprite.AddAnimator(moneyText);
                            sprite.Visible = false;
                            break;
                        case var spriteID when spriteID == "LevelName":
                            var floatSprite = new BitmapFontSprite(_spriteHandler, floatFont);
                            levelName = new Label(screen, sprite, floatSprite)
                            {
                                padded = true,
                            };
                            sprite.AddAnimator(levelName);
                            sprite.Visible = false;
                            break;
                        case var spriteID when spriteID == "HealthBar":
                            healthBar = new LoadMenuHealthbar(screen, sprite, new Arguments("width:195"));
                            healthBar.AddTo(sprite);
                            sprite.Visible = false;
                            break;
                        case var spriteID when spriteID == "Erase":
                            // For slotSelectIndex 2, Erase gets index 5 and up goes to 3, down to
                            // 7 (the neighbouring Erase buttons). Left and right both go to 4, the
                            // Continue button beside it. The top slot's up and the bottom slot's
                            // down lead to the back button instead.
                            var gameslotNum = slotSelectIndex * 2 + 1;
                            var argString = $"onclick:Delete,index:{gameslotNum},group:loadgame";
                            var args = new Arguments(argString);
                            deleteGame = new Button(screen, sprite, args);
                            deleteGame.self.Tint = Color.FromNonPremultiplied(255, 200, 0, 255);
                            deleteGame.LoadAdditionalContent();
                            deleteGame.Text = "Erase";
                            deleteGame.AddTo(sprite);
                            var eIndex1 = scroller.IsBottomMost(this)
                                ? target
                                : (slotSelectIndex + 1) * 2 + 1;
                            var eIndex2 = scroller.IsTopMost(this)
                                ? target
                                : (slotSelectIndex - 1) * 2 + 1;
                            sprite.AlterableValues["menuUpTarget"] = eIndex2;
                            sprite.AlterableValues["menuDownTarget"] = eIndex1;
                            sprite.AlterableValues["menuLeftTarget"] = slotSelectIndex * 2 + 0;
                            sprite.AlterableValues["menuRightTarget"] = slotSelectIndex * 2 + 0;
                            break;
                        case var spriteID when spriteID == "Continue":
                            // Mirrors the Erase wiring on the even index. For slotSelectIndex 2,
                            // Continue is 4, up is 2, down is 6, and left and right are 5.
                            var slotNum = slotSelectIndex * 2 + 0;
                            var argString1 = $"onclick:Load,index:{slotNum},group:loadgame";
                            var args1 = new Arguments(argString1);
                            loadGame = new Button(screen, sprite, args1);
                            loadGame.LoadAdditionalContent();
                            loadGame.Text = "Continue";
                            loadGame.AddTo(sprite);
                            var cIndex1 = scroller.IsBottomMost(this)
                                ? target
                                : (slotSelectIndex + 1) * 2 + 0;
                            var cIndex2 = scroller.IsTopMost(this)
                                ? target
                                : (slotSelectIndex -1) * 2 + 0;
                            sprite.AlterableValues["menuUpTarget"] = cIndex2;
                            sprite.AlterableValues["menuDownTarget"] = cIndex1;
                            sprite.AlterableValues["menuLeftTarget"] = slotSelectIndex * 2 + 1;
                            sprite.AlterableValues["menuRightTarget"] = slotSelectIndex * 2 + 1;
                            break;
                    }
                }

                foreach (var nonCast in SpritesInSaveTemplate())
                {
                    var sprite = CloneToSlot((TextureSprite)nonCast, saveSlotTemplate);
                    sprite.AlterableStrings["origSpriteID"] = nonCast.spriteID;
                    saveSlotSprites.Add(sprite);
                    sprite.Visible = false;

                    switch (nonCast.spriteID)
                    {
                        case var spriteID when spriteID == "SaveSlotTemplate":
                            sprite.Visible = true;
                            sprite.Alpha = 0f;
                            break;
                        case var spriteID when spriteID == "Start new game":
                            // Start New Game shares the even index with Continue, because at most
                            // one of the two is selectable at a time. It sets no left or right
                            // targets.
                            var gameslotNum = slotSelectIndex * 2 + 0;
                            var argString = $"onclick:StartNewGame,index:{gameslotNum},group:loadgame,width:110";
                            var args = new Arguments(argString);
                            startNewGameBtn = new Button(screen, sprite, args);
                            startNewGameBtn.LoadAdditionalContent();
                            startNewGameBtn.Text = "Start New Game";
                            startNewGameBtn.AddTo(sprite);
                            var eIndex1 = scroller.IsBottomMost(this)
                                ? target
                                : (slotSelectIndex + 1) * 2 + 0;
                            var eIndex2 = scroller.IsTopMost(this)
                                ? target
                                : (slotSelectIndex - 1) * 2 + 0;
                            sprite.AlterableValues["menuUpTarget"] = eIndex2;
                            sprite.AlterableValues["menuDownTarget"] = eIndex1;
                            break;
                        case var spriteID when spriteID == "ErrorLabel":
                            // The error text is always created. EraseGame hides it unless the last
                            // read failed.
                            errorLabel = new PaddedLabel(screen, sprite, new Arguments());
                            errorLabel.Text = "Cannot load.\nStart new game to overwrite.";
                            errorLabel.AddTo(sprite);

                            break;

                    }
                }

                // Reading here lets each slot show its save as soon as its content is loaded.
                ReadSlot();
            }

            /// <summary>
            /// Eases Y toward targetOrigY, advances the slide-in ratio and tweens X from 300 pixels
            /// right of origX to origX with an ease-out sine. The scroller offset is then added to
            /// Y. The first slot's ratio goes from 0 to 1 in 25 updates, while the second starts at
            /// -0.25 and needs about 32.
            /// </summary>
            public override void Update(Sprite parent)
            {
                base.Update(parent);
                origY = Utility.EaseTowards(origY, 0.1f, targetOrigY);

                moveInFromRightRatio += 0.04f;
                moveInFromRightRatio = Utility.Max(moveInFromRightRatio, 1f);
                self.X = (int)Tween.ByFunction(origX + 300, origX, moveInFromRightRatio, Tween.EaseOutSine);
                self.Y = (int) (origY + offsetY);
            }


            /// <summary>
            /// SaveGameManager.LoadFailed is a static flag read after the request. Clearing it
            /// right away keeps one slot's failure from marking the next slot as failed.
            /// failedToLoad is set before SetSavedGame so that an empty result shows the error
            /// label.
            /// </summary>
            public void ReadSlot()
            {
                failedToLoad = false;
                var save = saveManager.GetSavedGame(slotNum, true);
                if (SaveGameManager.LoadFailed)
                {
                    failedToLoad = true;
                    SaveGameManager.LoadFailed = false;
                }
                SetSavedGame(save);
            }

            /// <summary>
            /// A null save is not cleared at once, because EraseGame runs through Delay(1, ...).
            /// Otherwise the load group is shown, both template anchors are hidden and the labels
            /// are filled from the save.
            /// </summary>
            public void SetSavedGame(SaveGameStructure save)
            {
                if (save == null)
                {
                    Delay(1, EraseGame);
                    return;
                }
                
                foreach (var sprite in saveSlotSprites)
                    sprite.Visible = false;

                foreach (var sprite in loadSlotSprites)
                    sprite.Visible = true;

                loadSlotTemplate.self.Visible = false;
                saveSlotTemplate.self.Visible = false;

                // The save handed to healthBar.SetSave below carries full health, whatever health
                // value it held before.
                save.heroHealth = save.MaxHealth;

                // Each icon shows only when its flag equals exactly 1.
                gunnerIcons[0].Visible = save.gameFlags["geddyUnlocked"] == 1;
                gunnerIcons[1].Visible = save.gameFlags["alphonseUnlocked"] == 1;
                gunnerIcons[2].Visible = save.gameFlags["twigUnlocked"] == 1;

                // Debug slots keep their existing level name text.
                if (!isDebug)
                    levelName.Text = save.mapCommonName;

                moneyText.Text = save.money.ToString();
                healthBar.Text = "Health: Pretty good amount";

                deleteGame.Text = "Erase";

                // A filled slot offers Continue and Erase and makes Start New Game unselectable.
                SetSelectable(deleteGame, true);
                SetSelectable(loadGame, true);
                SetSelectable(startNewGameBtn, false);

                healthBar.SetSave(save);

            }

            /// <summary>
            /// Switches the slot to its empty layout. A slot whose slotNum is 0 instead hides
            /// everything and removes the first entry of the scroller's list. It then subtracts the
            /// gap between the first two slots' origY from every remaining slot's targetOrigY: with
            /// origY 100 and 172, each target moves up by 72. That branch needs at least two slots
            /// in the list.
            /// </summary>
            public void EraseGame()
            {
                if (slotNum == 0)
                {
                    foreach (var sprite in saveSlotSprites)
                        sprite.Visible = false;

                    foreach (var sprite in loadSlotSprites)
                        sprite.Visible = false;

                    loadSlotTemplate.self.Visible = false;
                    saveSlotTemplate.self.Visible = false;

                    //Remove first game and shift the list up
                    var list = scroller.loadSlots;
                    var first = list[0];
                    var second = list[1];

                    var shiftY = second.origY - first.origY;

                    // Clear and AddRange change the same list object the scroller holds, so
                    // IsTopMost and IsBottomMost see the new order.
                    var left = list.Skip(1).ToList();
                    list.Clear();
                    list.AddRange(left);

                    foreach (var slot in scroller.loadSlots)
                        slot.targetOrigY -= shiftY;

                    SetSelectable(deleteGame, false);
                    SetSelectable(loadGame, false);
                    SetSelectable(startNewGameBtn, false);

                    return;
                }

                // Every load-group clone except the background is hidden and the save group is
                // shown.
                foreach (var sprite in loadSlotSprites)
                {
                    if (sprite.AlterableStrings["origSpriteID"] != "LoadSlotTemplate")
                        sprite.Visible = false;
                }

                foreach (var sprite in saveSlotSprites)
                {
                    if (sprite.AlterableStrings["origSpriteID"] != "SaveSloTemplate")
                        sprite.Visible = true;
                }

                // The error label stays visible only if the last ReadSlot reported a failed load.
                if (!failedToLoad)
                {
                    errorLabel.self.Visible = false;
                }
                loadSlotTemplate.self.Visible = false;
                saveSlotTemplate.self.Visible = false;

                // An empty slot offers only Start New Game.
                SetSelectable(deleteGame, false);
                SetSelectable(loadGame, false);
                SetSelectable(startNewGameBtn, true);
            }

            void SetSelectable(ISelectable selectable, bool canSelect)
            {
                selectable.notSelectable = !canSelect;
            }

            /// <summary>
            /// Yields every menu sprite except this anchor whose rectangle intersects the load
            /// template's, including the template sprite itself. Iterating a ToList copy keeps the
            /// loop valid if MenuSprites changes while the lazy sequence is consumed.
            /// </summary>
            private IEnumerable<Sprite> SpritesInLoadTemplate()
            {
                foreach (var sprite in screen.MenuSprites.Values.ToList())
                {
                    if (self == sprite) continue;
                    if (!sprite.DestinationRect.Intersects(loadSlotTemplate.self.DestinationRect)) continue;
                    yield return sprite;
                }
            }

            /// <summary>
            /// Same scan as SpritesInLoadTemplate, made against the save template's rectangle.
            /// </summary>
            private IEnumerable<Sprite> SpritesInSaveTemplate()
            {
                foreach (var sprite in screen.MenuSprites.Values.ToList())
                {
                    if (self == sprite) continue;
                    if (!sprite.DestinationRect.Intersects(saveSlotTemplate.self.DestinationRect)) continue;
                    yield return sprite;
                }
            }


            /// <summary>
            /// Makes a new sprite with the source's texture, size, flip, origin and rectangles,
            /// tagged with slot and index. It is placed at the source's offset from the template,
            /// measured from this anchor. A source at (140, 60) with a template at (100, 40) gives
            /// an offset of (40, 20), and Continue on slot 2 gets the ID "Continue:2".
            /// </summary>
            private TextureSprite CloneToSlot(TextureSprite cloneSource, LoadSlotTemplate template)
            {
                
                var textureName = cloneSource.TexRenderer.textureName;
                var width = cloneSource.Width;
                var height = cloneSource.Height;

                var clone = new TextureSprite(_spriteHandler, textureName, width, height);
                clone.LoadTexture();
                clone.Visible = true;

                clone.flipped = cloneSource.flipped;
                clone.origin = cloneSource.origin;
                clone.TexRenderer.SourceRect = cloneSource.TexRenderer.SourceRect;
                clone.DestinationRect = cloneSource.DestinationRect;

                clone.spriteID = cloneSource.spriteID + ":" + slotNum;
                clone.AlterableValues["slot"] = slotNum;
                clone.AlterableValues["index"] = index;

                var offsetX = cloneSource.X - template.self.X;
                var offsetY = cloneSource.Y - template.self.Y;
                clone.X = self.X + offsetX;
                clone.Y = self.Y + offsetY;

                clone.AddAnimator(new FollowLoadSlot(screen, clone, this, offsetX, offsetY));
                clone.Layer = self.Layer;
                return clone;
            }
        }

        /// <summary>
        /// Pins a clone to its slot's anchor at a fixed offset every update, so the anchor's
        /// slide-in, easing and scrolling carry all of the slot's parts. It also updates offscreen,
        /// so clones that start offscreen keep following.
        /// </summary>
        public class FollowLoadSlot : MenuSpriteAnimator
        {
            private readonly LoadSlot loadSlot;
            private readonly int offsetX;
            private readonly int offsetY;

            public FollowLoadSlot(MenuScreen screen, TextureSprite self, LoadSlot loadSlot, int offsetX, int offsetY) : base(screen, self)
            {
                this.loadSlot = loadSlot;
                this.offsetX = offsetX;
                this.offsetY = offsetY;
                self.UpdateOffscreen = true;
            }

            public override void Update(Sprite parent)
            {
                base.Update(parent);
                self.X = loadSlot.self.X + offsetX;
                self.Y = loadSlot.self.Y + offsetY;
            }
        }
    }
}
