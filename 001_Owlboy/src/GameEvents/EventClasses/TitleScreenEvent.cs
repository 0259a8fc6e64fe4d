/*
 * Leaves the current game frame for the title menu. Unless the frame is already exiting, it gives
 * the frame a two-second transition off, exits it, and starts a loading screen. That loading
 * screen's callback adds a title MenuScreen built on a fresh "intro" asset cache. The screen
 * manager is kept in a field because LoadNextScreen reads it.
 */
using GamedevUtility;
using Owlboy.ScreenManagement;
using Owlboy.Screens;

namespace Owlboy.GameEvents.EventClasses
{
    using System;
    using Microsoft.Xna.Framework;

    public class TitleScreenEvent : GameEvent
    {
        public override event EventFinishedHandler onFinish;

        protected MainGameFrame thisFrame;
        protected ScreenManager screenManager;

        public TitleScreenEvent(EventQueue thisQueue) : base (thisQueue) { }

        public override void createEvent()
        {
            base.createEvent();
            thisFrame = thisQueue.GetGameFrame();
            if (!thisFrame.IsExiting)
            {
                this.screenManager = thisFrame.ScreenManager;
                thisFrame.TransitionOffTime = TimeSpan.FromSeconds(2);
                thisFrame.ExitScreen();

                LoadingScreen.Load(this.screenManager, new EventHandler<EventArgs>(this.LoadNextScreen), false, false, false, null, false);

                this.destroy();
            }
            // After this only the screen manager is needed, so the frame reference is dropped.
            thisFrame = null;
        }

        private void LoadNextScreen(object sender, EventArgs e)
        {
            LoadHandle cache = TextureHandler.CreateAssetCache("intro");

            MenuScreen title = new MenuScreen("Menus/titleScreen", cache);

            screenManager.AddScreen(title, -1);

        }
    }
}
