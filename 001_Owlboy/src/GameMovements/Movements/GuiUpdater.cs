/*
 * Drives the in-game HUD each frame as an animator attached to a GUI sprite: coin counter, race
 * clock, tooltips, save icon, health values and the gunner selection drawer. The constructor
 * builds the speech overlay, health bar, map name text and gunner HUD sprites, then registers the
 * instance on the level. Update runs every frame: it updates the health bar, lays out the gunner
 * drawer, advances the drawer open factor, and then refreshes the renderer-backed elements. The
 * drawer, cooldown portrait and select marker all share gunnerHudFactor, gunnerIcons and the
 * retract timer. That renderer is only found once Update runs with a GuiRenderer parent, so
 * tooltip setters depend on it.
 */
namespace Owlboy.GameMovements.Movements
{
    using GamedevUtility;
    using Microsoft.Xna.Framework;
    using Owlboy.GameMovements.EnemyMovements;
    using Owlboy.ScreenManagement.Animators;
    using Owlboy.ScreenManagement.Renderers;
    using System;
    using System.Collections.Generic;
    using System.Reflection;

    public class GuiUpdater : SpriteAnimator
    {
        /// <summary>
        /// Share of the Alphonse gun cooldown, exposed through AlphonseGunCooldown; starts at 1 and
        /// is set to 0 by ResetAlphonseGunCooldown.
        /// </summary>
        private float alphonseCooldownPercent = 1f;
        private int alphonseIconRetractCooldown = 45;
        private float alphonseIconFactor;
        private ShakerMovement alphonseGunShaker;
        private readonly SpriteList guiLayer;
        private int buttonTimer;
        private string key;
        private string action;
        private int keyLabelAlpha;
        private int actionAlpha;
        private BitmapFontSprite ringText;
        private BitmapFontSprite additionText;
        /// <summary>
        /// X the coin text eases toward: its designed X while coins are shown, -60 once ringTimer
        /// runs out so it slides off the left edge.
        /// </summary>
        private int ringTargetX;
        private int originalRingX;
        /// <summary>
        /// Float position of the coin text, moved 20% of the remaining gap toward ringTargetX each
        /// frame.
        /// </summary>
        private float actualRingX;
        /// <summary>
        /// Coin count currently drawn, which steps one unit at a time toward level.CoinsPickedUp.
        /// </summary>
        private int displayRingValue;
        /// <summary>
        /// Frames the coin text stays on screen after the last change; reset to 120 while the count
        /// differs.
        /// </summary>
        private int ringTimer;
        /// <summary>
        /// Frames until the displayed coin count may step again.
        /// </summary>
        private int countTimer;
        private BitmapFontSprite clockText;
        /// <summary>
        /// Seconds shown on the clock; any negative value means the clock is hidden and slides out.
        /// </summary>
        private float clockTime;
        private int flashTimer;
        private GuiRenderer guiRender;
        public bool SelectingGunner;
        public bool ShowMoneyThisStep;
        /// <summary>
        /// Open amount of the gunner drawer from 0 (closed) to 1 (fully open); it drives the drawer
        /// width and the marker/overlay swap.
        /// </summary>
        private float gunnerHudFactor;
        /// <summary>
        /// Lowercased names already given an icon, used to skip duplicate adds.
        /// </summary>
        private HashSet<string> gunnerIconNames;
        /// <summary>
        /// Drawer icons kept sorted by source rectangle X, so list index equals drawer slot.
        /// </summary>
        private List<TextureSprite> gunnerIcons;
        /// <summary>
        /// Slide-in offset of the gunner cooldown portrait; it starts 48 px to the left and Update
        /// moves it one pixel per frame to 0.
        /// </summary>
        private int gunnerIconOffset = -48;
        public CooldownGunnerMovement cooldownGunner;
        public TextureSprite sprGunnerCooldown;
        private TextureSprite sprGunnerSelectMarker;
        private TextureSprite sprGunnerPortraitOverlay;
        private TextureSprite sprGunnerIcon;
        private TextureSprite gunnerHudLeft;
        private TextureSprite gunnerHudMid;
        private TextureSprite gunnerHudRight;
        public readonly SpeechOverlay SpeechOverlay;
        public readonly HealthBar healthBar;
        public HealthBarBoss HealthBarBoss { get; private set; }
        public float StaminaBarOffset { get; private set; }
        public readonly MapNameText mapNameText;
        private int saveDelay;
        private float saveFactor = 0f;
        private TextureSprite sprSavingProgress;
        private TextureSprite sprCooldownAlphonseGun;
        private TextureSprite sprCooldownFragment;
        public AlphonseFlameBarMovement FlameBar;
        public TwigWebBarMovement WebBar;

        /// <summary>
        /// Frames the drawer stays open after a gunner switch; while positive the drawer opens and
        /// the small icon hides.
        /// </summary>
        private int gunnerGUIRetractTimer;

        private float lastDodgeFactor;

        /// <summary>
        /// Sets up the counters, then builds the child HUD pieces on the level's GUI layer and
        /// registers this updater on the level last.
        /// </summary>
        public GuiUpdater(SpriteHandler spriteHandler) : base(spriteHandler)
        {
            active = true;
            buttonTimer = 0;
            key = "";
            action = "";
            keyLabelAlpha = 0;
            actionAlpha = 0;
            ringTimer = 0;
            countTimer = 0;

            guiLayer = level.guiLayer;
            // Turns on sorting for the GUI layer before the HUD sprites below are added to it.
            guiLayer.sortList = true;
            TextureSprite s = new TextureSprite(spriteHandler);
            s.SetPosition(0, 0);
            s.Layer = guiLayer;
            SpeechOverlay = new SpeechOverlay(spriteHandler, s);
            s.AddAnimator(SpeechOverlay);

            healthBar = new HealthBar(level, this);

            TextureSprite sm = new TextureSprite(spriteHandler);
            sm.SetPosition(0, 0);
            sm.Layer = guiLayer;
            mapNameText = new MapNameText(level, sm);
            sm.AddAnimator(mapNameText);

            CreateGunnerHud();

            level.guiUpdater = this;
        }

        /// <summary>
        /// Adds the save icon, and skips the portrait slide-in when gunner calling is already
        /// active at load.
        /// </summary>
        public override void LoadAdditionalContent()
        {
            CreateSaveProgress();
            if (level.callGunners.active)
            {
                gunnerIconOffset = 0;
            }
            base.LoadAdditionalContent();
        }

        /// <summary>
        /// Replaces any previous boss bar; Update drives whichever one is stored here.
        /// </summary>
        public HealthBarBoss CreateHealthBarBoss(int hp)
        {
            HealthBarBoss = new HealthBarBoss(hp);
            return HealthBarBoss;
        }

        /// <summary>
        /// Builds the flame bar only when none exists, so repeated calls keep the current one;
        /// DestroyFlamebar clears the field to allow a new one.
        /// </summary>
        public void CreateAlphonseFlameBar()
        {
            if(FlameBar == null)
            {
                TextureSprite FlameBarRef = TextureSprite.CreateSprite(level, "HUD\\CooldownAlphonseGun\\pieceLeft", 13, 9, 37, 30, guiLayer, true);
                FlameBar = new AlphonseFlameBarMovement(level, FlameBarRef, level.ScreenGui.sprites, guiLayer);
                FlameBarRef.AddAnimator(FlameBar);
            }

        }

        /// <summary>
        /// Builds the web bar once; its host sprite is a hidden, fully transparent 1x1 "white"
        /// sprite, and the visuals come from the TwigWebBarMovement added to it.
        /// </summary>
        public void CreateTwigWebBar()
        {
            if (WebBar == null)
            {
                TextureSprite WebBarRef = TextureSprite.CreateSprite(level, "white", 1, 1, 37, 40, guiLayer, true);
                WebBarRef.Alpha = 0;
                WebBarRef.Visible = false;
                WebBar = new TwigWebBarMovement(level, WebBarRef, level.ScreenGui.sprites, guiLayer);
                WebBar.AddTo(WebBarRef);
            }
        }

        private bool showSkipPrompts = false;
        /// <summary>
        /// While the flag is set, each Update puts a skip prompt in the left tooltip slot: key "f"
        /// with mouse control, "LB" otherwise.
        /// </summary>
        public void ShowSkipCutscenePrompts()
        {
            showSkipPrompts = true;
        }

        public void HideSkipCutscenePrompts()
        {
            showSkipPrompts = false;
        }

        /// <summary>
        /// Creates the 26-frame save spinner, places it 10 px above the top edge and left of half
        /// the game resolution width, hooks its finish callback to hide it, and starts it hidden.
        /// </summary>
        private void CreateSaveProgress()
        {
            sprSavingProgress = TextureSprite.CreateSprite(_spriteHandler, "Menus\\sprLoopSave_38x28_strip26", 38, 28, -60, 80, guiLayer, true);
            sprSavingProgress.CreateAnimations(_spriteHandler, 1, true);
            sprSavingProgress.DefineAnimation(26, 0, 0, 0.09f, -1, "save");
            sprSavingProgress.Animator.SetActionOnFinish(0, new EnemyMovements.Action(HideSaveIcon));
            sprSavingProgress.X = (int)GameInfo.GameResolution.X/2 - sprSavingProgress.Width - 10;
            sprSavingProgress.Y = 10;
            HideSaveIcon();
        }

        /// <summary>
        /// Current animated width of the drawer's middle piece, between 0 and 16 px per icon minus
        /// 1.
        /// </summary>
        public int GetGunnerHudWidth
        {
            get{
                return gunnerHudMid.DestinationRect.Width;
            }
        }

        public void DestroyFlamebar()
        {
            FlameBar.Destroy();
            FlameBar = null;
        }

        /// <summary>
        /// Restarts the save animation from frame 0 and shows it; the finish callback set in
        /// CreateSaveProgress hides it again.
        /// </summary>
        public void StartSaveNotification()
        {
            sprSavingProgress.Animator.PlayAnimation("save", true, 0);
            sprSavingProgress.Visible = true;
        }

        private void HideSaveIcon()
        {
            sprSavingProgress.Visible = false;
        }

        private bool IsSprite(FieldInfo f)
        {
            return f.FieldType == typeof(TextureSprite);
        }

        /// <summary>
        /// Orders drawer icons by source X, so the drawer always reads mechanic, alphonse,
        /// spiderguy, kernelle whatever order they were added in.
        /// </summary>
        private class GunnerIconComparer : IComparer<TextureSprite>
        {
            public int Compare(TextureSprite x, TextureSprite y)
            {
                return x.TexRenderer.SourceRect.X.CompareTo(y.TexRenderer.SourceRect.X);
            }
        }

        /// <summary>
        /// Per-frame HUD step. Sub-updates run first, so UpdateGunnerHud lays out the drawer with
        /// the gunnerHudFactor left by the previous frame's UpdateGUI.
        /// </summary>
        public override void Update(Sprite parent)
        {
            var t = parent as TextureSprite;

            healthBar.Update();
            UpdateGunnerHud();
            UpdateGUI();
            if (DebugInfo.HUDEnabled)
            {
                UpdateSaveProgress();
            }

            if (HealthBarBoss != null)
            {
                HealthBarBoss.Update();
            }


            // The cooldown portrait only shows once at least one of the three gunners is unlocked.
            bool gunnerUnlocked = level.Unlocks.GeddyUnlocked || level.Unlocks.AlphonseUnlocked || level.Unlocks.TwigUnlocked;
            // All of these must hold for the portrait to show; if any fails, the portrait, icon
            // and right cap are hidden for this frame.
            if (level.guiRender.HealthBarActive && gunnerUnlocked && !level.CutsceneIsPlaying && GameInfo.Options.ShowHUD && DebugInfo.HUDEnabled)
            {
                // Tracks the parent sprite's X with the slide-in offset; at offset -48 the
                // portrait sits 61 px left of the parent.
                sprGunnerCooldown.X = t.X - 13 + gunnerIconOffset;
                if (sprGunnerIcon.Alpha == 1.0f)
                {
                    sprGunnerPortraitOverlay.Alpha = 1.0f;
                }
                // Moves the portrait in one pixel per frame. When it reaches 0 the cooldown
                // animator is switched on, so the cooldown only starts running once the portrait
                // has arrived.
                if (gunnerIconOffset < 0)
                {
                    gunnerIconOffset++;
                    if (gunnerIconOffset >= 0 )
                    {
                        cooldownGunner.active = true;
                        gunnerIconOffset = 0;
                    }
                }
            }
            else
            {
                sprGunnerPortraitOverlay.Alpha = 0f;
                sprGunnerCooldown.Visible = false;
                sprGunnerIcon.Visible = false;
                gunnerHudRight.Visible = false;              
            }

            if (t != null && active)
            {
                originalRingX = t.X;

                // The renderer is taken from the parent on the first frame that has one and kept
                // after that; the tooltip setters below need it.
                if (guiRender == null)
                {
                    guiRender = parent.SpriteRenderer as GuiRenderer;
                }

                if (guiRender != null)
                {
                    if (showSkipPrompts)
                    {
                        if(Input.mouseControl)
                            SetTooltipLeft("skip", "key", "f");
                        else
                            SetTooltipLeft("skip", "LB");
                    }

                    guiRender.UpdateTooltips();

                    // Clamps both health values to their maximums before copying them into the
                    // renderer, so the bars never draw past full.
                    if (level.CurrentPlayerInfo.heroHealth > level.CurrentPlayerInfo.MaxHealth)
                    {
                        level.CurrentPlayerInfo.heroHealth = level.CurrentPlayerInfo.MaxHealth;
                    }

                    if (level.CurrentPlayerInfo.GunnerHealth > level.CurrentPlayerInfo.addedMaxHealth)
                    {
                        level.CurrentPlayerInfo.GunnerHealth = level.CurrentPlayerInfo.addedMaxHealth;
                    }

                    guiRender.CurrentHealth = level.CurrentPlayerInfo.heroHealth;
                    guiRender.MaxHealth = level.CurrentPlayerInfo.MaxHealth;
                    guiRender.CurrentGunner = level.currentGunner;

                    if (countTimer > 0)
                    {
                        countTimer--;
                    }

                    // Runs while the displayed count lags the real one, or for one frame when
                    // ShowMoneyThisStep is set. The count only steps once the text has fully slid
                    // in. Example: with 10 shown and 13 picked up, it steps 11, 12, 13 three
                    // frames apart, and the label reads "+3", "+2", "+1", then hides.
                    if (displayRingValue != level.CoinsPickedUp || ShowMoneyThisStep)
                    {
                        ShowMoneyThisStep = false;
                        // countTimer must be 0 and the rounded position must equal a positive
                        // target, so the counting waits until the text has finished sliding in.
                        if (countTimer == 0 && Utility.Round(actualRingX) == ringTargetX && ringTargetX > 0)
                        {
                            if (displayRingValue < level.CoinsPickedUp)
                            {
                                displayRingValue++;
                                countTimer = 3;
                            }
                            else if (displayRingValue > level.CoinsPickedUp)
                            {
                                displayRingValue--;
                                countTimer = 3;
                            }
                        }
                        // Sets the slide target back to the parent's X and restarts the 120-frame
                        // display window.
                        ringTargetX = originalRingX;
                        ringTimer = 120;
                        ringText.displayText = displayRingValue.ToString();
                        if (level.CoinsPickedUp - displayRingValue >= 1)
                        {
                            additionText.Visible = true;
                            additionText.displayText = "+" + (level.CoinsPickedUp - displayRingValue).ToString();
                        }
                        else if (level.CoinsPickedUp < displayRingValue)
                        {
                            additionText.Visible = true;
                            additionText.displayText = "-" + (displayRingValue - level.CoinsPickedUp).ToString();
                        }
                        else
                        {
                            additionText.Visible = false;
                        }
                        
                    }
                    else
                    {
                        additionText.Visible = false;
                    }

                    // Once the window runs out, the target moves to -60 and the text slides off.
                    if (ringTimer > 0)
                    {
                        ringTimer--;
                    }
                    else
                    {
                        ringTargetX = -60;
                    }

                    if (actualRingX != ringTargetX)
                    {
                        // Eases 20% of the remaining gap each frame. Example: from -150 toward 20
                        // the first step lands at -116.
                        actualRingX += ((ringTargetX - actualRingX) * 0.2f);
                    }

                    ringText.X = (int)actualRingX;
                    // Keeps the +/- label 22 px to the right of the counter text whatever its
                    // width.
                    additionText.X = ringText.X + ringText.getTextWidth() + 22;

                    guiRender.MaxAddedHealth = level.CurrentPlayerInfo.addedMaxHealth;
                    guiRender.GunnerHealth = level.CurrentPlayerInfo.GunnerHealth;

                    // A non-negative time slides the clock in from the right; a negative time
                    // sends it back out.
                    if (clockTime >= 0)
                    {
                        if (ClockFlashing)
                        {
                            // flashTimer/4 is integer division, so visibility changes in 4-frame
                            // blocks. Example: timer 4-11 gives sin(1) and sin(2), which are above
                            // 0.5 (shown); 12-15 gives sin(3) ≈ 0.14 (hidden).
                            clockText.Visible = (Math.Sin(flashTimer / 4) > 0.5);
                            flashTimer++;
                        }
                        else
                        {
                            flashTimer = 0;
                            clockText.Visible = true;
                        }

                        // Slides left toward X 330 with a speed of f*f/100 clamped to 1..5 px.
                        // Example: at X 600, f = 270 gives 5 px; at X 352, f = 22 gives 4; at X
                        // 340, f = 10 gives 1. It stops at 330.
                        int f = clockText.X - 330;
                        if (f > 0 && clockText.X <= 600)
                        {
                            clockText.X -= Math.Max(1, Math.Min(f * f / 100, 5));
                            clockText.Y = 260;
                        }else if (clockText.X > 600)
                        {
                            clockText.X = 600;
                        }
                    }
                    else
                    {
                        // Moves the clock right while it slides out. At the usual Y of 260, y is
                        // -20, so it moves 400/100 = 4 px per frame.
                        int y = 240 - clockText.Y;
                        if ((y) < 200)
                        {
                            clockText.X += Math.Max(1, Math.Min(y * y / 100, 5)); ;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Toggles the alpha of all gunner HUD pieces together; nothing changes before
        /// CreateGunnerHud has made the cooldown sprite.
        /// </summary>
        public void ShowGunnerHud(bool show)
        {
            if (sprGunnerCooldown != null )
            {
                if(show)
                {
                    sprGunnerCooldown.Alpha = 1.0f;
                    sprGunnerIcon.Alpha = 1.0f;
                    gunnerHudRight.Alpha = 1.0f;
                    sprGunnerPortraitOverlay.Alpha = 1.0f;
                    if (sprGunnerSelectMarker != null)
                    {
                        sprGunnerSelectMarker.Alpha = 1.0f;
                    }
                }
                else
                {
                    sprGunnerCooldown.Alpha = 0f;
                    sprGunnerIcon.Alpha = 0f;
                    gunnerHudRight.Alpha = 0f;
                    sprGunnerPortraitOverlay.Alpha = 0f;
                    if (sprGunnerSelectMarker != null)
                    {
                        sprGunnerSelectMarker.Alpha = 0f;
                    }
                }
            }
        }

        /// <summary>
        /// Builds the gunner HUD sprites: the three-piece drawer frame (left, stretchable mid,
        /// right cap), the four-frame gunner portrait, the animated cooldown frame with its
        /// animator, and the select marker and portrait overlay, which start transparent.
        /// </summary>
        public void CreateGunnerHud()
        {
            SpriteHandler sh = level.ScreenGui.sprites;
            int guiLeft = 15;
            int guiTop = 11;

            //left cap: 3x19
            //mid: 1x19
            //right: 9x19

            gunnerHudRight = TextureSprite.CreateSprite(level, "Hud\\GunnerMenu\\right_9x19", 9,19, 33, guiTop + 2, guiLayer, true);

            sprGunnerIcon = TextureSprite.CreateSprite(level, "HUD\\gunnerIcons_18x19_strip4", 18, 19, 14, 13, guiLayer, true);
            sprGunnerIcon.zOrder = 9999;
            sprGunnerIcon.CreateAnimations(level, 1, false, sh);
            sprGunnerIcon.DefineAnimation(4, 0, 0, 0f, -1, "");

            sprGunnerCooldown = TextureSprite.CreateSprite(level, "HUD\\GunnerCooldown\\sprFrame_36x32", 36, 32, 0, 6, guiLayer, true);
            sprGunnerCooldown.AddTextures(level, "HUD\\GunnerCooldown\\",
                new string[]
                {
                    "startGunnerCooldown_strip10",
                    "charge_strip40",
                    "chargeDone_strip11"
                }
            );
            // Four animations go on the cooldown frame: a single base frame, then the start,
            // charge and charge-done strips matching the textures added above.
            sprGunnerCooldown.CreateAnimations(level, 4, true, sh);
            sprGunnerCooldown.DefineAnimation(1, -1, 0, 0.12f, -1, "");
            sprGunnerCooldown.DefineAnimation(10, 0, 0, 0.10f, 2, "");
            sprGunnerCooldown.DefineAnimation(40, 0, 0, 0.10f, -1, "");
            sprGunnerCooldown.DefineAnimation(11, 0, 0, 0.10f, 0, "");

            // The cooldown animator gets the portrait sprite, and its IsReady result gates the
            // whole drawer in UpdateGunnerHud and UpdateGUI.
            cooldownGunner = new CooldownGunnerMovement(level, sprGunnerCooldown, sh, sprGunnerIcon);
            sprGunnerCooldown.AddAnimator(cooldownGunner);

            gunnerIcons = new List<TextureSprite>();
            gunnerIconNames = new HashSet<string>();

            gunnerHudLeft = TextureSprite.CreateSprite(level, "HUD\\GunnerMenu\\left_3x19", 3, 19, guiLeft - 1, guiTop + 2, guiLayer, true);
            gunnerHudMid  = TextureSprite.CreateSprite(level, "Hud\\GunnerMenu\\mid_1x19", 1, 19, guiLeft + 1, guiTop + 2, guiLayer, true);
            // Starts the middle piece 50 px wide; UpdateGunnerHud resizes it every frame.
            gunnerHudMid.SetDestinationRectWidth(50);

            #region gunnerSelectMarker
            sprGunnerSelectMarker = TextureSprite.CreateSprite(level, "HUD\\gunnerSelectMarker2_25x31_strip2", 25, 31, 12, 7, guiLayer, true);
            sprGunnerSelectMarker.zOrder = 1000000;
            sprGunnerSelectMarker.Alpha = 0.0f;
            sprGunnerSelectMarker.CreateAnimations(level, 2, true, sh);
            sprGunnerSelectMarker.DefineAnimation(2, 0, 0, 0.05f, -1, "");

            sprGunnerPortraitOverlay  = TextureSprite.CreateSprite(level, "HUD\\gunnerSelectedOverlay_8x25", 8, 25, 20, 10, guiLayer, true);
            sprGunnerPortraitOverlay.Alpha = 0.0f;
            sprGunnerPortraitOverlay.zOrder = 100000;

            #endregion gunnerSelectMarker
        }

        /// <summary>
        /// Adds a drawer icon for a gunner not yet listed. The icon's source X (0, 16, 32, 48)
        /// marks the gunner, and "twig" uses the spiderguy column at 32. The list is then re-sorted
        /// and laid out from X 15 in 16 px steps. Example: holding mechanic and kernelle and adding
        /// alphonse gives X 15, 31, 47. If the added gunner is the active one, the drawer opens on
        /// it.
        /// </summary>
        public void AddGunnerIcon(string name)
        {
            string lName = name.ToLowerInvariant();
            if (!gunnerIconNames.Contains(lName))
            {
                int guiLeft = 16;
                int guiTop = 11;
                int position = gunnerIcons.Count;

                // This starting X is only temporary; the layout loop below repositions every icon
                // after sorting.
                TextureSprite ts = TextureSprite.CreateSprite(level, "HUD\\GunnerMenu\\icons_16x16_strip4", 16, 16, guiLeft + 16 * position, guiTop + 3, guiLayer, true);
                ts.zOrder = 9999;
                if (lName == "twig")
                {
                    lName = "spiderguy";
                }
                switch (lName)
                {
                    case "mechanic":
                        ts.TexRenderer.SetSourceRectX(0);
                        break;
                    case "alphonse":
                        ts.TexRenderer.SetSourceRectX(16);
                        break;
                    case "spiderguy":
                        ts.TexRenderer.SetSourceRectX(32);
                        break;
                    case "kernelle":
                        ts.TexRenderer.SetSourceRectX(48);
                        break;
                    default:
                        break;
                }
                gunnerIconNames.Add(lName);
                gunnerIcons.Add(ts);
                // Sorting after each add keeps list index equal to drawer slot, which
                // GetDrawerIconPosition and GetNameFromDrawerIndex rely on.
                gunnerIcons.Sort(new GunnerIconComparer());

                int offset = 15;
                foreach (TextureSprite o in gunnerIcons)
                {
                    o.X = offset;
                    offset += 16;
                }

                if (lName == level.activeGunnerName.ToLowerInvariant())
                {
                    SetGunnerIcon(lName, true);
                }

                ShowGunnerHud(true);
            }
        }

        /// <summary>
        /// Finds the icon by its source X column, destroys it, then lays out the remaining icons
        /// again from X 15.
        /// </summary>
        public void RemoveGunnerIcon(string name)
        {
            int expectedX = 0;
            string lName = name.ToLowerInvariant();
            switch (lName)
            {
                case "mechanic":
                    expectedX = 0;
                    break;
                case "alphonse":
                    expectedX = 16;
                    break;
                case "twig":
                case "spiderguy":
                    expectedX = 32;
                    break;
                case "kernelle":
                    expectedX = 48;
                    break;
                default:
                    break;
            }
            // The loop breaks right after removing the item, because changing the list while
            // enumerating it further would throw.
            foreach(TextureSprite ts in gunnerIcons)
            {
                if(ts.TexRenderer.SourceRect.X == expectedX)
                {
                    gunnerIcons.Remove(ts);
                    ts.destroy();
                    break;
                }
            }
            gunnerIconNames.Remove(name.ToLowerInvariant());
            int offset = 15;
            foreach (TextureSprite o in gunnerIcons)
            {
                o.X = offset;
                offset += 16;
            }

            // The portrait frame falls back to the first remaining icon (source X / 16, so
            // alphonse at 16 gives frame 1); when none remain, the gunner HUD is hidden.
            if(gunnerIcons.Count > 0)
            {
                sprGunnerIcon.Animator.CurrentFrame = gunnerIcons[0].TexRenderer.SourceRect.X / 16;
            }
            else
            {
                ShowGunnerHud(false);
            }
        }

        /// <summary>
        /// Updates the right slot and the hero-side tooltip together. Like the other tooltip
        /// setters it uses guiRender, which is set only in Update.
        /// </summary>
        public void SetTooltipRight(string text, string animName, string keyName = "", bool forceTooltip = false, bool forceHeroTooltip = false, bool ignoreHeroTooltip = false)
        {
            guiRender.tooltipRight.UpdateTooltip(text, animName, keyName, forceTooltip);
            guiRender.tooltipHero.UpdateTooltip(text, animName, keyName, forceHeroTooltip, ignoreHeroTooltip);
        }

        /// <summary>
        /// Updates the top-right slot, and the hero tooltip only when overrideHeroTooltip is set.
        /// </summary>
        public void SetTooltipRightTop(string text, string animName, string keyName = "", bool forceTooltip = false, bool forceHeroTooltip = false, bool overrideHeroTooltip = false)
        {
            guiRender.tooltipRightTop.UpdateTooltip(text, animName, keyName, forceTooltip);

            if(overrideHeroTooltip)
                guiRender.tooltipHero.UpdateTooltip(text, animName, keyName, forceHeroTooltip, false);
        }

        public void SetTooltipLeftTop(string text, string animName, string keyName = "", bool forceTooltip = false, bool forceHeroTooltip = false)
        {
            guiRender.tooltipLeftTop.UpdateTooltip(text, animName, keyName, forceTooltip);
        }

        public void SetTooltipLeft(string text, string animName, string keyName = "", bool forceTooltip = false, bool forceHeroTooltip = false, bool ignoreHeroTooltip = false)
        {
            guiRender.tooltipLeft.UpdateTooltip(text, animName, keyName, forceTooltip);
            guiRender.tooltipHero.UpdateTooltipLeft(text, animName, keyName, forceHeroTooltip, ignoreHeroTooltip);
        }

        /// <summary>
        /// Mouse users get the left mouse icon in the left slot; controller users get RT in the
        /// right slot.
        /// </summary>
        public void SetSpecialActionTooltip(string text)
        {
            if (Input.mouseControl)
                SetTooltipLeft(text, "mouseLeft");
            else
                SetTooltipRight(text, "RT");
        }

        /// <summary>
        /// The sides are the reverse of SetSpecialActionTooltip: right mouse on the right slot, LT
        /// on the left.
        /// </summary>
        public void SetSecondaryTooltip(string text)
        {
            if (Input.mouseControl)
                SetTooltipRight(text, "mouseRight");
            else
                SetTooltipLeft(text, "LT");
        }

        /// <summary>
        /// Stores the designed X as the slide target and parks the text at -150, so the first
        /// change slides it in. The shown value is synced to the current coins, so nothing counts
        /// up at load.
        /// </summary>
        public void SetRingText(BitmapFontSprite ringText, BitmapFontSprite additionText)
        {
            this.ringText = ringText;
            this.ringTargetX = ringText.X;
            ringText.X = -150;
            this.actualRingX = ringText.X;
            this.displayRingValue = level.CoinsPickedUp;
            ringText.displayText = level.CoinsPickedUp.ToString();
            this.additionText = additionText;
            this.additionText.Visible = false;
        }

        /// <summary>
        /// Takes the clock sprite, hides it (negative time) and parks it at 600, 260, where the
        /// slide-in starts.
        /// </summary>
        public void SetClockFont(BitmapFontSprite sprite)
        {
            clockText = sprite;
            clockTime = -1.0f;
            clockText.X = 600;
            clockText.Y = 260;
        }

        public float ClockTime
        {
            get
            {
                return clockTime;
            }
            // Formats the time as minutes:seconds:hundredths. Example: 75.25 gives 1 min and 15 s.
            // The fraction 0.25 prints as "0.25"; dropping the first two characters leaves "25",
            // and longer fractions are cut to two digits. The result is "1:15:25". A zero fraction
            // prints "0" and is left as is.
            set
            {
                clockTime = value;

                int minutes = (int)clockTime / 60;
                string minuteString = minutes.ToString();

                int seconds = (int)clockTime % 60;
                string secondString = seconds.ToString();

                float decimalSeconds = clockTime - ((int)clockTime);
                String centiSeconds = decimalSeconds.ToString();
                if (centiSeconds != null && centiSeconds.Length >= 2)
                {
                    centiSeconds = centiSeconds.Remove(0, 2);
                    if (centiSeconds.Length > 2)
                    {
                        centiSeconds = centiSeconds.Remove(2);
                    }
                }

                // Seconds are padded to two digits; minutes are not.
                if (secondString.Length == 1)
                {
                    secondString = "0" + secondString;
                }

                clockText.displayText = minuteString + ':' + secondString + ':' + centiSeconds;
            }
        }

        /// <summary>
        /// Only the time changes; Update sees the negative value and slides the clock out.
        /// </summary>
        public void HideClock()
        {
            clockTime = -1.0f;
        }

        /// <summary>
        /// Lays out the drawer from gunnerHudFactor. The full middle width is 16 px per icon minus
        /// 1, eased by the factor. The right cap follows the middle piece.
        /// </summary>
        private void UpdateGunnerHud()
        {
            //Offset hud to the left depending on number of gunner icons
            int trueGunnerHudWidth = (gunnerIcons.Count) * 16 - 1;
            gunnerHudMid.SetDestinationRectWidth((int)Tween.ByFunction(0f, trueGunnerHudWidth, gunnerHudFactor, Tween.EaseOutSine));
            gunnerHudRight.X = gunnerHudLeft.X + 3 - 1 + gunnerHudMid.DestinationRect.Width;

            // With the left cap at X 14, an empty middle puts the cap at 16. Anything at or below
            // 30 is pinned to 30 and only the cap stays visible.
            if (gunnerHudRight.X <= 30)
            {
                gunnerHudRight.X = 30;
                gunnerHudRight.Visible = true;
                gunnerHudMid.Visible = false;
                gunnerHudLeft.Visible = false;
            }
            else
            {
                gunnerHudRight.Visible = true;
                gunnerHudMid.Visible = true;
                gunnerHudLeft.Visible = true;
            }

            //Show/hide icons depending on gunner hud element
            if (!cooldownGunner.IsReady())
            {
                HideGunnerIcon();
                foreach (TextureSprite t in gunnerIcons)
                {
                    t.Width = 0;
                    t.Visible = false;
                }
            }else
            {
                // Reveals icons left to right as the middle piece widens, cropping the one at the
                // edge. Example: width 20 shows the first icon at 16 px and the second at 4 px,
                // and hides the third.
                int hudSlidPixels = gunnerHudMid.DestinationRect.Width;
                foreach (TextureSprite t in gunnerIcons)
                {
                    t.Width = 0;
                    t.Visible = false;
                    if (hudSlidPixels >= 16)
                    {
                        t.Visible = true;
                        t.TexRenderer.SetSourceRectWidth(16);
                        t.SetDestinationRectWidth(16);
                    }else if (hudSlidPixels > 0)
                    {
                        t.Visible = true;
                        t.TexRenderer.SetSourceRectWidth(hudSlidPixels);
                        t.SetDestinationRectWidth(hudSlidPixels);
                    }
                    hudSlidPixels -= 16;
                }
            }
        }

        public bool ClockFlashing
        {
            get;
            set;
        }

        public float AlphonseGunCooldown
        {
            get
            {
                return alphonseCooldownPercent;
            }
            set
            {
                alphonseCooldownPercent = value;
            }
        }

        public void ResetAlphonseGunCooldown()
        {
            alphonseCooldownPercent = 0f;
        }

        /// <summary>
        /// Does nothing unless both the shaker and the cooldown sprite exist; otherwise it shakes
        /// the sprite between 0 and 3 and tints it red.
        /// </summary>
        public void ShakeAlphonseCooldown()
        {
            if (alphonseGunShaker == null || sprCooldownAlphonseGun == null)
            {
                return;
            }
            alphonseGunShaker.SetShakeAmount(0f, 3f, false);
            sprCooldownAlphonseGun.Tint = Color.Red;
        }

        public void StartGunnerCooldown(float animSpeed)
        {
        }

        /// <summary>
        /// Maps a gunner name to its icon column. The check ignores case, and names outside the
        /// four throw, "twig" included.
        /// </summary>
        private int ExpectedSourceX(string name)
        {
            switch (name.ToLowerInvariant())
            {
                case "mechanic":
                    return 0;
                case "alphonse":
                    return 16;
                case "spiderguy":
                    return 32;
                case "kernelle":
                    return 48;
                default:
                    throw new Exception("Tried to switch to an unsupported gunner.");
            }
        }
        /// <summary>
        /// Reverse of ExpectedSourceX, returning capitalised names; any other column throws.
        /// </summary>
        private string GetNameFromSourceX(int sourceX)
        {
            switch (sourceX)
            {
                case 0:
                    return "Mechanic";
                case 16:
                    return "Alphonse";
                case 32:
                    return "Spiderguy";
                case 48:
                    return "Kernelle";
                default:
                    throw new Exception("Tried to switch to an unsupported gunner.");
            }
        }

        //Look through icons to find which slot in the drawer holds this gunner.
        public int GetDrawerIconPosition(string name)
        {
            int expectedX = ExpectedSourceX(name);

            int slot = 0;
            for (int i = 0; i < gunnerIcons.Count; i++)
            {
                var sprite = gunnerIcons[i];
                int x = sprite.TexRenderer.SourceRect.X;
                if (x == expectedX)
                {
                    slot = i;
                }
            }
            return slot;
        }

        //Return gunner name at the given slot in the drawer.
        public string GetNameFromDrawerIndex(int index)
        {
            var sprite = gunnerIcons[index];
            int x = sprite.TexRenderer.SourceRect.X;
            return GetNameFromSourceX(x);
        }

        /// <summary>
        /// The ID is also the frame index into the four-frame portrait strip, in the same order as
        /// the icon columns.
        /// </summary>
        public int GetGunnerNumberID(string name)
        {
            switch (name.ToLowerInvariant())
            {
                case "mechanic":
                    return 0;
                case "alphonse":
                    return 1;
                case "spiderguy":
                    return 2;
                case "kernelle":
                    return 3;
                default:
                    throw new Exception("Tried to switch to an unsupported gunner.");
            }
        }

        public string GetGunnerName(int id)
        {
            switch (id)
            {
                case 0:
                    return "Mechanic";
                case 1:
                    return "Alphonse";
                case 2:
                    return "Spiderguy";
                case 3:
                    return "Kernelle";
                default:
                    throw new Exception("Tried to switch to an unsupported gunner.");
            }
        }

        /// <summary>
        /// Turns a drawer slot into a name and forwards it, so the slot must exist.
        /// </summary>
        public void SetGunnerIcon(int drawerSlot, bool openGunnerHUD = false)
        {
            string source = GetNameFromDrawerIndex(drawerSlot);
            SetGunnerIcon(source, openGunnerHUD);
        }

        /// <summary>
        /// Opening the HUD places the select marker over the gunner's slot (10 + 16 * slot, so slot
        /// 2 gives 42) and keeps the drawer open for 72 frames. A DontOpenGunnerHud flag of 1 skips
        /// one opening and is reset to 0. Nothing opens on tick 0. The portrait frame is always
        /// set.
        /// </summary>
        public void SetGunnerIcon(string gunnerName, bool openGunnerHUD = false)
        {
            if (openGunnerHUD)
            {
                if (level.Flags["DontOpenGunnerHud"] != 1)
                {

                    if (level.ticks > 0)
                    {
                        sprGunnerSelectMarker.X = 10 + 16 * GetDrawerIconPosition(gunnerName);
                        sprGunnerSelectMarker.Animator.setAnimation(0, true, 0);
                        gunnerGUIRetractTimer = Utility.Floor(72);
                    }
                }
                else
                {
                    level.Flags["DontOpenGunnerHud"] = 0;
                }
            }

            sprGunnerIcon.Animator.CurrentFrame = GetGunnerNumberID(gunnerName);
        }

        public void UpdateSaveProgress()
        {
        }

        /// <summary>
        /// Steps the drawer factor by 0.1 per call: toward 1 while the retract timer counts down
        /// outside cutscenes, toward 0 otherwise. An unready cooldown snaps it closed and clears
        /// the timer. The small portrait icon only shows while the drawer is closing or closed.
        /// </summary>
        public void UpdateGUI()
        {
            bool gunnerCooldownReady = cooldownGunner.IsReady();

            if (!gunnerCooldownReady)
            {
                gunnerGUIRetractTimer = 0;
                gunnerHudFactor = 0f;
                sprGunnerIcon.Visible = false;
            }else if (gunnerGUIRetractTimer > 0 && !level.CutsceneIsPlaying)
            {
                gunnerGUIRetractTimer--;
                gunnerHudFactor = Utility.StepTowards(gunnerHudFactor, 0.1f, 1f);
                sprGunnerIcon.Visible = false;
            } else
            {
                gunnerHudFactor = Utility.StepTowards(gunnerHudFactor, 0.1f, 0f);
                sprGunnerIcon.Visible = true;
            }

            // The select marker only shows once the drawer is fully open; until then the portrait
            // overlay shows in its place.
            if (gunnerHudFactor >= 1f)
            {
                sprGunnerSelectMarker.Visible = true;
                sprGunnerPortraitOverlay.Visible = false;
            }else
            {
                sprGunnerSelectMarker.Visible = false;
                sprGunnerPortraitOverlay.Visible = true;
            }
        }

        public void HideGunnerIcon()
        {
            sprGunnerIcon.Visible = false;
        }
    }
}
