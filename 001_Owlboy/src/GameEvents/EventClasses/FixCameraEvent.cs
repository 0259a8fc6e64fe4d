using Owlboy.GameMovements.Movements;

namespace Owlboy.GameEvents.EventClasses
{
    // Upon being triggered, the camera will fix itself on the specified Sprite ID.
    public class FixCameraEvent : GameEvent
    {
        public override event EventFinishedHandler onFinish;
        /// <summary>
        /// Used as a lookup name for thisQueue.GetSprite, not a sprite reference.
        /// </summary>
        string spriteName;

        public FixCameraEvent(EventQueue thisQueue, string spriteName) : base(thisQueue)
        {
            this.spriteName = spriteName;
        }

        public override void createEvent()
        {
            base.createEvent();
            // Retrieve the sprite from the id, and set the level cam to move towards it!
            Sprite target = thisQueue.GetSprite(spriteName);
            level.cam.setTarget(target);
            // Called after setTarget so the camera is fixed on this sprite rather than the old
            // target.
            level.cam.fixTarget();
            // This is a one time instant effect, inform the queue this event is done, and remove itself from the queue.
            onFinish(this, new EventFinishedArgs());
            destroy();
        }
    }
}
