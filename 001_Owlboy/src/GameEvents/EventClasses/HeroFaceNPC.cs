using System.Xml.Linq;
using Microsoft.Xna.Framework.Graphics;

namespace Owlboy.GameEvents.EventClasses
{
    // This class makes it so when an event is created, the hero sprite will automatically turn around to face the NPC specified.
    public class HeroFaceNPC : GameEvent
    {
        public override event EventFinishedHandler onFinish;
        string npcName;
        Sprite hero;

        public HeroFaceNPC(EventQueue thisQueue, string npcName) : base(thisQueue)
        {
            this.npcName = npcName;
            // The hero is read when the event is built, so a hero replaced later keeps the old
            // reference.
            hero = level.hero;
        }

        public override void createEvent()
        {
            base.createEvent();
            Sprite npc = thisQueue.GetSprite(npcName); // Get the sprite of the npc
            // An NPC at exactly the hero's X makes the hero face left.
            if(npc.X > hero.X) // If the NPC is on the right then face right
            {
                hero.flipped = SpriteEffects.None;
            }
            else // if the NPC is on the left then flip the sprite
            {
                hero.flipped = SpriteEffects.FlipHorizontally;
            }
            // destroy runs before onFinish here, the opposite order to the other events.
            destroy(); // Destroy the event
            onFinish(this, new EventFinishedArgs()); // Try and run the next event in the queue if there is one
        }
    }
}
