/*
 * Fades an already playing sound from its current Volume variable toward a target, a fixed step
 * per update, and finishes when the target is reached. The cue is looked up among playing cues
 * first, then by name. If neither lookup gives a cue, or the cue is not playing, the event
 * finishes in createEvent without fading.
 */
using Microsoft.Xna.Framework;
using Owlboy.ScreenManagement;
using System;

namespace Owlboy.GameEvents.EventClasses {
    public class FadeSoundEvent : GameEvent {
        protected string soundName;
        protected Sound cue;
        protected float currentVolume;

        protected int volume;

        private bool makeLouder;
        private float step;

        public override event EventFinishedHandler onFinish;

        public FadeSoundEvent(EventQueue thisQueue, String soundName, int volume, float step) : base(thisQueue) {
            this.soundName = soundName;
            this.volume = volume;
            this.step = step;
        }

        public override void createEvent() {
            base.createEvent();

            cue = AudioManager.getPlayingCue(this.soundName);

            if (cue == null) {
                cue = AudioManager.GetCue(this.soundName);
            }

            if (cue != null) {
                if (cue.IsPlaying) {

                    // The start is the cue's present volume, so the direction depends on where the
                    // sound already is: at -20 with a target of -40, it gets quieter.
                    currentVolume = cue.GetVariable("Volume");

                    if (currentVolume < volume) {
                        makeLouder = true;
                    } else {
                        makeLouder = false;
                    }

                } else {
                    onFinish(this, new EventFinishedArgs());
                    destroy();
                }
            } else {
                onFinish(this, new EventFinishedArgs());
                destroy();
            }
        }

        public override void update(GameTime gameTime) {
            base.update(gameTime);

            // With music disabled nothing moves. Otherwise, with step 3 from -20 toward -40, the
            // value reaches -41 on the 7th update, then is set to -40 and finishes on the 8th.
            if (GameInfo.musicEnabled == true) {
                // Music gets louder
                if (makeLouder == true) {
                    if (currentVolume < volume) {
                        currentVolume += step;
                    } else {
                        currentVolume = volume;
                        onFinish(this, new EventFinishedArgs());
                        destroy();
                    }
                } else {
                    if (currentVolume > volume) {
                        currentVolume -= step;
                    } else {
                        currentVolume = volume;
                        onFinish(this, new EventFinishedArgs());
                        destroy();
                    }
                }
                // Apply to cue
                cue.SetVariable("Volume", currentVolume);
            }
        }
    }
}
