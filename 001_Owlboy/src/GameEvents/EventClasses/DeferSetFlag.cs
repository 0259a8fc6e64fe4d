/*
 * Queues a flag assignment instead of setting it now. createEvent hands the key and value to the
 * owning queue's SetFlagOnEnd, then signals finish and destroys itself in the same call, so the
 * queue moves on at once.
 */
namespace Owlboy.GameEvents.EventClasses
{
    public class DeferSetFlag : GameEvent
    {
        public override event EventFinishedHandler onFinish;

        [EventDebuggerDisplay]
        protected string key;
        [EventDebuggerDisplay]
        protected int value;
        protected bool add;

        public DeferSetFlag(EventQueue thisQueue, string key, int value) : base(thisQueue)
        {
            this.value = value;
            this.key = key;
        }

        public override void createEvent()
        {
            base.createEvent();

            thisQueue.SetFlagOnEnd(this.key, this.value);

            this.onFinish(this, new EventFinishedArgs());
            this.destroy();
        }
    }
}
