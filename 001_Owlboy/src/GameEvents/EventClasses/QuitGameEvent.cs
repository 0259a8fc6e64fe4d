/*
 * Raises the global exit flag as soon as the queue creates this event; nothing else happens here.
 */
using Microsoft.Xna.Framework;

namespace Owlboy.GameEvents.EventClasses
{
    // This event tells the game to exit.
    public class QuitGameEvent : GameEvent
    {
        public override event EventFinishedHandler onFinish;

        public QuitGameEvent(EventQueue thisQueue)
            : base(thisQueue)
        { }

        public override void createEvent()
        {
            base.createEvent();

            GameInfo.exitGame = true;
        }
    }
}
