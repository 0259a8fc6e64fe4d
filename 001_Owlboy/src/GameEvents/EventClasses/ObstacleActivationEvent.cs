/*
 * Switches a named obstacle on or off: createEvent looks the sprite up in the level's obstacle
 * list rather than the queue's sprites, sets ObstacleEnabled to the given flag and finishes
 * immediately.
 */
namespace Owlboy.GameEvents.EventClasses
{
    public class ObstacleActivationEvent : GameEvent
    {
        public override event EventFinishedHandler onFinish;

        private string spriteName;
        private bool activated;

        public ObstacleActivationEvent(EventQueue thisQueue, string spriteName, bool activated) : base(thisQueue)
        {
            this.spriteName = spriteName;
            this.activated = activated;
        }

        public override void createEvent()
        {
            base.createEvent();

            Sprite target = level.obstacleList[this.spriteName];
            target.ObstacleEnabled = this.activated;

            this.onFinish(this, new EventFinishedArgs());
            this.destroy();
        }
    }
}
