/*
 * Registers an alias for a name in the owning event queue and finishes in the same call, with no
 * per-frame work.
 */
namespace Owlboy.GameEvents.EventClasses
{
    public class AddAliasEvent : GameEvent
    {
        readonly string alias;
        readonly string normalName;
        public override event EventFinishedHandler onFinish;
        public AddAliasEvent(EventQueue thisQueue, string normalName, string alias) : base(thisQueue)
        {
            this.normalName = normalName;
            this.alias = alias;
        }

        public override void createEvent()
        {
            base.createEvent();
            // Argument order is alias first, then the name it stands for; here destroy runs before
            // onFinish is raised.
            thisQueue.AddAlias(alias, normalName);
            destroy();
            onFinish(this, new EventFinishedArgs());
        }
    }
}
