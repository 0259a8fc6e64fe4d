/*
 * Triggers a one-shot screen flash in the main frame with the given color and fade values, then
 * finishes at once.
 */
using GamedevUtility;
using Microsoft.Xna.Framework;
using Owlboy.GameEvents;

namespace Owlboy.GameEvents.EventClasses
{
    public class FlashScreenEvent : GameEvent
    {
        readonly float startFade;
        readonly float fadeOut;
        Color color;
        public override event EventFinishedHandler onFinish;

        public FlashScreenEvent(EventQueue thisQueue, float startFade, float fadeOut, Color color) : base(thisQueue)
        {
            this.startFade = startFade;
            this.fadeOut = fadeOut;
            this.color = color;
        }

        public override void createEvent()
        {
            base.createEvent();
            level.MainGameFrame.SetScreenFlashEffect(color, startFade, fadeOut);
            // The flash itself is run by MainGameFrame; this event does not wait for it to end.
            onFinish.Invoke(this, new EventFinishedArgs());
            destroy();
        }
    }
}
