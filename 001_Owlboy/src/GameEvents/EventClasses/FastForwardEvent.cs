/*
 * Does all its work in createEvent and never waits for updates. The prompts are hidden only when
 * enable is false; either way the queue is told it finished and the event removes itself in the
 * same call.
 */
namespace Owlboy.GameEvents.EventClasses
{
    // Upon being triggered, hides the skip cutscene prompts unless skipping stays enabled.
    public class FastForwardEvent : GameEvent
    {
        public override event EventFinishedHandler onFinish;
        bool enable;

        public FastForwardEvent(EventQueue thisQueue, bool enable  = true) : base(thisQueue)
        {
            this.enable = enable;
        }

        public override void createEvent()
        {
            base.createEvent();
            if (!enable)
            {
                level.guiUpdater.HideSkipCutscenePrompts();
            }
            onFinish(this, new EventFinishedArgs());
            destroy();
        }
    }
}
