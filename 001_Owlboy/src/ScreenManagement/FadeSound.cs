/*
 * Captures the cue playing under a given name, its current Volume variable and a per-step fade
 * amount; it does no fading itself.
 */
using Microsoft.Xna.Framework.Audio;

namespace Owlboy.ScreenManagement
{
    public class FadeSound
    {
        public Sound cue;
        public float currentVolume, fadePerStep;

        public FadeSound(string soundName, float fadePerStep)
        {
            cue = AudioManager.getPlayingCue(soundName);
            currentVolume = cue.GetVariable("Volume");
            this.fadePerStep = fadePerStep;
        }
    }
}
