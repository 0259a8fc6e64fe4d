namespace Owlboy.GameEvents.EventClasses
{
    // Upon being triggered, the camera will lock on an axis, or no longer be locked on an axis.
    public class LockCamera : GameEvent
    {
        public override event EventFinishedHandler onFinish;
        /// <summary>
        /// x chooses the axis, true for X and false for Y; locked chooses the state applied to that
        /// axis.
        /// </summary>
        bool x, locked;

        /// <summary>
        /// Only one axis changes per event, so locking both axes takes two events.
        /// </summary>
        public LockCamera(EventQueue thisQueue, bool x, bool locked) : base(thisQueue)
        {
            this.x = x;
            this.locked = locked;
        }

        public override void createEvent()
        {
            base.createEvent();
            if (x)
            {
                level.cam.lockX = locked;
            }
            else
            {
                level.cam.lockY = locked;
            }
            // This is a one time instant effect, inform the queue this event is done, and remove itself from the queue.
            onFinish(this, new EventFinishedArgs());
            destroy();
        }
    }
}
