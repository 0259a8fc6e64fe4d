/*
 * Changes the drawn size of a named sprite in one step. createEvent finds the sprite through the
 * queue, sets its destination rectangle to w by h, and finishes at once.
 */
namespace Owlboy.GameEvents.EventClasses
{
    public class ResizeSpriteEvent : GameEvent
    {
        public override event EventFinishedHandler onFinish;
        string spriteName;
        int w, h;

        public ResizeSpriteEvent(EventQueue thisQueue, string spriteName, int w, int h)
            : base(thisQueue)
        {
            this.spriteName = spriteName;
            this.w = w;
            this.h = h;
        }

        public override void createEvent()
        {
            base.createEvent();
            Sprite sprite = thisQueue.GetSprite(spriteName);
            sprite.SetDestinationRectWidth(w);
            sprite.SetDestinationRectHeight(h);
            onFinish(this, new EventFinishedArgs());
            destroy();
        }
    }
}
