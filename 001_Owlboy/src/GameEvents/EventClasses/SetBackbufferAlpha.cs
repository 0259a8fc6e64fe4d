/*
 * Sets the screen fade amount in one step, with no per-frame fading, and finishes at once.
 */
using GamedevUtility;

namespace Owlboy.GameEvents.EventClasses
{
    public class SetBackbufferAlpha : GameEvent
    {
        [EventDebuggerDisplay]
        readonly int fade;
        public override event EventFinishedHandler onFinish;

        public SetBackbufferAlpha(EventQueue thisQueue, int fade) : base(thisQueue)
        {
            this.fade = fade;
        }

        public override void createEvent()
        {
            base.createEvent();
            // This is the same ScreenFade value that FadeScreenToColorEvent steps gradually.
            level.MainGameFrame.ScreenFade = fade;
            onFinish(this, new EventFinishedArgs());
            destroy();
        }
    }
}
