using System;
using Microsoft.Xna.Framework;

namespace Owlboy.ScreenManagement
{
    /// <summary>
    /// Stands between two sets of screens: Load asks every current screen to exit and puts this
    /// screen up; once it is the only screen left, it runs the loader, which adds the next
    /// screens (the manager puts them below this one), and then leaves.
    /// </summary>
    public class LoadingScreen : GameScreen
    {
        private readonly EventHandler<EventArgs> loadNextScreen;
        private readonly Color color;
        private bool otherScreensAreGone;
        private bool loaded;

        private LoadingScreen(EventHandler<EventArgs> loadNextScreen, Color color)
        {
            this.loadNextScreen = loadNextScreen;
            this.color = color;
        }

        /// <summary>
        /// The screen is filled with color (black by default) while loading; suppressSound stops
        /// every playing sound first.
        /// </summary>
        public static void Load(ScreenManager screenManager, EventHandler<EventArgs> loadNextScreen,
            bool loadingIsSlow = false, bool hideMusic = false, bool startingNewGame = false,
            Color? color = null, bool suppressSound = false)
        {
            foreach (GameScreen screen in screenManager.GetScreens())
                screen.ExitScreen();

            if (suppressSound)
                AudioManager.StopAllSounds();

            screenManager.AddScreen(new LoadingScreen(loadNextScreen, color ?? Color.Black));
        }

        public override void Update(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
            base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);

            if (!otherScreensAreGone)
                otherScreensAreGone = ScreenManager.GetScreens().Length == 1;

            if (otherScreensAreGone && !loaded)
            {
                loaded = true;
                ScreenManager.IsLoading = true;
                try
                {
                    loadNextScreen?.Invoke(this, EventArgs.Empty);
                }
                finally
                {
                    ScreenManager.IsLoading = false;
                }
                ExitScreen();
            }
        }

        /// <summary>
        /// The screens that are leaving fade out undisturbed; the colour fills the screen once they
        /// are gone.
        /// </summary>
        public override void Draw(GameTime gameTime)
        {
            if (otherScreensAreGone)
                ScreenManager.FadeBackBufferToColor(color);
        }
    }
}
