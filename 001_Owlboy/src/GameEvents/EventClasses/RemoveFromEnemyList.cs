/*
 * Removes the entry under the given sprite name from the level's enemy list, then signals finish
 * and destroys itself within createEvent.
 */
namespace Owlboy.GameEvents.EventClasses
{
    public class RemoveFromEnemyList : GameEvent
    {
        public override event EventFinishedHandler onFinish;

        private string spriteName;

        public RemoveFromEnemyList(EventQueue thisQueue, string spriteName) : base(thisQueue)
        {
            this.spriteName = spriteName;
        }

        public override void createEvent()
        {
            base.createEvent();
            level.enemyList.Remove(spriteName);

            this.onFinish(this, new EventFinishedArgs());
            this.destroy();
        }
    }
}
