/*
 * Marks a named point in an event queue. When run it does nothing except raise onFinish and
 * destroy itself; the name is exposed through Label and shown in the debugger.
 */
using System.Diagnostics;

namespace Owlboy.GameEvents.EventClasses {
    [DebuggerDisplay("Label: {label}")]
    public class EventLabel : GameEvent {
        protected string label;

        public override event EventFinishedHandler onFinish;

        public string Label { get { return label; } }

        public EventLabel(EventQueue thisQueue, string label) : base(thisQueue) {
            this.label = label;
        }

        public override void createEvent() {
            base.createEvent();
            this.onFinish(this, new EventFinishedArgs());
            destroy();
        }
    }
}
