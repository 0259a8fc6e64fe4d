namespace Owlboy.GameEvents.EventClasses
{
    // A more general version of the ModifyRoom event, allowing for room expansions at any time if required.
    public class ResizeRoomEvent : GameEvent
    {
        public override event EventFinishedHandler onFinish;
        int roomId;
        int minX, minY, maxX, maxY;

        public ResizeRoomEvent(EventQueue thisQueue, int roomId, int minX, int minY, int maxX, int maxY)
            : base(thisQueue)
        {
            this.roomId = roomId;
            this.minX = minX;
            this.minY = minY;
            this.maxX = maxX;
            this.maxY = maxY;
        }

        public override void createEvent()
        {
            base.createEvent();
            // Note: This is the INDEX, not the roomId. The first room in the XML is 1, but is 0 in the list.
            Room room = level.cam.roomList[roomId - 1];

            room.minX = minX;
            room.minY = minY;
            room.maxX = maxX;
            room.maxY = maxY;
            onFinish(this, new EventFinishedArgs());
            destroy();
        }
    }
}
