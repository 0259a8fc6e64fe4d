/*
 * Runs the in-game screen for one level. The constructors build a Level and its content manager.
 * Initialize wires the level's layers, then calls LoadContentMethod to load the level, particles,
 * textures and music. After that, Update and Draw run each frame. Update advances events,
 * collision, registered pre- and post-update actions and sprites, and steps a manual screen fade
 * set up by SetScreenFlashEffect and related methods. Draw renders live, or copies the game
 * surface into a render target and redraws that copy, rotated by DrawAngle; shared state in
 * GameInfo, Input and the static MusicPlayer links the screen to the rest of the game, and
 * MusicPlayer forwards song control to AudioManager.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Owlboy.GameMovements;
using Owlboy.GameMovements.ParticleMovements;
using Owlboy.GameMovements.Movements;
using Owlboy.Localization;
using Owlboy.ScreenManagement;
using GamedevUtility;

namespace Owlboy.Screens
{
    public class MainGameFrame : GameScreen
    {
        /// <summary>
        /// Reads the global GameInfo.levelName, which every constructor overwrites, so the value is
        /// shared by all instances rather than stored per screen.
        /// </summary>
        public string LevelName => GameInfo.levelName;
        public SpriteHandler Sprites;
        public Option<LevelData> LevelData = new Option<LevelData>();
        public Sprite SavedHeroSprite;
        public Sprite CameraSprite;
        public bool PlayerFlyAtStart;
        public string CarriedGunnerAtStart;
        public string doorToSpawnAt;

        /// <summary>
        /// These hold the same SpriteList objects as the level; Initialize copies them from the
        /// level, and LoadContentMethod assigns them back onto it.
        /// </summary>
        public SpriteList layer1, speechBubbleLayer, mouseLayer;

        private ContentManager content;
        private Level level;
        private readonly FPSCounter counter;
        private CameraMovement camera;
        private TextureSprite hero;

        private KeyboardState lastKeyboard;

        /// <summary>
        /// After CacheScreen runs, lastInertFrame refers to the same object as
        /// lastInertFrameTarget, so disposing either one affects both.
        /// </summary>
        private Texture2D lastInertFrame;
        private RenderTarget2D lastInertFrameTarget;
        /// <summary>
        /// When both of these are true, Draw reuses the stored frame instead of drawing the sprites
        /// again.
        /// </summary>
        private bool currentlyInactive = false;
        private bool cachedScreen = false;
        /// <summary>
        /// Remembers whether the post shader was on when CacheScreen switched it off, so that
        /// DrawScreenNormally can turn it back on.
        /// </summary>
        private bool temporarilyDisabledPostShader = false;

        /// <summary>
        /// Alpha (0–255) of the colored overlay drawn over the frame; Update moves it by
        /// backBufferColorFadePerStep each tick.
        /// </summary>
        private byte manualFade = 0;
        private Color currentBackBufferColor;
        /// <summary>
        /// True makes Update lower manualFade toward 0, so the overlay fades out; false raises it
        /// toward 255.
        /// </summary>
        private bool fadePositive = false;
        /// <summary>
        /// Amount added to or subtracted from manualFade each tick; 0 stops the fade, and Update
        /// resets it to 0 once the end value is reached.
        /// </summary>
        public byte backBufferColorFadePerStep;
        public bool DebugLevelSelected = false;
        public bool Deactivated = false;
        public bool OnlyEvents = false;
        public bool ContinueMusic = false;
        private float m_skipAlpha = 0f;
        public bool LoadedSuccessfully = false;

        public Color BackBufferColor
        {
            get { return currentBackBufferColor; }
            set { currentBackBufferColor = value; }
        }
        public int ScreenFade
        {
            get { return manualFade; }
            // The int is cast to byte, so values outside 0–255 wrap: 256 becomes 0 and 300 becomes
            // 44.
            set { manualFade = (byte)value; }
        }
        public float SkipOverlayAlpha
        {
            get
            {
                return m_skipAlpha;
            }
            set
            {
                m_skipAlpha = value;
            }
        }

        private static LoadHandle CreateHandle()
        {
            // Each screen gets its own "maingame" asset cache, which UnloadGraphicsContent
            // releases through this.LoadHandle.
            return TextureHandler.CreateAssetCache("maingame");
        }

        /// <summary>
        /// Callbacks that run every tick around Sprites.Update; they are created lazily and never
        /// cleared, so each action runs for the rest of the screen's life.
        /// </summary>
        List<System.Action> PreUpdateActionList;
        List<System.Action> PostUpdateActionList;

        /// <summary>
        /// Resumes the map stored in the current player info. InitDefaultValues first builds the
        /// level with a null file name, so the name is filled in afterwards.
        /// </summary>
        public MainGameFrame() : base(CreateHandle())
        {
            InitDefaultValues(null);
            level.fileName = level.CurrentPlayerInfo.mapfileName;
            GameInfo.levelName = level.CurrentPlayerInfo.mapfileName;
            PlayerFlyAtStart = false;
            level.MainGameFrame = this;
        }

        public MainGameFrame(string levelFileName) : base(CreateHandle())
        {
            InitDefaultValues(levelFileName);
            GameInfo.levelName = levelFileName;
            level.CurrentPlayerInfo.mapfileName = levelFileName;
            PlayerFlyAtStart = false;
            level.MainGameFrame = this;
        }
        

        /// <summary>
        /// Keeps the hero sprite so level loading can reuse it, and records the level name in both
        /// GameInfo and the player info.
        /// </summary>
        public MainGameFrame(string levelFileName, Vector2 heroPosition, Sprite savedHeroSprite) : base(CreateHandle())
        {
            InitDefaultValues(levelFileName);
            GameInfo.levelName = levelFileName;
            SavedHeroSprite = savedHeroSprite;
            PlayerFlyAtStart = false;
            level.CurrentPlayerInfo.mapfileName = GameInfo.levelName;
            level.MainGameFrame = this;
        }
        
        /// <summary>
        /// Resets global audio, debug and padding state, then creates the Level that every later
        /// step reads; this must run before any other use of level.
        /// </summary>
        private void InitDefaultValues(string fileName, ScreenManager screen = null)
        {
            // load changed event dialogue if it should be reloaded
            if (Localizer.ReloadEventTranslations)
            {
                // Setting the language to its current value forces the event dialogue translations
                // to load again.
                Localizer.Lang.SetLanguage(Localizer.Lang.Language);
                Localizer.ReloadEventTranslations = false;
            }

            AudioManager.ClearScreenIgnores();
            InterruptsTimedMusic = false;

            GameInfo.DebugStrings.Clear();

            GameInfo.ScreenManager.RequestDefaultScreenPadding();

            if (content == null)
            {
                content = GameInfo.ScreenManager.GenContentManager();
            }
            // Input.ActiveLevel and Sprites are pointed at this new level straight away, so input
            // handling and sprite access refer to the level being loaded.
            level = new Level(this, content) { fileName = fileName };
            Owlboy.GameMovements.Input.ActiveLevel = level;
            Sprites = level.sprites;

            TransitionOnTime = TimeSpan.FromSeconds(1.0);
            TransitionOffTime = TimeSpan.FromSeconds(0.5);
            transitionType = Transitions.CircleFade;

            level.CurrentPlayerInfo.addedMaxHealth = 0;
            level.CurrentPlayerInfo.GunnerHealth = 0;
            // Both handlers run when the screen closes: sounds stop unless the hero keeps music on
            // death, and dropped coins are collected.
            OnClose += StopSounds;
            OnClose += FetchDroppedCoins;
        }

        /// <summary>
        /// One player shared by every MainGameFrame, so song state carries over from one level
        /// screen to the next.
        /// </summary>
        public static MusicPlayer MusicPlayer = new MusicPlayer();

        private void FetchDroppedCoins()
        {
            level.CoinMaker.PickUpDroppedCoins();
        }

        private void StopSounds()
        {
            // When the hero's ContinueMusicOnDeath is set, closing the screen leaves the current
            // sounds and song playing.
            if (!level.heroMove.ContinueMusicOnDeath)
            {
                AudioManager.StopAllSounds();
                if (MusicPlayer.IsPlaying)
                {
                    MusicPlayer.StopSong();
                }
            }
        }

        public void DebugDelete(TextureSprite spr)
        {
            spr.destroy();
        }

        public override void Initialize()
        {
            base.Initialize();
            // The post shader starts off; Update and the caching code switch it later.
            UsePostShader = false;

            // connect the created layers in the level to the screen
            speechBubbleLayer = level.speechBubbleLayer;
            mouseLayer = level.mouseLayer;
            layer1 = level.layer1;
            GameInfo.minimapCoords = Rectangle.Empty;

            currentBackBufferColor = new Color(0, 0, 0, 0);

            // Registers the layers under these names so other code can look them up by name.
            level.layerDictionary.Add("speechBubbleLayer", speechBubbleLayer);
            level.layerDictionary.Add("realSpriteLayer", layer1);

            Owlboy.GameMovements.Input.InitLockOnSystem(level);

            // Loads the level; LoadedSuccessfully is set only at the end of that method, so the
            // GUI screen is added only after every load step has finished.
            LoadContentMethod();

            if (LoadedSuccessfully)
                ScreenManager.AddScreen(level.ScreenGui, 1);

            //Keep memory clean
            GC.Collect();
            // The second collection reclaims objects whose finalizers ran during
            // WaitForPendingFinalizers.
            GC.WaitForPendingFinalizers();
            GC.Collect();
        }


        public override void LoadGraphicsContent(bool loadAllContent)
        {
            // The cached-frame target is recreated only if one already existed, so it matches the
            // current surface size after a reload.
            if (lastInertFrameTarget != null)
                lastInertFrameTarget = CloneScreen();
            ScreenManager.SpriteBatch.resize(ScreenManager);
        }

        /// <summary>
        /// Creates an empty render target the size of gameSurface under this screen's asset handle;
        /// CacheScreen copies the pixels into it later.
        /// </summary>
        private RenderTarget2D CloneScreen()
        {
            RenderTarget2D cloned_target = ScreenManager.gameSurface;
            return TextureHandler.GenerateRenderTarget(cloned_target.Width, cloned_target.Height, this.LoadHandle);
        }
        private void LoadContentMethod()
        {
            if (content == null)
            {
                content = ScreenManager.GenContentManager();
            }
            // The particle manager must exist before LoadLevel; its systems are created only after
            // the level has populated it.
            Sprites.ParticleManager = new ParticleManager(layer1);


            camera = level.cam;

            level.spriteLayer = layer1;
            level.speechBubbleLayer = speechBubbleLayer;

            LevelCreator.LoadLevel(level, this, content, ref hero, LevelData);

            Sprites.ParticleManager.CreateParticleSystems();


            // The sprite batch uses this level's camera from here on, and fixTarget settles the
            // camera before textures load.
            ScreenManager.SpriteBatch.Camera = camera;
            camera.fixTarget();
            Sprites.LoadTextures();

            if (GameInfo.musicEnabled && !ContinueMusic)
            {
                // dontFadeInMusic picks one of two start values, which is passed as the second
                // argument to PlayMusicGround.
                int fadeIn = level.dontFadeInMusic ? 4 : -96;
                // A track is started only when one is named and it differs from the current one,
                // so a level using the same music keeps it playing without a restart.
                if (GameInfo.groundMusic != "" && GameInfo.groundMusic != AudioManager.CurrentMusicGround())
                    AudioManager.PlayMusicGround(GameInfo.groundMusic, fadeIn, 4f, 0.5f, 0.5f);

                if (GameInfo.flyingMusic != "" && GameInfo.flyingMusic != AudioManager.CurrentMusicFlying())
                    AudioManager.PlayMusicFlying(GameInfo.flyingMusic, AudioManager.MinVolume, AudioManager.MinVolume, 0.5f, 0.5f);
            }
            level.ticks = 0;
            level.sprites = Sprites;

            // Applies the padding that InitDefaultValues requested through
            // RequestDefaultScreenPadding.
            ScreenManager.UseRequestedScreenPadding();
            base.LoadGraphicsContent(true);
            LoadedSuccessfully = true;
        }

        public override void ResizeAndReload(GraphicsDevice device)
        {
            Sprites.ResizeAndReload(device);
            // Only the disposed objects are released here; CacheScreen sees IsDisposed and creates
            // a new target the next time it runs.
            if (lastInertFrame != null)
                lastInertFrame.Dispose();
            if (lastInertFrameTarget != null)
                lastInertFrameTarget.Dispose();
        }

        public override void UnloadGraphicsContent(bool unloadAllContent)
        {
            Sprites.unload();
            content.Unload();
            TextureHandler.UnloadTextures(this.LoadHandle);
            base.UnloadGraphicsContent(unloadAllContent);
        }
        public void AddPreUpdateAction(System.Action action)
        {
            if (PreUpdateActionList == null)
                PreUpdateActionList = new List<System.Action>();

            // Adding an action from inside a running action changes the list while Update loops
            // over it, and the foreach then throws.
            PreUpdateActionList.Add(action);
        }
        public void AddPostUpdateAction(System.Action action)
        {
            if (PostUpdateActionList == null)
                PostUpdateActionList = new List<System.Action>();

            PostUpdateActionList.Add(action);
        }

        public override void Update(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
            #region Timestamp

            // base.Update runs before the Deactivated check, so screen transitions still advance
            // while gameplay is frozen.
            base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);

            Stopwatch componentWatch = Stopwatch.StartNew();

            if (Deactivated)
                return;

            // Gameplay runs only while this screen is uncovered, has focus and has not been
            // removed; otherwise the else branch may interrupt the music.
            if (!coveredByOtherScreen && !otherScreenHasFocus && !removed && !Deactivated )
            {
                currentlyInactive = false;
                // Clearing cachedScreen makes Draw render live again.
                cachedScreen = false;

                try
                {
                    UpdateCheats();
                    if (MusicPlayer.IsInterrupted)
                    {
                        // Uses the same reason string that the else branch passes to
                        // InterruptedByOtherScreen.
                        MusicPlayer.Resume("coveredbyotherscreen");
                    }
                    // relay input
                    level.ticks++;


                    Owlboy.GameMovements.Input.camera = camera;
                    Owlboy.GameMovements.Input input = Owlboy.GameMovements.Input.State;
                    // Events stop advancing once the screen is exiting.
                    if (!IsExiting)
                        level.gameEvents.update(gameTime);


                    // With OnlyEvents set, collision, update actions and sprites freeze while game
                    // events keep running.
                    if (!OnlyEvents)
                    {
                        // relay input
                        level.col.Update();

                        if(PreUpdateActionList != null)
                        {
                            foreach(System.Action action in PreUpdateActionList)
                            {
                                action.Invoke();
                            }
                        }

                        Sprites.Update(gameTime);

                        if(PostUpdateActionList != null)
                        {
                            foreach (System.Action action in PostUpdateActionList)
                            {
                                action.Invoke();
                            }
                        }

                    }

                    // Clearing exitGame right away keeps the exit and title-screen load from being
                    // started again on later ticks.
                    if (GameInfo.exitGame)
                    {
                        ResetStaticVariables();
                        GameInfo.exitGame = false;
                        transitionType = Transitions.ColorFade;
                        this.ExitScreen();
                        LoadingScreen.Load(ScreenManager, LoadGameOverScreen);
                    }

                    // While RB or F is held, the cooldown drops by one each tick down to 0.
                    // Releasing both sets it back to 30, so 30 held ticks bring it to 0.
                    if (input.RB || Owlboy.GameMovements.Input.State.KeyHeld(Keys.F))
                    {
                        if (level.skipDialogueCooldown > 0)
                            --level.skipDialogueCooldown;
                    }
                    else
                    {
                        level.skipDialogueCooldown = 30;
                    }

                    if (level.heroMove.active && level.CurrentPlayerInfo.currentHealth < 0) // disable post shader because hero died.
                        this.UsePostShader = false;

                    //fade back buffer color
                    if (backBufferColorFadePerStep > 0)
                    {
                        // Each branch checks one step ahead and snaps to the end value. Fading up
                        // by 51 from 200 gives 251; since 251 + 51 ≥ 255, it snaps to 255 and the
                        // step becomes 0. Fading down by 51 from 60 gives 9; since 9 − 51 ≤ 0, it
                        // snaps to 0.
                        if (fadePositive)
                        {
                            if (manualFade != 0)
                            {
                                manualFade -= backBufferColorFadePerStep;

                                //clamp
                                if (manualFade - backBufferColorFadePerStep <= 0)
                                {
                                    backBufferColorFadePerStep = 0;
                                    manualFade = 0;
                                }
                            }
                        }
                        else if (manualFade != 255)
                        {
                            manualFade += backBufferColorFadePerStep;

                            //clamp
                            if (manualFade + backBufferColorFadePerStep >= 255)
                            {
                                backBufferColorFadePerStep = 0;
                                manualFade = 255;
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    // Any exception in gameplay is logged and shown through the screen manager
                    // instead of being passed up to the caller.
                    GameInfo.AddLog("Crash in gameplay screen:\n" + e?.ToString());
                    GameInfo.ScreenManager.ShowError(e, level);
                }
            }
            else
            {
                // The music is interrupted when the game window is not active or when AudioManager
                // decides the current screen stack calls for it.
                bool doInterrupt = !GameInfo.ScreenManager.Game.IsActive;
                doInterrupt |= AudioManager.ShouldInterrupt(ScreenManager.GetScreens());
                if (doInterrupt)
                {
                    MusicPlayer.InterruptedByOtherScreen("coveredbyotherscreen");
                }
            }

            componentWatch.Stop();
            #endregion
        }

        private void UpdateCheats()
        {
            var input = Owlboy.GameMovements.Input.State;
            // C, H and E held at the same time switch cheats on once, both globally and on the
            // hero's movement; the chime plays only on that first switch.
            if (input.KeyHeld(Keys.C) && input.KeyHeld(Keys.H) && input.KeyHeld(Keys.E) && !GameInfo.CheatsEnabled)
            {
                AudioManager.PlaySound("HeroCheatChime", "sndChimes");
                GameInfo.CheatsEnabled = true;
                level.heroMove.cheats = true;
            }

            if (level != null && level.hero != null && level.heroMove != null)
            {
                // While either flag is set, cheat input is checked every tick.
                if (level.heroMove.cheats || GameInfo.CheatsEnabled)
                    level.heroMove.CheckCheat(level.hero);
            }
        }

        /// <summary>
        /// Method to keep static variables at standard values
        /// </summary>
        private void ResetStaticVariables()
        {
            // These static firing-range counters would otherwise carry over into the next level.
            FiringRangeManager.targetsRemaining = 0;
            FiringRangeManager.currentTime = 0.0f;
            if(level.FlameParticles != null)
            {
                level.FlameParticles.DestroyParticles();
            }
        }

        public void GoToTitleScreenInstant()
        {
            // A zero off time makes the exit transition finish at once.
            TransitionOffTime = TimeSpan.Zero;
            ExitScreen();
            LoadingScreen.Load(ScreenManager, LoadGameOverScreen);
        }

        /// <summary>
        /// Loads the title menu rather than a game-over view. It uses a new "intro" cache because
        /// this screen's handle is released when the screen closes.
        /// </summary>
        protected void LoadGameOverScreen(object sender, EventArgs e)
        {
            // create a new loaded handle for the title screen since current one has been closed.
            LoadHandle new_handle = TextureHandler.CreateAssetCache("intro");
            ScreenManager.AddScreen(new MenuScreen("Menus/titleScreen", new_handle), -1);
        }

        public void SetScreenFlashEffect(Color flashColor, float alpha, float alphaPerStep)
        {
            if (GameInfo.Options.DisableFlash)
            {
                return;
            }

            // A new flash replaces the current overlay only if it is at least as strong. With the
            // fade at 100, alpha 0.3 (76.5) is ignored, while 0.5 (127) takes over.
            if (ScreenFade <= alpha * 255)
            {
                BackBufferColor = flashColor;
                alpha = Utility.Clamp(alpha, 0f, 1f);
                ScreenFade = (int)(alpha * 255.0f);
                // alphaPerStep is turned into a byte step: 0.1 gives 25. Its sign only picks the
                // direction, and a positive value makes the overlay fade out.
                backBufferColorFadePerStep = (byte)(Utility.Abs(alphaPerStep) * 255.0f);

                fadePositive = (alphaPerStep > 0f);
            }
        }

        /// <summary>
        /// Does the same as SetScreenFlashEffect but skips the DisableFlash option check.
        /// </summary>
        public void ForceScreenFlashEffect(Color flashColor, float alpha, float alphaPerStep)
        {
            if (ScreenFade <= alpha * 255)
            {
                BackBufferColor = flashColor;
                alpha = Utility.Clamp(alpha, 0f, 1f);
                ScreenFade = (int)(alpha * 255.0f);
                backBufferColorFadePerStep = (byte)(Utility.Abs(alphaPerStep) * 255.0f);

                fadePositive = (alphaPerStep > 0f);
            }
        }

        /// <summary>
        /// Changes the speed and direction of the current fade without changing its color or alpha.
        /// </summary>
        public void SetFadeSpeed(float alphaPerStep)
        {
            backBufferColorFadePerStep = (byte)(Utility.Abs(alphaPerStep) * 255.0f);
            fadePositive = (alphaPerStep > 0f);
        }

        public override void CreateRenderTargets(GameTime gameTime)
        {
            try {
                // If Begin throws, the batch is ended and begun again, so the sprites always
                // create their render targets inside an open batch.
                ScreenManager.SpriteBatch.Begin(ScaledSpriteBatch.SpriteSortMode, BlendState.NonPremultiplied, SamplerState.PointClamp, DepthStencilState.Default, RasterizerState.CullNone);
            }
            catch (Exception)
            {
                ScreenManager.SpriteBatch.End();
                ScreenManager.SpriteBatch.Begin(ScaledSpriteBatch.SpriteSortMode, BlendState.NonPremultiplied, SamplerState.PointClamp, DepthStencilState.Default, RasterizerState.CullNone);
            }
            
            base.CreateRenderTargets(gameTime);

            Sprites.CreateRenderTargets(ScreenManager.SpriteBatch);

            ScreenManager.SpriteBatch.End();
        }

        public override void Draw(GameTime gameTime)
        {
            Stopwatch watch = Stopwatch.StartNew();
            // Any nonzero angle sends Draw through the cached path, which redraws and caches the
            // frame each time so the rotated copy stays current.
            bool rotating = DrawAngle != 0f;
            // Cache screen while game is paused so that we don't have to redraw the
            // same frame over and over for no reason. Also, use cached screen while
            // rotating.
            if ((currentlyInactive && cachedScreen) || rotating)
            {
                if (lastInertFrameTarget == null || lastInertFrameTarget.IsDisposed || rotating)
                {
                    DrawScreenNormally();
                    CacheScreen();
                }
                DrawCachedScreen();
            }
            else
            {
                // The first frame drawn while inactive is stored right away, so later frames can
                // reuse it.
                DrawScreenNormally();
                if (currentlyInactive && !cachedScreen && !cachedScreen)
                {
                    CacheScreen();
                    DrawCachedScreen();
                }
            }
            watch.Stop();
        }

        private void DrawScreenNormally()
        {
            if (temporarilyDisabledPostShader)
            {
                // Restores the post shader that CacheScreen switched off.
                UsePostShader = true;
            }

            ScreenManager.SpriteBatch.Camera = camera;
            ScreenManager.SpriteBatch.fixRoomSize(false);

            // Clearing to the level's backdrop color fills any area the sprites don't cover.
            ScreenManager.GraphicsDevice.Clear(level.backdropColor);

            ScreenManager.SpriteBatch.Begin(ScaledSpriteBatch.SpriteSortMode, BlendState.NonPremultiplied, SamplerState.PointClamp, DepthStencilState.Default, RasterizerState.CullNone);

            Sprites.Draw(ScreenManager.SpriteBatch);

            // addSides runs after the sprites and before End, so it draws on top of the level
            // inside the same batch.
            ScreenManager.SpriteBatch.addSides();

            ScreenManager.SpriteBatch.End();

            // A positive TransitionPosition means the screen is fading in or out.
            if (TransitionPosition > 0)
            {
                bool doScreenFade;
                if (level == null || level.heroMove == null)
                {
                    doScreenFade = true;
                }
                else
                {
                    // When the hero keeps music on death, the in-game fade value is left
                    // unchanged.
                    doScreenFade = !level.heroMove.ContinueMusicOnDeath;
                }

                if (doScreenFade)
                {
                    if (IsExiting)
                    {
                        // While exiting, the in-game fade follows the transition alpha, scaled
                        // from 0–255 to 0–1.
                        float inGameFadeAlpha = (float)TransitionAlpha / 255;
                        ScreenManager.inGameFade = inGameFadeAlpha;
                    }
                    else
                    {
                        ScreenManager.inGameFade = 1f;
                    }
                }
                switch (transitionType)
                {
                    case Transitions.CircleFade:
                        //Scale the circlefade to always be at the center of the hero, regardless of resolution settings
                        Vector2 scaledHeroPos = new Vector2();
                        // Centers the circle on the hero's collision box, 10 units above its
                        // middle. A box at (100, 50) sized 20×40 gives (110, 60) before scaling to
                        // screen coordinates.
                        Vector2 heroPos = new Vector2(hero.collisionRect.X + hero.collisionRect.Width / 2, hero.collisionRect.Y + hero.collisionRect.Height / 2 - 10);
                        ScreenManager.SpriteBatch.ScaleVector2(ref scaledHeroPos, heroPos);
                        ScreenManager.CircleFade(TransitionAlpha, scaledHeroPos);
                        break;
                    case Transitions.ColorFade:
                        // The alpha is inverted, so the black overlay gets stronger as
                        // TransitionAlpha falls.
                        ScreenManager.FadeBackBufferToBlack(255 - TransitionAlpha);
                        break;
                    case Transitions.ColorFadeWhite:
                        ScreenManager.FadeBackBufferToWhite(255 - TransitionAlpha);
                        break;
                }
            }
            // The flash or fade overlay is drawn after the transition effect, using the stored
            // color with manualFade as its alpha.
            if (manualFade > 0)
            {
                ScreenManager.FadeBackBufferToColor(new Color(currentBackBufferColor.R, currentBackBufferColor.G, currentBackBufferColor.B, manualFade));
            }
            if (SkipOverlayAlpha > 0f)
            {
                // The skip overlay is black, with its alpha clamped to 0–1.
                var alpha = Utility.Clamp(SkipOverlayAlpha, 0f, 1f);
                ScreenManager.FadeBackBufferToColor(new Color(0f, 0f, 0f, alpha));
            }
        }

        private void DrawCachedScreen()
        {
            ScaledSpriteBatch sb = ScreenManager.SpriteBatch;
            RenderTarget2D cloned_target = ScreenManager.gameSurface;
            Texture2D source_texture = cloned_target;
            int width = source_texture.Width;
            int height = source_texture.Height;
            // The destination is placed at the surface center and the origin below is also the
            // center. On a 640×360 surface both are (320, 180), so an unrotated frame covers the
            // surface exactly and a rotated one turns about its middle.
            Rectangle destination = new Rectangle(width / 2, height / 2, width, height);

            if (cachedScreen)
            {
                ScreenManager.SpriteBatch.Camera = camera;
                ScreenManager.SpriteBatch.fixRoomSize(false);
                // The frame is drawn only when a cached copy exists; the surface is cleared to
                // black first, so corners left uncovered by a rotated frame show black.
                sb.GraphicsDevice.Clear(Color.Black);
                sb.Begin(SpriteSortMode.Immediate, BlendState.NonPremultiplied, SamplerState.PointClamp, DepthStencilState.Default, RasterizerState.CullNone);

                // Draw the inert frame
                sb.DrawIgnoreScaleAndCamera(
                    lastInertFrame, //the texture
                    destination, //position on the screen
                    null, // the source rectangle
                    Color.White, //color
                    DrawAngle, //Rotating by our specified angle
                    new Vector2(width / 2f, height / 2f), // Origin, so that it rotates around the center
                    SpriteEffects.None,
                    0f //Layer
                    );

                sb.End();
            }
        }

        private float m_drawAngle = 0f;
        public float DrawAngle
        {
            get
            {
                return m_drawAngle;
            }
            set
            {
                m_drawAngle = value;
            }
        }

        private void CacheScreen()
        {
            // The target is recreated if it was never made or was disposed, for example by
            // ResizeAndReload.
            if (lastInertFrameTarget == null || lastInertFrameTarget.IsDisposed)
                lastInertFrameTarget = CloneScreen();

            ScaledSpriteBatch sb = ScreenManager.SpriteBatch;

            // Store the last game state.
            RenderTarget2D cloned_target = ScreenManager.gameSurface;
            Texture2D source_texture = cloned_target;
            Rectangle source_rectangle = new Rectangle(0, 0, source_texture.Width, source_texture.Height);

            sb.Begin(SpriteSortMode.Immediate, BlendState.NonPremultiplied, SamplerState.PointClamp, DepthStencilState.Default, RasterizerState.CullNone);

            // The first pass copies the finished gameSurface into the cache target.
            sb.GraphicsDevice.SetRenderTarget(lastInertFrameTarget);
            sb.GraphicsDevice.Clear(Color.Black);

            sb.DrawIgnoreScaleAndCamera(
                source_texture, //the texture
                source_rectangle, //position on the screen
                Color.White //color
            );

            sb.End();

            var output = lastInertFrameTarget;
            // The second pass binds gameSurface again and draws the cached copy back onto it, so
            // the surface holds the frame once more.
            sb.GraphicsDevice.SetRenderTarget(cloned_target);
            sb.GraphicsDevice.Clear(Color.Black);

            sb.Begin(SpriteSortMode.Immediate, BlendState.NonPremultiplied, SamplerState.PointClamp, DepthStencilState.Default, RasterizerState.CullNone);

            sb.DrawIgnoreScaleAndCamera(
                output, //the texture
                source_rectangle, //position on the screen
                Color.White //color
            );

            sb.End();

            lastInertFrame = output;
            cachedScreen = true;

            // The post shader is switched off while the cached frame is shown; DrawScreenNormally
            // turns it back on.
            temporarilyDisabledPostShader = UsePostShader;
            UsePostShader = false;
        }
    }

    /// <summary>
    /// Wraps AudioManager's song state and controls; most members forward straight to AudioManager.
    /// </summary>
    public class MusicPlayer
    {
        public bool IsPlaying
        {
            get { return AudioManager.IsSongPlaying; }
        }
        public bool IsFinished
        {
            get { return AudioManager.IsSongFinished; }
        }
        public bool IsPaused
        {
            get { return AudioManager.IsSongPaused; }
        }
        public bool IsInterrupted
        {
            get { return AudioManager.IsSongInterrupted; }
        }

        public void PlaySong(LoadHandle handle, string songName, float volume = 1.0f)
        {
            Microsoft.Xna.Framework.Media.Song t = TextureHandler.GetSong(songName, handle);
        }

        public void ForcePlayPosition(int ticks)
        {
        }

        public Option<int> PlayPositionInTicks
        {
            get
            {
                return AudioManager.PlayPositionInTicks;
            }
        }

        public void SetMasterVolume(float vol)
        {
            // Do nothing
        }

        public void SetGlobalMusicVolume(float vol)
        {
            // Do nothing
        }

        public void SetVolume(float vol)
        {
            AudioManager.SetSongVolume(vol);
        }

        public float GetVolume()
        {
            return AudioManager.GetSongVolume();
        }

        public void Resume(string reason)
        {
            AudioManager.ResumeSong(reason);
        }

        /// <summary>
        /// MainGameFrame.Update passes the same reason string here as it later passes to Resume.
        /// </summary>
        public void InterruptedByOtherScreen(string reason)
        {
            AudioManager.InterruptSong(reason);
        }

        public void PauseSong()
        {
            AudioManager.PauseSong();
        }

        public void StopSong()
        {
            AudioManager.StopSong();
        }
    }
}
