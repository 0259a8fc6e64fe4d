using System.Xml.Linq;
using Owlboy.GameMovements.Movements;

namespace Owlboy.GameEvents.EventClasses
{
    // Upon being triggered, the camera will begin to focus towards a Sprite's ID on screen, with an optional offset in any direction.
    public class FocusCameraSpritePosEvent : GameEvent
    {
        public override event EventFinishedHandler onFinish;
        readonly string spriteId;
        readonly int offsetX;
        readonly int offsetY;

        public FocusCameraSpritePosEvent(EventQueue thisQueue, string spriteId, int offsetX, int offsetY)
            : base(thisQueue)
        {
            this.spriteId = spriteId;
            this.offsetX = offsetX;
            this.offsetY = offsetY;
        }

        public override void createEvent()
        {
            base.createEvent();
            // Retrieve the position, and set the camera to move towards it!
            Sprite sprite = thisQueue.GetSprite(spriteId);
            // The offset is added to the sprite's position at trigger time; the camera does not
            // follow the sprite afterwards.
            int posX = sprite.X + offsetX;
            int posY = sprite.Y + offsetY;

            level.cam.setTarget(new CameraPoint(posX, posY));
            // This is a one time instant effect, inform the queue this event is done, and remove itself from the queue.
            onFinish(this, new EventFinishedArgs());
            destroy();
        }
    }
}
