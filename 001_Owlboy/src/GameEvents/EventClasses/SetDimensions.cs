using Microsoft.Xna.Framework;

namespace Owlboy.GameEvents.EventClasses
{
    // Sets the width and height of the sprite
    public class SetDimensions : GameEvent
    {
        public override event EventFinishedHandler onFinish;

        string npcName; // Name of the NPC
        int width; // Width of the sprite
        int height; // Height of the sprite

        /// <summary>
        /// Sets the width and height of an NPC sprite
        /// </summary>
        /// <param name="thisQueue"></param>
        /// <param name="npcName">Name of the NPC in the room</param>
        /// <param name="width">Width of the sprite</param>
        /// <param name="height">Height of the sprite</param>
        public SetDimensions(EventQueue thisQueue, string npcName, int width, int height) : base(thisQueue)
        {
            this.npcName = npcName;
            this.width = width;
            this.height = height;
        }

        public override void createEvent()
        {
            base.createEvent();
            // The name is looked up through the queue, and only the draw rectangle is resized.
            Sprite npc = thisQueue.GetSprite(npcName); // Get the sprite of the npc
            npc.SetDestinationRectWidth(width); // Set Width of Rectangle
            npc.SetDestinationRectHeight(height); // Set Height of Rectangle
            onFinish.Invoke(this, new EventFinishedArgs());
            destroy();
        }
    }
}
