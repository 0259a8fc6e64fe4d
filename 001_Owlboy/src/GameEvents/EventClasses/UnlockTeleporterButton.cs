/*
 * Opens the hero's menu with a null name, a true flag and a null last argument, then finishes and
 * destroys itself within createEvent.
 */
namespace Owlboy.GameEvents.EventClasses
{
    using Owlboy.Screens;

    public class UnlockTeleporterButton : GameEvent
    {
        public override event EventFinishedHandler onFinish;

        public UnlockTeleporterButton(EventQueue thisQueue) : base(thisQueue)
        { }

        public override void createEvent()
        {
            level.heroMove.OpenMenu(null, true, null);
            onFinish(this, new EventFinishedArgs());
            this.destroy();
        }
    }
}
