/*
 * Runs the title screen. A menu controller builds the bubble rows, switches between the main,
 * load, options and language menus, reports controller connection changes and starts a level. A
 * camera controller plays the intro and the final fade. StartNewGame, LoadGame or
 * LoadMapByFileName records what to load and calls PanOff. The camera controller fades a black
 * overlay to full and raises PannedOff. The menu controller's next Update sees PannedOff once and
 * hands LoadGameScreen to the loading screen, which either moves to a saved map or creates a new
 * game. Menu changes are gated by PannedIn, which waits for rows to stop moving and for popup
 * screens to be removed.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Owlboy.ScreenManagement;
using Owlboy.Screens;
using Owlboy.GameMovements.Movements;
using Owlboy.Localization;
using Owlboy.SavedGames;
using GamedevUtility;

namespace Owlboy.GameMovements.MenuMovements
{
    public class TitleScreenMenuController : MenuController
    {
        /// <summary>
        /// Volume passed to the selection-changed sound.
        /// </summary>
        public const float MenuHoverVolume = -20;

        /// <summary>
        /// Both popups are built and sized once in the constructor. They are added to the screen
        /// manager each time their menu is entered.
        /// </summary>
        private readonly PopupMenuScreen optionScreen;
        private readonly PopupMenuScreen loadScreen;
        private readonly Owlboy.ScreenManagement.GameCue windAmbience;
        private readonly Preloader preloader;

        /// <summary>
        /// Counts down once per Update; title music starts on the 20th update. Because it keeps
        /// going below zero, the start fires once.
        /// </summary>
        int musicDelay = 20;

        TitleScreenBubbleRow mainMenuRow;
        TitleScreenBubbleRow loadGameRow;
        TitleScreenBubbleRow debugRow;

        TitleScreenCamController camController;
        SaveGameStructure saveToLoad = null;
        LanguageSelector langSelector;
        MessagePane messagePane;

        /// <summary>
        /// loadedFromDebugMenu, fullPath, mapToLoad and saveToLoad decide which path LoadGameScreen
        /// takes.
        /// </summary>
        bool loadedFromDebugMenu = false;
        bool fullPath = false;
        bool loading = false;
        string mapToLoad = null;

        /// <summary>
        /// X positions read from marker sprites; the rows slide between these three spots.
        /// </summary>
        int offscreenLeft;
        int menuCentre;
        int offscreenRight;

        bool startingNewGame = false;
        bool fading = false;
        bool showingExtraBubbles = false;
        bool controllerConnectedLast;
        /// <summary>
        /// False while the load or options popup is open. That popup's OnRemoveScreen callback sets
        /// it back, and PannedIn waits for it.
        /// </summary>
        bool removedExtraScreens = true;

        /// <summary>
        /// Starts at -96 and rises to -60 once the title music has finished.
        /// </summary>
        float ambienceVolume = -96;

        private enum Menu { Main, LoadGame, Options };
        private Menu currentMenu;

        public TitleScreenMenuController(MenuScreen screen, TextureSprite self)
            : base(screen, self)
        {
            preloader = new Preloader();

            string path = "Menus\\optionScreen";
            optionScreen = new PopupMenuScreen(path, this.CurrentLoadHandle, false);
            optionScreen.ResizeAndReload(TextureHandler._graphics);
            optionScreen.neverReload = true;
            optionScreen.StealsFocus = false;

            loadScreen = new PopupMenuScreen("Menus/loadScreen", this.CurrentLoadHandle, false);
            loadScreen.ResizeAndReload(TextureHandler._graphics);
            loadScreen.neverReload = true;
            loadScreen.StealsFocus = false;

            windAmbience = new Owlboy.ScreenManagement.GameCue("wind_loop");

            // Seeded from the current state so a controller already plugged in produces no message
            // on the first frame.
            controllerConnectedLast = Input.controllerConnected;

            System.GC.Collect(); // at the title screen is probably our best chance to do a garbage collect
            GameInfo.levelName = "TitleScreen";
            AudioManager.StopAllSounds();


            // Music stays silent here; Update starts it after musicDelay runs out.
            AudioManager.StopMusic();
            currentMenu = Menu.Main;
        }
        public override void LoadAdditionalContent()
        {
            base.LoadAdditionalContent();
            // Each sprite looked up by name here is expected in the screen's menu layout with the
            // matching animator type.
            TitleScreenBubble nGame = screen.MenuSprites["Start new game"].MustGetAnimator<TitleScreenBubble>();
            TitleScreenBubble debugGame = screen.MenuSprites["Load premade save"].MustGetAnimator<TitleScreenBubble>();
            TitleScreenBubble options = screen.MenuSprites["Options"].MustGetAnimator<TitleScreenBubble>();
            TitleScreenBubble languages = screen.MenuSprites["Languages"].MustGetAnimator<TitleScreenBubble>();
            TitleScreenBubble exit = screen.MenuSprites["Exit game"].MustGetAnimator<TitleScreenBubble>();
            // The premade-save bubble is left out of the main row; Update adds it when the key
            // combination is held.
            List<TitleScreenBubble> bubbles = new List<TitleScreenBubble> { nGame, options, languages, exit };

            langSelector = screen.MenuSprites["LanguageSelector"].MustGetAnimator<LanguageSelector>();
            messagePane = screen.MenuSprites["MessagePane"].MustGetAnimator<MessagePane>();

            messagePane.SetAnnoyingBubble(screen.MenuSprites["Load premade save"].MustGetAnimator<TitleScreenBubble>());

            // Recorded so Update can detect a language change and relabel the first bubble.
            locale = Localizer.Lang.Language;

            bool hasGames = SaveGameManager.HasSaves();
            if(hasGames) 
            {
                // With existing saves, the first bubble reads "Continue" instead of "Start new
                // game".
                nGame.SetText("Continue");
            }

            TitleScreenBubble debugUnlocks = screen.MenuSprites["Disable debug unlocks"].MustGetAnimator<TitleScreenBubble>();
            TitleScreenBubble debugLoad = screen.MenuSprites["Load from harddrive"].MustGetAnimator<TitleScreenBubble>();
            List<TitleScreenBubble> debugBubbles = new List<TitleScreenBubble>() { debugUnlocks, debugLoad };
            
            debugRow = screen.MenuSprites["DebugMenuRow"].MustGetAnimator<TitleScreenBubbleRow>();
            debugRow.AddBubble(debugBubbles.ToArray());

            mainMenuRow = screen.MenuSprites["MainMenuRow"].MustGetAnimator<TitleScreenBubbleRow>();
            mainMenuRow.AddBubble(bubbles.ToArray());
            
            loadGameRow = screen.MenuSprites["LoadGameRow"].MustGetAnimator<LoadGameRow>();

            camController = screen.MenuSprites["CameraTarget"].MustGetAnimator<TitleScreenCamController>();

            offscreenLeft = screen.MenuSprites["OffscreenLeft"].X;
            offscreenRight = screen.MenuSprites["OffscreenRight"].X;
            menuCentre = screen.MenuSprites["MainMenuRow"].X;

            // The fade is set here and again when the music starts.
            screen.ScreenManager.inGameFade = 1.0f;

            screen.OnUnload = OnMenuUnload;

        }

        /// <summary>
        /// Can run more than once: the camera controller calls it when the logo finishes fading in
        /// and again when the intro is skipped.
        /// </summary>
        public virtual void ShowBubbles()
        {
            this.SetMenuGroup("titlescreen");
            mainMenuRow.Show();
        }

        void OnMenuUnload()
        {
        }

        public override void Update(Sprite parent)
        {
            base.Update(parent);

            // Preloading starts on the first Update and only once.
            if (!preloader.AssetPreloadStarted)
            {
                preloader.PreloadAssets();
            }


            musicDelay--;
            if (musicDelay == 0)
            {
                screen.ScreenManager.inGameFade = 1.0f;
                AudioManager.PlayMusicGround("musicTitlescreen");
            }

            // Runs after the music has started and then stopped, or once fading begins. Rising
            // steps 1 per update from -96 to -60 (36 updates). Fading drops 8 per update back to
            // -96, so from -60 that takes 5 updates. The wind loop is started first if it is not
            // already playing.
            if ((AudioManager.HasMusicGroundStarted() && !AudioManager.IsMusicGroundPlaying()) || fading)
            {
                if (!fading)
                {
                    ambienceVolume = GamedevUtility.Utility.StepTowards(ambienceVolume, 1f, -96 + 36);
                }
                else
                {
                    ambienceVolume = GamedevUtility.Utility.StepTowards(ambienceVolume, 8f, -96);
                }

                if (!windAmbience.IsPlaying())
                {
                    windAmbience.Play();
                }
                windAmbience.SetVolume(ambienceVolume);
            }

            Input input = Input.State;

            // The generic gamepad message is suppressed every frame; the pane below reports
            // changes instead.
            Input.suppressGamepadChangeMessage = true;
            if (Input.controllerConnected)
            {
                // Messages appear only on a change of connection state, tracked through
                // controllerConnectedLast.
                if (!controllerConnectedLast)
                {
                    if (Input.forceMouseAndKeyboard)
                    {
                        messagePane.ShowMessage("Controller connected, but the game is locked to the keyboard.", "To unlock, click the keyboard icon in the bottom right.");
                    }
                    else
                    {
                        messagePane.ShowMessage("", "Controller connected.");
                    }
                }
                controllerConnectedLast = true;
            }
            else
            {
                if (controllerConnectedLast)
                {
                    messagePane.ShowMessage("Controller disconnected.", "Using the mouse and keyboard.");
                }
                controllerConnectedLast = false;
            }


            // Guarded by showingExtraBubbles, so the bubble is added to the row only once.
            if (!showingExtraBubbles && input.KeyHeld(Microsoft.Xna.Framework.Input.Keys.C) &&
                input.KeyHeld(Microsoft.Xna.Framework.Input.Keys.H) &&
                input.KeyHeld(Microsoft.Xna.Framework.Input.Keys.E))
            {
                // Reveal CHEAT DEBUG MODE
                Sprite loadMap = screen.MenuSprites["Load premade save"];
                TitleScreenBubble loadMapBubble = loadMap.MustGetAnimator<TitleScreenBubble>();
                loadMapBubble.show = true;
                this.mainMenuRow.AddBubble(loadMapBubble );

                showingExtraBubbles = true;
            }

            if (showingExtraBubbles)
            {
                // Once revealed, releasing Tab or F8 opens the debug load screen.
                if (input.KeyReleased(Microsoft.Xna.Framework.Input.Keys.Tab))
                {
                    this.OpenFileDialog(false);
                }

                if (input.KeyReleased(Microsoft.Xna.Framework.Input.Keys.F8))
                {
                    this.OpenFileDialog(true);
                }
            }

            // On a language change the first bubble is relabelled, checking for saves again at
            // that moment.
            if (Localizer.Lang.Language != locale)
            {
                TitleScreenBubble nGame = screen.MenuSprites["Start new game"].MustGetAnimator<TitleScreenBubble>();

                locale = Localizer.Lang.Language;
                bool hasGames = SaveGameManager.HasSaves();

                if (hasGames)
                {
                    nGame.SetText("Continue");
                }
                else
                {
                    nGame.SetText("Start new game");
                }
            }

            // The loading flag makes LoadGame run only once after the camera has panned off.
            if (!loading && camController.PannedOff)
            {
                this.LoadGame();
                loading = true;
            }
        }
        public override void OnSelectionChanged()
        {
            base.OnSelectionChanged();
            AudioManager.PlaySound("TitleScreenSelectionChanged", "brightSelection", MenuHoverVolume);
        }
        /// <summary>
        /// Starts a new game on a fixed level; the argument is ignored.
        /// </summary>
        public void StartDemo(object obj)
        {
            this.StartNewGame("DungeonVellie");
        }
        public void StartNewGame(string newGameLevel)
        {
            // A queued map makes later calls do nothing. startingNewGame is later passed on to the
            // loading screen.
            if (mapToLoad != null) { return; }
            this.FadeSoundAndMusic();
            mapToLoad = newGameLevel;
            camController.PanOff();
            startingNewGame = true;
        }
        public void GoToLoadGames(object obj)
        {
            // Ignored until rows and popups have settled; see PannedIn.
            if (!this.PannedIn(20)) { return; }
            AudioManager.PlaySound("TitleScreenEnterMenu", "flutterSelection", 44);

            mainMenuRow.MoveTo(offscreenLeft);
            camController.HideClutter = true;

            LoadScreenController loadController = (LoadScreenController)loadScreen.Controller;
            // The load screen is placed before it is added. Its callbacks are wired afterwards,
            // and removedExtraScreens stays false until that screen reports its removal.
            loadController.Place();
            GameInfo.ScreenManager.AddScreen(loadScreen, -1);

            LoadScreenController loadController2 = (LoadScreenController)loadScreen.Controller;
            loadController2.StartGame = StartNewGame;
            loadController2.LoadGame = LoadGame;
            loadController2.OnPanAway= BackToMainMenu;
            loadController2.OnRemoveScreen = (object useless) => removedExtraScreens = true;
            removedExtraScreens = false;

            this.currentMenu = Menu.LoadGame;
            SetMenuGroup("loadgame");
        }
        public void GoToMelviNex(object obj)
        {
        }
        /// <summary>
        /// Slides the main row off to the left and brings the premade-save row to the centre.
        /// </summary>
        public void GoToDebugSaves(object obj)
        {
            if (!this.PannedIn(20)) { return; }
            AudioManager.PlaySound("TitleScreenEnterMenu", "flutterSelection", 34);

            mainMenuRow.MoveTo(offscreenLeft);
            loadGameRow.MoveTo(menuCentre);
            loadGameRow.Show();

            SetMenuGroup("debugloadgame");
        }

        public void LoadGame(SaveGameStructure save)
        {
            // A save already queued makes later calls do nothing.
            if (saveToLoad != null) { return; }
            this.FadeSoundAndMusic();
            saveToLoad = save;
            camController.PanOff();
        }

        /// <summary>
        /// Returns from any submenu. The main row goes back to the centre, the load row and
        /// language selector go to the right, and the load screen is told to return. Both the load
        /// and options popups call this when they pan away.
        /// </summary>
        public void BackToMainMenu(object obj)
        {
            AudioManager.PlaySound("TitleScreenEnterMenu", "flutterSelection", 34);

            SetMenuGroup("titlescreen");
            mainMenuRow.MoveTo(menuCentre);
            loadGameRow.MoveTo(offscreenRight);
            langSelector.TargetX = offscreenRight;
            LoadScreenController loadController = (LoadScreenController)loadScreen.Controller;
            loadController.ReturnToScreen(null);
            camController.HideClutter = false;


            // HideClutter hides this bubble every frame, so it is shown again here when the debug
            // bubbles are revealed.
            if(showingExtraBubbles)
            {
                screen.MenuSprites["Load from harddrive"].MustGetAnimator<TitleScreenBubble>().show = true;
            }
            this.currentMenu = Menu.Main;
        }

        public void ToggleInput(object obj)
        {
            // Toggling only happens with a controller connected. Setting controllerConnectedLast
            // to match stops Update from adding its own connect or disconnect message on the next
            // frame.
            if (Input.controllerConnected)
            {
                Input.suppressGamepadChangeMessage = true;
                Input.forceMouseAndKeyboard = !Input.forceMouseAndKeyboard;

                if (Input.forceMouseAndKeyboard)
                {
                    messagePane.ShowMessage("Enabled mouse and keyboard.", "To unlock and use a gamepad again, click the icon again.");
                }
                else
                {
                    messagePane.ShowMessage("Enabled controller.", "To use the keyboard, unplug the controller or click the icon again.");
                }

                controllerConnectedLast = true;
            }
            else
            {
                messagePane.ShowMessage("No controller found. Staying in mouse and keyboard mode.", "You might have to set up your gamepad drivers.");
                controllerConnectedLast = false;
            }
        }

        string locale;

        public void GoToLanguages(object obj)
        {
            if (!this.PannedIn(20)) { return; }
            AudioManager.PlaySound("TitleScreenEnterMenu", "flutterSelection", 34);

            // The row starts moving at once, but the menu group switches only after the delay.
            Delay(10, () => SetMenuGroup("language"));
            mainMenuRow.MoveTo(offscreenLeft);
            camController.HideClutter = true;

            // The selector becomes active and slides to the centre; BackToMainMenu sends it back
            // to the right.
            langSelector.active = true;
            langSelector.TargetX = this.menuCentre;
        }

        public void NextLanguage(object obj)
        {
            AudioManager.PlaySound("PauseScreenTabChanged", "tabFlick");
            langSelector.NextLanguage();
        }
        public void PreviousLanguage(object obj)
        {
            AudioManager.PlaySound("PauseScreenTabChanged", "tabFlick");
            langSelector.PreviousLanguage();
        }

        public void GoToOptions(object obj)
        {
            if (!this.PannedIn(20)) { return; }
            AudioManager.PlaySound("TitleScreenEnterMenu", "flutterSelection", 34);

            SetMenuGroup("options");
            mainMenuRow.MoveTo(offscreenLeft);
            camController.HideClutter = true;

            // The options popup is added, then panned in from the left. Its pan-away and removal
            // callbacks return here and clear the popup gate.
            GameInfo.ScreenManager.AddScreen(optionScreen, -1);

            OptionScreenController optionScreenController = (OptionScreenController)optionScreen.Controller;
            optionScreenController.PanInFromLeft();
            optionScreenController.OnPanAway = () => BackToMainMenu(null);
            optionScreenController.OnRemoveScreen = () => removedExtraScreens = true;
            removedExtraScreens = false;

            this.currentMenu = Menu.Options;
        }

        public void ExitGame(object obj)
        {
            if (!this.PannedIn(20)) { return; }
            GameInfo.ScreenManager.Game.Exit();
        }

        /// <summary>
        /// Turns the unlocks off and hides its own bubble.
        /// </summary>
        public void DisableDebugUnlocks(object obj)
        {
            GameInfo.EnableDebugUnlocks = false;
            screen.MenuSprites["Disable debug unlocks"].MustGetAnimator<TitleScreenBubble>().show = false;
        }

        public void LoadFromHarddrive(object obj)
        {
            this.OpenFileDialog(false);
        }

        private void OpenFileDialog(bool loadingASave)
        {
            // Full screen is left before the debug load screen opens.
            if (GameInfo.ScreenManager.IsFullScreen)
            {
                GameInfo.ScreenManager.ToggleFullScreen();
            }

            LoadHandle loadHandle = TextureHandler.CreateAssetCache("debugloadmapscreen", false);
            // The debug screen gets its own asset cache and a reference to this controller.
            Owlboy.Screens.DebugLoadMapScreen debugLoadMapScreen = new Owlboy.Screens.DebugLoadMapScreen(loadHandle, this);
            GameInfo.ScreenManager.AddScreen(debugLoadMapScreen, -1);
        }


        /// <summary>
        /// The name is first tried as a saved game, which is loaded into slot 0. If no save comes
        /// back, it is treated as a map path with fullPath set. Either way slot 0 is used and the
        /// camera pans off. Unlike StartNewGame and LoadGame, there is no queued-request guard and
        /// no audio fade.
        /// </summary>
        public void LoadMapByFileName(string fileName)
        {
            SaveGameManager saveGameManager = new SaveGameManager(null);
            SaveGameStructure save = saveGameManager.GetSavedGame(fileName);
            if (save != null)
            {
                save.saveSlot = 0;
                saveToLoad = save;
            }
            else
            {
                mapToLoad = fileName;
                fullPath = true;
            }
            SaveGameManager.CurrentSlot = 0;
            loadedFromDebugMenu = true;
            camController.PanOff();
        }

        private void LoadGameScreen(object sender, EventArgs e)
        {
            // Called by the loading screen. With no map queued it moves to the saved map,
            // otherwise it creates a new game from mapToLoad.
            int slot = SaveGameManager.CurrentSlot;
            Option<LevelData> preloadedLevelData = preloader.PreloadedLevelData;

            if (mapToLoad == null)
            {

                // Save assets are kept only when the request did not come from the debug menu and
                // no explicit save was chosen.
                bool keepSaveAssets = !loadedFromDebugMenu && saveToLoad == null;

                // Preloaded level data is handed over when the preloader has it, otherwise null.
                LevelCreator.MoveToMap(saveToLoad, slot, null, keepSaveAssets, null, null, false, preloadedLevelData.OrElse(null), Transitions.CircleFade, 1f, null, false);
            }
            else
            {
                LevelCreator.CreateNewGame(mapToLoad, fullPath, slot, null, null, false, false, null, preloadedLevelData.OrElse(null), Transitions.ColorFade, 1f);
            }
        }

        private void LoadGame()
        {
            // Skipped if the title screen is already exiting.
            if (!screen.IsExiting)
            {
                LoadingScreen.Load(GameInfo.ScreenManager, new EventHandler<EventArgs>(LoadGameScreen), true, false, startingNewGame);
            }
        }

        private void FadeSoundAndMusic()
        {
            // Setting fading makes Update drive the wind ambience down to -96.
            fading = true;
            AudioManager.FadeGroundMusic();
            AudioManager.PlaySound("TitleScreenStartNewGame", "sndStartGame", 44);

        }

        /// <summary>
        /// True only when no popup is open, both rows have finished moving and the base check
        /// passes for dist. Rows that are still null, before LoadAdditionalContent, count as
        /// finished.
        /// </summary>
        protected override bool PannedIn(int dist)
        {
            bool subtitlesPannedIn = true;
            if (mainMenuRow != null)
            {
                subtitlesPannedIn = mainMenuRow.FinishedMoving;
            }

            bool buttonsPannedIn = true;
            if (loadGameRow != null)
            {
                buttonsPannedIn = loadGameRow.FinishedMoving;
            }

            return (removedExtraScreens && subtitlesPannedIn && buttonsPannedIn && base.PannedIn(dist));
        }
    }

    /// <summary>
    /// Drives the intro through the sprite the camera follows. ShowingLogo fades in the presents
    /// sprite for 120 updates, then Started moves y to half the view height and fades in the logo.
    /// Skipped jumps straight to the logo. PanningOff fades a black overlay and raises PannedOff.
    /// </summary>
    internal class TitleScreenCamController : MenuSpriteAnimator
    {
        private readonly TextureSprite blackOverlay;
        private readonly float targetY;
        private readonly float maxSpeed;

        TextureSprite logo;
        TextureSprite demoTag;
        TextureSprite dpadPresents;
        TitleScreenMenuController menuController;

        float y;
        int delay;

        public bool HideClutter;

        private enum State { ShowingLogo, Started, Skipped, PanningOff };
        private State CurrentState;

        public bool PannedOff { get; private set; }

        public TitleScreenCamController(MenuScreen screen, TextureSprite self)
            : base(screen, self)
        {
            // A full-view black overlay on the last sprite layer, transparent until PanOff.
            blackOverlay = new TextureSprite(_spriteHandler, "white", 32, 32);
            blackOverlay.LoadTexture();
            blackOverlay.SetDestinationRectBounds(1280, 720);
            blackOverlay.Tint = Color.Black;
            blackOverlay.Alpha = 0f;
            int layerCount = screen.Sprites.SpriteListCount;
            blackOverlay.Layer = screen.Sprites.GetLayer(layerCount - 1);

            targetY = screen.Camera.GetViewRect().Height / 2f;
            maxSpeed = 4f;
            y = self.Y;
            delay = 120;

            // The camera is fixed on this sprite, and Update repositions the sprite through
            // self.Y.
            screen.Camera.setTarget(self);
            screen.Camera.fixTarget();
            screen.Camera.lockX = true;
            screen.Camera.lockY = true;
        }

        public override void LoadAdditionalContent()
        {
            base.LoadAdditionalContent();
            logo = (TextureSprite)screen.MenuSprites["logo"];
            demoTag = (TextureSprite)screen.MenuSprites["demoTag"];
            dpadPresents = (TextureSprite)screen.MenuSprites["dpadPresents"];
            dpadPresents.Alpha = 0f;

            menuController = screen.MenuSprites["MenuController"].MustGetAnimator<TitleScreenMenuController>();

            logo.Alpha = 0f;
            demoTag.Alpha = 0f;
        }

        public void PanOff()
        {
            // Can be entered from any state, including during the intro.
            CurrentState = State.PanningOff;
        }

        public override void Update(Sprite parent)
        {
            base.Update(parent);

            Input input = Input.State;

            switch (CurrentState)
            {
                case State.ShowingLogo:
                    dpadPresents.Alpha = Utility.StepTowards(dpadPresents.Alpha, 0.02f, 1f);
                    delay--;
                    if (delay <= 0)
                    {
                        delay = 45;
                        CurrentState = State.Started;
                    }

                    // Releasing any face button, or the X or Z key, skips the intro. This is
                    // checked even on the frame the delay runs out, so a skip overrides Started.
                    bool skipPressed = input.AReleased || input.BReleased || input.XReleased || input.YReleased ||
                        input.KeyReleased(Microsoft.Xna.Framework.Input.Keys.X) ||
                        input.KeyReleased(Microsoft.Xna.Framework.Input.Keys.Z);
                    if (skipPressed)
                    {
                        menuController.ShowBubbles();
                        CurrentState = State.Skipped;
                    }
                    break;

                case State.Started:
                    dpadPresents.Alpha = Utility.StepTowards(dpadPresents.Alpha, 0.02f, 0f);

                    float distance = Geometry.Distance(y, targetY);
                    // The speed depends on distance: beyond 40 units y moves a fixed 4 per update,
                    // and closer in it eases 6% of the gap. For example, at 200 away it steps 4,
                    // and at 36 away it moves about 2.2.
                    if (distance * 0.1f < maxSpeed)
                    {
                        y = Utility.EaseTowards(y, 0.06f, targetY);
                    }
                    else
                    {
                        y = Utility.StepTowards(y, maxSpeed, targetY);
                    }

                    if (y - targetY < 2f)
                    {
                        float oldLogoAlpha = logo.Alpha;
                        logo.Alpha = Utility.StepTowards(logo.Alpha, 0.02f, 1f);
                        // Bubbles are shown only on the update the logo alpha first reaches
                        // exactly 1.
                        if (oldLogoAlpha != 1f && logo.Alpha == 1f)
                        {
                            menuController.ShowBubbles();
                        }
                    }

                    // Here X is checked while held, not on release as during ShowingLogo.
                    if (input.X)
                    {
                        menuController.ShowBubbles();
                        CurrentState = State.Skipped;
                    }
                    break;

                case State.Skipped:
                    y = Utility.EaseTowards(y, 0.1f, targetY);
                    dpadPresents.Alpha = 0f;
                    logo.Alpha = Utility.StepTowards(logo.Alpha, 0.02f, 1f);
                    break;

                case State.PanningOff:
                    dpadPresents.Alpha = Utility.StepTowards(dpadPresents.Alpha, 0.04f, 0f);
                    blackOverlay.Alpha = Utility.StepTowards(blackOverlay.Alpha, 0.02f, 1f);
                    // At 0.02 per update the overlay takes 50 updates from 0 before PannedOff is
                    // set.
                    if (blackOverlay.Alpha >= 1f)
                    {
                        PannedOff = true;
                    }
                    break;
            }

            // y is truncated to whole pixels when applied to the sprite.
            self.Y = (int)y;

            if (HideClutter)
            {
                // The logo fades out at 0.06 per update. In Skipped the state step adds 0.02, so
                // the net change is -0.04 per update.
                logo.Alpha = Utility.StepTowards(logo.Alpha, 0.06f, 0f);
                // The debug bubbles are hidden every frame while clutter is hidden; BackToMainMenu
                // shows them again.
                screen.MenuSprites["Load from harddrive"].MustGetAnimator<TitleScreenBubble>().show = false;
                screen.MenuSprites["Disable debug unlocks"].MustGetAnimator<TitleScreenBubble>().show = false;
            }
        }
    }
}
