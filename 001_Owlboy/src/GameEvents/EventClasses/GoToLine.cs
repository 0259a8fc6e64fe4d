/*
 * Sends the event queue to a named label, then finishes at once.
 */
namespace Owlboy.GameEvents.EventClasses {
    public class GoToLine : GameEvent {

        protected string label;

        public override event EventFinishedHandler onFinish;

        public GoToLine(EventQueue thisQueue, string label) : base(thisQueue) {
            this.thisQueue = thisQueue;
            this.label = label;
        }

        public override void createEvent() {
            base.createEvent();

            // The jump is made before onFinish is raised.
            thisQueue.JumpToLine(this.label);


            onFinish(this, new EventFinishedArgs());
            destroy();
        }
    }
}
