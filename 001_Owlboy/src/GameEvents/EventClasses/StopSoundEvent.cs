/*
 * Stops the sound with the given name and finishes at once; the name goes to stopSound as is,
 * without the event-file prefix that PlaySoundEvent adds.
 */
using Owlboy.ScreenManagement;

namespace Owlboy.GameEvents.EventClasses
{
    public class StopSoundEvent : GameEvent
    {
        public override event EventFinishedHandler onFinish;

        private string soundName;

        public StopSoundEvent(EventQueue thisQueue, string soundName) : base(thisQueue)
        {
            this.soundName = soundName;
        }

        public override void createEvent()
        {
            base.createEvent();
            AudioManager.stopSound(this.soundName);
            this.onFinish(this, new EventFinishedArgs());
            this.destroy();
        }
    }
}
