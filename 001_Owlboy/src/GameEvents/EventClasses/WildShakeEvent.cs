/*
 * Starts a wild camera shake with the given strength and decay plus a fixed third argument of 3,
 * then signals finish and destroys itself within createEvent.
 */
using Owlboy.GameMovements.Movements;

namespace Owlboy.GameEvents.EventClasses
{
    public class WildShakeEvent : GameEvent
    {
        public override event EventFinishedHandler onFinish;

        private int strength;
        private float decay;

        public WildShakeEvent(EventQueue thisQueue, int strength, float decay) : base(thisQueue)
        {
            this.strength = strength;
            this.decay = decay;
        }

        public override void createEvent()
        {
            base.createEvent();

            CameraMovement camera = thisQueue.GetCamera();
            camera.SetWildShake(strength, decay, 3);

            this.onFinish(this, new EventFinishedArgs());
            this.destroy();
        }
    }
}
