/*
 * Starts a camera shake and finishes at once: the camera gets the strength plus strength divided
 * by duration, so 10 and 40 give 0.25.
 */
using Owlboy.GameMovements.Movements;

namespace Owlboy.GameEvents.EventClasses
{
    public class ScreenShakeEvent : GameEvent
    {
        public override event EventFinishedHandler onFinish;

        protected CameraMovement camera;
        protected int strength;
        protected int duration;
        private int maxDuration;

        public ScreenShakeEvent(EventQueue thisQueue, int strength, int duration) : base(thisQueue)
        {
            this.maxDuration = duration;
            this.strength = strength;
        }

        public override void createEvent()
        {
            base.createEvent();
            camera = thisQueue.GetCamera();
            // A duration of 0 makes the float division give infinity, or NaN for strength 0,
            // rather than throwing.
            camera.SetShakeAmount(strength, (float)strength / maxDuration);
            this.onFinish(this, new EventFinishedArgs());
            this.destroy();
        }
    }
}
