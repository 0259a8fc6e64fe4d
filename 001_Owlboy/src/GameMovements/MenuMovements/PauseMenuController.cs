/*
 * Runs a pause menu that is updated once per frame as a sprite animator. The constructor puts
 * every sprite on the given layer and picks the opening page. Update compares input with the
 * previous frame's to detect presses, slides the item and gunner panels toward target heights, and
 * lays the sprites out from those heights. Page 0 is a 32-slot item grid whose entries are used
 * through UseItem, and page 1 picks a gunner. Page 3 or an exit press sets Exiting, which slides
 * the panels down to 320 before the screen closes. When GameInfo.unlockedGunnerId is set, the menu
 * opens on the gunner page instead, plays an unlock animation and closes on the next press.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;
using Owlboy.ScreenManagement.Renderers;
using Owlboy.GameMovements.Movements;
using Owlboy.SavedGames;
using Owlboy.Screens;

using System;
using System.Collections.Generic;
using System.Linq;

namespace Owlboy.GameMovements.MenuMovements
{
    /// <summary>
    /// Holds all menu state in fields shared by Update and the private helpers: panel offsets and
    /// targets, the current page, the selected item and gunner, and timers for the tooltip, the
    /// tutorial overlay and the unlock animation. The Show and Hide helpers only toggle visibility.
    /// Update recomputes every panel-relative position each frame, so a position set elsewhere for
    /// a grid icon, a panel text or a pane is overwritten on the next frame.
    /// </summary>
    public class PauseMenuController : SpriteAnimator
    {
        const int CHAR_HEIGHT = 14;
        /// <summary>
        /// Eight slots per row and four rows give the 32 entries of itemIcons, quantities and
        /// itemNames. The keyboard wrap rules in Update use the literal row boundaries 8, 16, 24
        /// and 32, so these constants and those numbers must change together.
        /// </summary>
        const int NUM_ITEMS = 8;
        const int NUM_ITEM_ROWS = 4;
        /// <summary>
        /// Added to both the X and Y base of the item grid layout in Update: 266 - 155 + 14 puts
        /// the first column at X 125, and each row's Y starts 14 pixels below the panel top.
        /// </summary>
        const int ITEM_OFFSET = 14;
        const int HAT_ROW_WIDTH = 4;
        const int HAT_ROW_HEIGHT = 2;
        const int TEXT_LINE_HEIGHT = 7;
        /// <summary>
        /// Reset to true at the top of every Update and cleared when the mouse hovers a tab or an
        /// item. If it is still true on the item page, the pulse phase restarts at 0 and the
        /// equipped cursor's tint returns to white.
        /// </summary>
        bool noButtonsHighlighted = true;
        /// <summary>
        /// Set to false only by the gunner-unlock flow, so neither an exit press nor a
        /// select-to-quit press can close the menu while the unlock animation is pending.
        /// </summary>
        bool canPressEnterToExit = true;
        /// <summary>
        /// Set when the tutorial overlay is dismissed in the keyboard branch. From then on an A or
        /// X press closes the menu instead of using an item or choosing a gunner, because every use
        /// and choose check requires this flag to be false.
        /// </summary>
        bool quitWithSelect = false;
        PauseMenuState state;
        /// <summary>
        /// Input snapshot from the previous frame. Every press flag in Update is an edge test
        /// (pressed now and not pressed in this snapshot), so a held button counts once. The
        /// snapshot is replaced at the very end of Update.
        /// </summary>
        InputHandler lastInput;
        GameScreen currentScreen;
        TextureSprite itemMenu;
        TextureSprite gunnerMenu;
        TextureSprite[] itemIcons;
        TextureSprite[] menuIcons;
        TextureSprite[] gunnerIcons;
        TextureSprite[] gunnerPortraits;
        TextureSprite itemCursor;
        TextureSprite equippedItemCursor;
        BitmapFontSprite[] quantities;
        string[] itemNames;
        BitmapFontRenderer numberRender;
        /// <summary>
        /// Grid index from 0 to 31 into the item arrays. In mouse mode it is reset to -1 each frame
        /// and stays -1 unless an icon is under the cursor, and every read that indexes arrays with
        /// it checks for -1 first.
        /// </summary>
        int selectedItem;
        /// <summary>
        /// Grid index of the equipped hat, or -1 when no hat is equipped. UseItem toggles it when a
        /// hat is used, and the layout loop in Update places and shows the equipped cursor on that
        /// slot.
        /// </summary>
        int equippedItem;
        /// <summary>
        /// Indexed by gunner slot 0 to 3, the same order used for gunnerIcons, gunnerPortraits and
        /// the rows of gunnerDescriptions. The constructor fills it from the level's unlock checks.
        /// </summary>
        bool[] gunnerUnlockList = { false, false, false, false };
        /// <summary>
        /// Slot 0 to 3 of the gunner shown in the details area. Mouse mode sets it to -1 every
        /// frame until an icon is hovered, so ShowGunnerIcons and the icon lift in Update check for
        /// -1 before indexing.
        /// </summary>
        int selectedGunner;
        /// <summary>
        /// Current and target Y of the gunner panel. 258 is the collapsed height, 120 the expanded
        /// one and 320 the exit height. Update moves the current value one step toward the target
        /// each frame.
        /// </summary>
        int gunnerMenuOffsetY = 258;
        int gunnerMenuTargetY = 258;
        /// <summary>
        /// The item panel starts at 320 with a target of 222, so it slides up into view when the
        /// menu opens. CheckRetractInventory toggles the target between 222 (collapsed) and 142
        /// (expanded).
        /// </summary>
        int itemMenuOffsetY = 320;
        int itemMenuTargetY = 222;
        /// <summary>
        /// One speed shared by both panels. Each moving panel adds 0.25 per frame up to 6, and a
        /// panel that reaches its target resets the speed to 1. Because it is 1 only while no panel
        /// is moving, Update uses it to hide the item cursor during slides.
        /// </summary>
        float menuSpeed = 1f;
        /// <summary>
        /// 0 is the item page, 1 the gunner page, 2 the half-transparent tab that only shows a
        /// tooltip, and 3 the exit tab. UpdateMenuPage shows nothing for 2 and 3.
        /// </summary>
        int menuPage;
        /// <summary>
        /// Phase for the sine and cosine pulses that scale the highlighted tab and tint the item
        /// cursors. It grows by 0.1 per frame while a pulse runs and is reset to 0 when the
        /// highlight changes or nothing is hovered.
        /// </summary>
        float tintStep;
        int screenCenter = 266;
        /// <summary>
        /// Set only by the gunner-unlock flow. While true, the gunner page skips normal selection
        /// and runs the unlock sequence, and any press after the animation closes the menu.
        /// </summary>
        bool willExitScreenOnButtonPress = false;
        /// <summary>
        /// True for the first frame of the unlock flow. On that frame the gunner panel's target is
        /// set to 120 and the unlocked gunner's icon, portrait and texts are hidden so they can
        /// appear after the pop animation.
        /// </summary>
        bool hideGunnerPortrait = false;
        TextureSprite itemMenuArrow;
        TextureSpriteAnimator itemMenuArrowAnims;
        TextureSprite gunnerMenuArrow;
        TextureSpriteAnimator gunnerMenuArrowAnims;
        TextureSprite sprItemDescPane;
        TextureSprite sprHintPane;
        TextureSprite sprItemTooltip;
        TextureSprite sprTutorial;
        TextureSprite unlockEffect;
        TextureSpriteAnimator unlockAnims;
        /// <summary>
        /// Compared with 0 before the unlock animation starts.
        /// </summary>
        int unlockGunnerStep;
        /// <summary>
        /// Frames to wait, after the gunner panel arrives and any tutorial is dismissed, before the
        /// unlock pop animation is activated.
        /// </summary>
        int showUnlockedGunnerCooldown = 60;
        /// <summary>
        /// Counts down once per non-exiting Update. The item-page tutorial and the unlock-flow
        /// tutorial can be dismissed only after it reaches 0, which is 120 frames after the menu
        /// opens.
        /// </summary>
        int tutorialScreenTime = 120;
        /// <summary>
        /// -1 means idle. Setting it to 0 makes the next Update show the tooltip and play a sound.
        /// The timer then counts up, fades the tooltip once it passes 150, and returns itself to
        /// -1.
        /// </summary>
        int tooltipTimer;
        TextSprite textTitle;
        TextSprite textDesc;
        TextSprite textRed;
        TextSprite textSpeciality;
        TextSprite textBonus;
        TextSprite textItemName;
        TextSprite textItemDesc;
        TextSprite textHint;
        TextSprite textTooltip;
        TextSprite textStats;
        /// <summary>
        /// Indexed as [gunner slot, field]: field 0 is the long description, 1 the red role line, 2
        /// the speciality and 3 the bullet bonus. UpdateGunnerInfo and the unlock reveal copy these
        /// into the four text sprites.
        /// </summary>
        string[,] gunnerDescriptions;
        SpriteList currentLayer;
        /// <summary>
        /// Keeps UseItem from spawning the glowing item effect on the hero more than once for the
        /// whole life of this controller, however many items are used.
        /// </summary>
        bool itemEffectCreated;
        /// <summary>
        /// Last hovered item and gunner in mouse mode. The select sound plays only when the hover
        /// moves to a different index, not on every frame the cursor rests on the same one.
        /// </summary>
        int oldSelectedItem;
        int oldGunnerIndex;

        /// <summary>
        /// Builds every sprite once, adds it to currentLayer and sets its fixed properties. It then
        /// hides both pages and either shows the item page or sets up the gunner-unlock sequence,
        /// and optionally adds a tutorial overlay. Update must not run before this finishes,
        /// because it indexes all of these arrays and sprites.
        /// </summary>
        public PauseMenuController(SpriteHandler sprites, GameScreen currentScreen, SpriteList currentLayer) : base(sprites)
        {
            this.currentLayer = currentLayer;
            lastInput = InputHandler.getState();
            // Marks Start as already held. The menu's exit test needs Start pressed now and not in
            // lastInput, so without this the press that opened the menu could be read on the first
            // Update and close it at once.
            lastInput.Buttons.start = ButtonState.Pressed;
            this.currentScreen = currentScreen;
            state = PauseMenuState.Items;
            itemMenu                = new TextureSprite(_spriteHandler, "imgItemScreen", 334, 158);
            itemMenu                .SpriteRenderer.loadTexture();
            itemMenu                .X = 99;
            // Starts the item panel at 320, below its target of 222, so the slide in Update brings
            // it up into view.
            itemMenu                .Y = itemMenuOffsetY;
            currentLayer            .AddSprite(itemMenu);
            sprItemDescPane         = new TextureSprite(_spriteHandler, "imgItemDescPane", 256, 32);
            sprItemDescPane         .SpriteRenderer.loadTexture();
            sprItemDescPane         .X = 138;
            sprItemDescPane         .Y = itemMenuOffsetY - 34;
            currentLayer            .AddSprite(sprItemDescPane);
            sprHintPane             = new TextureSprite(_spriteHandler, "imgHintScreen", 334, 64);
            sprHintPane             .SpriteRenderer.loadTexture();
            // 266 - 167 = 99 centres the 334-pixel hint pane on screenCenter, the same X as the
            // item panel.
            sprHintPane             .X = screenCenter - 167;
            sprHintPane             .Y = itemMenuOffsetY - 164;
            currentLayer            .AddSprite(sprHintPane);
            // The tooltip sprites stay Visible but start at Alpha 0. The tooltipTimer logic in
            // Update raises and fades the alpha, so the tooltip is shown by alpha rather than by
            // visibility.
            sprItemTooltip          = new TextureSprite(_spriteHandler, "imgItemTooltip_185x22", 185, 22);
            sprItemTooltip          .SpriteRenderer.loadTexture();
            sprItemTooltip          .Visible = true;
            sprItemTooltip          .Tint = new Color(0.75f, 0.75f, 1f);
            sprItemTooltip          .Alpha = 0;
            sprItemTooltip          .X = 174;
            sprItemTooltip          .Y = 138;
            currentLayer            .AddSprite(sprItemTooltip);
            textTooltip             = new TextSprite(_spriteHandler, "Gulim");
            textTooltip             .SpriteRenderer.loadTexture();
            textTooltip             .textColor = new Color(0, 0, 0.25f);
            textTooltip             .fontAlign = FontAlign.fa_center;
            textTooltip             .Visible = true;
            textTooltip             .Alpha = 0;
            // Integer division gives 174 + 185 / 2 = 174 + 92 = 266, so the centred tooltip text
            // sits on screenCenter.
            textTooltip             .X = sprItemTooltip.X + sprItemTooltip.Width / 2;
            textTooltip             .Y = sprItemTooltip.Y + 4;
            currentLayer            .AddSprite(textTooltip);
            tooltipTimer            = -1;
            itemMenuArrow           = new TextureSprite(_spriteHandler, "imgMenuArrows", 17, 17);
            itemMenuArrow           .SpriteRenderer.loadTexture();
            itemMenuArrow           .setOriginMiddle();
            itemMenuArrow           .X = screenCenter;
            itemMenuArrowAnims      = new TextureSpriteAnimator(_spriteHandler, 1);
            // CurrentFrame is switched between 1 (panel collapsed) and 3 (panel expanded) by
            // CheckRetractInventory and the right-stick handling. The item-tab click in Update
            // reads frame 3 to mean expanded.
            itemMenuArrowAnims      .setAnimationDetails(0, 4, 0, 0, 0);
            itemMenuArrowAnims      .CurrentFrame = 1;
            itemMenuArrow           .SpriteAnimators.Add(itemMenuArrowAnims);
            currentLayer            .AddSprite(itemMenuArrow);
            // One proportional bitmap-font renderer shared by all 32 quantity sprites. Each
            // CharMap character maps to the glyph at its index: digits 0 to 9, '+' at 10 and 'x'
            // at 11. setCharSizeAtIndex gives each glyph its own width, and the quantity layout in
            // Update measures text with getTextWidth from these widths.
            numberRender            = new BitmapFontRenderer(CurrentLoadHandle, "Numbers");
            numberRender            .CharMap = "0123456789+x";
            numberRender            .setSpacing(1, 0);
            numberRender            .setCharSize(8, 14);
            numberRender            .setCharSizeAtIndex(0, 6);
            numberRender            .setCharSizeAtIndex(1, 5);
            numberRender            .setCharSizeAtIndex(2, 6);
            numberRender            .setCharSizeAtIndex(3, 6);
            numberRender            .setCharSizeAtIndex(4, 6);
            numberRender            .setCharSizeAtIndex(5, 6);
            numberRender            .setCharSizeAtIndex(6, 6);
            numberRender            .setCharSizeAtIndex(7, 7);
            numberRender            .setCharSizeAtIndex(8, 6);
            numberRender            .setCharSizeAtIndex(9, 6);
            numberRender            .setCharSizeAtIndex(10, 7);
            numberRender            .setCharSizeAtIndex(11, 7);

            numberRender            .setCharSizeAtIndex(11, 6);
            numberRender            .UseFixedWidth = false;
            // 8 * 4 = 32 slots for icons, quantity labels and names. The constructor, ShowItems
            // and the layout loop all iterate over the full 32.
            itemIcons = new TextureSprite[NUM_ITEMS * NUM_ITEM_ROWS];
            quantities = new BitmapFontSprite[NUM_ITEMS * NUM_ITEM_ROWS];
            itemNames = new string[NUM_ITEMS * NUM_ITEM_ROWS];
            menuIcons = new TextureSprite[4];
            gunnerIcons = new TextureSprite[4];
            gunnerPortraits = new TextureSprite[4];
            gunnerDescriptions = new string[4, 4];
            // Fills the unlock list by fixed slot: Mechanic 0, Alphonse 1, Spiderguy 2, Kernelle
            // 3. Gunner icons, portraits and descriptions all use the same slot order.
            if (Input.ActiveLevel.IsGunnerUnlocked("Mechanic"))
            {
                gunnerUnlockList[0] = true;
            }
            if (Input.ActiveLevel.IsGunnerUnlocked("Alphonse"))
            {
                gunnerUnlockList[1] = true;
            }
            if (Input.ActiveLevel.IsGunnerUnlocked("Spiderguy"))
            {
                gunnerUnlockList[2] = true;
            }
            if (Input.ActiveLevel.IsGunnerUnlocked("Kernelle"))
            {
                gunnerUnlockList[3] = true;
            }
            // The gunner panel is created hidden and placed at X 99 like the item panel.
            // ShowGunnerIcons makes it visible when page 1 is opened.
            gunnerMenu              = new TextureSprite(_spriteHandler, "sprGunnerMenuNoIcons_333x181", 333, 181);
            ((TextureSpriteRenderer)gunnerMenu.SpriteRenderer).SourceRect = new Rectangle(0, 0, 333, 181);
            currentLayer            .AddSprite(gunnerMenu);
            gunnerMenu              .Visible = false;
            gunnerMenu              .X = screenCenter - 167;
            gunnerMenu              .Y = gunnerMenuOffsetY;

            for (int i = 0; i < 4; i++)
            {
                // Each tab icon takes the i-th 37-pixel cell of a horizontal strip. Update pulses
                // its size around 37.
                menuIcons[i] = new TextureSprite(_spriteHandler, "imgMenuIcons", 37, 37);
                ((TextureSpriteRenderer)menuIcons[i].SpriteRenderer)
                    .SourceRect = new Rectangle(i * 37, 0, 37, 37);
                menuIcons[i]            .setOriginMiddle();
                currentLayer            .AddSprite(menuIcons[i]);
                gunnerIcons[i]          = new TextureSprite(_spriteHandler, "imgGunnerIcons", 48, 48);
                TextureSpriteRenderer renderer = ((TextureSpriteRenderer)gunnerIcons[i].SpriteRenderer);
                // The icon sheet has rows at Y 0 (normal) and Y 48 (current gunner) for each of
                // the four gunners at X = i * 48. A locked slot uses the cell at X 192, just past
                // the fourth gunner. Choosing a gunner later moves only the source Y between 0 and
                // 48.
                if (gunnerUnlockList[i])
                {
                    if (Input.ActiveLevel.currentGunner == i)
                    {
                        renderer.SourceRect = new Rectangle(i * 48, 48, 48, 48);
                    }
                    else
                    {
                        renderer.SourceRect = new Rectangle(i * 48, 0, 48, 48);
                    }
                }
                else
                {
                    renderer.SourceRect = new Rectangle(192, 0, 48, 48);
                }
                currentLayer            .AddSprite(gunnerIcons[i]);
                gunnerIcons             [i].setOriginMiddle();
                gunnerIcons             [i].Visible = false;
                gunnerPortraits[i]      = new TextureSprite(_spriteHandler, "sprGunnerPortraits_62x80_strip2", 62, 80);
                renderer = ((TextureSpriteRenderer)gunnerPortraits[i].SpriteRenderer);
                renderer      .SourceRect = new Rectangle(i * 62, 0, 62, 80);
                currentLayer            .AddSprite(gunnerPortraits[i]);
                gunnerPortraits         [i].Visible = false;
            }

            // spriteID doubles as the title text shown for each gunner in UpdateGunnerInfo and in
            // the unlock reveal.
            gunnerPortraits[0].spriteID = "Geddy";
            gunnerPortraits[1].spriteID = "Alphonse";
            gunnerPortraits[2].spriteID = "Spiderguy";
            gunnerPortraits[3].spriteID = "Kernelle";
            gunnerDescriptions[0, 0] = "Works for The Professor at his lab.\nGeddy is remarkably good at fixing\nthings, but is also a wimp at times.";
            gunnerDescriptions[1, 0] = "A noble and tough pirate of the skies.\nAlphonse has got a keen spirit\nand a taste for the theatrical. He has\njoined Otus's side to pursue a nobler goal\nthan that of the Pirate Captain";
            gunnerDescriptions[2, 0] = "A prankster in true form. Trying too hard\nto be what he is not, a Spider, Spiderguy\nhas been shunned by his family and now\nroams free, helping Otus on his\nadventure";
            gunnerDescriptions[3, 0] = "A woman dedicated to science. Kernelle\nis a rival and friend of the Professor,\nseeking to surpass his work. She is a\ngifted botanist, helping Otus with her\nknowledge of Ish Plants";
            gunnerDescriptions[0, 1] = "Mechanic";
            gunnerDescriptions[1, 1] = "Pirate";
            gunnerDescriptions[2, 1] = "Would-be-spider";
            gunnerDescriptions[3, 1] = "Scientist/Botanist";
            gunnerDescriptions[0, 2] = "Fixing Things";
            gunnerDescriptions[1, 2] = "Acting";
            gunnerDescriptions[2, 2] = "Distractions";
            gunnerDescriptions[3, 2] = "Ish Combinations";
            gunnerDescriptions[0, 3] = "Fast bullets";
            gunnerDescriptions[1, 3] = "Split bullets";
            gunnerDescriptions[2, 3] = "Sticky bullets";
            gunnerDescriptions[3, 3] = "Homing bullets";
            // -1 means no hat is equipped; it stays -1 unless a definition key matches
            // Input.ActiveLevel.equippedHat.
            equippedItem = -1;
            // Creates all 32 icons with a placeholder source rectangle. ShowItems sets the real
            // rectangle from the item definitions.
            for (int i = 0; i < NUM_ITEMS * NUM_ITEM_ROWS; i++)
            {
                itemIcons[i]            = new TextureSprite(_spriteHandler, "items", 28, 28);
                itemIcons[i]            .setOriginMiddle();
                TextureSpriteRenderer renderer = ((TextureSpriteRenderer)itemIcons[i].SpriteRenderer);
                renderer      .SourceRect = new Rectangle(32, 2, 28, 28);
                currentLayer            .AddSprite(itemIcons[i]);
            }
            
            // Walks the item definitions in dictionary order and gives slot i the i-th key as its
            // spriteID. A definition count above 32 would index past itemIcons. Item use finds the
            // player's item by comparing this spriteID with item names, so this order has to agree
            // with the itemIndex slots ShowItems uses. A key equal to the level's equippedHat sets
            // equippedItem.
            var enumerator = Input.ActiveLevel.ItemDefinitions.GetEnumerator();
            for (int i = 0; i < Input.ActiveLevel.ItemDefinitions.Count; i++)
            {
                enumerator.MoveNext();
                itemIcons[i].spriteID = enumerator.Current.Key;
                if (itemIcons[i].spriteID == Input.ActiveLevel.equippedHat)
                {
                    equippedItem = i;
                }
            }

            // The selection cursor and the wider equipped cursor are centred on an icon by
            // setOriginMiddle, so Update can copy an icon's X and Y to them directly.
            itemCursor              = new TextureSprite(_spriteHandler, "imgItemCursor", 28, 28);
            itemCursor              .setOriginMiddle();
            itemCursor              .SpriteRenderer.loadTexture();
            currentLayer            .AddSprite(itemCursor);
            equippedItemCursor      = new TextureSprite(_spriteHandler, "imgCursorSelected_36x28", 36, 28);
            equippedItemCursor      .setOriginMiddle();
            equippedItemCursor      .SpriteRenderer.loadTexture();
            currentLayer            .AddSprite(equippedItemCursor);
            for (int i = 0; i < NUM_ITEMS * NUM_ITEM_ROWS; i++)
            {
                // Every quantity label shares numberRender, so glyph sizes and spacing set above
                // apply to all of them. An empty displayText draws nothing until ShowItems writes
                // "x" and a count.
                BitmapFontSprite quantity = new BitmapFontSprite(_spriteHandler) { SpriteRenderer = numberRender };
                quantity.displayText = "";
                currentLayer        .AddSprite(quantity);
                quantities[i] = quantity;
            }

            // Y 320 is only a starting value: while page 0 is shown, Update places the name and
            // description 44 and 31 pixels above the item panel.
            textItemName            = new TextSprite(_spriteHandler, "GulimBold");
            textItemName            .SpriteRenderer.loadTexture();
            textItemName            .textColor = new Color(152, 0, 48);
            textItemName            .X = screenCenter;
            textItemName            .Y = 320;
            textItemName            .fontAlign = FontAlign.fa_center;
            textItemName            .setText("?");
            textItemName            .Visible = false;
            currentLayer            .AddSprite(textItemName);
            textItemDesc            = new TextSprite(_spriteHandler, "Gulim");
            textItemDesc            .SpriteRenderer.loadTexture();
            textItemDesc            .textColor = new Color(64, 64, 64);
            textItemDesc            .X = screenCenter;
            textItemDesc            .Y = 320;
            textItemDesc            .fontAlign = FontAlign.fa_center;
            textItemDesc            .setText("?");
            textItemDesc            .Visible = false;
            currentLayer            .AddSprite(textItemDesc);

            textHint                = new TextSprite(_spriteHandler, "Gulim");
            textHint                .SpriteRenderer.loadTexture();
            textHint                .textColor = new Color(147, 112, 87);
            textHint                .X = screenCenter;
            textHint                .Y = 80;
            textHint                .fontAlign = FontAlign.fa_center;
            // The hint comes from the player's info. If it contains a newline, Update doubles the
            // hint's upward shift to fit two lines in the pane.
            textHint                .setText(Input.ActiveLevel.CurrentPlayerInfo.txtHint);
            textHint                .Visible = true;
            currentLayer            .AddSprite(textHint);

            textTitle               = new TextSprite(_spriteHandler, "Trebuchet");
            textTitle               .SpriteRenderer.loadTexture();
            textTitle               .textColor = new Color(69, 41, 43);
            textTitle               .X = 148;
            // These gunner texts start relative to the collapsed offset 258. Update repositions
            // them as 146, 104, 56, 69 and 86 pixels below the panel top, which at the expanded
            // offset 120 gives the 266, 224, 176, 189 and 206 used here.
            textTitle               .Y = 266+gunnerMenuOffsetY;
            textTitle               .fontAlign = FontAlign.fa_center;
            textTitle               .setText("?");
            textTitle               .Visible = false;
            currentLayer            .AddSprite(textTitle);
            textDesc                = new TextSprite(_spriteHandler, "Gulim");
            textDesc                .SpriteRenderer.loadTexture();
            textDesc                .textColor = Color.Black;
            textDesc                .X = 200;
            textDesc                .Y = 224 + gunnerMenuOffsetY;
            textDesc                .setText("");
            textDesc                .Visible = false;
            currentLayer            .AddSprite(textDesc);
            textRed                 = new TextSprite(_spriteHandler, "GulimBold");
            textRed                 .SpriteRenderer.loadTexture();
            textRed                 .textColor = new Color(152, 0, 48);
            textRed                 .X = 406;
            textRed                 .Y = 176 + gunnerMenuOffsetY;
            textRed                 .fontAlign = FontAlign.fa_right;
            textRed                 .setText("?");
            textRed                 .Visible = false;
            currentLayer            .AddSprite(textRed);
            textSpeciality          = new TextSprite(_spriteHandler, "GulimBold");
            textSpeciality          .SpriteRenderer.loadTexture();
            textSpeciality          .textColor = new Color(152, 0, 48);
            textSpeciality          .X = 406;
            textSpeciality          .Y = 189 + gunnerMenuOffsetY;
            textSpeciality          .fontAlign = FontAlign.fa_right;
            textSpeciality          .setText("?");
            textSpeciality          .Visible = false;
            currentLayer            .AddSprite(textSpeciality);
            textBonus               = new TextSprite(_spriteHandler, "GulimBold");
            textBonus               .SpriteRenderer.loadTexture();
            textBonus               .textColor = new Color(152, 0, 48);
            textBonus               .X = 406;
            textBonus               .Y = 206 + gunnerMenuOffsetY;
            textBonus               .fontAlign = FontAlign.fa_right;
            textBonus               .setText("?");
            textBonus               .Visible = false;
            currentLayer            .AddSprite(textBonus);
            gunnerMenuArrow         = new TextureSprite(_spriteHandler, "imgMenuArrows", 17, 17);
            gunnerMenuArrow         .SpriteRenderer.loadTexture();
            gunnerMenuArrow         .setOriginMiddle();
            gunnerMenuArrow         .X = screenCenter;
            gunnerMenuArrowAnims    = new TextureSpriteAnimator(_spriteHandler, 1);
            gunnerMenuArrowAnims    .setAnimationDetails(0, 4, 0, 0, 0);
            gunnerMenuArrowAnims    .CurrentFrame = 1;
            gunnerMenuArrow         .SpriteAnimators.Add(gunnerMenuArrowAnims);
            gunnerMenuArrow         .Visible = false;
            currentLayer            .AddSprite(gunnerMenuArrow);

            // The stats text exists only in RPG style. SetStatText is called here and from UseItem
            // only under the same flag, so textStats is never touched when it was not created.
            if (GameInfo.rpgStyle)
            {
                textStats = new TextSprite(_spriteHandler, "GulimBold");
                textStats.SpriteRenderer.loadTexture();
                textStats.textColor = new Color(150, 150, 50);
                textStats.X = 200;
                textStats.Y = 100;
                textStats.fontAlign = FontAlign.fa_center;
                SetStatText();
                textStats.Visible = true;
                currentLayer.AddSprite(textStats);
            }

            // Hides both pages before one of them is shown, because every sprite is created
            // visible by default except where set otherwise.
            HideItems();
            HideGunnerIcons();

            // Unlock flow: the menu opens on the gunner page with the tab icons and arrow hidden,
            // exit presses are blocked, and the first Update hides the unlocked gunner's icon,
            // portrait and texts until the pop animation has played.
            if (GameInfo.unlockedGunnerId != -1)
            {
                willExitScreenOnButtonPress = true;
                canPressEnterToExit = false;
                hideGunnerPortrait = true;

                // Picks the pop animation strip for the unlocked gunner slot. unlockEffect is read
                // straight after, so the slot value must have a matching case here.
                switch (GameInfo.unlockedGunnerId)
                {
                    case 0:
                        unlockEffect = new TextureSprite(_spriteHandler, "sprGunnerIconPopGeddy_28x48_strip8", 28, 48);
                        break;
                    case 1:
                        unlockEffect = new TextureSprite(_spriteHandler, "sprGunnerIconPopAlphonse_48x48_strip8", 48, 48);
                        break;
                }

                unlockEffect            .setOriginMiddle();
                unlockEffect            .SpriteRenderer.loadTexture();
                unlockAnims             = new TextureSpriteAnimator(_spriteHandler, 1);
                // Created inactive: Update activates it after the panel has arrived, any tutorial
                // is gone and showUnlockedGunnerCooldown has counted down from 60.
                unlockAnims             .active = false;
                unlockAnims             .setAnimationDetails(0, 8, 0, 0, 0.08f);
                unlockEffect            .SpriteAnimators.Add(unlockAnims);
                // Attached next to the animation so the pop sprite is removed once unlockAnims
                // completes.
                DestroyAfterAnimation movement = new DestroyAfterAnimation(_spriteHandler, unlockAnims);
                unlockEffect            .SpriteAnimators.Add(movement);
                currentLayer            .AddSprite(unlockEffect);
                // Gunner icon positions are laid out only in Update, so Update resets the effect
                // to the icon position on every frame of the unlock flow.
                unlockEffect            .X = gunnerIcons[GameInfo.unlockedGunnerId].X;
                unlockEffect            .Y = gunnerIcons[GameInfo.unlockedGunnerId].Y;
                state = PauseMenuState.Gunners;
                ShowGunnerIcons();
                menuPage = 1;
                menuIcons[0].Visible = false;
                menuIcons[1].Visible = false;
                menuIcons[2].Visible = false;
                menuIcons[3].Visible = false;
                gunnerMenuArrow.Visible = false;
            }
            else
            {
                // Normal opening: shows the item page and fills the name and description for the
                // initial selection, slot 0.
                ShowItems();
                UpdateItemName();
            }
            // The tutorial overlay is chosen by GameInfo.menuTutorialToShow and starts at Alpha 0.
            // Update fades it in and clears the string once it is dismissed, so it appears only
            // once.
            if (GameInfo.menuTutorialToShow == "itemMenu")
            {
                sprTutorial                 = new TextureSprite(_spriteHandler, "sprTutorialScreenItem_400x320", 400, 320);
                sprTutorial                 .SpriteRenderer.loadTexture();
                sprTutorial                 .setOriginMiddle();
                sprTutorial                 .X = 266;
                sprTutorial                 .Y = 160;
                sprTutorial                 .Visible = true;
                sprTutorial                 .SendToFront = true;
                sprTutorial                 .Alpha = 0;

                currentLayer.AddSprite(sprTutorial);
            }
            else if (GameInfo.menuTutorialToShow == "gunnerMenu")
            {
                sprTutorial                 = new TextureSprite(_spriteHandler, "sprTutorialScreenGunner_400x320", 400, 320);
                sprTutorial                 .SpriteRenderer.loadTexture();
                sprTutorial                 .setOriginMiddle();
                sprTutorial                 .X = 266;
                sprTutorial                 .Y = 160;
                sprTutorial                 .Visible = true;
                sprTutorial                 .SendToFront = true;
                sprTutorial                 .Alpha = 0;

                currentLayer.AddSprite(sprTutorial);
            }

            active = true;
        }

        /// <summary>
        /// Runs once per frame. In order it slides the panels, handles the tab bar, reads press
        /// edges, runs the current page's logic or waits for the exit slide to finish, then lays
        /// out the tabs, item grid, tooltip and gunner panel from the current offsets. It ends by
        /// storing this frame's input for the next edge tests.
        /// </summary>
        public override void Update(Sprite parent)
        {
            base.Update(parent);
            // Read once so that every press flag below sees the same input state for this frame.
            InputHandler currentInput = InputHandler.getState();
            noButtonsHighlighted = true;
            if (active == true)
            {
                // Each of the four blocks moves one panel one step toward its target, speeds up by
                // 0.25 up to 6, and clamps to the target on arrival. Example for the item panel
                // from 320 to 222: steps of 1, 1, 1, 1, 2, 2, 2, 2 and so on reach 260 after 20
                // frames at speed 6, and 254, 248, 242, 236, 230, 224 then 218 clamps to 222 on
                // the 27th frame.
                if (gunnerMenuOffsetY > gunnerMenuTargetY)
                {
                    gunnerMenuOffsetY -= (int)menuSpeed;
                    if (menuSpeed < 6f)
                    {
                        menuSpeed += 0.25f;
                    }
                    if (gunnerMenuOffsetY <= gunnerMenuTargetY)
                    {
                        gunnerMenuOffsetY = gunnerMenuTargetY;
                        menuSpeed = 1f;
                    }
                }
                if (gunnerMenuOffsetY < gunnerMenuTargetY)
                {
                    gunnerMenuOffsetY += (int)menuSpeed;
                    if (menuSpeed < 6f)
                    {
                        menuSpeed += 0.25f;
                    }
                    if (gunnerMenuOffsetY >= gunnerMenuTargetY)
                    {
                        gunnerMenuOffsetY = gunnerMenuTargetY;
                        menuSpeed = 1f;
                    }
                }
                if (itemMenuOffsetY > itemMenuTargetY)
                {
                    itemMenuOffsetY -= (int)menuSpeed;
                    if (menuSpeed < 6f)
                    {
                        menuSpeed += 0.25f;
                    }
                    if (itemMenuOffsetY <= itemMenuTargetY)
                    {
                        itemMenuOffsetY = itemMenuTargetY;
                        menuSpeed = 1f;
                    }
                }
                if (itemMenuOffsetY < itemMenuTargetY)
                {
                    itemMenuOffsetY += (int)menuSpeed;
                    if (menuSpeed < 6f)
                    {
                        menuSpeed += 0.25f;
                    }
                    if (itemMenuOffsetY >= itemMenuTargetY)
                    {
                        itemMenuOffsetY = itemMenuTargetY;
                        menuSpeed = 1f;
                    }
                }
                // While not Exiting, input is processed. Once Exiting is set, only the else branch
                // runs, and it waits for the panel to leave the screen.
                if (state != PauseMenuState.Exiting)
                {
                    // Tab switching is disabled during the gunner-unlock flow and while a tutorial
                    // overlay is up, so neither can be left by changing pages.
                    if ((GameInfo.unlockedGunnerId == -1) && (sprTutorial == null))
                    {
                        #region Mouse Controls
                        // Mouse mode: each tab is hit-tested in a box extending 19 pixels each way
                        // from its centre, roughly its 37-pixel size.
                        if (InputHandler.mouseControl)
                        {
                            float mouseX = currentInput.AdjustedMouse.X;
                            float mouseY = currentInput.AdjustedMouse.Y;
                            for (int i = 0; i < 4; i++)
                            {
                                // Resets every tab to 37 pixels each frame so that only the
                                // hovered tab keeps the pulse.
                                menuIcons[i].SetDestinationRectWidth(37);
                                menuIcons[i].SetDestinationRectHeight(37);
                                if (
                                    mouseX > (menuIcons[i].X - 19) &&
                                    mouseX < (menuIcons[i].X + 19) &&
                                    mouseY > (menuIcons[i].Y - 19) &&
                                    mouseY < (menuIcons[i].Y + 19)
                                    )
                                {
                                    // Tab 2 is never selectable: clicking it plays a sound and
                                    // starts the tooltip with a message in the current language.
                                    if (i != 2)
                                    {
                                        noButtonsHighlighted = false;
                                        tintStep += 0.1f;
                                        // Scale runs from 0.8 to 1.2, so the hovered tab's
                                        // destination size swings between (int)29.6 = 29 and
                                        // (int)44.4 = 44 pixels.
                                        float scale = 1f + ((float)Math.Sin(tintStep)) * 0.2f;
                                        menuIcons[i].DestinationRect = new Rectangle(
                                           menuIcons[i].X,
                                           menuIcons[i].Y,
                                           (int)(37 * scale),
                                           (int)(37 * scale));
                                        if (
                                            (currentInput.Buttons.A == ButtonState.Pressed && lastInput.Buttons.A != ButtonState.Pressed) ||
                                            (currentInput.Buttons.X == ButtonState.Pressed && lastInput.Buttons.X != ButtonState.Pressed)
                                            )
                                        {
                                            menuPage = i;
                                            UpdateMenuPage();
                                            // When the item tab is clicked while the item panel is
                                            // not expanded (frame 3 means expanded), the tooltip
                                            // goes back to its collapsed position at Y 140, 4
                                            // pixels above the text line.
                                            if (i == 0 && itemMenuArrowAnims.CurrentFrame != 3)
                                            {
                                                sprItemTooltip.Y = 140;
                                                textTooltip.Y = sprItemTooltip.Y + 4;
                                            }
                                            // Clicking the exit tab starts the exit slide at once
                                            // by sending both panels' targets to 320.
                                            if (menuPage == 3)
                                            {
                                                state = PauseMenuState.Exiting;
                                                itemMenuTargetY = 320;
                                                gunnerMenuTargetY = 320;
                                            }
                                        }
                                    }
                                    else
                                    {
                                        if (
                                            (currentInput.Buttons.A == ButtonState.Pressed && lastInput.Buttons.A != ButtonState.Pressed) ||
                                            (currentInput.Buttons.X == ButtonState.Pressed && lastInput.Buttons.X != ButtonState.Pressed)
                                            )
                                        {
                                            AudioManager.PlaySound("PauseMenuController", "sndItemFull");
                                            tooltipTimer = 0;
                                            if (GameInfo.NorwegianLanguage == false)
                                            {
                                                textTooltip.setText("Options locked in demo");
                                            }
                                            else
                                            {
                                                textTooltip.setText("Innstillinger gjemt i demoen");
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        else
                        {
                            // Gamepad or keyboard: RB moves right and LB moves left through the
                            // tabs, wrapping 3 to 0 and 0 to 3. Unlike the mouse path this can
                            // land on page 2, where UpdateMenuPage leaves both pages hidden. The
                            // old tab is reset to 37 pixels before the index changes.
                            if (
                                (currentInput.Buttons.RB == ButtonState.Pressed && lastInput.Buttons.RB == ButtonState.Released)
                                ) // right
                            {
                                tintStep = 0;
                                menuIcons[menuPage].SetDestinationRectWidth(37);
                                menuIcons[menuPage].SetDestinationRectHeight(37);
                                menuPage++;
                                if (menuPage > 3)
                                {
                                    menuPage = 0;
                                }
                                UpdateMenuPage();
                            }
                            if (
                                (currentInput.Buttons.LB == ButtonState.Pressed && lastInput.Buttons.LB == ButtonState.Released)
                                ) // left
                            {
                                tintStep = 0;
                                menuIcons[menuPage].SetDestinationRectWidth(37);
                                menuIcons[menuPage].SetDestinationRectHeight(37);
                                menuPage--;
                                if (menuPage < 0)
                                {
                                    menuPage = 3;
                                }
                                UpdateMenuPage();
                            }
                            // The current tab pulses every frame in this mode, with the same 29 to
                            // 44 pixel range as mouse hover.
                            tintStep += 0.1f;
                            float scale = 1f + ((float)Math.Sin(tintStep)) * 0.2f;
                            menuIcons[menuPage].DestinationRect = new Rectangle(
                               menuIcons[menuPage].X,
                               menuIcons[menuPage].Y,
                               (int)(37 * scale),
                               (int)(37 * scale));
                        }
                        #endregion Mouse Controls
                    }
                    #region Keyboard
                    // Each flag is true only on the frame an input changes. A thumbstick counts
                    // when its axis crosses the 0.5 threshold from below, so holding the stick
                    // gives one step, not one step per frame.
                    bool up = (
                        (currentInput.Buttons.up == ButtonState.Pressed && lastInput.Buttons.up == ButtonState.Released) ||
                        (currentInput.LeftThumbstick.Y >= 0.5f && lastInput.LeftThumbstick.Y < 0.5f)
                        );
                    bool down = (
                        (currentInput.Buttons.down == ButtonState.Pressed && lastInput.Buttons.down == ButtonState.Released) ||
                        (currentInput.LeftThumbstick.Y <= -0.5f && lastInput.LeftThumbstick.Y > -0.5f)
                        );
                    // downRS fires when the right stick's Y crosses upward through +0.5, and upRS
                    // when it crosses downward through -0.5. The item page reads the same two
                    // crossings again to expand (target 142) and collapse (target 222) the panel.
                    bool downRS = (
                        (currentInput.RightThumbstick.Y >= 0.5f && lastInput.RightThumbstick.Y < 0.5f)
                        );
                    bool upRS = (
                        (currentInput.RightThumbstick.Y <= -0.5f && lastInput.RightThumbstick.Y > -0.5f)
                        );
                    bool pressEnter = (
                        (currentInput.Buttons.A == ButtonState.Pressed && lastInput.Buttons.A != ButtonState.Pressed) ||
                        (currentInput.Buttons.X == ButtonState.Pressed && lastInput.Buttons.X != ButtonState.Pressed)
                        );
                    bool pressExit = (
                        (currentInput.Buttons.B == ButtonState.Pressed    && lastInput.Buttons.B != ButtonState.Pressed) ||
                        (currentInput.Buttons.start == ButtonState.Pressed    && lastInput.Buttons.start != ButtonState.Pressed) ||
                        (currentInput.Buttons.back == ButtonState.Pressed    && lastInput.Buttons.back != ButtonState.Pressed)
                    );
                    // Right also accepts the LT trigger, and left accepts RT.
                    bool inputRight = (
                        (currentInput.Buttons.right == ButtonState.Pressed && lastInput.Buttons.right != ButtonState.Pressed) ||
                        (currentInput.Buttons.LT == ButtonState.Pressed && lastInput.Buttons.LT != ButtonState.Pressed) ||
                        (currentInput.LeftThumbstick.X >= 0.5f && lastInput.LeftThumbstick.X < 0.5f)
                        );
                    bool inputLeft = (
                        (currentInput.Buttons.left == ButtonState.Pressed && lastInput.Buttons.left != ButtonState.Pressed) ||
                        (currentInput.Buttons.RT == ButtonState.Pressed && lastInput.Buttons.RT != ButtonState.Pressed) ||
                        (currentInput.LeftThumbstick.X <= -0.5f && lastInput.LeftThumbstick.X > -0.5f)
                        );
                    #endregion
                    // Counts down on every non-exiting frame on any page, so the 120-frame
                    // dismissal delay runs even before the tutorial has faded in.
                    tutorialScreenTime--;
                    // Exit is allowed either by B, Start or Back with no tutorial up, or by A or X
                    // once quitWithSelect is set. Both routes require the unlock flow to be past
                    // its first frame and not to have blocked exiting. Exiting sends both panel
                    // targets to 320.
                    if ((pressExit && sprTutorial == null &&
                        hideGunnerPortrait == false && canPressEnterToExit == true) ||
                        (quitWithSelect == true && pressEnter == true &&
                        hideGunnerPortrait == false && canPressEnterToExit == true))
                    {
                        state = PauseMenuState.Exiting;
                        itemMenuTargetY = 320;
                        gunnerMenuTargetY = 320;
                    }
                    if (menuPage == 0) // items
                    {
                        // Tutorial on the item page: the overlay gains 0.025 alpha per frame once
                        // the panel has reached its target, reaching 1 in 40 frames. Only then,
                        // and after tutorialScreenTime has run out, does select or exit remove it
                        // and clear the saved tutorial name.
                        if (sprTutorial != null)
                        {
                            sprTutorial.SendToFront = true;
                            if (sprTutorial.Alpha >= 1)
                            {
                                if (((pressEnter == true) ||
                                    (pressExit == true)) && tutorialScreenTime <= 0)
                                {
                                    sprTutorial.Visible = false;
                                    sprTutorial =  null;
                                    GameInfo.menuTutorialToShow = "";
                                }
                            }
                            else
                            {
                                if (itemMenuOffsetY <= itemMenuTargetY && sprTutorial.Alpha < 1)
                                {
                                    sprTutorial.Alpha += 0.025f;
                                }
                            }
                        }
                        else
                        {
                            if (InputHandler.mouseControl)
                            {
                                float mouseX = currentInput.AdjustedMouse.X;
                                float mouseY = currentInput.AdjustedMouse.Y;
                                // selectedItem is rebuilt from the hover each frame, and the loop
                                // breaks on the first icon found under the cursor.
                                selectedItem = -1;
                                #region Mouse Controls
                                for (int i = 0; i < NUM_ITEMS * NUM_ITEM_ROWS; i++)
                                {
                                    itemIcons[i].SetDestinationRectWidth(28);
                                    itemIcons[i].SetDestinationRectHeight(28);
                                    // 28 / 2 = 14, so an icon counts as hovered within 14 pixels
                                    // of its centre. The hit box is tested against all 32 icons,
                                    // hidden ones included.
                                    if (
                                        mouseX > (itemIcons[i].X - 28 / 2) &&
                                        mouseX < (itemIcons[i].X + 28 / 2) &&
                                        mouseY > (itemIcons[i].Y - 28 / 2) &&
                                        mouseY < (itemIcons[i].Y + 28 / 2)
                                        )
                                    {
                                        if (oldSelectedItem != i)
                                        {
                                            AudioManager.PlaySound("PauseMenuController", "sndItemSelect");
                                            oldSelectedItem = i;
                                        }
                                        selectedItem = i;

                                        noButtonsHighlighted = false;
                                        tintStep += 0.1f;
                                        // Cosine pulse: scale - 0.3 runs from 0.5 to 0.9, giving a
                                        // pulsing grey tint on the cursor, or on the equipped
                                        // cursor when the hovered slot is the equipped one.
                                        float scale = 1f + ((float)Math.Cos(tintStep)) * 0.2f;
                                        itemCursor.Tint = new Color(scale - 0.3f, scale - 0.3f, scale - 0.3f);
                                        if (equippedItem != i)
                                        {
                                            itemCursor.Tint = new Color(scale - 0.3f, scale - 0.3f, scale - 0.3f);
                                        }
                                        else
                                        {
                                            equippedItemCursor.Tint = new Color(scale - 0.3f, scale - 0.3f, scale - 0.3f);
                                        }
                                        UpdateItemName();
                                        break;
                                    }
                                    
                                }
                                // In mouse mode any vertical press, on the d-pad, left stick or
                                // right stick, toggles the panel between expanded and collapsed.
                                if (up || upRS || down || downRS)
                                {
                                    CheckRetractInventory();
                                }
                                if (noButtonsHighlighted)
                                {
                                    tintStep = 0;
                                    equippedItemCursor.Tint = Color.White;
                                }
                                // 17 / 2 = 8, so the arrow responds within 8 pixels of its centre.
                                // Selecting it toggles the panel the same way a vertical press
                                // does.
                                bool itemMenuArrowButtonHighlighted = false;
                                if (
                                    mouseX > (itemMenuArrow.X - 17 / 2) &&
                                    mouseX < (itemMenuArrow.X + 17 / 2) &&
                                    mouseY > (itemMenuArrow.Y - 17 / 2) &&
                                    mouseY < (itemMenuArrow.Y + 17 / 2)
                                    )
                                {
                                    itemMenuArrowButtonHighlighted = true;
                                    if (pressEnter)
                                    {
                                        CheckRetractInventory();
                                    }
                                }
                                if (itemMenuArrowButtonHighlighted)
                                {
                                    itemMenuArrow.SetDestinationRectWidth(20);
                                    itemMenuArrow.SetDestinationRectHeight(20);
                                }
                                else
                                {
                                    itemMenuArrow.SetDestinationRectWidth(17);
                                    itemMenuArrow.SetDestinationRectHeight(17);
                                }
                                // Using an item needs a fresh A or X press, no select-to-quit
                                // mode, and a hovered, visible icon. The player's items are
                                // searched for the entry whose name matches the slot's spriteID. A
                                // usable item goes through UseItem; an unusable one shows the shop
                                // tooltip instead.
                                if (pressEnter == true && quitWithSelect == false && selectedItem != -1 && itemIcons[selectedItem].Visible == true)
                                {
                                    var items = Input.ActiveLevel.CurrentPlayerInfo.CurrentItems;
                                    for (int i = 0; i < items.Count; i++)
                                    {
                                        if (itemIcons[selectedItem].spriteID == items[i].itemName)
                                        {
                                            if (items[i].canUse == true)
                                            {
                                                string itemName = itemNames[selectedItem];
                                                UseItem(itemName, selectedItem);
                                                // UseItem may change equippedItem when a hat is
                                                // toggled. If it is -1 afterwards, the equipped
                                                // cursor is hidden here.
                                                if (equippedItem == i)
                                                {
                                                    AudioManager.PlaySound("PauseMenuController", "sndEquip");
                                                    equippedItemCursor.Visible = true;
                                                    equippedItemCursor.X = itemCursor.X;
                                                    equippedItemCursor.Y = itemCursor.Y;
                                                }
                                                else if (equippedItem == -1)
                                                {
                                                    equippedItemCursor.Visible = false;
                                                }
                                            }
                                            else
                                            {
                                                if (GameInfo.NorwegianLanguage == false)
                                                {
                                                    textTooltip.setText("Equip/Refill at Buccanary's shop");
                                                }
                                                else
                                                {
                                                    textTooltip.setText("Fyll opp hos Buccanary");
                                                }
                                                tooltipTimer = 0;
                                            }
                                        }
                                    }
                                }
                                #endregion

                            }
                            else
                            {
                                #region Keyboard Controls
                                // Dismissing the tutorial here also sets quitWithSelect, so from
                                // then on A or X closes the menu through the exit check above
                                // instead of using items.
                                if (sprTutorial != null)
                                {
                                    sprTutorial.SendToFront = true;
                                    if ((pressEnter == true) ||
                                    (pressExit == true))
                                    {
                                        sprTutorial.Visible = false;
                                        sprTutorial =  null;
                                        quitWithSelect = true;
                                        GameInfo.menuTutorialToShow = "";
                                    }
                                }
                                else
                                {
                                    // Right moves within the row and wraps at its end: 7 becomes 8
                                    // and then 0, 15 goes to 8, 23 to 16 and 31 to 24.
                                    if (inputRight)
                                    {
                                        selectedItem++;
                                        AudioManager.PlaySound("PauseMenuController", "sndItemSelect");
                                        if ((selectedItem == 8) || (selectedItem == 16) || (selectedItem == 24) || (selectedItem == 32))
                                        {
                                            selectedItem = selectedItem - 8;
                                        }
                                        else if (selectedItem > 31)
                                        {
                                            selectedItem = 0;
                                        }
                                        UpdateItemName();
                                    }
                                    // Left wraps the other way: 0 goes to -1 and then 7, 8 to 15,
                                    // 16 to 23 and 24 to 31.
                                    if (inputLeft)
                                    {
                                        selectedItem--;
                                        AudioManager.PlaySound("PauseMenuController", "sndItemSelect");
                                        if ((selectedItem == -1) || (selectedItem == 7) || (selectedItem == 15) || (selectedItem == 23))
                                        {
                                            selectedItem = selectedItem + 8;
                                        }
                                        else if (selectedItem < 0)
                                        {
                                            selectedItem = 31;
                                        }
                                        UpdateItemName();
                                    }
                                    // Down moves one row. When expanded (target 142) it wraps over
                                    // all four rows, for example 28 + 8 = 36 becoming 4. When
                                    // collapsed it wraps over only the first two rows, for example
                                    // 12 + 8 = 20 becoming 4.
                                    if (down)
                                    {
                                        selectedItem += 8;
                                        AudioManager.PlaySound("PauseMenuController", "sndItemSelect");
                                        if (itemMenuTargetY == 142)
                                        {
                                            if (selectedItem >= 32)
                                            {
                                                selectedItem -= 32;
                                            }
                                        }
                                        else
                                        {
                                            if (selectedItem >= 16)
                                            {
                                                selectedItem -= 16;
                                            }
                                        }
                                        UpdateItemName();
                                    }
                                    // Up mirrors down: 3 - 8 = -5 becomes 27 when expanded and 11
                                    // when collapsed.
                                    if (up)
                                    {
                                        selectedItem -= 8;
                                        AudioManager.PlaySound("PauseMenuController", "sndItemSelect");
                                        if (itemMenuTargetY == 142)
                                        {
                                            if (selectedItem < 0)
                                            {
                                                selectedItem += 32;
                                            }
                                        }
                                        else
                                        {
                                            if (selectedItem < 0)
                                            {
                                                selectedItem += 16;
                                            }
                                        }
                                        UpdateItemName();
                                    }
                                }
                                // Same use logic as the mouse path, except the shop tooltip here
                                // is always in English.
                                if (pressEnter == true && quitWithSelect == false && selectedItem != -1 && itemIcons[selectedItem].Visible == true)
                                {
                                    var items = Input.ActiveLevel.CurrentPlayerInfo.CurrentItems;
                                    for (int i = 0; i < items.Count; i++)
                                    {
                                        if (itemIcons[selectedItem].spriteID == items[i].itemName)
                                        {
                                            if (items[i].canUse == true)
                                            {
                                                string itemName = itemNames[selectedItem];
                                                UseItem(itemName, selectedItem);
                                                if (equippedItem == i)
                                                {
                                                    AudioManager.PlaySound("PauseMenuController", "sndEquip");
                                                    equippedItemCursor.Visible = true;
                                                    equippedItemCursor.X = itemCursor.X;
                                                    equippedItemCursor.Y = itemCursor.Y;
                                                }
                                                else if (equippedItem == -1)
                                                {
                                                    equippedItemCursor.Visible = false;
                                                }
                                            }
                                            else
                                            {
                                                textTooltip.setText("Equip/Refill at Buccanary's shop");
                                                tooltipTimer = 0;
                                            }
                                        }
                                    }
                                }
                                // The right stick sets the panel directly instead of toggling it.
                                // Collapsing in keyboard mode moves a selection in rows 2 or 3 up
                                // two rows, for example 19 to 3, so the cursor stays on a row that
                                // remains in view.
                                if ((currentInput.RightThumbstick.Y) >= 0.5f && (lastInput.RightThumbstick.Y < 0.5f))
                                {
                                    itemMenuTargetY = 142;
                                    itemMenuArrowAnims.CurrentFrame = 3;
                                }
                                if ((currentInput.RightThumbstick.Y) <= -0.5f && (lastInput.RightThumbstick.Y > -0.5f))
                                {
                                    itemMenuTargetY = 222;
                                    itemMenuArrowAnims.CurrentFrame = 1;
                                    if (InputHandler.mouseControl == false && selectedItem >= 16)
                                    {
                                        selectedItem -= 16;
                                        UpdateItemName();
                                    }
                                }
                                #endregion
                            }
                        }
                    }
                    if (menuPage == 1) // gunners
                    {
                        // On the gunner page the tooltip sits near the top of the screen, at Y 60
                        // with its text 4 pixels lower.
                        sprItemTooltip .Y = 60;
                        textTooltip .Y = sprItemTooltip.Y + 4;
                        if (willExitScreenOnButtonPress == false)
                        {
                            if (InputHandler.mouseControl)
                            {
                                float mouseX = currentInput.AdjustedMouse.X;
                                float mouseY = currentInput.AdjustedMouse.Y;
                                // As on the item page, the selection follows the hover and is -1
                                // when nothing is under the cursor. All icons are reset to 48
                                // pixels first so that only the hovered one grows.
                                selectedGunner = -1;
                                #region Mouse Controls
                                for (int i = 0; i < 4; i++)
                                {
                                    gunnerIcons[i].SetDestinationRectWidth(48);
                                    gunnerIcons[i].SetDestinationRectHeight(48);
                                }
                                for (int i = 0; i < 4; i++)
                                {
                                    // The hit box is narrower than the icon: 14 pixels each side
                                    // of centre across (24 - 10), and from 6 above to 24 below the
                                    // centre vertically.
                                    if (
                                        mouseX > (gunnerIcons[i].X - 48 / 2 + 10) &&
                                        mouseX < (gunnerIcons[i].X + 48 / 2 - 10) &&
                                        mouseY > (gunnerIcons[i].Y - 6) &&
                                        mouseY < (gunnerIcons[i].Y + 48 / 2)
                                        )
                                    {
                                        if (oldGunnerIndex != i)
                                        {
                                            oldGunnerIndex = i;
                                            AudioManager.PlaySound("PauseMenuController", "sndItemSelect");
                                        }
                                        selectedGunner = i;
                                        gunnerIcons[i].SetDestinationRectWidth(52);
                                        gunnerIcons[i].SetDestinationRectHeight(52);
                                        UpdateGunnerInfo();
                                        // A locked gunner still plays the equip sound but changes
                                        // nothing. For an unlocked one, every icon's source row is
                                        // reset to Y 0 and the chosen one moved to Y 48, then the
                                        // level's current gunner, active gunner name and GUI
                                        // portrait are updated to match.
                                        if ((pressEnter == true) && (quitWithSelect == false))
                                        {
                                            AudioManager.PlaySound("PauseMenuController", "sndEquip");
                                            if (gunnerUnlockList[i] == true)
                                            {
                                                for (int k = 0; k < 4; k++)
                                                {
                                                    TextureSpriteRenderer iconRenderer = ((TextureSpriteRenderer)gunnerIcons[k].SpriteRenderer);
                                                    iconRenderer.SetSourceRectY(0);
                                                }
                                                TextureSpriteRenderer chosenRenderer = ((TextureSpriteRenderer)gunnerIcons[i].SpriteRenderer);
                                                chosenRenderer.SetSourceRectY(48);
                                                Input.ActiveLevel.currentGunner = i;
                                                // Index i is used into
                                                // the level's gunner unlock list, which holds names
                                                // in unlock order, not slot order.
                                                Input.ActiveLevel.activeGunnerName = Input.ActiveLevel.GetGunnerFromUnlockList(i);
                                                Input.ActiveLevel.guiRender.setGunnerPortrait(i);
                                            }
                                        }
                                        break;
                                    }
                                }
                                // The gunner arrow uses the same 8-pixel hit box as the item
                                // arrow. It is not toggled once quitWithSelect is set.
                                bool gunnerMenuArrowButtonHighlighted = false;
                                if (
                                    mouseX > (gunnerMenuArrow.X - 17 / 2) &&
                                    mouseX < (gunnerMenuArrow.X + 17 / 2) &&
                                    mouseY > (gunnerMenuArrow.Y - 17 / 2) &&
                                    mouseY < (gunnerMenuArrow.Y + 17 / 2)
                                    )
                                {
                                    gunnerMenuArrowButtonHighlighted = true;
                                    if (pressEnter && !quitWithSelect)
                                    {
                                        CheckRetractGunnerMenu();
                                    }
                                }
                                if (gunnerMenuArrowButtonHighlighted)
                                {
                                    gunnerMenuArrow.SetDestinationRectWidth(20);
                                    gunnerMenuArrow.SetDestinationRectHeight(20);
                                }
                                else
                                {
                                    gunnerMenuArrow.SetDestinationRectWidth(17);
                                    gunnerMenuArrow.SetDestinationRectHeight(17);
                                }
                                #endregion
                            }
                            else
                            {
                                #region Keyboard Controls
                                // Keyboard cycles 0 to 3 with wraparound, stepping through locked
                                // gunners too. UpdateGunnerInfo shows "?" for those.
                                if (inputRight)
                                {
                                    selectedGunner++;
                                    AudioManager.PlaySound("PauseMenuController", "sndItemSelect");
                                    if (selectedGunner > 3)
                                    {
                                        selectedGunner = 0;
                                    }
                                    UpdateGunnerInfo();
                                }
                                if (inputLeft)
                                {
                                    selectedGunner--;
                                    AudioManager.PlaySound("PauseMenuController", "sndItemSelect");
                                    if (selectedGunner < 0)
                                    {
                                        selectedGunner = 3;
                                    }
                                    UpdateGunnerInfo();
                                }
                                #endregion
                            }
                            // Any vertical press on this page toggles the gunner panel between 258
                            // and 120, in both input modes.
                            if (up || down || downRS || upRS)
                            {
                                CheckRetractGunnerMenu();
                            }
                        }
                        else
                        {
                            // First frame of the unlock flow: the gunner panel is sent to its
                            // expanded height, and the unlocked gunner's icon, portrait and texts
                            // are hidden so the pop animation can reveal them.
                            if (hideGunnerPortrait == true)
                            {
                                gunnerMenuTargetY = 120;
                                hideGunnerPortrait = false;
                                gunnerMenuArrowAnims.CurrentFrame = 3;
                                gunnerIcons[GameInfo.unlockedGunnerId].Visible = false;
                                gunnerPortraits[GameInfo.unlockedGunnerId].Visible = false;
                                textTitle.Visible = false;
                                textDesc.Visible = false;
                                textRed.Visible = false;
                                textSpeciality.Visible = false;
                                textBonus.Visible = false;
                            }
                            else
                            {
                                // The pop sprite follows the unlocked icon, 1 pixel higher,
                                // because the icon is laid out again each frame below.
                                unlockEffect.X = gunnerIcons[GameInfo.unlockedGunnerId].X;
                                unlockEffect.Y = gunnerIcons[GameInfo.unlockedGunnerId].Y - 1;
                                // Nothing else in the unlock flow happens until the gunner panel
                                // has finished sliding to 120.
                                if (gunnerMenuOffsetY == gunnerMenuTargetY)
                                {
                                    if (sprTutorial != null)
                                    {
                                        sprTutorial.SendToFront = true;
                                        if (sprTutorial.Alpha < 1)
                                        {
                                            sprTutorial.Alpha += 0.025f;
                                        }
                                    }
                                    // While a tutorial is shown, the 60-frame countdown is held.
                                    // The tutorial can be removed only after tutorialScreenTime
                                    // has run out. After that the countdown runs, and at 0 the pop
                                    // animation starts.
                                    if (showUnlockedGunnerCooldown > 0)
                                    {
                                        if (sprTutorial != null)
                                        {
                                            sprTutorial.SendToFront = true;
                                            if (((pressEnter == true) ||
                                                (pressExit == true)) && tutorialScreenTime <= 0)
                                            {
                                                sprTutorial.Visible = false;
                                                sprTutorial =  null;
                                                GameInfo.menuTutorialToShow = "";
                                            }
                                        }
                                        else
                                        {
                                            showUnlockedGunnerCooldown--;
                                            if ((showUnlockedGunnerCooldown <= 0) && (unlockGunnerStep == 0))
                                            {
                                                unlockAnims.active = true;
                                            }
                                        }
                                    }
                                    // The pop animation may stay on frame 6 for several Updates,
                                    // so the isSoundPlaying check keeps the teleport sound and the
                                    // landing dust from being created again while the sound is
                                    // still playing. The dust fades by 0.015 per frame, about 67
                                    // frames, and is then destroyed.
                                    if (unlockAnims.CurrentFrame == 6)
                                    {
                                        if (AudioManager.isSoundPlaying("sndTeleport") == false)
                                        {
                                            AudioManager.PlaySound("PauseMenuController", "sndTeleport");
                                            TextureSprite dust = new TextureSprite(_spriteHandler, "sprLandingDust_79x50_strip8", 79, 50);
                                            dust.SpriteRenderer.loadTexture();
                                            dust.setOriginBottom();
                                            currentLayer.AddSprite(dust);
                                            dust.X = unlockEffect.X;
                                            dust.Y = unlockEffect.Y + 24;
                                            TextureSpriteAnimator anims = new TextureSpriteAnimator(_spriteHandler, 1);
                                            anims.setAnimationDetails(0, 8, 0, 0, 0.12f);
                                            anims.active = true;
                                            anims.setAnimation(0, true);
                                            dust.SpriteAnimators.Add(anims);
                                            float step = 0.015f;
                                            FadeOutAndDestroy DestroyMove = new FadeOutAndDestroy(_spriteHandler, step, dust);
                                            dust.SpriteAnimators.Add(DestroyMove);
                                        }
                                    }
                                    // On the first frame after the pop finishes, the unlocked
                                    // gunner's icon, portrait and filled-in texts are made
                                    // visible. Later frames raise the portrait's alpha by 0.025
                                    // until it reaches 1.
                                    if (unlockAnims.AnimationFinished == true)
                                    {
                                        if (textTitle.Visible == false)
                                        {
                                            int i = GameInfo.unlockedGunnerId;
                                            gunnerIcons[GameInfo.unlockedGunnerId].Visible = true;
                                            gunnerPortraits[GameInfo.unlockedGunnerId].Visible = true;
                                            textTitle.Visible = true;
                                            textDesc.Visible = true;
                                            textRed.Visible = true;
                                            textSpeciality.Visible = true;
                                            textBonus.Visible = true;
                                            textTitle.setText(gunnerPortraits[i].spriteID);
                                            textDesc.setText(gunnerDescriptions[i, 0]);
                                            textRed.setText(gunnerDescriptions[i, 1]);
                                            textSpeciality.setText(gunnerDescriptions[i, 2]);
                                            textBonus.setText(gunnerDescriptions[i, 3]);
                                        }
                                        else
                                        {
                                            if (gunnerPortraits[GameInfo.unlockedGunnerId].Alpha < 1)
                                            {
                                                gunnerPortraits[GameInfo.unlockedGunnerId].Alpha += 0.025f;
                                            }
                                        }
                                        // Any press then ends the flow. Clearing
                                        // GameInfo.unlockedGunnerId lets the next pause menu open
                                        // normally, and both panels slide to 320 to exit.
                                        if (pressEnter == true || pressExit == true || down == true || up == true || inputLeft == true || inputRight == true)
                                        {
                                            GameInfo.unlockedGunnerId = -1;
                                            state = PauseMenuState.Exiting;
                                            willExitScreenOnButtonPress = false;
                                            itemMenuTargetY = 320;
                                            gunnerMenuTargetY = 320;
                                        }
                                    }
                                }
                            }
                        }
                    }
                    if (menuSpeed != 0)
                    {
                        itemCursor.Visible = false;
                    }
                    // On the exit tab, A or X starts the exit slide, in both mouse and keyboard
                    // modes.
                    if (menuPage == 3)
                    {
                        if (
                            ((pressEnter == true))
                            )
                        {
                            state = PauseMenuState.Exiting;
                            itemMenuTargetY = 320;
                            gunnerMenuTargetY = 320;
                        }
                    }
                }
                else
                {
                    // Exiting: the item and gunner pages close the screen only once their own
                    // panel has slid to 320, so the slide is seen. Any other page closes at once.
                    if (menuPage == 0) // items
                    {
                        if (itemMenuOffsetY >= 320)
                        {
                            currentScreen.ExitScreen();
                        }
                    }
                    else if (menuPage == 1) // gunners
                    {
                        if (gunnerMenuOffsetY >= 320)
                        {
                            currentScreen.ExitScreen();
                        }
                    }
                    else
                    {
                        currentScreen.ExitScreen();
                    }
                    equippedItemCursor.Visible = false;
                }

                // Tabs are laid out every frame from 266 - 58 = 208 in 39-pixel steps, at X 208,
                // 247, 286 and 325 with Y 24. Tab 2 is drawn at half alpha to show it is
                // unavailable.
                int offsetX = screenCenter - 58;
                for (int i = 0; i < 4; i++)
                {
                    menuIcons[i].X = offsetX + 39 * i;
                    menuIcons[i].Y = 24;
                    if (i == 2) // extra button
                    {
                        menuIcons[i].Alpha = 0.5f;
                    }
                }
                if (menuPage == 0) // item menu
                {
                    // The hint moves 3 pixels up, or 6 when it has two lines. At panel offset 222
                    // this puts the hint at Y 85 (82 for two lines) and its pane at Y 58.
                    int listOffsetY = -3;
                    if (textHint.displayText.Contains("\n"))
                    {
                        listOffsetY *= 2;
                    }
                    textHint.Y = (itemMenuOffsetY - 134) + listOffsetY;
                    sprHintPane.Y = itemMenuOffsetY - 164;
                    itemMenuArrow.Y = itemMenuOffsetY;
                    textItemName.Y = itemMenuOffsetY - 44;
                    textItemDesc.Y = itemMenuOffsetY - 31;
                    sprItemDescPane.Y = itemMenuOffsetY - 34 - 12;
                    itemMenu.Y = itemMenuOffsetY;
                    // The hint pane fades out by 0.2 per frame while the panel is above 222
                    // (expanding or expanded) and fades back in at 222 or below, taking 5 frames
                    // either way. The hint text's alpha then copies the pane's.
                    if (itemMenuOffsetY < 222)
                    {
                        if (sprHintPane.Alpha > 0)
                        {
                            sprHintPane.Alpha -= 0.2f;
                            if (sprHintPane.Alpha <= 0)
                            {
                                sprHintPane.Alpha = 0;
                            }
                        }
                    }
                    else
                    {
                        if (sprHintPane.Alpha < 1)
                        {
                            sprHintPane.Alpha += 0.2f;
                            if (sprHintPane.Alpha > 1)
                            {
                                sprHintPane.Alpha = 1;
                            }
                        }
                    }
                    textHint.textColor.A = (byte)(sprHintPane.Alpha * 255); 

                    // Grid layout: columns at 125 + 40 * x, that is 125 to 405. Rows 0 and 1 sit
                    // 23 and 59 pixels below the panel top, and rows 2 and 3 at 100 and 136 after
                    // a gap. At offset 222 the row Ys are 245, 281, 322 and 358.
                    int i = 0;
                    for (int row = 0; row < 4; row++)
                    {
                        float baseOffsetX = screenCenter - 155 + ITEM_OFFSET;
                        float offsetY = ITEM_OFFSET;
                        for (int x = 0; x < NUM_ITEMS; x++)
                        {
                            itemIcons[i].X = (int)(baseOffsetX + 40 * x);
                            if (row < 2)
                            {
                                itemIcons[i].Y = (itemMenuOffsetY) + (int)offsetY + 9 + 36 * (row);
                            }
                            else
                            {
                                itemIcons[i].Y = (itemMenuOffsetY) + (int)offsetY + 86 + 36 * (row - 2);
                            }
                            // Right-aligns each label to 8 pixels past the icon's right edge: with
                            // a 28-pixel icon at X 125 the text ends at 125 - 14 + 28 + 8 = 147.
                            // Its Y is the icon Y + 4.
                            quantities[i].X = itemIcons[i].X - 14 + itemIcons[i].DestinationRect.Width - numberRender.getTextWidth(quantities[i].displayText) + 8;
                            quantities[i].Y = itemIcons[i].Y - 14 + itemIcons[i].DestinationRect.Height - 14 + 4;
                            // The equipped cursor follows the equipped slot every frame while page
                            // 0 is shown, even while the panel slides.
                            if (i == equippedItem)
                            {
                                equippedItemCursor.X = itemIcons[i].X;
                                equippedItemCursor.Y = itemIcons[i].Y;
                                equippedItemCursor.Visible = true;
                            }
                            i++;
                        }
                    }
                    // In keyboard mode the selected visible icon is lifted 4 pixels, and the
                    // equipped cursor moves with it. The plain cursor is drawn only when the
                    // selection is not the equipped slot.
                    if (selectedItem != -1)
                    {
                        if (InputHandler.mouseControl == false)
                        {
                            if (itemIcons[selectedItem].Visible == true)
                            {
                                itemIcons[selectedItem].Y -= 4;
                                if (selectedItem == equippedItem)
                                {
                                    equippedItemCursor.X = itemIcons[selectedItem].X;
                                    equippedItemCursor.Y = itemIcons[selectedItem].Y;
                                    equippedItemCursor.Visible = true;
                                }
                            }
                        }
                        if (selectedItem != equippedItem)
                        {
                            itemCursor.Visible = true;
                            itemCursor.X = itemIcons[selectedItem].X;
                            itemCursor.Y = itemIcons[selectedItem].Y;
                        }
                    }
                }
                else
                {
                    equippedItemCursor.Visible = false;
                }
                // Timer trace: at 0 the tooltip appears and a sound plays. From 1 to 150 it stays.
                // Above 150 it loses 0.1 alpha per frame until the next step would reach 0; the
                // timer is then set to -2, and the increment below makes it -1, so it stops.
                if (tooltipTimer >= 0)
                {
                    if (tooltipTimer == 0)
                    {
                        sprItemTooltip.Alpha = 1;
                        textTooltip.Visible = true;
                        AudioManager.PlaySound("PauseMenuController", "CDEnergy");
                    }
                    else if (tooltipTimer > 150)
                    {
                        if (sprItemTooltip.Alpha - 0.1f <= 0)
                        {
                            sprItemTooltip.Alpha = 0;
                            textTooltip.Visible = false;
                            tooltipTimer = -2;
                        }
                        else
                        {
                            sprItemTooltip.Alpha -= 0.1f;
                            textTooltip.Alpha -= 0.1f;
                        }
                    }
                    tooltipTimer++;
                }
                // menuSpeed is 1 only when no panel is moving, so this hides the item cursor for
                // the whole of any slide, even though the layout above may have shown it.
                if (menuSpeed != 1)
                {
                    itemCursor.Visible = false;
                }
                if (menuPage == 1) // gunner menu
                {
                    // Gunner panel texts are placed relative to its offset, for example the title
                    // at offset + 146, which is 266 when expanded at 120.
                    gunnerMenu.Y = gunnerMenuOffsetY;
                    gunnerMenuArrow.Y = gunnerMenuOffsetY;
                    textTitle.Y = 266 - 120 + gunnerMenuOffsetY;
                    textDesc.Y =  224 - 120 + gunnerMenuOffsetY;
                    textRed.Y = 176 - 120 + gunnerMenuOffsetY;
                    textSpeciality.Y = 189 - 120 + gunnerMenuOffsetY;
                    textBonus.Y = 206 - 120 + gunnerMenuOffsetY;
                    int icon_Y = 17;
                    // Icons at 266 - 65 = 201 plus 41 * i, that is 201, 242, 283 and 324, 17
                    // pixels below the panel top. Every portrait shares one spot at X 118, 58
                    // pixels below the top, because only one is visible at a time.
                    int gunnerOffsetX = screenCenter - 65;
                    for (int i = 0; i < 4; i++)
                    {
                        gunnerIcons[i].X = gunnerOffsetX + (7 * 5 + 6) * i;
                        gunnerIcons[i].Y = gunnerMenuOffsetY + icon_Y;
                        gunnerPortraits[i].X = 118;
                        gunnerPortraits[i].Y = gunnerMenuOffsetY + 58;
                    }
                    if (InputHandler.mouseControl == false && selectedGunner != -1)
                    {
                        // Keyboard selection lifts the chosen icon 3 pixels; nothing is lifted
                        // while selectedGunner is still -1 from mouse mode.
                        gunnerIcons[selectedGunner].Y -= 3;
                    }
                }
            }
            // Must stay last so that the next frame's edge tests compare against this frame's
            // input. It runs whether or not the controller is active.
            lastInput = currentInput;                
        }

        /// <summary>
        /// Hides both pages and then shows the one for menuPage. Pages 2 and 3 leave everything
        /// hidden.
        /// </summary>
        private void UpdateMenuPage()
        {
            HideItems();
            HideGunnerIcons();
            switch (menuPage)
            {
                case 0: // item menu
                    ShowItems();
                    break;
                case 1: // gunner menu
                    ShowGunnerIcons();
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Shows the name and description for the selected slot. selectedItem must be 0 to 31 here:
        /// both callers pass a hovered index or one kept in range by the keyboard wrap rules.
        /// </summary>
        private void UpdateItemName()
        {
            // Slots the player never owned have a null name and show blank text; the name must
            // exist as a key in QuickbarItemDefinitions.
            if (itemNames[selectedItem] != null)
            {
                string item = itemNames[selectedItem];
                string desc = Input.ActiveLevel.QuickbarItemDefinitions[item].info;
                string label = Input.ActiveLevel.QuickbarItemDefinitions[item].name;
                textItemName.setText(label);
                textItemDesc.setText(desc);
            }
            else
            {
                textItemName.setText("");
                textItemDesc.setText("");
            }
        }

        /// <summary>
        /// Hides every portrait first so that at most one is visible, then fills the four texts
        /// from the selected gunner's description row, or shows "?" placeholders for a locked slot.
        /// selectedGunner must be 0 to 3.
        /// </summary>
        private void UpdateGunnerInfo()
        {
            for (int i = 0; i < 4; i++)
            {
                gunnerPortraits[i].Visible = false;
            }
            if (gunnerUnlockList[selectedGunner] == true)
            {
                gunnerPortraits[selectedGunner].Visible = true;
                textTitle.setText(gunnerPortraits[selectedGunner].spriteID);
                textDesc.setText(gunnerDescriptions[selectedGunner, 0]);
                textRed.setText(gunnerDescriptions[selectedGunner, 1]);
                textSpeciality.setText(gunnerDescriptions[selectedGunner, 2]);
                textBonus.setText(gunnerDescriptions[selectedGunner, 3]);
            }
            else
            {
                textTitle.setText("?");
                textDesc.setText("");
                textRed.setText("?");
                textSpeciality.setText("?");
                textBonus.setText("?");
            }
        }

        /// <summary>
        /// Shows the panel parts, then hides all 32 icons and labels and shows only the player's
        /// items with quantity above 0. Each item is placed at its definition's itemIndex and given
        /// that definition's source rectangle. itemNames is written but never cleared, so a slot
        /// keeps the last name stored in it. An unusable item is drawn at half alpha, and a label
        /// appears only for counts above 1, as "x3" for 3.
        /// </summary>
        private void ShowItems()
        {
            itemMenu.Visible = true; ;
            itemCursor.Visible = true;
            textItemName.Visible = true;
            textItemDesc.Visible = true;
            itemMenuArrow.Visible = true;
            sprItemDescPane.Visible = true;
            sprHintPane.Visible = true;
            textHint.Visible = true;
            for (int i = 0; i < NUM_ITEMS * NUM_ITEM_ROWS; i++)
            {
                itemIcons[i].Visible = false;
                quantities[i].Visible = false;
            }
            for (int i = 0; i < Input.ActiveLevel.CurrentPlayerInfo.CurrentItems.Count; i++)
            {
                CurrentItemData currentItem = Input.ActiveLevel.CurrentPlayerInfo.CurrentItems[i];
                int itemIndex = Input.ActiveLevel.QuickbarItemDefinitions[currentItem.itemName].itemIndex;
                TextureSpriteRenderer renderer = ((TextureSpriteRenderer)itemIcons[itemIndex].SpriteRenderer);
                renderer .SourceRect = Input.ActiveLevel.QuickbarItemDefinitions[currentItem.itemName].sourceRect;
                if (currentItem.quantity > 0)
                {
                    itemIcons[itemIndex].Visible = true;
                    itemNames[itemIndex] = currentItem.itemName;
                    if (currentItem.canUse == false)
                    {
                        itemIcons[itemIndex].Alpha = 0.5f;
                    }
                    else
                    {
                        itemIcons[itemIndex].Alpha = 1;
                    }
                    if (currentItem.quantity > 1)
                    {
                        quantities[itemIndex].Visible = true;
                        quantities[itemIndex].displayText = "x" + currentItem.quantity;
                    }
                    else
                    {
                        quantities[itemIndex].Visible = false;
                    }
                }
            }
        }

        private void HideItems()
        {
            itemMenu.Visible = false;
            itemCursor.Visible = false;
            textItemName.Visible = false;
            textItemDesc.Visible = false;
            itemMenuArrow.Visible = false;
            sprItemDescPane.Visible = false;
            sprHintPane.Visible = false;
            textHint.Visible = false;
            for (int i = 0; i < NUM_ITEMS * NUM_ITEM_ROWS; i++)
            {
                itemIcons[i].Visible = false;
                quantities[i].Visible = false;
            }
        }

        /// <summary>
        /// The portrait is shown only when a gunner is selected and that gunner is unlocked, which
        /// matches UpdateGunnerInfo.
        /// </summary>
        private void ShowGunnerIcons()
        {
            gunnerMenu.Visible = true;
            gunnerMenuArrow.Visible = true;
            textTitle.Visible = true;
            textDesc.Visible = true;
            textRed.Visible = true;
            textSpeciality.Visible = true;
            textBonus.Visible = true;
            for (int i = 0; i < 4; i++)
            {
                gunnerIcons[i].Visible = true;
            }
            if ((selectedGunner != -1) && (gunnerUnlockList[selectedGunner] == true))
            {
                gunnerPortraits[selectedGunner].Visible = true;
            }
        }

        private void HideGunnerIcons()
        {
            gunnerMenu.Visible = false;
            gunnerMenuArrow.Visible = false;
            textTitle.Visible = false;
            textDesc.Visible = false;
            textRed.Visible = false;
            textSpeciality.Visible = false;
            textBonus.Visible = false;
            for (int i = 0; i < 4; i++)
            {
                gunnerIcons[i].Visible = false;
                gunnerPortraits[i].Visible = false;
            }
        }

        /// <summary>
        /// Applies an item's effect by its name. Outside RPG style most potions clear active
        /// powerups and start one timed effect: a hero tint, a stat or flag, and a GUI cooldown
        /// icon of 1800, 600 or 300. In RPG style they raise stats permanently. Potions are then
        /// consumed, canteens are only marked unusable, and hats toggle the equipped slot.
        /// </summary>
        private void UseItem(string itemName, int itemIndex)
        {
            bool isDepletable = false;
            bool isMedalllion = false;

            switch (itemName)
            {
                case "GREEN_ISH":
                    {
                        Input.ActiveLevel.CurrentPlayerInfo.currentHealth += 25;
                        Input.ActiveLevel.guiRender.setHealth(25);
                        isDepletable = true;
                        break;
                    }
                case "YELLOW_ISH":
                    {
                        if (GameInfo.rpgStyle == false)
                        {
                            Input.ActiveLevel.heroMove.RemovePowerups();
                            Input.ActiveLevel.heroMove.maxRunningSpeed = 4f;
                            Input.ActiveLevel.heroMove.flyForce = 0.6f;
                            Input.ActiveLevel.heroMove.powerUpCooldown = 1800;
                            Input.ActiveLevel.hero.Tint = new Color(1, 1, 0.25f, 1);
                            CreateCooldownIcon("boot", 1800);
                        }
                        else
                        {
                            Input.ActiveLevel.heroMove.maxRunningSpeed += .25f;
                        }
                        isDepletable = true;
                        break;
                    }
                case "BLUE_ISH":
                    {
                        if (GameInfo.rpgStyle == false)
                        {
                            Input.ActiveLevel.heroMove.RemovePowerups();
                            Input.ActiveLevel.heroMove.currentDefence += 3;
                            Input.ActiveLevel.heroMove.powerUpCooldown = 1800;
                            Input.ActiveLevel.hero.Tint = new Color(0.25f, 0.75f, 1, 1);
                            CreateCooldownIcon("shield", 1800);
                        }
                        else
                        {
                            Input.ActiveLevel.heroMove.currentDefence++;
                        }
                        isDepletable = true;
                        break;
                    }
                case "RED_ISH":
                    {
                        if (GameInfo.rpgStyle == false)
                        {
                            Input.ActiveLevel.heroMove.RemovePowerups();
                            Input.ActiveLevel.heroMove.currentAttack += 3;
                            Input.ActiveLevel.heroMove.powerUpCooldown = 1800;
                            Input.ActiveLevel.hero.Tint = new Color(1, 0.75f, 0.5f, 1);
                            CreateCooldownIcon("sword", 1800);
                        }
                        else
                        {
                            Input.ActiveLevel.heroMove.currentAttack++;
                        }
                        isDepletable = true;
                        break;
                    }
                case "CHARTREUSE_ISH":
                    {
                        Input.ActiveLevel.heroMove.RemovePowerups();
                        Input.ActiveLevel.heroMove.recovery = true;
                        Input.ActiveLevel.heroMove.recoveryCooldown = 1;
                        Input.ActiveLevel.heroMove.powerUpCooldown = 1800;
                        Input.ActiveLevel.hero.Tint = new Color(0.5f, 1, 0.5f, 1);
                        CreateCooldownIcon("hp", 1800);
                        isDepletable = true;
                        break;
                    }
                case "AQUAMARINE_ISH":
                    {
                        if (GameInfo.rpgStyle == false)
                        {
                            Input.ActiveLevel.CurrentPlayerInfo.currentHealth += 25;
                            Input.ActiveLevel.guiRender.setHealth(25);
                            Input.ActiveLevel.heroMove.RemovePowerups();
                            // Defence is set to exactly 3 here, while the blue potion adds 3 to
                            // the current value.
                            Input.ActiveLevel.heroMove.currentDefence = 3;
                            Input.ActiveLevel.heroMove.powerUpCooldown = 1800;
                            Input.ActiveLevel.hero.Tint = new Color(0.25f, 0.5f, 1, 1);
                            CreateCooldownIcon("shield", 1800);
                        }
                        else
                        {
                            Input.ActiveLevel.CurrentPlayerInfo.MaxHealth += 5;
                            Input.ActiveLevel.CurrentPlayerInfo.currentHealth += 5;
                            Input.ActiveLevel.guiRender.setHealth(5);
                            Input.ActiveLevel.heroMove.currentDefence++;
                        }
                        isDepletable = true;
                        break;
                    }
                case "OLIVE_ISH":
                    {
                        Input.ActiveLevel.heroMove.RemovePowerups();
                        Input.ActiveLevel.heroMove.vampirism = true;
                        Input.ActiveLevel.heroMove.powerUpCooldown = 1800;
                        Input.ActiveLevel.hero.Tint = new Color(1, 1, 0.5f, 1);
                        CreateCooldownIcon("hp", 1800);
                        isDepletable = true;
                        break;
                    }
                case "DEEPGREEN_ISH":
                    {
                        Input.ActiveLevel.heroMove.RemovePowerups();
                        Input.ActiveLevel.heroMove.reflectProjectiles = true;
                        Input.ActiveLevel.heroMove.powerUpCooldown = 1800;
                        Input.ActiveLevel.hero.Tint = new Color(0.25f, 1, 0.75f, 1);
                        CreateCooldownIcon("shield", 1800);
                        isDepletable = true;
                        break;
                    }
                case "ORANGE_ISH":
                    {
                        if (GameInfo.rpgStyle == false)
                        {
                            Input.ActiveLevel.heroMove.RemovePowerups();
                            Input.ActiveLevel.heroMove.rapidFire = true;
                            Input.ActiveLevel.heroMove.powerUpCooldown = 600;
                            Input.ActiveLevel.hero.Tint = new Color(1, 0.8f, 0.1f, 1);
                            CreateCooldownIcon("sword", 600);
                        }
                        else
                        {
                            Input.ActiveLevel.heroMove.fireRate += 25;
                        }
                        isDepletable = true;
                        break;
                    }
                case "PURPLE_ISH":
                    {
                        isDepletable = true;
                        break;
                    }
                case "REPLENT_ISH":
                    {
                        if (GameInfo.rpgStyle)
                        {
                            Input.ActiveLevel.CurrentPlayerInfo.MaxHealth += 10;
                            Input.ActiveLevel.CurrentPlayerInfo.currentHealth += 10;
                            Input.ActiveLevel.guiRender.setHealth(10);
                        }
                        // In RPG style this item raises maximum health by 10 and then adds 10 + 20
                        // = 30 current health.
                        Input.ActiveLevel.CurrentPlayerInfo.currentHealth += 20;
                        Input.ActiveLevel.guiRender.setHealth(20);
                        Input.ActiveLevel.heroMove.RemovePowerups();
                        Input.ActiveLevel.heroMove.recovery = true;
                        Input.ActiveLevel.heroMove.recoveryCooldown = 1;
                        Input.ActiveLevel.heroMove.powerUpCooldown = 1800;
                        Input.ActiveLevel.hero.Tint = new Color(0.5f, 1, 0.5f, 1);
                        CreateCooldownIcon("hp", 1800);
                        isDepletable = true;
                        break;
                    }
                case "VOID_ISH":
                    {
                        Input.ActiveLevel.heroMove.RemovePowerups();
                        Input.ActiveLevel.heroMove.powerUpCooldown = 300;
                        Input.ActiveLevel.hero.Tint = new Color(0.2f, 0.2f, 0.2f, 0.8f);
                        Input.ActiveLevel.heroMove.invincible = true;
                        CreateCooldownIcon("shield", 300);
                        isDepletable = true;
                        break;
                    }
                // Canteens restore 60 health and are not consumed. They are flagged as spent
                // through isMedalllion below.
                case "CANTEEN_1":
                case "CANTEEN_2":
                case "CANTEEN_3":
                    {
                        Input.ActiveLevel.CurrentPlayerInfo.currentHealth += 60;
                        Input.ActiveLevel.guiRender.setHealth(60);
                        isMedalllion = true;
                        break;
                    }
                default:
                    {
                        // A hat used again on its own slot unequips it by passing an empty name.
                        // Any other slot equips that hat and records its grid index as
                        // equippedItem.
                        if (itemName.StartsWith("HAT_"))
                        {
                            AudioManager.PlaySound("PauseMenuController", "sndEquip");
                            if (equippedItem != selectedItem)
                            {
                                equippedItem = selectedItem;
                                Input.ActiveLevel.heroMove.hat.SetHat(itemName);
                            }
                            else
                            {
                                equippedItem = -1;
                                Input.ActiveLevel.heroMove.hat.SetHat("");
                            }
                        }
                        break;
                    }
             }
            // For a consumed item, the matching entry's quantity minus one drives the slot
            // display: 3 leaves "x2", 2 hides the label (a count of 1 shows none), and 1 hides the
            // icon. SubtractItem then takes one from the player's inventory.
            if (isDepletable)
            {
                AudioManager.PlaySound("PauseMenuController", "CDEnergy");
                for (int i = 0; i < Input.ActiveLevel.CurrentPlayerInfo.CurrentItems.Count; i++)
                {
                    if (Input.ActiveLevel.CurrentPlayerInfo.CurrentItems[i].itemName == itemName)
                    {
                        CurrentItemData curItem = Input.ActiveLevel.CurrentPlayerInfo.CurrentItems[i];
                        curItem.quantity -= 1;
                        if (curItem.quantity > 1)
                        {
                            quantities[itemIndex].displayText = "x" + curItem.quantity;
                        }
                        else
                        {
                            quantities[itemIndex].Visible = false;
                        }
                        if (curItem.quantity <= 0)
                        {
                            itemIcons[itemIndex].Visible = false;
                        }
                        break;
                    }
                }
                // The glowing effect is created on the hero's sprite layer, follows the hero with
                // an offset of (-40, -84), and is given a zOrder of int.MaxValue. It is created on
                // the first consumed item only.
                if (itemEffectCreated == false)
                {
                    itemEffectCreated = true;
                    TextureSprite ishEffect = new TextureSprite(_spriteHandler, "sprItemEffect_80x84", 80, 84);
                    ishEffect.SpriteRenderer.loadTexture();
                    ishEffect.X = Input.ActiveLevel.hero.X - 40;
                    ishEffect.Y = Input.ActiveLevel.hero.Y - 84;
                    TextureSpriteAnimator anim = new TextureSpriteAnimator(_spriteHandler, 1);
                    anim.active = true;
                    anim.setAnimationDetails(0, 13, -1, 0, 0);
                    ishEffect.SpriteAnimators.Add(anim);
                    FollowTarget follow = new FollowTarget(_spriteHandler, ishEffect, Input.ActiveLevel.hero, -40, -84);
                    follow.zOrder = int.MaxValue;
                    ishEffect.SpriteAnimators.Add(follow);
                    ItemEffect effect = new ItemEffect(_spriteHandler, anim);
                    ishEffect.SpriteAnimators.Add(effect);
                    Input.ActiveLevel.spriteLayer.AddSprite(ishEffect);

                }
                // In RPG style the hero's stats are recalculated and the stats text rewritten
                // after every consumed item.
                if (GameInfo.rpgStyle)
                {
                    Input.ActiveLevel.heroMove.SetStats();
                    SetStatText();
                }
                Input.ActiveLevel.CurrentPlayerInfo.SubtractItem(itemName, 1);
            }
            // The entry is written back into the list with canUse cleared, which makes later uses
            // show the shop tooltip. The slot is dimmed to the same half alpha ShowItems gives
            // unusable items.
            if (isMedalllion)
            {
                AudioManager.PlaySound("PauseMenuController", "CDEnergy");
                List<CurrentItemData> currentItems = Input.ActiveLevel.CurrentPlayerInfo.CurrentItems;
                for (int i = 0; i < currentItems.Count; i++)
                {
                    if (itemName == currentItems[i].itemName)
                    {
                        CurrentItemData cowardly = currentItems[i];
                        cowardly.canUse = false;
                        currentItems[i] = cowardly;
                        itemIcons[itemIndex].Alpha = 0.5f;
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Toggles the item panel target between 142 (expanded, arrow frame 3) and 222 (collapsed,
        /// arrow frame 1). The tooltip moves to Y 60 when expanded and Y 140 when collapsed, and
        /// any tooltip being shown is hidden.
        /// </summary>
        private void CheckRetractInventory()
        {
            if (itemMenuTargetY == 142)
            {
                itemMenuTargetY = 222;
                itemMenuArrowAnims.CurrentFrame = 1;
                sprItemTooltip.Y = 140;
            }
            else
            {
                itemMenuTargetY = 142;
                itemMenuArrowAnims.CurrentFrame = 3;
                sprItemTooltip.Y = 60;
            }
            textTooltip.Y = sprItemTooltip.Y + 4;
            sprItemTooltip.Alpha = 0;
            textTooltip.Visible = false;
        }

        /// <summary>
        /// Toggles the gunner panel target between 120 (expanded, arrow frame 3) and 258
        /// (collapsed, arrow frame 1). Update then slides the panel there.
        /// </summary>
        private void CheckRetractGunnerMenu()
        {
            if (gunnerMenuTargetY == 120)
            {
                gunnerMenuTargetY = 258;
                gunnerMenuArrowAnims.CurrentFrame = 1;
            }
            else
            {
                gunnerMenuTargetY = 120;
                gunnerMenuArrowAnims.CurrentFrame = 3;
            }
        }

        public void CreateCooldownIcon(string powerupTextureName, int cooldown)
        {
            Input.ActiveLevel.guiRender.SetCooldownIcon(powerupTextureName, cooldown);
        }

        /// <summary>
        /// Builds a four-line summary of move speed, attack, defence and fire rate from GameInfo.
        /// Only called in RPG style, when textStats exists.
        /// </summary>
        private void SetStatText()
        {
            string stats = "MOV: " + GameInfo.maxRunSpeed +
                "\n" + "ATK:" + GameInfo.currentAtk +
                "\n" + "DEF" + GameInfo.currentDef +
                "\n" + "SPD:" + GameInfo.currentFireRate;
            textStats.setText(stats);
        }
    }
}
