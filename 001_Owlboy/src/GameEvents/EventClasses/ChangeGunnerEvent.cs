/*
 * Sets the level's current gunner to the number given at construction and looks up that gunner's
 * name in the unlock list. It then finishes and destroys itself within createEvent.
 */
namespace Owlboy.GameEvents.EventClasses
{
    public class ChangeGunnerEvent : GameEvent
    {
        [EventDebuggerDisplay()]
        private int gunnerNum;
        public override event EventFinishedHandler onFinish;

        public ChangeGunnerEvent(EventQueue thisQueue, int gunnerNum) : base(thisQueue)
        {
            this.gunnerNum = gunnerNum;
        }

        public override void createEvent()
        {

            base.createEvent();
            level.currentGunner = this.gunnerNum;
            // This reads the currentGunner value assigned just above, so the two assignments must
            // stay in this order.
            level.activeGunnerName = level.GetGunnerFromUnlockList(level.currentGunner);

            onFinish(this, new EventFinishedArgs());
            destroy();
        }
    }
}
