/*
 * Adds amount to the player's current health and finishes at once; the sum is stored as is,
 * without comparison to MaxHealth, so 3 plus 2 gives 5.
 */
namespace Owlboy.GameEvents.EventClasses
{
    public class RestoreHealthEvent : GameEvent
    {
        public override event EventFinishedHandler onFinish;

        private int amount;

        public RestoreHealthEvent(EventQueue thisQueue, int amount) : base(thisQueue)
        {
            this.amount = amount;
        }

        public override void createEvent()
        {
            base.createEvent();
            level.CurrentPlayerInfo.currentHealth += amount;
            this.onFinish(this, new EventFinishedArgs());
            this.destroy();
        }
    }
}
