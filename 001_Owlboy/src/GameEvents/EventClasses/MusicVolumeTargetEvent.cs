using Owlboy.ScreenManagement;

namespace Owlboy.GameEvents.EventClasses
{
    // Upon being triggered, the music will transition to the specified target volume.
    public class MusicVolumeTargetEvent : GameEvent
    {
        public override event EventFinishedHandler onFinish;
        private float targetVolume;
        private float volumePerStep;

        /// <summary>
        /// volumePerStep defaults to 0.5 per step toward the target volume.
        /// </summary>
        public MusicVolumeTargetEvent(EventQueue thisQueue, float targetVolume, float volumePerStep = 0.5f)
            : base(thisQueue)
        {
            this.targetVolume = targetVolume;
            this.volumePerStep = volumePerStep;
        }

        public override void createEvent()
        {
            base.createEvent();

            // Ground and flying music are both set to the same target so the volume holds when the
            // player changes state.
            AudioManager.SetTargetVolumeGround(targetVolume, volumePerStep);
            AudioManager.SetTargetVolumeFlying(targetVolume, volumePerStep);

            // This is a one time instant effect, inform the queue this event is done, and remove itself from the queue.
            onFinish(this, new EventFinishedArgs());
            destroy();
        }
    }
}
