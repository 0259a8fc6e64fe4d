/*
 * Fades out a named playing cue by stepping its Volume variable down each update, and stops it
 * once the next step would reach -96. onFinish is raised from createEvent, so the queue continues
 * while the fade runs. If no such cue is playing, the event is destroyed at once.
 */
using GamedevUtility;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Owlboy.ScreenManagement;

namespace Owlboy.GameEvents.EventClasses
{
    public class FadeOutSoundEvent : GameEvent
    {
        readonly float volumePerStep;
        protected string soundName;
        protected Sound cue;
        protected float currentVolume;
        protected int volume;

        public override event EventFinishedHandler onFinish;

        public FadeOutSoundEvent(EventQueue thisQueue, string soundName, float volumePerStep) : base(thisQueue)
        {
            this.soundName = soundName;
            this.volumePerStep = volumePerStep;
        }

        public override void createEvent()
        {
            base.createEvent();
            cue = AudioManager.getPlayingCue(soundName);
            if (cue != null && cue.IsPlaying)
            {
                currentVolume = cue.GetVariable("Volume");
            }
            else
            {
                destroy();
            }
            onFinish.Invoke(this, new EventFinishedArgs());
        }

        public override void update(GameTime gameTime)
        {
            base.update(gameTime);
            // ShouldDelete is checked before any use of cue, which may be null when createEvent
            // has already destroyed the event.
            if (!ShouldDelete)
            {
                if (currentVolume - volumePerStep <= -96)
                {
                    cue.Stop(AudioStopOptions.AsAuthored);
                    destroy();
                    return;
                }
                // The volume keeps dropping even if the cue has stopped playing, so the event
                // still ends after the same number of updates.
                currentVolume -= volumePerStep;
                if (cue.IsPlaying)
                {
                    cue.SetVariable("Volume", currentVolume);
                }
            }
            else
            {
                destroy();
            }
        }
    }
}
