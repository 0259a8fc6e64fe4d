/*
 * Fades the playing "music_ground" cue by lowering its Volume variable a fixed step per update,
 * and stops it once the next step would reach -96. createEvent raises onFinish immediately, so the
 * queue goes on while the fade runs. The event is destroyed only when the cue is stopped.
 */
using GamedevUtility;
using Microsoft.Xna.Framework;
using Owlboy.ScreenManagement;

namespace Owlboy.GameEvents.EventClasses
{
    public class FadeOutMusicEvent : GameEvent
    {
        float volumePerStep;
        protected string soundName;
        protected Sound cue;
        protected float currentVolume;
        protected int volume;
        public override event EventFinishedHandler onFinish;

        public FadeOutMusicEvent(EventQueue thisQueue, string soundName, float volumePerStep) : base(thisQueue)
        {
            this.soundName = soundName;
            this.volumePerStep = volumePerStep;
        }

        public override void createEvent()
        {
            base.createEvent();
            cue = AudioManager.getPlayingCue("music_ground");
            if (cue != null)
            {
                if (cue.IsPlaying)
                {
                    currentVolume = cue.GetVariable("Volume");
                }
            }
            onFinish.Invoke(this, new EventFinishedArgs());
        }

        public override void update(GameTime gameTime)
        {
            base.update(gameTime);
            // The stop test looks one step ahead: from 0 with a step of 4, the volume goes down 23
            // times to -92, and the 24th update stops the cue.
            if (currentVolume - volumePerStep <= -96)
            {
                cue.Stop(Microsoft.Xna.Framework.Audio.AudioStopOptions.AsAuthored);
                destroy();
                return;
            }

            if (cue != null && cue.IsPlaying)
            {
                currentVolume -= volumePerStep;
                cue.SetVariable("Volume", currentVolume);
            }
        }
    }
}
