/*
 * Sets the main frame's back buffer color directly and finishes in the same call.
 */
using GamedevUtility;
using Microsoft.Xna.Framework;

namespace Owlboy.GameEvents.EventClasses
{
    public class SetBackBufferColorEvent : GameEvent
    {
        readonly Color color;
        public override event EventFinishedHandler onFinish;

        public SetBackBufferColorEvent(EventQueue thisQueue, Color color) : base(thisQueue)
        {
            this.color = color;
        }

        public override void createEvent()
        {
            base.createEvent();
            // Unlike in FadeScreenToColorEvent, the color is used with its own alpha.
            level.MainGameFrame.BackBufferColor = color;
            onFinish.Invoke(this, new EventFinishedArgs());
            destroy();
        }
    }
}
