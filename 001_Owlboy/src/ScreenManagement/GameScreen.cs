using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Owlboy.ScreenManagement
{
    /// <summary>
    /// Where a screen stands in its life: Created until its first update, then appearing, shown,
    /// disappearing, or hidden under a full screen.
    /// </summary>
    public enum ScreenState
    {
        Created,
        TransitionOn,
        Active,
        TransitionOff,
        Hidden,
    }

    /// <summary>
    /// How a gameplay screen fades in and out. Event files store the number of the member.
    /// </summary>
    public enum Transitions
    {
        CircleFade,
        ColorFade,
        ColorFadeWhite,
    }

    /// <summary>
    /// One layer of the game that the ScreenManager updates and draws. TransitionPosition runs
    /// from 1 (hidden) to 0 (fully shown); the screen fades in over TransitionOnTime and out over
    /// TransitionOffTime. A screen asked to exit leaves the manager once it has faded out, and
    /// OnClose is raised then.
    /// </summary>
    public abstract class GameScreen
    {
        private float transitionPosition = 1;

        public Transitions transitionType;

        // Set once the screen has faded out and left the manager.
        protected bool removed;

        /// <summary>
        /// Raised once, after the exit transition has ended and the screen has left the manager.
        /// </summary>
        public event Action OnClose;

        public LoadHandle LoadHandle { get; }
        public ScreenManager ScreenManager { get; set; }

        public ScreenState ScreenState { get; protected set; } = ScreenState.Created;

        public TimeSpan TransitionOnTime { get; set; } = TimeSpan.Zero;
        public TimeSpan TransitionOffTime { get; set; } = TimeSpan.Zero;

        public float TransitionPosition
        {
            get { return transitionPosition; }
            set { transitionPosition = value; }
        }

        /// <summary>
        /// 255 when the screen is fully shown, 0 when it is hidden.
        /// </summary>
        public byte TransitionAlpha
        {
            get { return (byte)(255 - transitionPosition * 255); }
        }

        /// <summary>
        /// A popup leaves the screens below it visible.
        /// </summary>
        public bool IsPopup { get; protected set; }

        /// <summary>
        /// A screen that steals focus hides the screens below (or, for a popup, takes their input).
        /// </summary>
        public bool StealsFocus { get; set; } = true;

        /// <summary>
        /// Whether having this screen up interrupts timed music (see AudioManager.ShouldInterrupt).
        /// </summary>
        public bool InterruptsTimedMusic { get; set; } = true;

        public bool IsExiting { get; set; }

        // Set by FakeExitScreen: the screen fades out but stays in the manager.
        private bool fakeExiting;

        /// <summary>
        /// The manager skips disabled screens in its update.
        /// </summary>
        public bool IsDisabled { get; set; }

        /// <summary>
        /// Set by LoadGraphicsContent; the manager updates and draws only loaded screens.
        /// </summary>
        public bool ContentLoaded { get; protected set; }
        public bool Initialized { get; set; }
        public bool IsInScreenManager { get; set; }

        /// <summary>
        /// With UsePostShader on, the manager runs the screen's drawing through ScreenEffect.
        /// </summary>
        public bool UsePostShader { get; set; }
        public SpriteShader ScreenEffect { get; set; }

        protected GameScreen()
        {
        }

        protected GameScreen(LoadHandle loadHandle)
        {
            LoadHandle = loadHandle;
        }

        public virtual void Initialize()
        {
        }

        public virtual void LoadGraphicsContent(bool loadAllContent)
        {
            ContentLoaded = true;
        }

        public virtual void UnloadGraphicsContent(bool unloadAllContent)
        {
            ContentLoaded = false;
        }

        public virtual void ResizeAndReload(GraphicsDevice device)
        {
        }

        /// <summary>
        /// Runs for every shown screen before any screen draws, so screens can fill their own
        /// render targets without disturbing the game surface.
        /// </summary>
        public virtual void CreateRenderTargets(GameTime gameTime)
        {
        }

        /// <summary>
        /// Moves the transition: out while exiting (then leaves the manager) or while covered by a
        /// full screen, in otherwise.
        /// </summary>
        public virtual void Update(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
            if (IsExiting || fakeExiting)
            {
                ScreenState = ScreenState.TransitionOff;
                if (!UpdateTransition(gameTime, TransitionOffTime, 1) && IsExiting)
                {
                    Close();
                }
            }
            else if (coveredByOtherScreen)
            {
                ScreenState = UpdateTransition(gameTime, TransitionOffTime, 1) ? ScreenState.TransitionOff : ScreenState.Hidden;
            }
            else
            {
                ScreenState = UpdateTransition(gameTime, TransitionOnTime, -1) ? ScreenState.TransitionOn : ScreenState.Active;
            }
        }

        /// <summary>
        /// Steps TransitionPosition toward its end; returns false once it has arrived.
        /// </summary>
        private bool UpdateTransition(GameTime gameTime, TimeSpan time, int direction)
        {
            float delta = time == TimeSpan.Zero
                ? 1
                : (float)(gameTime.ElapsedGameTime.TotalMilliseconds / time.TotalMilliseconds);

            transitionPosition += delta * direction;

            if ((direction < 0 && transitionPosition <= 0) || (direction > 0 && transitionPosition >= 1))
            {
                transitionPosition = MathHelper.Clamp(transitionPosition, 0, 1);
                return false;
            }

            return true;
        }

        private void Close()
        {
            if (removed) return;
            removed = true;
            if (ScreenManager != null) ScreenManager.RemoveScreen(this);
            OnClose?.Invoke();
        }

        public virtual void Draw(GameTime gameTime)
        {
        }

        /// <summary>
        /// Starts the exit transition; the screen leaves the manager when it has faded out, on a
        /// later update.
        /// </summary>
        public void ExitScreen()
        {
            IsExiting = true;
        }

        /// <summary>
        /// Plays the exit transition but keeps the screen in the manager.
        /// </summary>
        public void FakeExitScreen()
        {
            fakeExiting = true;
        }
    }
}
