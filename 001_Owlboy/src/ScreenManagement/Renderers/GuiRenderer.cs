/*
 * Draws and animates the in-game HUD on top of a textured parent sprite: the health bar, the boss
 * bar, a currency icon beside the money text, cutscene letterbox bars, a fading map title,
 * tutorial tooltips, a cooldown icon, vial fill gauges and a two-slot quick-item bar. The
 * constructor builds the child sprites on the GUI layer and attaches animator objects to them.
 * Draw advances the map-title and cutscene-bar state, then paints the health and boss bars from
 * the two textures loaded by name. Bar contents come from the GuiUpdater's bar objects and from
 * the health fields here. Quickbar slots hold item names that CheckUseItem spends through UseItem,
 * which raises health both in the player info and in this renderer.
 */
#define PUBLIC_RELEASE
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using GamedevUtility;
using System;
using System.IO;
using Owlboy.GameMovements;
using Owlboy.Shaders;
using Owlboy.GameMovements.Movements;
using Owlboy.ScreenManagement.Animators;
using Owlboy.GameMovements.EnemyMovements;
using Owlboy.Localization;
using System.Text;

namespace Owlboy.ScreenManagement.Renderers
{
    /// <summary>
    /// A sprite renderer that owns the HUD child sprites and paints the bars directly into the
    /// sprite batch when its parent sprite is drawn.
    /// </summary>
    public class GuiRenderer : TextureSpriteRenderer
    {
        /// <summary>
        /// Supplies the HealthBar and boss-bar objects read in Draw, and receives gunner-HUD
        /// visibility changes from HealthBarActive.
        /// </summary>
        private readonly GuiUpdater guiUpdater;
        /// <summary>
        /// Layer on which the constructor and the Create* helpers place the HUD child sprites.
        /// </summary>
        private readonly SpriteList guiLayer;

        /// <summary>
        /// Last localized text sent to the right tooltip. SetTutorial compares against it to skip
        /// resending identical text, and HideTutorial resets it so the next SetTutorial call sends
        /// its text again.
        /// </summary>
        private string currentTutorialText;

        /// <summary>
        /// setHealth caps currentHealth at the player's maximum and moves any excess into
        /// gunnerHealth.
        /// </summary>
        int currentHealth, maxHealth, maxAddedHealth, gunnerHealth;
        public int HealthBarWidth { get; private set; }

        /// <summary>
        /// Set to true in both constructors unless the level's file name is "dream".
        /// </summary>
        public bool appear;
        /// <summary>
        /// Cleared by UpdateCutsceneFrames once the letterbox bars are fully retracted and no
        /// longer requested.
        /// </summary>
        public bool moveHealthBarDown;

        public float gunnerMaxEnergy, gunnerEnergy, gunnerEneryConsumation;
     
        public bool healthBarVisible;
        private bool healthBarHidden;
        /// <summary>
        /// The getter returns healthBarHidden. The setter stores the value and also forwards it to
        /// guiUpdater.ShowGunnerHud, so every assignment toggles the gunner HUD as well.
        /// </summary>
        public bool HealthBarActive
        {
            get
            {
                return this.healthBarHidden;
            }

            set
            {
                this.healthBarHidden = value;
                this.guiUpdater.ShowGunnerHud(value);
            }
        }

        public TextureSprite sprTooltipButton;
        public TextureSpriteAnimator tooltipAnim;
        private int tooltipAnimCooldown = 0;

        private BitmapFontSprite moneyText;
        public int ButtonFrame;
        public int ButtonTextAlpha, ButtonActionAlpha;
        public String KeyText;
        public String ActionText;

        public int currentGunner;
        private CooldownIcon cooldownIcon;
        Level level;

        /// <summary>
        /// Vertical slide of the letterbox bars in pixels, from 0 (retracted) to 40 (fully in).
        /// </summary>
        private int cutsceneFrameOffset;
        public TextureSprite sprTutorial;

        float tutorialOffsetX, tutorialOffsetY, tutorialTargetX, tutorialTargetY;
        int tutorialPathIndex = -1;
        Vector2[] tutorialPath;

        private TextureSprite sprMapTitle;
        /// <summary>
        /// Number of counted steps the map title spends fading in; it only counts down after
        /// fadeInDelay has reached zero.
        /// </summary>
        private int mapTitleCooldown = 0;
        private int fadeInDelay;

        float lastDodgeFactor;

        #region VialMembers
        private TextureSprite sprVialsOverlay;
        private TextureSprite sprVialsUnderlay;
        private TextureSprite sprVialFillRed;
        private TextureSprite sprVialFillGreen;
        private TextureSprite sprVialFillBlue;
        /// <summary>
        /// Slide-in factor of the vial gauge, from 0 (off-screen at x -50) to 1 (shown at x 8).
        /// </summary>
        float vialsIconFactor;
        /// <summary>
        /// Fill levels of the three vials, clamped to 0..1 by AddVialValue.
        /// </summary>
        float vialRed = 0, vialGreen = 0, vialBlue = 0;
        /// <summary>
        /// Steps left before the vial gauge starts sliding back out; AddVialValue resets it to 120.
        /// </summary>
        int vialIconRetractCooldown;
        /// <summary>
        /// Set to 7 by AddVialValue when the matching colour receives a positive amount.
        /// </summary>
        int redFlash, blueFlash, greenFlash;
        private ShakerMovement vialShaker;
        #endregion

        #region QuickbarMembers

        private String quickBarItem1;
        private String quickBarItem2;
        private TextureSprite sprQuickbar1;
        private TextureSprite sprQuickbar2;
        private TextureSprite sprQuickBarItem1;
        private TextureSprite sprQuickBarItem2;
        /// <summary>
        /// Tween factors for the two quickbar slots: 0 is hidden, 0.5 is slot 1 alone and 1 is
        /// fully out.
        /// </summary>
        float quickBar1Factor, quickBar2Factor;

        ShakerMovement quickbar1Shake, quickbar2Shake;

        private string[] quickbarList;
        private TextureSprite[] quickbarItemList;
        int currentQuickItem;
        private KeyboardState lastKeyboardInput;
        #endregion
        #region Fonts
        private IFont fontSmall;
        private IFont fontBig;
        #endregion Fonts

        #region Tooltips

        public TooltipUpdater tooltipRight;
        public TooltipUpdater tooltipRightTop;
        public TooltipUpdater tooltipLeft;
        public TooltipUpdater tooltipLeftTop;
        public TooltipUpdaterHero tooltipHero;
        public bool TutorialActive = false;
        public bool HideHeroTooltipTutorial = false;
        #endregion Tooltips


        private TextureSprite cutsceneFrameTop;
        private TextureSprite cutsceneFrameBottom;
        /// <summary>
        /// Letterbox progress from 0 to 1. With the default cutsceneFactorPerStep of 0.025, it
        /// takes 40 updates to go fully in or out.
        /// </summary>
        private float cutsceneFactor;
        private float cutsceneFactorPerStep = 0.025f;

        public bool ShowCutsceneBars { get; set; }

        private int tutorialOffsetFrames = 0;

        /// <summary>
        /// The order of steps matters. guiUpdater is assigned before HealthBarActive is set,
        /// because the setter calls it. CreateFonts runs before the tooltips are made, because each
        /// tooltip receives fontSmall and fontBig. Index 0 of textureName is the HUD sheet used by
        /// the health bar and the ring icon. Index 1 is the boss bar sheet.
        /// </summary>
        public GuiRenderer(Level level, String texture, SpriteList guiLayer, GuiUpdater guiUpdater) : base(level.sprites)
        {
            this.level = level;
            this.guiLayer = guiLayer;
            this.guiUpdater = guiUpdater;
            if (level.fileName != "dream") appear = true;

            CreateCutsceneFrames();

            this.textureName = new String[] { texture, @"HUD\BossBar\bossBar3" };

            ButtonFrame = 0;
            ButtonActionAlpha = 0;
            ButtonTextAlpha = 0;
            KeyText = "";
            ActionText = "";

            CreateFonts();


            // The two right tooltips sit at x 610 and the two left ones at x -34. The "Top"
            // variants use y 300 instead of y 346.
            tooltipRight = CreateTooltip(-34 + 644, 280 + 66, true);
            tooltipRightTop = CreateTooltip(-34 + 644, 280 + 20, true);
            tooltipLeft = CreateTooltip(-34, 280 + 66, false);
            tooltipLeftTop = CreateTooltip(-34, 280 + 20, false);
            // The hero tooltip's sprite starts at (-10000, -10000) on the topmost layer rather
            // than the GUI layer, and is driven by the TooltipUpdaterHero attached as its
            // animator.
            TextureSprite s = TextureSprite.CreateSprite(level, @"Buttons\controllerSheet_25x24", 25, 24, -10000, -10000, level.topmostLayer);
            tooltipHero = new TooltipUpdaterHero(level, s, this, fontSmall, fontBig);
            s.AddAnimator(tooltipHero);

            CreatePowerUpCooldowns();

            HealthBarActive = true;
            healthBarVisible = true;
        }

        /// <summary>
        /// Creates a controller-button sprite and attaches the tooltip updater to it as an
        /// animator, so the updater animates with its sprite. The updater is returned so callers
        /// can set and hide its text.
        /// </summary>
        private TooltipUpdater CreateTooltip(int x, int y, bool rightSide = true)
        {
            TextureSprite s = TextureSprite.CreateSprite(level, @"Buttons\controllerSheet_25x24", 25, 24, x, y, guiLayer);
            TooltipUpdater updater = new TooltipUpdater(level, s, this, fontSmall, fontBig, rightSide);
            s.AddAnimator(updater);
            return updater;
        }

        private void CreatePowerUpCooldowns()
        {
            // The cooldown sprite starts at y 10000, far below the screen, with x 306.
            // CooldownIcon is attached as its animator and takes over from there.
            var cooldownSprite = TextureSprite.CreateSprite(level, @"sprCooldownIcon_28x28_strip47", 28, 28, 278 + 28, 10000, guiLayer);
            cooldownIcon = new CooldownIcon(level, cooldownSprite);
            cooldownSprite.AddAnimator(cooldownIcon);
        }
        private void CreateCutsceneFrames()
        {
            // Each bar is a 32x32 black texture stretched to the resolution width plus 32 and 60
            // pixels tall. The bars start hidden at y -1000 until UpdateCutsceneFrames positions
            // them.
            cutsceneFrameTop = TextureSprite.CreateSprite(level, "black", 32, 32, 0, -1000, guiLayer);
            cutsceneFrameBottom = TextureSprite.CreateSprite(level, "black", 32, 32, 0, -1000, guiLayer);

            cutsceneFrameTop.origin = new Vector2(0, 0);
            cutsceneFrameTop.SetDestinationRectWidth((int)GameInfo.GameResolution.X + 32);
            cutsceneFrameTop.SetDestinationRectHeight(60);

            cutsceneFrameBottom.origin = new Vector2(0, 0);
            cutsceneFrameBottom.SetDestinationRectWidth((int)GameInfo.GameResolution.X + 32);
            cutsceneFrameBottom.SetDestinationRectHeight(60);

            cutsceneFrameTop.Visible = false;
            cutsceneFrameBottom.Visible = false;

        }


        private void CreateFontSmallOld()
        {
        }
        private void CreateFonts()
        {
            // The small font comes from a shared static, while the big font is built from the
            // Fonts\fontBig asset.
            fontSmall = BitmapFonts.FontSmall;

            var handle = TextureHandler.CreateAssetCache("fonts", true);
            fontBig = FontMaker.GetBitmapFont("fontBig", @"Fonts\fontBig");
        }
        /// <summary>
        /// All three fills share one 5-pixel-wide strip texture. Source X 0, 5 and 10 select the
        /// red, green and blue frames, each drawn through a solid-colour shader. UpdateVialGUI is
        /// called once at the end to position the pieces before the first frame.
        /// </summary>
        private void CreateVialGUI()
        {
            sprVialsUnderlay = TextureSprite.CreateSprite(level, @"HUD\KernelleVials\kernelleVialsUnderlay_38x56", 38, 56, 50, 50, guiLayer);
            vialShaker = new ShakerMovement(level, sprVialsUnderlay);
            sprVialsUnderlay.AddAnimator(vialShaker);

            sprVialFillRed = TextureSprite.CreateSprite(level, @"HUD\KernelleVials\kernelleVialsFill_5x32_strip3", 5, 32, 56, 68, guiLayer);
            sprVialFillRed.SpriteRenderer.shader = new FullColorShader(level.sprites, "solidColor", Color.White);
            sprVialFillRed.SpriteRenderer.shader.LoadEffect();

            sprVialFillGreen = TextureSprite.CreateSprite(level, @"HUD\KernelleVials\kernelleVialsFill_5x32_strip3", 5, 32, 67, 68, guiLayer);
            sprVialFillGreen.TexRenderer.SetSourceRectX(5);
            sprVialFillGreen.SpriteRenderer.shader = new FullColorShader(level.sprites, "solidColor", Color.White);
            sprVialFillGreen.SpriteRenderer.shader.LoadEffect();

            sprVialFillBlue = TextureSprite.CreateSprite(level, @"HUD\KernelleVials\kernelleVialsFill_5x32_strip3", 5, 32, 78, 68, guiLayer);
            sprVialFillBlue.TexRenderer.SetSourceRectX(10);
            sprVialFillBlue.SpriteRenderer.shader = new FullColorShader(level.sprites, "solidColor", Color.White);
            sprVialFillBlue.SpriteRenderer.shader.LoadEffect();


            sprVialsOverlay = TextureSprite.CreateSprite(level, @"HUD\KernelleVials\kernelleVialsOverlay_38x56", 38, 56, 50, 50, guiLayer);

            UpdateVialGUI();

        }
        /// <summary>
        /// Each quickbar frame has two frames of animation, and UpdateItemQuickBars picks one of
        /// them by input mode. The item icons start as Items\empty, centred on their origin at 0.6
        /// alpha. Each icon has its own shaker, which TryPickupItem triggers when both slots are
        /// full.
        /// </summary>
        private void CreateItemQuickMenu()
        {
            sprQuickbar1 = TextureSprite.CreateSprite(level, @"HUD\quickItemLeft_45x27_strip2", 45, 27, 325, 8, guiLayer);
            sprQuickbar2 = TextureSprite.CreateSprite(level, @"HUD\quickItemRight_45x27_strip2", 45, 27, 354, 24, guiLayer);

            sprQuickbar1.CreateAnimations(level);
            sprQuickbar1.DefineAnimation(2, 0, 0, 0.12f, -1, "", null);

            sprQuickbar2.CreateAnimations(level);
            sprQuickbar2.DefineAnimation(2, 0, 0, 0.12f, -1, "", null);

            sprQuickBarItem1 = TextureSprite.CreateSprite(level, @"Items\empty", 32, 32, 343, 20, guiLayer);
            sprQuickBarItem1.setOriginMiddle();
            sprQuickBarItem1.Alpha = 0.6f;
            quickbar1Shake = new ShakerMovement(level, sprQuickBarItem1);
            sprQuickBarItem1.AddAnimator(quickbar1Shake);

            sprQuickBarItem2 = TextureSprite.CreateSprite(level, @"Items\empty", 32, 32, 372, 36, guiLayer);
            sprQuickBarItem2.setOriginMiddle();
            sprQuickBarItem2.Alpha = 0.6f;
            quickbar2Shake = new ShakerMovement(level, sprQuickBarItem2);
            sprQuickBarItem2.AddAnimator(quickbar2Shake);

            UpdateItemQuickBars();
        }

        /// <summary>
        /// The level field is never assigned in this constructor, so level?.fileName yields null
        /// and appear is always set to true. The texture is wrapped directly instead of being
        /// loaded by name. No child sprites, fonts or tooltips are created here.
        /// </summary>
        public GuiRenderer(SpriteHandler spriteHandler, Texture2D texture) : base(spriteHandler)
        {
            if (level?.fileName != "dream") appear = true;
            this._texture = new TextureCollection(this, texture);
        }

        public int CurrentGunner { get => currentGunner; set => currentGunner = value; }

        public int CurrentHealth
        {
            get => currentHealth;
            set => currentHealth = value;
        }
        public int GunnerHealth
        {
            get => gunnerHealth;
            set => gunnerHealth = value;
        }
        public int MaxHealth
        {
            get => maxHealth;
            set => maxHealth = value;
        }

        public int MaxAddedHealth
        {
            get => maxAddedHealth;
            set => maxAddedHealth = value;
        }

        public BitmapFontSprite MoneyTextSprite
        {
            get => moneyText;
            set => moneyText = value;
        }

        /// <summary>
        /// The tutorial flags are set on every call. The right tooltip and the hero tooltip only
        /// receive the text when its localized form differs from currentTutorialText, so repeated
        /// calls with the same text do not restart them. Passing showHeroTooltip false raises
        /// HideHeroTooltipTutorial and leaves the hero tooltip untouched.
        /// </summary>
        public void SetTutorial(String text, String animName, String keyName = null, bool showHeroTooltip = true)
        {
            TutorialActive = true;
            HideHeroTooltipTutorial = !showHeroTooltip;
            String localizedString = Localizer.Lang.GetString(text);
            if (localizedString != currentTutorialText)
            {
                currentTutorialText = localizedString;
                tooltipRight.SetTooltip(localizedString, animName, keyName);
                if (showHeroTooltip) tooltipHero.SetTooltip(localizedString, animName, keyName);
            }

        }

        /// <summary>
        /// Unlike SetTutorial, this always resends the text and does not record it in
        /// currentTutorialText, so a later SetTutorial with the same text is not suppressed.
        /// </summary>
        public void SetTutorialLeft(String text, String animName, String keyName = null, bool showHeroTooltip = true)
        {
            TutorialActive = true;
            HideHeroTooltipTutorial = !showHeroTooltip;
            String localizedString = Localizer.Lang.GetString(text);

            tooltipLeft.SetTooltip(localizedString, animName, keyName);
            if (showHeroTooltip) tooltipHero.SetTooltipLeft(localizedString, animName, keyName);
        }

        /// <summary>
        /// Advances the four fixed-position tooltips. The hero tooltip is not updated here.
        /// </summary>
        public void UpdateTooltips()
        {
            tooltipLeft.Update();
            tooltipRight.Update();
            tooltipLeftTop.Update();
            tooltipRightTop.Update();
        }

        public void SetCutsceneFactorPerStep(float factorPerStep)
        {
            cutsceneFactorPerStep = factorPerStep;
        }

        /// <summary>
        /// Hides the right, left and hero tooltips. The two "Top" tooltips keep whatever they are
        /// showing.
        /// </summary>
        public void HideTutorial()
        {
            TutorialActive = false;
            currentTutorialText = "";
            tooltipRight.Hide();
            tooltipLeft.Hide();
            tooltipHero.Hide();
            HideHeroTooltipTutorial = false;
        }

        /// <summary>
        /// Fills the first empty slot, checking slot 1 before slot 2, and returns true. When both
        /// slots are taken, both icons shake and turn red, and false is returned.
        /// UpdateItemQuickBars then fades the red back to white: G and B climb from 0 by 5 per
        /// call, reaching 255 after 51 calls.
        /// </summary>
        public bool TryPickupItem(String itemName)
        {
            if (String.IsNullOrEmpty(quickBarItem1))
            {
                quickBarItem1 = itemName;
                sprQuickBarItem1.SetNewTexture(32, 32, (@"Items\" + itemName));
                sprQuickBarItem1.Alpha = 0.6f;
                return true;
            }
            else if (String.IsNullOrEmpty(quickBarItem2))
            {
                quickBarItem2 = itemName;
                sprQuickBarItem2.SetNewTexture(32, 32, (@"Items\" + itemName));
                sprQuickBarItem2.Alpha = 0.6f;
                return true;
            }
            else
            {
                quickbar1Shake.SetShakeAmount(0, 2);
                quickbar2Shake.SetShakeAmount(0, 2);
                sprQuickBarItem1.Tint = Color.Red;
                sprQuickBarItem2.Tint = Color.Red;
                return false;
            }

        }

        /// <summary>
        /// Hands the two texture names to the Texture property. Draw relies on _texture[0] being
        /// the HUD sheet and _texture[1] being the boss bar sheet, in that order.
        /// </summary>
        public override void loadTexture()
        {
            Texture = textureName;
        }

        /// <summary>
        /// Adds the amount, then moves anything above the player's MaxHealth into gunnerHealth.
        /// Example: current 90, max 100, amount 20 gives 110, so gunnerHealth gains 10 and current
        /// becomes 100. Negative amounts are subtracted with no lower bound.
        /// </summary>
        public void setHealth(int hpAmount)
        {
            currentHealth += hpAmount;
            int max = level.CurrentPlayerInfo.MaxHealth;
            if (currentHealth > max)
            {
                gunnerHealth += currentHealth - max;
                currentHealth = max;
            }
        }

        /// <summary>
        /// Keeps the level's gunner index and this renderer's copy in step.
        /// </summary>
        public void setGunnerPortrait(int index)
        {
            level.currentGunner = index;
            currentGunner = index;
        }

        public void SetCooldownIcon(String iconName, int cooldown)
        {
            cooldownIcon.SetCooldown(iconName, cooldown);
        }
        /// <summary>
        /// Looks for Data/Localizations/&lt;language&gt;/Titles/&lt;name&gt;.png. For English, or
        /// when that file does not exist, the default texture is loaded by name at size w by h.
        /// Otherwise, the PNG is loaded at runtime and the sprite, its source rectangle and its
        /// destination rectangle are sized to it. The title is centred at a quarter of the
        /// resolution, starts fully transparent and is faded by UpdateMapTitle.
        /// </summary>
        public void SetNewMapTitle(String mapTitleTextureName, int w, int h, int stepsTillFade, int fadeInDelay)
        {
            string lang = Localizer.Lang.Language;
            var localizedTextureName = System.IO.Path.Combine("Data", "Localizations", lang, "Titles", mapTitleTextureName + ".png");
            if (lang == "en" || !ResExt.Exists(localizedTextureName))
            {
                sprMapTitle = new TextureSprite(spriteHandler, mapTitleTextureName, w, h);
                sprMapTitle.SpriteRenderer.loadTexture();
            }
            else
            {
                var localizedTexture = TextureHandler.GetRuntimeTexture(localizedTextureName, spriteHandler.LoadHandle);
                sprMapTitle = new TextureSprite(spriteHandler, localizedTexture);
                sprMapTitle.Width = localizedTexture.Width;
                sprMapTitle.Height = localizedTexture.Height;
                sprMapTitle.SetDestinationRectBounds(localizedTexture.Width, localizedTexture.Height);
                sprMapTitle.SetSourceRectBounds(localizedTexture.Width, localizedTexture.Height);
            }

            sprMapTitle.setOriginMiddle();
            sprMapTitle.X = (int)GameInfo.GameResolution.X / 4;
            sprMapTitle.Y = (int)GameInfo.GameResolution.Y / 4;
            sprMapTitle.Alpha = 0f;
            this.fadeInDelay = fadeInDelay;
            this.mapTitleCooldown = stepsTillFade;
            level.guiLayer.AddSprite(sprMapTitle);
        }

        /// <summary>
        /// Resets the retract cooldown so the gauge slides in and stays out for 120 more updates.
        /// Each value is added first and clamped after. Example: red 0.8 plus 0.5 gives 1.3, which
        /// is stored as 1. A negative amount empties a vial down to 0 without setting its flash.
        /// </summary>
        public void AddVialValue(float red, float green, float blue)
        {
            vialIconRetractCooldown = 120;
            vialRed += red;
            vialGreen += green;
            vialBlue += blue;
            if (red > 0) redFlash = 7;
            if (green > 0) greenFlash = 7;
            if (blue > 0) blueFlash = 7;
            vialRed = Utility.Clamp(vialRed, 0, 1);
            vialGreen = Utility.Clamp(vialGreen, 0, 1);
            vialBlue = Utility.Clamp(vialBlue, 0, 1);
        }

        /// <summary>
        /// While the cooldown runs, the factor climbs 0.03 per call toward 1, about 34 calls to
        /// full. Once the cooldown ends, it falls by the same step back to 0. Each fill is 32 times
        /// its level, floored, and anchored at bottom y 100. Example: green 0.5 gives height 16 at
        /// y 84. The source height matches the destination so the texture is cropped rather than
        /// squashed. Copying the underlay's Offset makes the vial shaker move every piece together.
        /// </summary>
        private void UpdateVialGUI()
        {
            if (vialIconRetractCooldown > 0)
            {
                vialIconRetractCooldown--;
                vialsIconFactor = Utility.StepTowards(vialsIconFactor, 0.03f, 1f);
            }
            else if (vialsIconFactor > 0)
            {
                vialsIconFactor -= 0.03f;
                if (vialsIconFactor <= 0) vialsIconFactor = 0;
            }

            sprVialsUnderlay.X = Utility.Floor(Tween.ByFunction(-50, 8, vialsIconFactor, Tween.EaseOutSine));
            sprVialsOverlay.X = sprVialsUnderlay.X;
            sprVialFillRed.X = sprVialsUnderlay.X + 6;
            sprVialFillGreen.X = sprVialsUnderlay.X + 17;
            sprVialFillBlue.X = sprVialsUnderlay.X + 28;

            sprVialFillRed.SetDestinationRectHeight(Utility.Floor(32 * vialRed));
            sprVialFillRed.TexRenderer.SetSourceRectHeight(sprVialFillRed.DestinationRect.Height);
            sprVialFillRed.Y = 100 - (sprVialFillRed.DestinationRect.Height);

            sprVialFillGreen.SetDestinationRectHeight(Utility.Floor(32 * vialGreen));
            sprVialFillGreen.TexRenderer.SetSourceRectHeight(sprVialFillGreen.DestinationRect.Height);
            sprVialFillGreen.Y = 100 - (sprVialFillGreen.DestinationRect.Height);

            sprVialFillBlue.SetDestinationRectHeight(Utility.Floor(32 * vialBlue));
            sprVialFillBlue.TexRenderer.SetSourceRectHeight(sprVialFillBlue.DestinationRect.Height);
            sprVialFillBlue.Y = 100 - (sprVialFillBlue.DestinationRect.Height);

            sprVialsOverlay.Offset = sprVialsUnderlay.Offset;
            sprVialFillRed.Offset = sprVialsUnderlay.Offset;
            sprVialFillGreen.Offset = sprVialsUnderlay.Offset;
            sprVialFillBlue.Offset = sprVialsUnderlay.Offset;
        }

        /// <summary>
        /// Slot 1 slides out to factor 0.5 while slot 2 is empty and to 1 once both are filled. An
        /// emptied slot retracts twice as fast (0.05 per call) while its icon fades out by 0.025
        /// alpha. Slot 1 tweens from x 424 to 325 and slot 2 from x 400 to 355, with each icon 12
        /// pixels to the right of its frame.
        /// </summary>
        private void UpdateItemQuickBars()
        {
            if (!String.IsNullOrEmpty(quickBarItem1))
            {
                var additionalY = String.IsNullOrEmpty(this.quickBarItem2) ? 0.5f : 1f;
                quickBar1Factor = Utility.StepTowards(quickBar1Factor, .025f, additionalY);
            }
            else
            {
                quickBar1Factor = Utility.StepTowards(quickBar1Factor, .05f, 0);

                sprQuickBarItem1.Alpha = Utility.StepTowards(sprQuickBarItem1.Alpha, 0.025f, 0);
            }

            if (!String.IsNullOrEmpty(quickBarItem2))
                quickBar2Factor = Utility.StepTowards(quickBar2Factor, .025f, 1);
            else
            {
                quickBar2Factor = Utility.StepTowards(quickBar2Factor, .05f, 0);
                sprQuickBarItem2.Alpha = Utility.StepTowards(sprQuickBarItem2.Alpha, 0.025f, 0);
            }
            sprQuickbar1.X = Utility.Floor(Tween.ByFunction(300 + 124, 300 + 25, quickBar1Factor, Tween.EaseOutSine));
            sprQuickbar2.X = Utility.Floor(Tween.ByFunction(300 + 100, 300 + 55, quickBar2Factor, Tween.EaseOutSine));

            sprQuickBarItem1.X = sprQuickbar1.X + 12;
            sprQuickBarItem2.X = sprQuickbar2.X + 12;

            // Only item 1's tint is checked and stepped. Item 2 copies item 1's green value into
            // its own G and B, so both icons fade back from red together.
            if (sprQuickBarItem1.Tint != Color.White)
            {
                sprQuickBarItem1.SetTintG(Utility.StepTowards(sprQuickBarItem1.Tint.G, (byte)5, (byte)255));
                sprQuickBarItem1.SetTintB(sprQuickBarItem1.Tint.G);
                sprQuickBarItem2.SetTintG(sprQuickBarItem1.Tint.G);
                sprQuickBarItem2.SetTintB(sprQuickBarItem1.Tint.G);
            }

            // Frame 0 is shown for mouse control and frame 1 otherwise.
            if (Owlboy.GameMovements.Input.mouseControl)
            {
                sprQuickbar1.Animator.CurrentFrame = 0;
                sprQuickbar2.Animator.CurrentFrame = 0;
            }
            else
            {
                sprQuickbar1.Animator.CurrentFrame = 1;
                sprQuickbar2.Animator.CurrentFrame = 1;
            }
        }

        /// <summary>
        /// Runs only when the parent is a TextureSprite. The map title and letterbox bars are
        /// advanced before drawing. The player health bar is skipped when the HUD option is off,
        /// but the boss bar is still drawn.
        /// </summary>
        public override void Draw(ScaledSpriteBatch spriteBatch, Sprite parent)
        {
            TextureSprite ts = parent as TextureSprite;

            if (ts != null)
            {
                UpdatePowerupIcon();
                UpdateMapTitle();
                DrawCollectedRings(ts, spriteBatch);
                UpdateCutsceneFrames(ts);

                if (GameInfo.Options.ShowHUD)
                {
                    DrawHealthBar(_texture[0], spriteBatch, guiUpdater.healthBar);
                }

                DrawHealthBarBoss(_texture[1], spriteBatch);
            }
        }

        private void UpdatePowerupIcon()
        {
        }

        /// <summary>
        /// Keeps the money text 40 pixels below the parent and draws a 15x17 icon from (0, 36) of
        /// the HUD sheet 4 pixels past the text's end. The icon is skipped once text end plus 15 is
        /// at or below 0. Example: text X -40 with width 20 gives -5, so nothing is drawn.
        /// </summary>
        private void DrawCollectedRings(TextureSprite ts, ScaledSpriteBatch spriteBatch)
        {
            moneyText.Y = ts.Y + 40;
            var textWidth = moneyText.X + moneyText.getTextWidth();
            if (textWidth + 15 > 0)
            {
                spriteBatch.Draw(
                    _texture[0],
                    new Rectangle(moneyText.X + moneyText.getTextWidth() + 4, ts.Y + 39, 15, 17),
                    new Rectangle(0, 36, 15, 17),
                    ts.DrawingColor);
            }
        }

        /// <summary>
        /// While the cooldown is positive, fadeInDelay counts down first. After it reaches 0, each
        /// call decrements the cooldown and raises alpha by 0.01, so full opacity needs 100 steps.
        /// Example: a stepsTillFade of 60 peaks near 0.6. After that, alpha falls 0.01 per call,
        /// and the sprite is destroyed and cleared when it reaches 0.
        /// </summary>
        private void UpdateMapTitle()
        {
            if (sprMapTitle != null)
            {
                if (mapTitleCooldown > 0)
                {
                    fadeInDelay--;
                    if (fadeInDelay <= 0)
                    {
                        mapTitleCooldown--;
                        if (sprMapTitle.Alpha < 1)
                            sprMapTitle.Alpha += 0.01f;
                    }
                }
                else
                {
                    if (sprMapTitle.Alpha > 0)
                    {
                        sprMapTitle.Alpha -= 0.01f;
                        if (sprMapTitle.Alpha <= 0)
                        {
                            sprMapTitle.destroy();
                            sprMapTitle = null;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The bars slide in while the debug flag allows them and either ShowCutsceneBars or the
        /// level's lockOn is set. They are placed relative to the parent's Y and the camera's
        /// screen height. Example: the 60-pixel top bar spans ts.Y-92 to ts.Y-32 at offset 0 and
        /// ts.Y-52 to ts.Y+8 at offset 40.
        /// </summary>
        private void UpdateCutsceneFrames(TextureSprite ts)
        {
            if (DebugInfo.CutsceneBarsEnabled && (ShowCutsceneBars || level.lockOn))
            {
                cutsceneFrameTop.Visible = true;
                cutsceneFrameBottom.Visible = true;
                cutsceneFactor = Utility.StepTowards(cutsceneFactor, cutsceneFactorPerStep, 1);
                cutsceneFrameOffset = (int)Tween.ByFunction(0, 40, cutsceneFactor, Tween.EaseOutSine);
                cutsceneFrameTop.Y = ts.Y - 92 + cutsceneFrameOffset;


                var windowHeight = level.cam.getScreenHeight();
                cutsceneFrameBottom.Y = ts.Y + windowHeight - cutsceneFrameOffset;

            }
            else if (cutsceneFactor > 0)
            {
                cutsceneFactor = Utility.StepTowards(cutsceneFactor, cutsceneFactorPerStep, 0);
                cutsceneFrameOffset = (int)Tween.ByFunction(0, 40, cutsceneFactor, Tween.EaseOutSine);
                cutsceneFrameTop.Y = ts.Y - 92 + cutsceneFrameOffset;

                var windowHeight = level.cam.getScreenHeight();
                cutsceneFrameBottom.Y = ts.Y + windowHeight - cutsceneFrameOffset;

                if (cutsceneFactor <= 0)
                {
                    cutsceneFrameBottom.Visible = false;
                    cutsceneFrameTop.Visible = false;
                    cutsceneFrameOffset = 0;
                }
            }
            else
            {
                // Only reached when the bars are neither requested nor still retracting.
                moveHealthBarDown = false;
            }
        }

        /// <summary>
        /// Static, so any HealthBar can be drawn with any texture, scale and width. The frame is a
        /// 1-pixel left cap, a middle stretched to MaxHealthWidth plus the blue and red widths
        /// (just MaxHealthWidth with onlyBaseHealth), and a right cap. The fill ("imperial") is
        /// drawn over it, followed by the blue segment, the red segment, an end cap, a white strip,
        /// the blink overlay and the handle.
        /// </summary>
        public static void DrawHealthBar(Texture2D tex, ScaledSpriteBatch sb, HealthBar healthBar, int scale = 1, bool drawHandle = true, bool onlyBaseHealth = false, float widthMultiplier = 1)
        {
            if (healthBar.Visible)
            {
                widthMultiplier = Utility.Min(widthMultiplier, 0);
                // bars size and tint
                int blueBarWidth = Utility.Min(healthBar.BlueBarWidth, 0);
                int redBarWidth = Utility.Min(healthBar.RedBarWidth, 0);
                Color barTint = healthBar.BarTint;

                // position on screen
                int x = healthBar.DrawPosition.X;
                int y = healthBar.DrawPosition.Y;

                // Example: MaxHealthWidth 48 with blue 10 and red 0 gives a frame middle 58 pixels
                // wide at scale 1.
                int correctionWidth = onlyBaseHealth ? 0 : blueBarWidth + redBarWidth;
                int healthWidth = healthBar.MaxHealthWidth + correctionWidth;
                int size = scale;

                // drawing position of all elements that are inside the border
                int innerX = x + size;
                int innerY = y + size;

                // Bar background ("frame")
                sb.Draw(tex,
                    new Rectangle(x, y, (int)(scale * widthMultiplier), 12 * scale),
                    new Rectangle(0, 12, 1, 12),
                    Color.White);

                sb.Draw(tex,
                    new Rectangle(innerX, y, (int)(healthWidth * scale * widthMultiplier), 12 * scale),
                    new Rectangle(1, 12, 2, 12),
                    Color.White);

                sb.Draw(tex,
                    new Rectangle(innerX + (int)(healthWidth * scale * widthMultiplier), y, 1, 12 * scale),
                    new Rectangle(3, 12, 1, 12),
                    Color.White);

                int imperial = healthBar.HealthWidth;
                sb.Draw(tex, 
                    new Rectangle(innerX, innerY, (int)(imperial * scale * widthMultiplier), 9 * scale),
                    new Rectangle(0, 24, 2, 9),
                    barTint);

                if (!onlyBaseHealth)
                {
                    // A tick mark is drawn every 12 pixels inside the fill. Example: a fill of 30
                    // gets ticks at 12 and 24.
                    for (float i = 12 * widthMultiplier; i < imperial * widthMultiplier; i += 12 * widthMultiplier)
                    {
                        sb.Draw(tex,
                        new Rectangle((int)(innerX + i), innerY + 1, 1, 8),
                        new Rectangle(25, 25, 1, 8),
                        Color.White);
                    }
                    // Horizontal cursor just past the fill; the blue segment starts here and the
                    // red segment follows it.
                    int circusX = x + (1 + imperial) * scale;

                    if (blueBarWidth > 0) // blue
                    {
                        sb.Draw(tex,
                            new Rectangle(circusX, y + size, blueBarWidth * scale, 9 * scale),
                            new Rectangle(4, 24, 2, 9),
                            barTint);

                        for (int i = circusX + 12; i < circusX + blueBarWidth; i += 12)
                        {
                            sb.Draw(tex,
                            new Rectangle(i, innerY + 1, 1, 8),
                            new Rectangle(27, 25, 1, 8),
                            Color.White);
                        }

                        // right corner
                        sb.Draw(tex,
                            new Rectangle(circusX + (blueBarWidth - 2) * scale, y + size, 2 * scale, 9 * scale),
                            new Rectangle(6, 24, 2, 9),
                            barTint);

                        circusX += blueBarWidth * scale;
                    }

                    if (redBarWidth > 0) // red
                    {
                        sb.Draw(tex,
                            new Rectangle(circusX, y + size, redBarWidth * scale, 9 * scale),
                            new Rectangle(16, 24, 2, 9),
                            barTint);

                        // right corner
                        sb.Draw(tex,
                            new Rectangle(circusX + (redBarWidth - 2) * scale, y + size, 2 * scale, 9 * scale),
                            new Rectangle(18, 24, 2, 9),
                            barTint);
                    }

                    // With no blue segment, the fill gets its own 2-pixel right corner, provided
                    // it is wider than 2 pixels.
                    if ((blueBarWidth <= 0) && (imperial > 2))
                    {
                        sb.Draw(tex,
                            new Rectangle(x + (1 + imperial - 2) * scale, y + size, 2 * scale, 9 * scale),
                            new Rectangle(2, 24, 2, 9),
                            barTint);
                    }

                    // White strip covering the gap between the tweened width and the current fill.
                    // Example: tweened 40 with fill 30 draws 10 pixels.
                    int barDifference = healthBar.TweenedWidth - imperial;
                    sb.Draw(tex,
                        new Rectangle(x + (1 + imperial) * scale, y + size, barDifference * scale, 9 * scale),
                        new Rectangle(2, 24, 2, 9),
                        Color.White);

                    if (healthBar.Blinking)
                    {
                        Color blinkColor = healthBar.BlinkColor;
                        sb.Draw(tex,
                            new Rectangle(x + size, y + size, imperial * scale, 9 * scale),
                            new Rectangle(6, 62, 1, 1),
                            blinkColor);
                    }

                    // The 23x16 handle graphic sits 22 pixels left of the bar. Like the segments,
                    // ticks and blink overlay, it is only drawn when onlyBaseHealth is false.
                    if (drawHandle)
                    {
                        sb.Draw(tex,
                            new Rectangle(x - 22 + size, y - 3 + size, 23, 16),
                            new Rectangle(33, 13, 23, 16),
                            Color.White);
                    }
                }

            }
        }

        /// <summary>
        /// Delegates to the boss bar object and draws nothing while no boss bar exists.
        /// </summary>
        public void DrawHealthBarBoss(Texture2D tex, ScaledSpriteBatch sb)
        {
            if (guiUpdater.HealthBarBoss != null)
            {
                guiUpdater.HealthBarBoss.Draw(tex, sb);
            }
        }

        /// <summary>
        /// The fill width is 36 times the hero's DodgeSpeedFactor, so a factor of 0.5 draws 18
        /// pixels plus a 2-pixel end piece. The floored StaminaBarOffset shifts the source X of
        /// both fill pieces to choose their column in the sheet.
        /// </summary>
        private static void DrawStaminaBar(Texture2D tex, ScaledSpriteBatch sb, GuiUpdater guiUpdater)
        {
            if (guiUpdater.level != null)
            {
                int x = 50;
                int y = 40;
                float factor = guiUpdater.level.heroMove.DodgeSpeedFactor;
                int innerWidth = 38;
                int innerFilling = (int)((innerWidth - 2) * factor);
                sb.Draw(tex, new Rectangle(x, y, 3, 6), new Rectangle(12, 12, 3, 6), Color.White);
                sb.Draw(tex, new Rectangle(x + 3, y, innerWidth - 6, 6), new Rectangle(15, 12, 1, 6), Color.White);
                sb.Draw(tex, new Rectangle(x + innerWidth - 3, y, 3, 6), new Rectangle(16, 12, 3, 6), Color.White);

               
                int Offset = (int)Math.Floor(guiUpdater.StaminaBarOffset); 
                int innerX = x + 1;
                int innerY = y + 1;
                sb.Draw(tex, new Rectangle(innerX, innerY, innerFilling, 4), new Rectangle(19 + Offset, 13, 1, 4), Color.White);
                sb.Draw(tex, new Rectangle(innerX + innerFilling - 2, innerY, 2, 4), new Rectangle(22 + Offset, 13, 1, 4), Color.White);
            }
        }

        /// <summary>
        /// LB spends slot 1 and RB spends slot 2; both can fire in the same call. A spent slot's
        /// icon switches to the White variant of its art and its name is cleared.
        /// UpdateItemQuickBars then fades the icon out and retracts the slot.
        /// </summary>
        public void CheckUseItem(Owlboy.GameMovements.Input currentInput)
        {
            if (!GameInfo.useQuickbar) return;
            if (!String.IsNullOrEmpty(quickBarItem1) && currentInput.LBPressed)
            {
                UseItem(quickBarItem1);
                sprQuickBarItem1.SetNewTexture(32, 32, (@"Items\White\" + quickBarItem1));
                quickBarItem1 = "";
                AudioManager.PlaySound("GuiUseQuickbarItem", "sndOtusHeal");
            }
            if (!String.IsNullOrEmpty(quickBarItem2) && currentInput.RBPressed)
            {
                UseItem(quickBarItem2);
                sprQuickBarItem2.SetNewTexture(32, 32, (@"Items\White\" + quickBarItem2));
                quickBarItem2 = "";
                AudioManager.PlaySound("GuiUseQuickbarItem", "sndOtusHeal");
            }
        }

        /// <summary>
        /// Each known item raises the player info's health and, through setHealth, this renderer's
        /// health by the same amount, then spawns a pickup effect at the hero. Example: RED_ISH
        /// adds 20 to both. Unknown names do nothing.
        /// </summary>
        private void UseItem(String itemName)
        {
            bool heal = false;
            TextureSprite dr = level.hero;
            switch (itemName)
            {
                case "GREEN_ISH":
                    level.CurrentPlayerInfo.currentHealth += 10;
                    setHealth(10);
                    level.effects.CreateItemPickupEffect(dr.X, dr.CenterY);
                    break;

                case "BLUE_ISH":
                    level.CurrentPlayerInfo.currentHealth += 5;
                    setHealth(5);
                    level.effects.CreateItemPickupEffect(dr.X, dr.CenterY);
                    break;

                case "RED_ISH":
                    level.CurrentPlayerInfo.currentHealth += 20;
                    setHealth(20);
                    level.effects.CreateItemPickupEffect(dr.X, dr.CenterY);
                    break;
                default: break;
            }
        }
    }

}
