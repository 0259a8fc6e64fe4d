using Owlboy.GameMovements.Movements;

namespace Owlboy.GameEvents.EventClasses
{
    // Upon being triggered, the camera will fix itself on the specified game position.
    // We're specifying x and y, not the sprites id!
    // For example, (0, player.y) will focus the camera on the x co-ordinate 0 of the room, with the player's y position.
    public class FixCameraOnPosEvent : GameEvent
    {
        /// <summary>
        /// Instant event: sets and fixes the target, then finishes in the same createEvent call.
        /// </summary>
        public override event EventFinishedHandler onFinish;
        readonly PositionExpression x;
        readonly PositionExpression y;

        /// <summary>
        /// Upon being triggered, the camera will fix itself on the specified position.
        /// We're specifying x and y, not the sprite id!
        /// For example, (0, player.y) will focus the camera on the x position of 0 of the room, with the player's y position.
        /// </summary>
        /// <param name="thisQueue"></param>
        /// <param name="x">Specified x position, can be an equation too!</param>
        /// <param name="y">Specified y position, can be an equation too!</param>
        public FixCameraOnPosEvent(EventQueue thisQueue, PositionExpression x, PositionExpression y)
            : base(thisQueue)
        {
            this.x = x;
            this.y = y;
        }

        public override void createEvent()
        {
            base.createEvent();
            // Retrieve the position, and set the camera to move towards it!
            int posX = EvaluatePosition(x);
            int posY = EvaluatePosition(y);

            level.cam.setTarget(new CameraPoint(posX, posY));
            // fixTarget follows setTarget so the fix applies to the new point and not the previous
            // target.
            level.cam.fixTarget();
            // This is a one time instant effect, inform the queue this event is done, and remove itself from the queue.
            onFinish(this, new EventFinishedArgs());
            destroy();
        }
    }
}
