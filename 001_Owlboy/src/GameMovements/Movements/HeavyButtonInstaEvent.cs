using Microsoft.Xna.Framework;
using Owlboy.ScreenManagement.Animators;
using Owlboy.GameMovements.NPCMovements;
using Owlboy.GameMovements.ItemMovements;

namespace Owlboy.GameMovements.Movements
{
    // To use this class, you will need to add the events to the map.
    // The order used to create this class must match the order you set the events on the level
    public class HeavyButtonInstaEvent : HeavyButtonInstaBase
    {
        string eventName;
        string releaseEvent;

        public HeavyButtonInstaEvent(Level level, TextureSprite self, Arguments args)
            :  base(level, self)
        {
            eventName = args[0];
            releaseEvent = args[1];
            

            // Registration order has to match the event order set up in the level.
            AddEvent(eventName);
            AddEvent(releaseEvent);
        }

        protected override void PressAction()
        {
            StartEvent(eventName);
        }

        protected override void ReleaseAction()
        {
            StartEvent(releaseEvent);
        }
    }
}
