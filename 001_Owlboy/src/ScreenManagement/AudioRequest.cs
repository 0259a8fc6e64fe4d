/*
 * Bundles what a sound operation needs under a request type: the sound name, an optional volume,
 * pitch and fade speed, an existing cue, a cue variable to set, and a delay.
 */
using GamedevUtility;

namespace Owlboy.ScreenManagement
{
    public class AudioRequest
    {
        public string soundName;
        public Option<float> volume;
        public Option<float> pitch;
        public Option<float> fadeSpeed;
        public bool stopExistingSounds;
        public bool dontPlaySound;

        public AsyncCue requestedCue;

        public AudioRequestType type;

        public Cue preexistingCue;

        public string variableName;
        public float variableValue;

        public int delay;
        public AudioRequest(AudioRequestType type) {
            this.type = type;
        }
        /// <summary>
        /// Sets only the type, cue, name, volume and stop flag. Pitch, fade speed and the other
        /// fields keep their defaults.
        /// </summary>
        public AudioRequest(AsyncCue requestedCue, AudioRequestType type, string soundName, float? volume, bool stopExistingSounds = false){
            this.type = type;
            this.requestedCue = requestedCue;
            this.soundName = soundName;
            this.volume = volume.ToOption();
            this.stopExistingSounds = stopExistingSounds;
        }
    }
}
