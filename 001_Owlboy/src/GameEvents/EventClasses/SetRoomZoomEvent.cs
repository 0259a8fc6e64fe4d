/*
 * Sets the maximum zoom of one camera room and finishes immediately.
 */
using Owlboy.GameMovements.Movements;

namespace Owlboy.GameEvents.EventClasses
{
    public class SetRoomZoomEvent : GameEvent
    {
        public override event EventFinishedHandler onFinish;
        int roomId;
        float zoom;

        public SetRoomZoomEvent(EventQueue thisQueue, int roomId, float zoom) : base(thisQueue)
        {
            this.roomId = roomId;
            this.zoom = zoom;
        }

        public override void createEvent()
        {
            base.createEvent();
            // roomId counts from 1, so roomId 3 writes roomList[2].maxZoom.
            level.cam.roomList[roomId - 1].maxZoom = zoom;
            onFinish(this, new EventFinishedArgs());
            destroy();
        }
    }
}
