/*
 * Sets the Visible flag of a sprite looked up by name in the queue, then signals completion and
 * destroys itself in the same call.
 */
namespace Owlboy.GameEvents.EventClasses
{
    using System;

    public class SpriteVisibility : GameEvent
    {
        public override event EventFinishedHandler onFinish;

        string spriteName;
        bool isVisible;

        public SpriteVisibility(EventQueue thisQueue, string spriteName, bool isVisible) : base (thisQueue)
        {
            this.spriteName = spriteName;
            this.isVisible = isVisible;
        }

        public override void createEvent()
        {
            base.createEvent();
            Sprite target = thisQueue.GetSprite(spriteName);
            if(target != null)
            {
                target.Visible = isVisible;
            }
            else
            {
                // A missing sprite throws before onFinish runs, so in that case the event neither
                // finishes nor is destroyed.
                throw new NullReferenceException("No NPC called " + spriteName + ". Have you added the sprite to the NPC list?");
            }
            onFinish(this, new EventFinishedArgs());
            this.destroy();
        }
    }
}
