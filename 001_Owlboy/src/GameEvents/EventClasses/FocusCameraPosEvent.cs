using Owlboy.GameMovements.Movements;

namespace Owlboy.GameEvents.EventClasses
{
    // Upon being triggered, the camera will begin to focus towards a specified game position.
    // We're specifying x and y, not the sprites id!
    // For example, (0, player.y) will focus the camera on the x co-ordinate 0 of the room, with the player's y position.
    public class FocusCameraPosEvent : GameEvent
    {
        public override event EventFinishedHandler onFinish;
        readonly PositionExpression x;
        readonly PositionExpression y;

        public FocusCameraPosEvent(EventQueue thisQueue, PositionExpression x, PositionExpression y)
            : base(thisQueue)
        {
            this.x = x;
            this.y = y;
        }

        /// <summary>
        /// Unlike FixCameraOnPosEvent, this only sets a target and leaves it unfixed.
        /// </summary>
        public override void createEvent()
        {
            base.createEvent();
            // Retrieve the position, and set the camera to move towards it!
            level.cam.setTarget(new CameraPoint(EvaluatePosition(x), EvaluatePosition(y)));
            // This is a one time instant effect, inform the queue this event is done, and remove itself from the queue.
            onFinish(this, new EventFinishedArgs());
            destroy();
        }
    }
}
