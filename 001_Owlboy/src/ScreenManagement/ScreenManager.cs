/*
 * Keeps an ordered stack of game screens and drives them as a drawable game component. Each update
 * refreshes audio, eases the master volume when the window loses focus, handles debug key chords
 * and input, then walks a snapshot of enabled screens from top to bottom, telling each one whether
 * a screen above covers it or has taken focus. Each draw renders every visible screen from bottom
 * to top into a padded off-screen surface, sometimes through a screen's post effect, then scales
 * that surface onto the back buffer with black bars. Debug text and a queue of toast messages go
 * on top. Full-screen toggles wait for the next draw and confirm dialogs for the next update, and
 * most access to the screen list takes a lock on it.
 */
using System;
using System.IO;
using System.Diagnostics;
using System.Threading;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Text;
using System.Linq;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Content;
using System.Runtime.InteropServices;

using GamedevUtility;
using Owlboy;
using Owlboy.Screens;
using Owlboy.GameMovements;
using Owlboy.SavedGames;
using Owlboy.ScreenManagement;
using Microsoft.Xna.Framework.Media;
using SDL2;

namespace Owlboy.ScreenManagement
{

    // Manages the game screens and draws them to the window
    public class ScreenManager : DrawableGameComponent
    {
        public static Vector2 Resolution;
        public enum Stretch
        {
            Always,
            Never,
            Toggle,
        }

        public static Stretch StretchMode = Stretch.Always;

        /// <summary>
        /// When true, releasing F10 during Update leaves full screen and opens the troubleshooting
        /// help page from the Data folder.
        /// </summary>
        public bool IsTroubleshootingButtonEnabled;

        public Game Game 
        {
            get { return base.Game; }
        }

        /// <summary>
        /// Update overwrites this every frame with the inverse of Game.IsActive, so a value set
        /// from outside lasts only until the next update.
        /// </summary>
        public bool OtherWindowHasFocus
        {
            get { return otherWindowHasFocus; }
            set { otherWindowHasFocus = value; }
        }

        /// <summary>
        /// Rotation used by DrawToScreen for the final draw of the game surface; it turns around
        /// the surface's centre, since that is the origin passed to the draw call.
        /// </summary>
        public float ScreenTextureAngle
        {
            get { return screenTextureAngle; }
            set { screenTextureAngle = value; }
        }

        /// <summary>
        /// Null until the graphics device exists; AddScreen and the removal methods check for that
        /// before loading or unloading screen content.
        /// </summary>
        public GraphicsDevice GraphicsDevice
        {
            get { return base.GraphicsDevice; }
        }

        /// <summary>
        /// Must be assigned before Initialize runs, because Initialize sets vertical sync on it;
        /// the same manager supplies full-screen state and receives preferred back-buffer sizes.
        /// </summary>
        public GraphicsDeviceManager Graphics
        {
            get { return graphics; }
            set { graphics = value; }
        }

        public ContentManager Content
        {
            get { return content; }
        }

        /// <summary>
        /// Null until LoadContent creates it, so drawing helpers here cannot run before content is
        /// loaded.
        /// </summary>
        public ScaledSpriteBatch SpriteBatch
        {
            get { return spriteBatch; }
        }

        /// <summary>
        /// Static surface that every screen draws into, sized 1280x720 plus ScreenPadding.
        /// PreserveContents keeps the pixels of lower screens when a post-shader pass switches the
        /// render target away and back.
        /// </summary>
        public static RenderTarget2D gameSurface;
        /// <summary>
        /// Scratch target for the post-shader pass: gameSurface is drawn through the screen's
        /// effect into this target, then copied back.
        /// </summary>
        public RenderTarget2D ShaderRenderTarget;
        /// <summary>
        /// Set to gameSurface after all screens have drawn; DrawToScreen reads it, so that
        /// assignment must come before the call.
        /// </summary>
        public Texture2D screenTexture;
        /// <summary>
        /// Created, sized and disposed together with the other two targets, but not drawn from in
        /// this class.
        /// </summary>
        public Texture2D ShaderTexture;

        private readonly IGraphicsDeviceService graphicsDeviceService;
        private AudioEngine audioEngine;
        private SoundBank soundBank;
        private WaveBank[] waveBanks;

        private readonly ContentManager content;
        private KeyboardState lastKb;
        private ScaledSpriteBatch spriteBatch;
        private Font font;
        private Font warningFont;

        private Texture2D blankTexture;
        private Texture2D whiteTexture;
        private Texture2D circleFadeTexture;

        private bool otherWindowHasFocus;

        /// <summary>
        /// Counts down once per update; after each master-volume change Update sets it to 5, so a
        /// new volume reaches AudioManager at most once every five updates.
        /// </summary>
        private int adjustVolumeDelay;
        /// <summary>
        /// Latch for the G-O-D chord: cleared when the chord toggles god mode and set again only
        /// after the chord is released, so holding the keys toggles just once.
        /// </summary>
        private bool canEnableGodMode;
        /// <summary>
        /// Latch for the F-A-S chord, working the same way as canEnableGodMode.
        /// </summary>
        private bool canEnableFastForward;

        private GraphicsDeviceManager graphics;

        private MessageCenter messageCenter;

        /// <summary>
        /// When true, Update calls TraceScreens at the end of every frame.
        /// </summary>
        private bool traceEnabled = false;

        /// <summary>
        /// One-shot callbacks keyed by name. Draw runs each one with the sprite batch before any
        /// screen draws, then clears the dictionary, so a job must be added again every frame to
        /// keep running.
        /// </summary>
        public static Dictionary<string, Action<ScaledSpriteBatch>> DrawJobs =
            new Dictionary<string, Action<ScaledSpriteBatch>>();

        /// <summary>
        /// Ordered from bottom to top: Update pops from the end first, and Draw paints from index 0
        /// upward, so the last entry is the topmost screen.
        /// </summary>
        private readonly List<GameScreen> screens = new List<GameScreen>();
        /// <summary>
        /// Multiplier on the master volume; 1 leaves it unchanged and 0 fades the game to silence
        /// through Update's volume logic.
        /// </summary>
        public float inGameFade = 1;
        /// <summary>
        /// Per-frame snapshot that Update drains. RemoveScreen and ExitAllScreens also remove
        /// screens from it, so a screen removed mid-pass is not updated later in the same pass.
        /// </summary>
        private readonly List<GameScreen> screensToUpdate = new List<GameScreen>();

        /// <summary>
        /// Set by ToggleFullScreen once content is loaded; Draw consumes it at the start of the
        /// next frame.
        /// </summary>
        private bool toggleFullScreen;
        /// <summary>
        /// Set at the end of LoadContent. Before that, ToggleFullScreen switches at once instead of
        /// waiting for Draw.
        /// </summary>
        private bool contentLoaded;

        private float screenTextureAngle;

        public DisplayMode CurrentResolution { get; set; }
        public SavedGames.GameSession GameSession { get; set; }

        /// <summary>
        /// Static and recomputed in every Update pass, as each screen is visited from top to
        /// bottom.
        /// </summary>
        protected static bool CoveredByOtherScreen { get; set; }

        /// <summary>
        /// Reads the graphics manager directly, so right after a toggle it already reports the new
        /// state.
        /// </summary>
        public bool IsFullScreen => Graphics.IsFullScreen;
        public bool LockCursorToWindow { get; set; }

        /// <summary>
        /// Game.TargetElapsedTime as captured in the constructor. SetFrameRate restores this exact
        /// value when a requested rate lands within 10 ticks of it.
        /// </summary>
        public static TimeSpan OriginalTimeSpan;

        public bool GameClosed;
        /// <summary>
        /// Pending padding that only UseRequestedScreenPadding applies. It starts at (0,0) until
        /// one of the Request methods is called.
        /// </summary>
        private static Point requestedScreenPadding;
        /// <summary>
        /// Extra pixels added to the 1280x720 surface size; the default 128,128 gives 1408x848
        /// render targets.
        /// </summary>
        public static Point ScreenPadding = new Point(128, 128);

        /// <summary>
        /// Deferred builder for a dialog. A second Create*Dialog call before Update runs the first
        /// one replaces it.
        /// </summary>
        private System.Action confirmDialogAction;

        /// <summary>
        /// Holds the target frame duration copied in Update, not a measured frame rate.
        /// </summary>
        public TimeSpan FPS { get; set; }
        private bool paused;
        /// <summary>
        /// Moved by StepTowards toward 0 while the window is inactive and toward 1 while it is
        /// active; it scales the master volume.
        /// </summary>
        private float altTabbedAudioVolume = 1;
        /// <summary>
        /// Last master volume handed to AudioManager; Update compares the freshly computed volume
        /// against it to decide whether to send a new one.
        /// </summary>
        private float internalMasterVolume = 1;

        /// <summary>
        /// While true, InternalToggleFullScreen drops a pending toggle instead of switching.
        /// </summary>
        public bool IsLoading;

        /// <summary>
        /// Throws unless the game has already registered an IGraphicsDeviceService, which a
        /// GraphicsDeviceManager does when it is constructed. Also publishes this instance through
        /// GameInfo.ScreenManager and creates a fresh debug-string dictionary before the event pack
        /// loads and input is primed.
        /// </summary>
        public ScreenManager(Game1 game) : base(game)
        {
            content = GenContentManager();

            // Captured before any SetFrameRate or SetFPS call can change the target time.
            OriginalTimeSpan = Game.TargetElapsedTime;

            graphicsDeviceService = (IGraphicsDeviceService)game.Services.GetService(typeof(IGraphicsDeviceService));
            if (graphicsDeviceService == null)
            {
                throw new InvalidOperationException("No graphics device service.");
            }

            GameSession = new SavedGames.GameSession();
            GameInfo.ScreenManager = this;

            GameInfo.DebugStrings = new ConcurrentDictionary<string, string>();
            GameEvents.GameEventLoader.LoadPack();
            GameMovements.Input.UpdateCurrentInputs(null, null, this);
        }

        /// <summary>
        /// Each call creates a new CaseContentManager over the game's services; the caller owns it
        /// and decides when to unload it.
        /// </summary>
        public ContentManager GenContentManager()
        {
            return new CaseContentManager(Game.Services);
        }

        // Handles the DeviceLost event when the game needs to respond to the event.
        private void OnDeviceLost(object sender, EventArgs e)
        {
            try
            {
                // Wait 500 milliseconds.
                Thread.Sleep(500);

                GraphicsDevice.Reset();
                GameInfo.AddLog("Lost graphics. Resetting GraphicsDevice.");
            }
            catch (DeviceLostException)
            {
                OnDeviceLost(sender, e);
            }
        }

        /// <summary>
        /// Creates three colour targets of w x h with no depth buffer. Previous targets are not
        /// disposed here; ActivatePixelPerfection disposes them before calling.
        /// </summary>
        private void RegenerateRenderTargets(int w, int h)
        {
            gameSurface = new RenderTarget2D(graphics.GraphicsDevice, w, h,
                false, SurfaceFormat.Color, DepthFormat.None, 0,
                RenderTargetUsage.PreserveContents);

            ShaderTexture = new RenderTarget2D(graphics.GraphicsDevice, w, h,
                false, SurfaceFormat.Color, DepthFormat.None, 0,
                RenderTargetUsage.PreserveContents);

            ShaderRenderTarget = new RenderTarget2D(graphics.GraphicsDevice, w, h,
                false, SurfaceFormat.Color, DepthFormat.None, 0,
                RenderTargetUsage.PreserveContents);

        }

        /// <summary>
        /// In XNA, DrawableGameComponent.Initialize calls LoadContent, so by the time
        /// base.Initialize returns, LoadContent has already tried to build the audio engine.
        /// </summary>
        public override void Initialize()
        {
            base.Initialize();

            // Vertical sync follows the saved option.
            Graphics.SynchronizeWithVerticalRetrace = GameInfo.Options.EnableVSync;

            // To create the AudioEngine:
            try
            {
                // If LoadContent already built the engine, this returns the cached pair at once.
                // Otherwise this is the retry, and here a failure is reported to the player.
                RemakeWaveBanks();
            }
            catch (Exception e)
            {
                GameInfo.AddLog("Failed to load audio engine: \n" + e);
                // With audioEngine left null, Update skips audioEngine.Update. A later
                // RemakeWaveBanks call will try to build the engine again.
                audioEngine = null;
                // Full screen is left before the two message boxes appear: one general box, then
                // one with the full exception text.
                if (IsFullScreen) ToggleFullScreen();
                SDL.SDL_ShowSimpleMessageBox(SDL.SDL_MessageBoxFlags.SDL_MESSAGEBOX_ERROR,
                    "Audio engine error!",
                    "XNA failed to find a valid audio engine.\nSomething may be wrong with your drivers.\n\nThe game will try to continue without audio.\nSound may return when you load levels.\n",
                    IntPtr.Zero);
                SDL.SDL_ShowSimpleMessageBox(SDL.SDL_MessageBoxFlags.SDL_MESSAGEBOX_ERROR,
                    "Error message:",
                    e.ToString(),
                    IntPtr.Zero);
            }
        }

        /// <summary>
        /// Null slots count as ready. Returns false as soon as any loaded bank has not yet reported
        /// IsPrepared.
        /// </summary>
        public bool AreWaveBanksPrepared()
        {
            foreach (var wb in waveBanks)
                if (wb != null && !wb.IsPrepared)
                    return false;
            return true;
        }

        /// <summary>
        /// Returns the cached engine and sound bank while an engine exists. Otherwise it builds the
        /// engine, the sound bank and twelve wave banks from one folder, waits until all banks are
        /// prepared, and hands the engine and sound bank to AudioManager.
        /// </summary>
        public Tuple<AudioEngine, SoundBank> RemakeWaveBanks()
        {
            if (audioEngine != null) return new Tuple<AudioEngine, SoundBank>(audioEngine, soundBank);

            string[] audioPaths =
            {
                Path.Combine("old_xna_version", "Content", "Sound"),
                Path.Combine("Data", "SoundFNA"),
            };
            // If the first folder exists it is used; otherwise the second folder is used, whether
            // or not it exists.
            string audioPath = audioPaths[Directory.Exists(audioPaths[0]) ? 0 : 1];

            audioEngine = new AudioEngine(Path.Combine(audioPath, "sounds.xgs"));
            soundBank = new SoundBank(audioEngine, Path.Combine(audioPath, "Sound Bank.xsb"));

            string[] paths =
            {
                "Wave Bank.xwb",
                "largeSFX.xwb",
                "music.xwb",
                "music2.xwb",
                "music3.xwb",
                "music4.xwb",
                "music5.xwb",
                "music6.xwb",
                "looping.xwb",
                "looping2.xwb",
                "looping3.xwb",
                "looping4.xwb",
            };
            for (int i = 0; i < paths.Length; i++)
                paths[i] = Path.Combine(audioPath, paths[i]);

            // The array is reused across rebuilds: each old bank is disposed and its slot nulled
            // before the new banks are created.
            if (waveBanks == null) waveBanks = new WaveBank[paths.Length];
            else
                for (int i = 0; i < waveBanks.Length; i++)
                    if (waveBanks[i] != null)
                    {
                        waveBanks[i].Dispose();
                        waveBanks[i] = null;
                    }

            // The first bank uses the in-memory constructor. The rest use the streaming
            // constructor with offset 0 and packet size 16.
            waveBanks[0] = new WaveBank(audioEngine, paths[0]);
            for (int i = 1; i < paths.Length; i++) waveBanks[i] = new WaveBank(audioEngine, paths[i], 0, 16);
            while (!AreWaveBanksPrepared()) audioEngine.Update();

            // AudioManager receives the engine only after every bank is prepared.
            AudioManager.Initialize(audioEngine, soundBank);

            return new Tuple<AudioEngine, SoundBank>(audioEngine, soundBank);
        }

        /// <summary>
        /// Order matters here: TextureHandler is set up before any font or texture is fetched, and
        /// the render targets and message center exist before the first Draw, which uses both.
        /// </summary>
        protected override void LoadContent()
        {
            TextureHandler.Initialize(Game.Services, GraphicsDevice);
            var handle = TextureHandler.CreateAssetCache("screenManager");

            spriteBatch = new ScaledSpriteBatch(GraphicsDevice);

            font = TextureHandler.GetFont("SpriteFont1", handle);
            warningFont = TextureHandler.GetFont("WarningFont", handle);
            blankTexture = TextureHandler.LoadSharedTexture("black");
            whiteTexture = TextureHandler.LoadSharedTexture("white");
            circleFadeTexture = TextureHandler.LoadSharedTexture("circleFade");

            // The full-screen config starts from the saved start-in-fullscreen option.
            SavedGames.Config.FullScreen = GameInfo.Options.StartInFullscreen;

            // Screens added before a device existed were not loaded by AddScreen, so their
            // graphics content is loaded here.
            foreach (GameScreen screen in screens)
            {
                screen.LoadGraphicsContent(true);
            }

            // With the default padding this is 1280+128 = 1408 by 720+128 = 848.
            var w = 1280 + ScreenPadding.X;
            var h = 720 + ScreenPadding.Y;
            RegenerateRenderTargets(w, h);

            GameInfo.random = new Random();

            messageCenter = new MessageCenter(handle);

            // Initial master volume is the in-game fade times the saved option, for example 1 x
            // 0.8 = 0.8.
            internalMasterVolume = inGameFade * GameInfo.Options.MasterVolume;

            try
            {
                // On failure the engine is nulled and nothing is reported; Initialize runs
                // RemakeWaveBanks again and shows the error there.
                RemakeWaveBanks();
                AudioManager.SetSoundVolume(GameInfo.Options.SoundVolume);
                AudioManager.SetMusicVolume(GameInfo.Options.MusicVolume);
                AudioManager.SetMasterVolume(internalMasterVolume);
            }
            catch (Exception)
            {
                // Initialize tries the audio again and reports the failure.
                audioEngine = null;
            }

            // Runs after the render targets exist, so screens can size themselves against them.
            ResizeAndReload();

            contentLoaded = true;
        }

        /// <summary>
        /// Loops over the screen list without taking its lock.
        /// </summary>
        public void ResizeAndReload()
        {
            foreach (GameScreen screen in screens) screen.ResizeAndReload(GraphicsDevice);
        }

        /// <summary>
        /// Only records 128,128; UseRequestedScreenPadding applies it.
        /// </summary>
        public void RequestDefaultScreenPadding()
        {
            requestedScreenPadding = new Point(128, 128);
        }

        public void RequestScreenPadding(int width, int height)
        {
            requestedScreenPadding = new Point(width, height);
        }

        /// <summary>
        /// Example: after RequestScreenPadding(64, 32), ScreenPadding changes from (128,128) to
        /// (64,32) and ActivatePixelPerfection rebuilds the targets at 1344x752. If the request
        /// equals the current padding, nothing is rebuilt. Calling this before any request sets the
        /// padding to (0,0).
        /// </summary>
        public void UseRequestedScreenPadding()
        {
            if (ScreenPadding != requestedScreenPadding)
            {
                ScreenPadding = requestedScreenPadding;
                ActivatePixelPerfection();
            }
        }

        /// <summary>
        /// Returns a new back-buffer-sized target in the display format with a 24-bit depth buffer,
        /// or null when no device is given; the caller owns and disposes it.
        /// </summary>
        public static RenderTarget2D CloneRenderTarget(GraphicsDevice device)
        {
            if (device == null)
                return null;

            return new RenderTarget2D(device, device.PresentationParameters.BackBufferWidth,
                device.PresentationParameters.BackBufferHeight, false, device.DisplayMode.Format,
                DepthFormat.Depth24, 0, RenderTargetUsage.PreserveContents);
        }

        /// <summary>
        /// Same as the overload above, but with an explicit width and height.
        /// </summary>
        public static RenderTarget2D CloneRenderTarget(GraphicsDevice device, int width, int height)
        {
            if (device == null)
                return null;

            return new RenderTarget2D(device, width,
                height, false, device.DisplayMode.Format,
                DepthFormat.Depth24, 0, RenderTargetUsage.PreserveContents);
        }

        /// <summary>
        /// Unloads the shared content manager first, then each screen's graphics content.
        /// </summary>
        protected override void UnloadContent()
        {
            content.Unload();

            foreach (GameScreen screen in screens)
            {
                screen.UnloadGraphicsContent(true);
            }
        }

        public override void Update(GameTime gameTime)
        {
            // Times AudioManager and engine updates together with the F10 check, and records the
            // elapsed ticks as a debug string.
            Stopwatch bassWatch = Stopwatch.StartNew();
            AudioManager.Update();
            if (audioEngine != null) audioEngine.Update();

            // KeyReleased fires once, when F10 comes up, not on every frame the key is held.
            if (IsTroubleshootingButtonEnabled && GameMovements.Input.State.KeyReleased(Keys.F10))
            {
                if (IsFullScreen) ToggleFullScreen();
                var helpFile = Path.Combine("Data", "Help", "troubleshooting.html");
                FileExt.OpenDocument(helpFile);
            }

            bassWatch.Stop();
            GameInfo.DebugStrings["audio update"] = bassWatch.ElapsedTicks.ToString();

            // At most one dialog is pending at a time; it is built here on the next update without
            // a loading screen (one would wait forever for a dialog put below it) and then dropped.
            if (confirmDialogAction != null && !containsLoadingScreen())
            {
                confirmDialogAction.Invoke();
                confirmDialogAction = null;
            }

            // Runs even while the window is inactive, because the focus check comes later.
            if (GameInfo.CloudService != null)
                GameInfo.CloudService.Update();

            OtherWindowHasFocus = !base.Game.IsActive;
            // The target is 0 while the window is inactive and 1 while it is active.
            var volumeModifier = OtherWindowHasFocus ? 0 : 1;
            this.altTabbedAudioVolume = altTabbedAudioVolume.StepTowards(0.02f, volumeModifier);
            // Example: inGameFade 1, altTabbedAudioVolume 0.5 and MasterVolume 0.8 give 0.4.
            var updateVolume = inGameFade * altTabbedAudioVolume * GameInfo.Options.MasterVolume;
            if (adjustVolumeDelay > 0) adjustVolumeDelay--;
            // Changes under 0.002 are ignored, except a move to exactly 0, so a fade can still end
            // in silence. Example: internal 0.001 and computed 0 differ by only 0.001, yet the
            // second clause still sends the 0.
            var shouldAdjustVolume =
                Utility.Abs(internalMasterVolume - updateVolume) > 0.002f ||
                (updateVolume != internalMasterVolume && updateVolume == 0);
            // Both conditions are evaluated with the non-short-circuit &, and the new volume is
            // sent only when the delay has run out and a change is due.
            if (adjustVolumeDelay <= 0 & shouldAdjustVolume)
            {
                adjustVolumeDelay = 5;
                internalMasterVolume = updateVolume;
                AudioManager.SetMasterVolume(updateVolume);
            }

            // Skip if window isn't focused
            if (!Game.IsActive)
            {
                // The "lostfocus" tag pairs this pause with the Unpause below. Returning here
                // skips input and all screen updates while the window is inactive.
                if (!GameInfo.ScreenManager.Game.IsActive) AudioManager.Pause("lostfocus");
                return;
            }

            AudioManager.Unpause("lostfocus");

            Stopwatch updateStopWatch = Stopwatch.StartNew();

            // IsRunningSlowly means the fixed-step loop has fallen behind and is catching up.
            if (gameTime.IsRunningSlowly)
                GameInfo.DebugStrings["Smooth"] = "Skipped a frame.";
            else
                GameInfo.DebugStrings["Smooth"] = "Yes.";


            // The debug chords and the Home key only work while the localization option is
            // enabled. Each toggle is saved to the options file and announced through a localized
            // toast message.
            if (GameInfo.Options.EnableLocalization)
            {
                if (GameInfo.Options != null)
                {
                    // Holding F, A and S together flips whether cutscenes may be fast-forwarded.
                    if (GameMovements.Input.State.KeyHeld(Keys.F) && GameMovements.Input.State.KeyHeld(Keys.A) &&
                        GameMovements.Input.State.KeyHeld(Keys.S))
                    {
                        if (canEnableFastForward)
                        {
                            canEnableFastForward = false;
                            GameInfo.Options.FastForwardingAllowed = !GameInfo.Options.FastForwardingAllowed;
                            GameInfo.Options.Save();

                            var fastForwardLocalisationKey = GameInfo.Options.FastForwardingAllowed
                                ? "Enabled fast forwarding in cutscenes"
                                : "Disabled fast forwarding in cutscenes";
                            var fastForwardMessage = Owlboy.Localization.Localizer.Lang.GetString(fastForwardLocalisationKey);
                            GameInfo.ScreenManager.AddMessage(fastForwardMessage);
                        }
                    }
                    else
                    {
                        canEnableFastForward = true;
                    }

                    // Holding G, O and D together flips god mode.
                    if (GameMovements.Input.State.KeyHeld(Keys.G) && GameMovements.Input.State.KeyHeld(Keys.O) &&
                        GameMovements.Input.State.KeyHeld(Keys.D))
                    {
                        if (canEnableGodMode)
                        {
                            canEnableGodMode = false;
                            GameInfo.Options.GodMode = !GameInfo.Options.GodMode;
                            GameInfo.Options.Save();

                            var godModelocalisationKey = GameInfo.Options.GodMode
                                ? "Enabled god mode"
                                : "Disabled god mode";
                            var localizedGodModeMessage = Owlboy.Localization.Localizer.Lang.GetString(godModelocalisationKey);
                            GameInfo.ScreenManager.AddMessage(localizedGodModeMessage);
                        }
                    }
                    else
                    {
                        canEnableGodMode = true;
                    }
                }

                // Only sets the reload flags; the translations themselves reload when a level
                // reloads.
                if (GameMovements.Input.State.KeyPressed(Keys.Home))
                {
                    AddMessage("Localization will be reloaded on level reload.");
                    Owlboy.Localization.Localizer.ReloadTranslations = true;
                    Owlboy.Localization.Localizer.ReloadEventTranslations = true;
                }
            }

            // Confines the mouse to the window when the keep-mouse-inside option is on and the
            // window is active.
            SDL.SDL_SetWindowGrab(Game.Window.Handle,
                GameInfo.Options.KeepMouseInsideWindow && Game.IsActive ? SDL.SDL_bool.SDL_TRUE : SDL.SDL_bool.SDL_FALSE);

            // Input is polled before screens update so they see this frame's state.
            // UpdateLastInputs at the end stores it for edge detection on the next frame.
            GameMovements.Input.UpdateCurrentInputs(null, spriteBatch, this);

            // Make a copy of the master screen list, to avoid confusion if
            // the process of updating one screen adds or removes others.
            screensToUpdate.Clear();

            // Disabled screens are left out of the snapshot entirely, so they get no update and do
            // not affect covering or focus.
            lock (screens)
                foreach (GameScreen screen in screens)
                    if (!screen.IsDisabled) screensToUpdate.Add(screen);

            bool otherScreenHasFocus = !Game.IsActive;
            CoveredByOtherScreen = false;

            // Works from the top screen down. Example with [Gameplay, Pause]: if Pause is a popup
            // that steals focus, Gameplay updates with otherScreenHasFocus true and not covered;
            // if Pause is a full screen that steals focus, Gameplay updates covered instead.
            while (screensToUpdate.Count > 0)
            {
                // Pop the top screen off the waiting list.
                GameScreen screen = screensToUpdate[screensToUpdate.Count - 1];

                screensToUpdate.RemoveAt(screensToUpdate.Count - 1);

                if (screen.ContentLoaded)
                {
                    // While the countdown is above 0 it ticks down once per visited screen. After
                    // that, each visit uses up one updateDelay in place of that screen's Update,
                    // so an updateDelay of N skips N screen updates, not N frames.
                    if (GameInfo.updateDelayCountdown > 0)
                        GameInfo.updateDelayCountdown--;

                    if (GameInfo.updateDelay > 0 && GameInfo.updateDelayCountdown <= 0)
                        GameInfo.updateDelay--;
                    else
                        screen.Update(gameTime, otherScreenHasFocus, CoveredByOtherScreen);

                    // Only screens that are transitioning on or are active can cover the screens
                    // below them or take their focus; popups take focus but never cover.
                    if (screen.ScreenState == ScreenState.TransitionOn || screen.ScreenState == ScreenState.Active)
                    {
                        if (!screen.IsPopup && screen.StealsFocus)
                            CoveredByOtherScreen = true;
                        else if (screen.StealsFocus)
                            otherScreenHasFocus = true;
                    }
                    else if (!screen.IsPopup && screen.ScreenState == ScreenState.TransitionOff)
                    {
                        // TransitionOff is still considered "Coverings";
                        CoveredByOtherScreen = true;
                    }
                }
            }

            // F11 uses the raw keyboard state compared with lastKb, so it toggles once per press.
            KeyboardState kb = Keyboard.GetState();

            if (kb.IsKeyDown(Keys.F11) && !lastKb.IsKeyDown(Keys.F11)) ToggleFullScreen();

            FPS = Game.TargetElapsedTime;
            GameInfo.FPS = FPS;

            lastKb = kb;

            if (traceEnabled) TraceScreens();

            UpdateGameWideKeybindings(GameMovements.Input.State);

            GameMovements.Input.UpdateLastInputs();

            updateStopWatch.Stop();

            GameInfo.DebugStrings["Update ms"] = updateStopWatch.ElapsedMilliseconds.ToString();
        }


        /// <summary>
        /// Compares the target frame time with 1/fps, allowing a quarter of the target's
        /// millisecond component. Example: at a 16 ms target, 62 fps gives a 0 ms difference, which
        /// is under the margin of 4, so true; 30 fps differs by 16 ms, so false.
        /// </summary>
        private bool FramerateCloseTo(float fps)
        {
            // Check if actual FPS is close to desired FPS.
            // Actual FPS is never absolutely static, but
            // should be relatively close.
            TimeSpan desired = TimeSpan.FromSeconds(1f / fps);
            TimeSpan diff = Game.TargetElapsedTime - desired;
            int margin = Game.TargetElapsedTime.Milliseconds / 4;
            return Math.Abs(diff.Milliseconds) < margin;
        }

        /// <summary>
        /// Setting AdjustedFps stops AddScreen from resetting the rate to 60 afterwards.
        /// </summary>
        public void SetFPS(float fps)
        {
            Game.TargetElapsedTime = TimeSpan.FromSeconds(1f / fps);
            GameInfo.AdjustedFps = true;
        }

        private void UpdateGameWideKeybindings(GameMovements.Input input)
        {

        }

        #region Draw
        public override void Draw(GameTime gameTime)
        {
            Stopwatch watch = Stopwatch.StartNew();

            // A pending toggle is applied before rendering, so this frame already draws with the
            // new back buffer.
            if (toggleFullScreen)
            {
                toggleFullScreen = false;
                InternalToggleFullScreen();
            }

            // Jobs run before gameSurface is bound; the SetRenderTarget call below replaces any
            // target a job leaves set.
            foreach (var job in DrawJobs.Values)
            {
                job(spriteBatch);
            }

            DrawJobs.Clear();

            GraphicsDevice.SetRenderTarget(gameSurface);
            GraphicsDevice.Clear(Color.Black);

            // First every visible screen whose content is loaded prepares its own targets. Then a
            // second pass draws them in list order, so later screens paint over earlier ones on
            // gameSurface.
            lock (screens)
            {
                foreach (GameScreen screen in screens)
                {
                    if (screen.ScreenState == ScreenState.Hidden) continue;
                    if (screen.ContentLoaded)
                        screen.CreateRenderTargets(gameTime);
                }

                for (int i = 0; i < screens.Count; i++)
                {
                    GameScreen screen = screens[i];
                    if (screen.ScreenState == ScreenState.Hidden) continue;
                    if (screen.ContentLoaded)
                    {
                        // The effect runs over the whole surface drawn so far, including the
                        // screens beneath this one. The surface is drawn through the effect into
                        // ShaderRenderTarget, then copied back opaque over a transparent clear.
                        if (screen.UsePostShader)
                        {
                            screen.Draw(gameTime);
                            var copy = gameSurface;
                            var texture = (Texture2D)copy;
                            var bounds = new Rectangle(0, 0, texture.Width, texture.Height);
                            // Immediate sort mode sends each draw when it is called, so the effect
                            // set by BeginEffect is active for the surface draw.
                            spriteBatch.Begin(SpriteSortMode.Immediate, BlendState.Opaque, SamplerState.PointClamp, DepthStencilState.Default, RasterizerState.CullNone);
                            spriteBatch.GraphicsDevice.SetRenderTarget(ShaderRenderTarget);
                            spriteBatch.GraphicsDevice.Clear(Color.Black);
                            screen.ScreenEffect.BeginEffect(spriteBatch, gameTime);
                            spriteBatch.DrawIgnoreScaleAndCamera(texture, bounds, Color.White);
                            screen.ScreenEffect.EndEffect(spriteBatch);
                            spriteBatch.End();
                            spriteBatch.Begin(SpriteSortMode.Immediate, BlendState.Opaque, SamplerState.PointClamp, DepthStencilState.Default, RasterizerState.CullNone);
                            var shaderRt = (Texture2D)ShaderRenderTarget;
                            spriteBatch.GraphicsDevice.SetRenderTarget(copy);
                            spriteBatch.GraphicsDevice.Clear(Color.Transparent);
                            spriteBatch.DrawIgnoreScaleAndCamera(shaderRt, bounds, Color.White);
                            spriteBatch.End();
                        }
                        else
                            screen.Draw(gameTime);
                    }
                }

            }

            // Everything after this point draws to the back buffer.
            screenTexture = gameSurface;
            GraphicsDevice.SetRenderTarget(null);
            GraphicsDevice.Clear(Color.Black);

            // DrawToScreen leaves its batch open. DrawDebugStrings and messageCenter.Draw may end
            // it and begin their own, and the End below closes whichever batch is still open.
            DrawToScreen();

            DrawDebugStrings();

            messageCenter.Draw(spriteBatch);

            spriteBatch.End();

            watch.Stop();
            GameInfo.DebugStrings["Draw ms"] = watch.ElapsedMilliseconds.ToString();
            GameInfo.DebugStrings["Draw ticks"] = watch.ElapsedTicks.ToString();
        }

        /// <summary>
        /// Example at a 1920x1200 back buffer with a 1408x848 surface: height 1200*848/720 = 1413
        /// and width max(2112, 1413*1.77) = 2501. With letterboxing on, the height becomes 1277,
        /// giving stretches of about 1.776 by 1.506. The top and bottom bars then come out 57 and
        /// 58 pixels tall.
        /// </summary>
        private void DrawToScreen()
        {
            var parameters = GraphicsDevice.PresentationParameters;
            int realScreenWidth = parameters.BackBufferWidth;
            int realScreenHeight = parameters.BackBufferHeight;
            var screenTextureCenter = new Vector2(screenTexture.Width / 2, screenTexture.Height / 2);
            int halfScreenWidth = realScreenWidth / 2;
            int halfScreenHeight = realScreenHeight / 2;

            // Scales the surface so that its 720 unpadded rows fill the back-buffer height; the
            // 1280 columns scale to the width the same way.
            int maxOwlboyHeight = (int)(realScreenHeight * screenTexture.Height / 720f);
            int maxOwlboyWidth = (int)(realScreenWidth * screenTexture.Width / 1280f);
            // The width is never less than the height times 1.77.
            maxOwlboyWidth = Utility.Max(maxOwlboyWidth, (int)(maxOwlboyHeight * 1.77f));

            bool letterbox = GameInfo.Options.Letterboxing;
            // Letterboxing is kept only when Geometry.Distance between width/1.77 and the real
            // height is more than 5.
            letterbox &= Geometry.Distance(realScreenWidth / 1.77f, realScreenHeight) > 5f;
            if (letterbox) maxOwlboyHeight = (int)(realScreenWidth / 1.77f * screenTexture.Height / 720f);

            float stretchX = (float)maxOwlboyWidth / screenTexture.Width;
            float stretchY = (float)maxOwlboyHeight / screenTexture.Height;

            // Point sampling is used only when both stretches are within 0.01 above a multiple of
            // 0.5 and high-res fonts are not in play. For example, 1.5 gives PointClamp, while 1.6
            // or 1.499 gives LinearClamp.
            bool clampX = (stretchX % 0.5f) < 0.01f;
            bool clampY = (stretchY % 0.5f) < 0.01f;
            bool clamp = clampX && clampY;

            bool highRes = (stretchX > 1f && GameInfo.Options.HighResFonts);
            SamplerState state = clamp && !highRes ? SamplerState.PointClamp : SamplerState.LinearClamp;
            spriteBatch.Begin(ScaledSpriteBatch.SpriteSortMode, BlendState.Opaque, state, DepthStencilState.Default, RasterizerState.CullNone);

            var drawPosition = new Vector2(halfScreenWidth + 0.25f, halfScreenHeight + 0.25f);

            // The whole padded surface is drawn centred on the back buffer, with its own centre as
            // origin, scaled by the two stretches and rotated by screenTextureAngle.
            spriteBatch.DrawIgnoreScaleAndCamera(screenTexture, drawPosition, new Vector2(stretchX, stretchY),
                new Rectangle(0, 0, screenTexture.Width, screenTexture.Height), Color.White, screenTextureAngle,screenTextureCenter, SpriteEffects.None, 1);


            // Draw black bars on sides
            float halfWidth = maxOwlboyWidth / (screenTexture.Width / 1280f);
            if (realScreenWidth > halfWidth)
            {
                int left = 0;
                int realLeft = (int)(drawPosition.X - halfWidth / 2f);
                int realRight = (int)(drawPosition.X + halfWidth / 2f);
                int right = realScreenWidth;

                var patch = new Rectangle(0, 0, 32, 32);
                var leftRect = new Rectangle(left, 0, realLeft - left, realScreenHeight);
                var rightRect = new Rectangle(realRight, 0, right - realRight, realScreenHeight);

                spriteBatch.DrawIgnoreScaleAndCamera(whiteTexture, leftRect, patch, Color.Black, 0, Vector2.Zero,
                    SpriteEffects.None, 0);
                spriteBatch.DrawIgnoreScaleAndCamera(whiteTexture, rightRect, patch, Color.Black, 0, Vector2.Zero,
                    SpriteEffects.None, 0);
            }

            if (letterbox)
            {
                int top = 0;
                // 3.54 is twice 1.77, so these lines sit half of width/1.77 above and below the
                // centre.
                int realTop = (int)(drawPosition.Y - realScreenWidth / 3.54f);
                int realBottom = (int)(drawPosition.Y + realScreenWidth / 3.54f);
                int bottom = realScreenHeight;

                var patch = new Rectangle(0, 0, 32, 32);
                var topRect = new Rectangle(0, top, realScreenWidth, realTop - top);
                var bottomRect = new Rectangle(0, realBottom, realScreenWidth, bottom - realBottom);

                spriteBatch.DrawIgnoreScaleAndCamera(whiteTexture, topRect, patch, Color.Black, 0, Vector2.Zero,
                    SpriteEffects.None, 0);
                spriteBatch.DrawIgnoreScaleAndCamera(whiteTexture, bottomRect, patch, Color.Black, 0, Vector2.Zero,
                    SpriteEffects.None, 0);
            }
            
        }

        /// <summary>
        /// Ratio of the 1280x720 layout to the real back buffer; for example, 1920x1080 gives about
        /// (0.667, 0.667).
        /// </summary>
        public Vector2 GetScreenStretch()
        {
            var parameters = GraphicsDevice.PresentationParameters;
            int realScreenWidth = parameters.BackBufferWidth;
            int realScreenHeight = parameters.BackBufferHeight;
            float stretchX = 1280f / realScreenWidth;
            float stretchY = 720f / realScreenHeight;
            return new Vector2(stretchX, stretchY);
        }

        /// <summary>
        /// Restarts the batch with non-premultiplied blending. A first pass finds the widest "key:
        /// value" line so that every backing bar has the same width. Lines start at y 80 and move
        /// down by font.Height each. The warning text goes below the last line, or at 80 when debug
        /// strings are off.
        /// </summary>
        private void DrawDebugStrings()
        {
            int padding = 80;
            if (GameInfo.DrawDebugStrings && GameInfo.DebugStrings != null)
            {
                spriteBatch.End();
                spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied, SamplerState.PointClamp, DepthStencilState.Default, RasterizerState.CullNone);
                float maxWidth = 0;
                foreach (var kp in GameInfo.DebugStrings)
                {
                    string key = kp.Key;
                    string val = kp.Value;

                    Vector2 size = font.Measure(key + ": " + val);
                    maxWidth = Math.Max(maxWidth, size.X);
                }

                // A high-res font doubles the measured width before the bars are sized.
                if (font.highres) maxWidth *= 2;

                foreach (var kp in GameInfo.DebugStrings)
                {
                    string key = kp.Key;
                    string val = kp.Value;

                    spriteBatch.DrawIgnoreScaleAndCamera(blankTexture, new Rectangle(7, padding - 1, (int)maxWidth + 6, font.Height),
                        new Color(1, 1, 1, 0.5f));
                    spriteBatch.DrawStringIgnoreScale(font, key + ": " + val,
                        new Vector2(10, padding), Color.White);
                    padding += font.Height;
                }
            }

            // Drawn in whichever batch is open: the restarted one, or DrawToScreen's opaque batch
            // when debug strings are off.
            if (GameInfo.WarningsActive && GameInfo.WarningText != null)
                spriteBatch.DrawStringIgnoreScale(warningFont, GameInfo.WarningText, new Vector2(10, padding),
                    Color.Red);
        }

        private void TraceScreens()
        {
            List<string> screenNames = new List<string>();

            foreach (GameScreen screen in screens)
                screenNames.Add(screen.GetType().Name);
        }
        #endregion

        /// <summary>
        /// Only stores a builder; Update creates the dialog on a later frame when no loading screen
        /// is present. The cast throws InvalidCastException if the layout's controller is not a
        /// LoadFailureController. The file name is set after AddScreen has initialized the screen.
        /// </summary>
        public void CreateLoadFailureDialog(string fileName, string headline, string description, int slot)
        {
            confirmDialogAction = delegate
            {
                var handle = TextureHandler.CreateAssetCache("confirmScreen");
                var dialog = new PopupMenuScreen("Menus/loadFailureDialog", handle);
                var controller = (GameMovements.MenuMovements.LoadFailureController)dialog.Controller;
                controller.SetHeadline(headline);
                controller.SetDescription(description);
                controller.SetSlot(slot);
                this.AddScreen(dialog);
                controller.SetFileName(fileName);
            };
        }

        /// <summary>
        /// Works like CreateLoadFailureDialog, except that it uses the confirm layout and sets only
        /// the headline and description.
        /// </summary>
        public void CreateConfirmDialog(string headline, string description)
        {
            confirmDialogAction = delegate
            {
                var handle = TextureHandler.CreateAssetCache("confirmScreen");
                var dialog = new PopupMenuScreen("Menus/confirmMenu", handle);
                var controller = (GameMovements.MenuMovements.ConfirmMenuController)dialog.Controller;
                controller.SetHeadline(headline);
                controller.SetDescription(description);
                this.AddScreen(dialog);
            };
        }

        /// <summary>
        /// The null-conditional covers calls made before LoadContent has created the message
        /// center.
        /// </summary>
        public void ShowControllerNotification()
        {
            messageCenter?.ShowControllerIcon();
        }

        public void ShowKeyboardNotification()
        {
            messageCenter?.ShowKeyboardIcon();
        }

        public void AddMessage(string message)
        {
            if (messageCenter != null) messageCenter.AddMessage(message);
        }

        /// <summary>
        /// Removes and unloads every screen, then adds an error DebugScreen built from the
        /// exception, unless the top screen is already a DebugScreen. Full screen is left first so
        /// the error screen shows in a window.
        /// </summary>
        public void ShowError(Exception ce, Level level)
        {
            ExitAllScreens();
            lock (screens)
            {
                var last = screens.LastOrDefault();
                if (last is DebugScreen) return;
                if (IsFullScreen) ToggleFullScreen();
                var debugScreen = DebugScreen.FromException(ce, level);
                debugScreen.IsErrorScreen = true;
                // Monitor locks are re-entrant, so AddScreen's own lock(screens) on this thread
                // does not block here.
                AddScreen(debugScreen);

                // This must be done for it to be ontop of the zPositions.
                var lastIndex = -1;
                // AddScreen puts the new screen at index 0 when a LoadingScreen is present. This
                // swap trades the first DebugScreen found with the last entry, so the error screen
                // ends up on top.
                for (var i = 0; i < screens.Count; i++)
                {
                    if (screens[i] is DebugScreen)
                    {
                        lastIndex = i;
                        break;
                    }
                }

                var tmp = screens[screens.Count - 1];
                screens[lastIndex] = tmp;
                screens[screens.Count - 1] = debugScreen;
            }
        }

        /// <summary>
        /// Returns true for an empty list.
        /// </summary>
        public bool isAllContentLoaded()
        {
            lock (screens)
                foreach (GameScreen screen in screens)
                    if (!screen.ContentLoaded) return false;

            return true;
        }

        /// <summary>
        /// Adding a screen resets the frame rate to 60 unless SetFPS has been called. It also sizes
        /// the screen when a device exists, and loads it the first time it is added.
        /// </summary>
        public void AddScreen(GameScreen screen, int position = -1)
        {
            // SetFrameRate does not set AdjustedFps, so this reset keeps happening until SetFPS is
            // called.
            if (!GameInfo.AdjustedFps) SetFrameRate(60);
            screen.ScreenManager = this;
            screen.Initialize();
            // Without a device, a screen is neither sized nor loaded here; LoadContent loads it
            // later.
            if (this.GraphicsDevice != null)
            {
                screen.ResizeAndReload(GraphicsDevice);
                // Initialized stops a screen from loading its graphics content a second time when
                // it is added again.
                if (!screen.Initialized)
                {
                    screen.LoadGraphicsContent(true);
                    screen.Initialized = true;
                }
            }

            lock (screens)
            {
                // By default a new screen goes on top. While a LoadingScreen is present it goes to
                // index 0 instead, so the loading screen stays topmost.
                if (position == -1)
                {
                    if (!containsLoadingScreen())
                        screens.Add(screen);
                    else
                        screens.Insert(0, screen);
                }
                else
                {
                    // A position beyond the list count makes List.Insert throw
                    // ArgumentOutOfRangeException.
                    screens.Insert(position, screen);
                }

                screen.IsInScreenManager = true;
            }
        }

        /// <summary>
        /// Example: 60 fps gives 10,000,000/60 = 166,666 ticks. If the captured time is the usual
        /// 166,667 ticks, the two are within 10, so the captured value is restored exactly; 30 fps
        /// sets 333,333 ticks.
        /// </summary>
        public void SetFrameRate(float fps)
        {
            int ticks = (int)(1e7 / fps);
            if (Math.Abs(ticks - OriginalTimeSpan.Ticks) < 10)
            {
                Game.TargetElapsedTime = OriginalTimeSpan;
            }
            else
            {
                Game.TargetElapsedTime = TimeSpan.FromTicks(ticks);
            }
        }

        /// <summary>
        /// Uses only the whole-millisecond part of the target time, so 60 fps (16 ms) reports 62.5.
        /// A target under 1 ms gives float infinity.
        /// </summary>
        public float GetFramerate()
        {
            return (1000f / Game.TargetElapsedTime.Milliseconds);
        }
        public void FocusWindow()
        {
            SDL.SDL_SetWindowInputFocus(Game.Window.Handle);
        }

        /// <summary>
        /// Removes screens from the bottom up and unloads their graphics only when a device exists.
        /// The screens are taken out directly rather than transitioning off, and are also dropped
        /// from the current update snapshot.
        /// </summary>
        public void ExitAllScreens()
        {
            lock (screens)
            {
                while (screens.Count > 0)
                {
                    GameScreen screen = screens[0];

                    if (this.GraphicsDevice != null)
                        screen.UnloadGraphicsContent(true);

                    screens.Remove(screen);
                    screensToUpdate.Remove(screen);

                    screen.IsInScreenManager = false;
                }
            }
        }

        /// <summary>
        /// Takes no lock itself; the is-test also matches subclasses of LoadingScreen.
        /// </summary>
        private bool containsLoadingScreen()
        {
            foreach (var screen in screens)
            {
                if (screen is LoadingScreen) return true;
            }

            return false;
        }

        /// <summary>
        /// A screen that is not in the list still has its graphics unloaded and its
        /// IsInScreenManager flag cleared.
        /// </summary>
        public void RemoveScreen(GameScreen screen)
        {
            lock (screens)
            {
                if (this.GraphicsDevice != null)
                    screen.UnloadGraphicsContent(true);

                screens.Remove(screen);
                screensToUpdate.Remove(screen);

                screen.IsInScreenManager = false;
            }
        }

        /// <summary>
        /// Returns a copy, so callers can iterate it while screens are added or removed.
        /// </summary>
        public GameScreen[] GetScreens()
        {
            lock (screens)
                return screens.ToArray();
        }

        /// <summary>
        /// Returns the bottom-most screen of type T or a subclass of it; with no match, default(T)
        /// is null.
        /// </summary>
        public Option<T> GetFirstScreen<T>() where T : GameScreen
        {
            lock (screens)
                foreach (GameScreen screen in screens)
                    if (screen is T) return screen as T;

            return default(T);
        }

        /// <summary>
        /// Matches the exact runtime type only, unlike GetFirstScreen, so subclasses of type do not
        /// count.
        /// </summary>
        public bool ContainsScreen(Type type)
        {
            var result = false;

            lock (screens)
                foreach (GameScreen s in screens)
                {
                    Type screenType = s.GetType();
                    if (screenType == type)
                    {
                        result = true;
                        break;
                    }
                }

            return result;
        }

        /// <summary>
        /// Draws the black shared texture over the viewport with the given alpha, where 0 is
        /// invisible and 255 fully black. The byte cast keeps only the low 8 bits in an unchecked
        /// context, so 256 becomes 0.
        /// </summary>
        public void FadeBackBufferToBlack(int alpha)
        {
            Viewport viewport = GraphicsDevice.Viewport;

            spriteBatch.Begin(ScaledSpriteBatch.SpriteSortMode, BlendState.NonPremultiplied, SamplerState.PointClamp, DepthStencilState.Default, RasterizerState.CullNone);
            spriteBatch.DrawIgnoreScaleAndCamera(blankTexture,
                new Rectangle(0, 0, viewport.Width, viewport.Height), new Color(255, 255, 255, (byte)alpha));
            spriteBatch.End();
        }

        /// <summary>
        /// Same as FadeBackBufferToBlack, but it tints the white texture.
        /// </summary>
        public void FadeBackBufferToWhite(int alpha)
        {
            Viewport viewport = GraphicsDevice.Viewport;

            spriteBatch.Begin(ScaledSpriteBatch.SpriteSortMode, BlendState.NonPremultiplied, SamplerState.PointClamp, DepthStencilState.Default, RasterizerState.CullNone);
            spriteBatch.DrawIgnoreScaleAndCamera(whiteTexture,
                new Rectangle(0, 0, viewport.Width, viewport.Height), new Color(255, 255, 255, (byte)alpha));
            spriteBatch.End();
        }

        /// <summary>
        /// Fills the viewport with the colour, and the colour's own alpha sets how strong the fill
        /// is.
        /// </summary>
        public void FadeBackBufferToColor(Color color)
        {
            Viewport viewport = GraphicsDevice.Viewport;

            spriteBatch.Begin(ScaledSpriteBatch.SpriteSortMode, BlendState.NonPremultiplied, SamplerState.PointClamp, DepthStencilState.Default, RasterizerState.CullNone);
            spriteBatch.DrawIgnoreScaleAndCamera(whiteTexture,
                new Rectangle(0, 0, viewport.Width, viewport.Height), color);
            spriteBatch.End();
        }

        /// <summary>
        /// Draws the circle texture over a rectangle that is three times the viewport, scaled and
        /// centred on center, and fills the four regions around it with blankTexture. For alpha 100
        /// or more the scale is 0, so the rectangle collapses to a point at center and the four
        /// fills together cover the whole viewport.
        /// </summary>
        public void CircleFade(int alpha, Vector2 center)
        {
            Viewport viewport = GraphicsDevice.Viewport;

            var rect = new Rectangle(0, 0, (int)(viewport.Width * 3f), (int)(viewport.Height * 3f));
            double scale = Utility.Min(alpha - 100, 0) / 255f;
            rect.Width = (int)(rect.Width * scale);
            rect.Height = (int)(rect.Height * scale);
            rect.X = (int)center.X - rect.Width / 2;
            rect.Y = (int)center.Y - rect.Height / 2;

            spriteBatch.Begin(ScaledSpriteBatch.SpriteSortMode, BlendState.NonPremultiplied, SamplerState.PointClamp, DepthStencilState.Default, RasterizerState.CullNone);
            spriteBatch.DrawIgnoreScaleAndCamera(circleFadeTexture,
                rect, Color.FromNonPremultiplied(255, 255, 255, 255));

            spriteBatch.DrawIgnoreScaleAndCamera(blankTexture,
                new Rectangle(0, 0, viewport.Width, rect.Y), Color.White);
            spriteBatch.DrawIgnoreScaleAndCamera(blankTexture,
                new Rectangle(0, 0, rect.X, viewport.Height), Color.White);
            spriteBatch.DrawIgnoreScaleAndCamera(blankTexture,
                new Rectangle(rect.X + rect.Width, 0, viewport.Width - (rect.X + rect.Width), viewport.Height), Color.White);
            spriteBatch.DrawIgnoreScaleAndCamera(blankTexture,
                new Rectangle(0, rect.Y + rect.Height, viewport.Width, viewport.Height - (rect.Y + rect.Height))
                , Color.White);
            spriteBatch.End();
        }

        /***********************************************
         *
         * Resolution and scaling methods
         *
         ***********************************************/

        public void ActivatePixelPerfection()
        {
            int newWidth = (int)GameInfo.GameResolution.X;
            int newHeight = (int)GameInfo.GameResolution.Y;
            int newTestWidth = newWidth;
            int newTestHeight = newHeight;
            Vector2 actualResolution = graphics.IsFullScreen ? Config.Resolution : GameInfo.GameResolution;


            while (newWidth * 1.5f <= actualResolution.X && newWidth * 1.5f <= actualResolution.Y)
            {
                newWidth = (int)(newWidth * 1.5f);
                newWidth = (int)(newWidth * 1.5f);
            }

            while (newTestWidth * 2f <= actualResolution.X && newTestHeight * 2f <= actualResolution.Y)
            {
                newTestWidth = newTestWidth * 2;
                newTestHeight = newTestHeight * 2;
            }

            int w = 1280;
            int h = 720;
            w += ScreenPadding.X;
            h += ScreenPadding.Y;

            // gameSurface is static and shared, so the old targets are released here before the
            // new ones are created.
            if (gameSurface != null) gameSurface.Dispose();
            if (ShaderTexture != null) ShaderTexture.Dispose();
            if (ShaderRenderTarget != null) ShaderRenderTarget.Dispose();

            RegenerateRenderTargets(w, h);

            // Preferred sizes only take effect when GraphicsDeviceManager.ApplyChanges runs, and
            // this method does not call it.
            Graphics.PreferredBackBufferWidth = (int)actualResolution.X;
            Graphics.PreferredBackBufferHeight = (int)actualResolution.Y;


            spriteBatch.resize(this);
            ResizeAndReload();
        }

        /// <summary>
        /// Rebuilds the surface targets at 1280x720 plus padding and asks for the same back-buffer
        /// resolution as ActivatePixelPerfection.
        /// </summary>
        public void ActivateScreenStretch()
        {
            Vector2 actualResolution = graphics.IsFullScreen ? Config.Resolution : GameInfo.GameResolution;
            int w = 1280;
            int h = 720;
            w += ScreenPadding.X;
            h += ScreenPadding.Y;
            RegenerateRenderTargets(w, h);
            RegenerateRenderTargets(w, h);

            Graphics.PreferredBackBufferWidth = (int)actualResolution.X;
            Graphics.PreferredBackBufferHeight = (int)actualResolution.Y;

            spriteBatch.resize(this);
            ResizeAndReload();
        }

        /// <summary>
        /// Hands the size change to the sprite batch along with the graphics manager and this
        /// manager.
        /// </summary>
        public void ChangeResolution(int width, int height)
        {
            spriteBatch.ChangeResolution(graphics, this, width, height);
        }

        /// <summary>
        /// Before content is loaded, switching happens at once; after that, the switch waits for
        /// the start of the next Draw.
        /// </summary>
        public void ToggleFullScreen()
        {
            if (!contentLoaded)
            {
                InternalToggleFullScreen();
            }
            else
            {
                toggleFullScreen = true;
            }
        }

        /// <summary>
        /// Stores the current back-buffer size in Config.Resolution before switching. Errors are
        /// logged and shown in a message box, not rethrown. Then, in full screen, a single confirm
        /// popup is kept on the stack; back in a window, any existing one is told to exit.
        /// </summary>
        private void InternalToggleFullScreen()
        {
            if (IsLoading)
            {
                toggleFullScreen = false;
                return;
            }
            try
            {
                var resolution = graphics.GraphicsDevice.PresentationParameters.Bounds;
                SavedGames.Config.Resolution = new Vector2(resolution.Width, resolution.Height);
                spriteBatch.toggleFullscreen(graphics, this);
            }
            catch (Exception e)
            {
                GameInfo.AddLog("Crash while toggling fullscreen: \n" + e);
                SDL.SDL_ShowSimpleMessageBox(SDL.SDL_MessageBoxFlags.SDL_MESSAGEBOX_ERROR,
                    "Crash while toggling fullscreen!", e.GetType() + ": " + e.Message, IntPtr.Zero);
            }

            string file = "Menus/confirmFullscreen";
            Option<PopupMenuScreen> popupConfirm = new Option<PopupMenuScreen>();

            // Loops over the list without taking its lock. If several popups match, the last one
            // found is kept.
            foreach (var screen in this.screens)
            {
                if (screen is PopupMenuScreen menuScreen && menuScreen.fileName == file)
                    popupConfirm = menuScreen;
            }

            // IsFullScreen is read after the switch, so it describes the new mode.
            if (IsFullScreen)
            {
                if (!popupConfirm.HasValue)
                {
                    var handle = TextureHandler.CreateAssetCache("popup");
                    var popUp = new PopupMenuScreen(file, handle);
                    AddScreen(popUp);
                }
            }
            else if (popupConfirm.HasValue) popupConfirm.Value.ExitScreen();
        }

        public void SetCursorScale(float scale)
        {

        }

        /// <summary>
        /// Draws toast messages in the top-right corner and, for 120 frames, an icon for the active
        /// input device. All timing counts calls to Draw, not elapsed time.
        /// </summary>
        class MessageCenter
        {
            /// <summary>
            /// A ConcurrentQueue enumerates a moment-in-time snapshot, so AddMessage can run while
            /// Draw walks the queue.
            /// </summary>
            private readonly ConcurrentQueue<Message> messageQueue;
            private readonly Texture2D bg;
            private readonly Font font;
            private readonly Texture2D controllerIcon;
            private readonly Texture2D keyboardIcon;
            private Texture2D currentIcon;
            private int iconDelay;

            public MessageCenter(LoadHandle handle)
            {
                messageQueue = new ConcurrentQueue<Message>();
                font = TextureHandler.GetFont("SpriteFont1", handle);
                bg = TextureHandler.GetTexture("pauseMenuBubble", handle);
                controllerIcon = TextureHandler.GetTexture("Menus\\_Options\\controllerButton_47x33", handle);
                keyboardIcon = TextureHandler.GetTexture("Menus\\_Options\\kbmButton_47x33", handle);
            }

            public void AddMessage(string message)
            {
                // The new message starts at slot Count+1 and Draw renumbers from 0, so it slides
                // up one slot. Example: with two queued, it starts at y 172 and eases to 120.
                messageQueue.Enqueue(new Message(message, messageQueue.Count + 1));
            }

            public void ShowControllerIcon()
            {
                // Calling this again restarts the 120-frame display and replaces the icon.
                iconDelay = 120;
                currentIcon = controllerIcon;
            }

            public void ShowKeyboardIcon()
            {
                iconDelay = 120;
                currentIcon = keyboardIcon;
            }

            public void Draw(ScaledSpriteBatch spriteBatch)
            {
                int offset = 0;

                // The icon is drawn at twice its size, 32 pixels from the top and right edges. The
                // 40-pixel offset pushes the messages below it.
                if (currentIcon != null)
                {
                    iconDelay--;
                    spriteBatch.End();
                    spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied, SamplerState.PointClamp, DepthStencilState.Default, RasterizerState.CullNone);
                    var resolution = GetResolution(spriteBatch);
                    offset += 40;
                    var rectangle = new Rectangle((int)resolution.X - currentIcon.Width * 2 - 32, 32, currentIcon.Width * 2, currentIcon.Height * 2);
                    var percent = iconDelay / (float)120;
                    // Example: at 119 frames left the fade is about 0.06, and at 100 it is about
                    // 1.0; the Color multiply clamps values above 1. So the icon fades in over
                    // roughly the first 20 frames, stays opaque, and fades out over the last 20.
                    var fade = (float)Math.Sin(percent * 3.14f) * 2;
                    spriteBatch.DrawIgnoreScaleAndCamera(currentIcon, rectangle, Color.White * fade);

                    // The count is decremented before this check, so the icon is drawn 120 times,
                    // starting from 120.
                    if (iconDelay == 0)
                        currentIcon = null;
                }

                // Returning here leaves the current batch open; ScreenManager.Draw ends it.
                if (messageQueue.Count <= 0) return;
                spriteBatch.End();
                spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied, SamplerState.PointClamp, DepthStencilState.Default, RasterizerState.CullNone);
                float speed = Utility.Min(messageQueue.Count * 0.25f, 0.5f);

                if (messageQueue.Count > 0)
                {
                    messageQueue.TryPeek(out var msg);
                    // Only the front message counts down, and only once it has grown to 0.95
                    // scale, so each message stays at the front for about 90 frames. TryPeek
                    // returns null when the queue empties, which ends the loop.
                    if (msg.scale >= 0.95f)
                    {
                        msg.delay--;

                        while (msg != null && msg.delay <= 0)
                        {
                            // Remove the expired message and peek the next one in the queue
                            messageQueue.TryDequeue(out var _);
                            messageQueue.TryPeek(out msg);
                        }
                    }
                }

                if (messageQueue.Count > 0)
                {
                    int position = 0;
                    // Renumbers the messages 0, 1, 2 in queue order, so each one eases toward the
                    // slot left by messages ahead of it.
                    foreach (var m in messageQueue)
                    {
                        m.position = position;
                        m.Update(speed);
                        position++;
                    }
                }

                if (messageQueue.Count > 0)
                {
                    Vector2 resolution = GetResolution(spriteBatch);

                    var shouldDestroy = false;
                    // Builds a bubble behind each message whose top is still on screen. The text
                    // is measured at twice its scale and right-aligned 32 pixels from the edge.
                    // The four corners use one source patch flipped per corner, and the top and
                    // bottom strips use another. At scale 1 each corner is 12x26 pixels.
                    foreach (var m in messageQueue)
                    {
                        int yTemp = m.Y + offset;
                        if (yTemp < resolution.Y)
                        {
                            float xTemp = m.scale * 2;

                            Vector2 textBounds = Vector2.Zero;
                            try
                            {
                                textBounds = font.MeasureString(m.message) * xTemp;
                            }
                            catch (Exception)
                            {
                                // A measuring failure skips the bubbles for this and every later
                                // message in this frame, then empties the whole queue.
                                shouldDestroy = true;
                            }

                            // Abort everything now, the strings are unmeasurable.
                            if (!shouldDestroy)
                            {
                                int x = (int)(resolution.X - textBounds.X) - 32;

                                int textSizeX = (int)textBounds.X;
                                int inflator = 6;
                                int actualBgActionHeight = 13;
                                int width = (int)(inflator * xTemp);
                                int height = (int)(actualBgActionHeight * xTemp);
                                int yTop = (int)(yTemp - height + textBounds.Y / xTemp);
                                int yBottom = (int)(yTemp + textBounds.Y / xTemp);


                                var leftTopPiece = new Rectangle(x - width, yTop, width, height);
                                var leftBottomPiece = new Rectangle(x - width, yBottom, width, height);
                                var rightBottomPiece = new Rectangle(x + textSizeX, yBottom, width, height);
                                var rightTopPiece = new Rectangle(x + textSizeX, yTop, width, height);

                                var middleBottomPatch = new Rectangle(inflator * 4, 0, inflator, actualBgActionHeight);

                                var middleTopPiece = new Rectangle(x, yTop, textSizeX, height);
                                var middleBottomPiece = new Rectangle(x, yBottom, textSizeX, height);

                                var patch = new Rectangle(inflator, 0, inflator, actualBgActionHeight);

                                spriteBatch.DrawIgnoreScaleAndCamera(bg, leftTopPiece, patch, Color.White, 0, Vector2.Zero,
                                    SpriteEffects.FlipVertically, 0f);

                                spriteBatch.DrawIgnoreScaleAndCamera(bg, leftBottomPiece, patch, Color.White, 0, Vector2.Zero,
                                    SpriteEffects.None, 0f);

                                spriteBatch.DrawIgnoreScaleAndCamera(bg, rightBottomPiece, patch, Color.White, 0, Vector2.Zero,
                                 SpriteEffects.FlipHorizontally, 0f);

                                spriteBatch.DrawIgnoreScaleAndCamera(bg, rightTopPiece, patch, Color.White, 0, Vector2.Zero,
                                   SpriteEffects.FlipHorizontally | SpriteEffects.FlipVertically, 0f);

                                spriteBatch.DrawIgnoreScaleAndCamera(bg, middleTopPiece, middleBottomPatch, Color.White, 0, Vector2.Zero,
                                    SpriteEffects.None, 0f);

                                spriteBatch.DrawIgnoreScaleAndCamera(bg, middleBottomPiece, middleBottomPatch, Color.White, 0, Vector2.Zero,
                                    SpriteEffects.FlipVertically, 0);
                                m.x = x;
                            }
                        }
                    }

                    if (shouldDestroy)
                    {
                        while (messageQueue.Count > 0)
                        {
                            messageQueue.TryDequeue(out var _);
                        }
                    }

                    // The text goes in a second pass, after all the bubbles, so in the deferred
                    // batch it lands on top of them. Each line uses the x saved in the bubble
                    // pass, at scale 1 for high-res text and 2 otherwise.
                    foreach (var m in messageQueue)
                    {
                        float yy = m.y + offset;
                        if (yy < resolution.Y)
                        {
                            var shouldUseScale3 = font.IsHighRes(m.message);
                            var scale = shouldUseScale3 ? 1f : 2;
                            spriteBatch.DrawStringIgnoreScale(font, m.message, new Vector2(m.x, yy), Color.White, scale);
                        }
                    }
                }
            }

            /// <summary>
            /// Returns the back-buffer size in pixels.
            /// </summary>
            private Vector2 GetResolution(SpriteBatch sb)
            {
                var parameters = sb.GraphicsDevice.PresentationParameters;
                int realScreenWidth = parameters.BackBufferWidth;
                int realScreenHeight = parameters.BackBufferHeight;

                return new Vector2(realScreenWidth, realScreenHeight);
            }

            /// <summary>
            /// A single toast message. Its scale grows from 0 to 1 while y eases toward its slot,
            /// and delay counts frames while it is at the front.
            /// </summary>
            private class Message
            {
                public readonly string message;
                public float x;
                public int delay;
                public int position;
                public float y;
                public float scale;

                public bool shouldDestroy;

                /// <summary>
                /// The vertical position truncated to whole pixels, used when laying out the
                /// bubble.
                /// </summary>
                public int Y
                {
                    get { return (int)y; }
                }

                public Message(string message, int position)
                {
                    this.message = message;
                    this.position = position;
                    // Starts at its slot's position, so the renumbering in Draw makes it slide up.
                    this.y = GetYFromPosition(position);
                    this.delay = 90;
                    scale = 0;
                }

                /// <summary>
                /// Each call moves scale toward 1 and y toward the current slot's position, as
                /// EaseTowards defines.
                /// </summary>
                public void Update(float speed)
                {
                    scale = scale.EaseTowards(0.2f, 1);
                    y = y.EaseTowards(0.12f, GetYFromPosition(this.position));
                }

                /// <summary>
                /// Slots are 52 pixels apart starting at 16, so slot 0 is at 16, slot 1 at 68 and
                /// slot 2 at 120.
                /// </summary>
                int GetYFromPosition(int position)
                {
                    return 16 + 52 * position;
                }
            }
        }
    }
}
