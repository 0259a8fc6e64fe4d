/*
 * Opens the map screen. It stores whether the whole map should be revealed in the shared GameInfo
 * flag and pushes a new MapScreen. It then reports itself finished and destroys itself, all within
 * createEvent.
 */
using Owlboy.Screens;

namespace Owlboy.GameEvents.EventClasses
{
    public class ShowMapEvent : GameEvent
    {
        protected bool revealEntireMap;

        public ShowMapEvent(EventQueue thisQueue, bool revealEntireMap)
            : base(thisQueue)
        {
            this.revealEntireMap = revealEntireMap;
        }

        public override void createEvent()
        {
            base.createEvent();

            GameInfo.revealAllOnMapOpen = revealEntireMap;
            level.heroMove.screenManager.AddScreen(new MapScreen(level), -1);
            onFinish(this, new EventFinishedArgs());
            destroy();
        }

        public override event EventFinishedHandler onFinish;
    }
}
