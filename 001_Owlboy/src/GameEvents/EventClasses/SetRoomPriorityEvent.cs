/*
 * Changes one camera room's priority value and finishes immediately, within createEvent.
 */
using Owlboy.GameMovements.Movements;

namespace Owlboy.GameEvents.EventClasses
{
    public class SetRoomPriorityEvent : GameEvent
    {
        public override event EventFinishedHandler onFinish;
        int roomId;
        int priority;

        public SetRoomPriorityEvent(EventQueue thisQueue, int roomId, int priority) : base(thisQueue)
        {
            this.roomId = roomId;
            this.priority = priority;
        }

        public override void createEvent()
        {
            base.createEvent();
            // roomId counts from 1, so roomId 1 updates roomList[0], the first room in the list.
            level.cam.roomList[roomId - 1].priority = priority;
            onFinish(this, new EventFinishedArgs());
            destroy();
        }
    }
}
