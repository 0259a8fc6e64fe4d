/*
 * Plays a sound by name, tagged with the event file's name plus "PlaySoundEvent", and finishes
 * immediately.
 */
using Owlboy.ScreenManagement;

namespace Owlboy.GameEvents.EventClasses
{
    public class PlaySoundEvent : GameEvent
    {
        public override event EventFinishedHandler onFinish;

        private string soundName;
        private float volume = -4f;

        public PlaySoundEvent(EventQueue thisQueue, string soundName, float volume = -10000.0f) : base(thisQueue)
        {
            this.soundName = soundName;
            this.volume = volume;
        }

        public override void createEvent()
        {
            base.createEvent();
            // Only volumes above -96 are passed on; the default -10000 falls through to the
            // overload without a volume, so -20 is passed and -96 is not.
            if (volume > -96.0f)
            {
                AudioManager.PlaySound(thisQueue.EventFileName + "PlaySoundEvent", this.soundName, volume);
            }
            else
            {
                AudioManager.PlaySound(thisQueue.EventFileName + "PlaySoundEvent", this.soundName);
            }
            this.onFinish(this, new EventFinishedArgs());
            this.destroy();
        }
    }
}
