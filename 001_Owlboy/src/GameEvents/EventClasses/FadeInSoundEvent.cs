/*
 * Starts a sound at -96 volume and moves it a fixed step per update toward a target volume,
 * finishing when it gets there. With deferred set, onFinish is raised from createEvent, so the
 * queue moves on while the fade keeps running. In that case the end of the fade only destroys the
 * event.
 */
using Microsoft.Xna.Framework;
using Owlboy.ScreenManagement;
using System;

namespace Owlboy.GameEvents.EventClasses {
    public class FadeInSoundEvent : GameEvent {
        protected string soundName;
        protected Sound cue;
        protected float currentVolume;

        protected int volume;

        private bool makeLouder;
        private float step;

        private bool deferred;

        public override event EventFinishedHandler onFinish;

        public FadeInSoundEvent(EventQueue thisQueue, String soundName, int volume, float step, bool deferred = false) : base(thisQueue) {
            this.soundName = soundName;
            this.volume = volume;
            this.step = step;
            this.deferred = deferred;
        }

        public override void createEvent() {
            base.createEvent();

            cue = AudioManager.PlaySound("FadeInSound", this.soundName);
            // This is the starting volume, so makeLouder is true for any target above -96.
            currentVolume = -96.0f;
            cue.SetVariable("Volume", currentVolume);

            if (currentVolume < volume) {
                makeLouder = true;
            } else {
                makeLouder = false;
            }

            if (deferred)
                onFinish(this, new EventFinishedArgs());
        }

        public override void update(GameTime gameTime) {
            base.update(gameTime);
            // While music is disabled nothing changes, so both the fade and a non-deferred finish
            // wait until music is enabled again.
            if (GameInfo.musicEnabled == true) {
                // Music gets louder
                if (makeLouder == true) {
                    // The step is added before the next comparison, so the last step can pass the
                    // target. From -96 with step 5 toward 0, the cue reaches 4 on the 20th update
                    // and is set back to 0 on the 21st, where the event finishes.
                    if (currentVolume < volume) {
                        currentVolume += step;
                    } else {
                        currentVolume = volume;
                        if (!deferred)
                            onFinish(this, new EventFinishedArgs());
                        destroy();
                    }
                } else {
                    if (currentVolume > volume) {
                        currentVolume -= step;
                    } else {
                        currentVolume = volume;
                        if (!deferred)
                            onFinish(this, new EventFinishedArgs());
                        destroy();
                    }
                }
                // Apply to cue
                if (AudioManager.isSoundPlaying(soundName)) {
                    cue.SetVariable("Volume", currentVolume);
                }
            }
        }
    }
}
