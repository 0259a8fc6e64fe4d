/*
 * Passes the ignore flag to the level camera's SetIgnoreRooms and finishes in the same call,
 * raising onFinish before destroy.
 */
using GamedevUtility;
using Microsoft.Xna.Framework;
using Owlboy.GameMovements.Movements;
using Owlboy.ScreenManagement.SpriteClasses;

namespace Owlboy.GameEvents.EventClasses
{
    public class CameraIgnoreRoomEvent : GameEvent
    {
        bool ignore;
        public override event EventFinishedHandler onFinish;

        public CameraIgnoreRoomEvent(EventQueue thisQueue, bool ignore) : base(thisQueue)
        {
            this.ignore = ignore;
        }

        public override void createEvent()
        {
            base.createEvent();

            // The setting stays on the camera after this event is destroyed, until another call
            // changes it.
            level.cam.SetIgnoreRooms(ignore);

            onFinish.Invoke(this, new EventFinishedArgs());
            destroy();
        }
    }
}
