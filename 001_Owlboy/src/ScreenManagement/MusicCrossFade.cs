/*
 * Cross-fades music by starting a new cue under the same music name. On each update the old cue's
 * Volume moves from its original value toward -96 while the new cue rises from -96 to -4. The
 * constructor must run first. update advances currentStep by 0.01, so about 100 updates complete
 * the fade, after which the old cue is stopped.
 */
using Microsoft.Xna.Framework.Audio;

namespace Owlboy.ScreenManagement
{
    public class MusicCrossFade
    {
        private float originalVolume, maxVolume, minVolume;
        public float currentStep;
        private Cue oldCue, newCue;

        public MusicCrossFade(string musicName, string newMusicCue)
        {
            oldCue = AudioManager.getPlayingCue(musicName);
            if (oldCue != null)
            {
                if (!oldCue.IsPlaying)
                {
                    AudioManager.playSound(oldCue);
                }
                AudioManager.clearSoundList(musicName);
                originalVolume = (float)oldCue.GetVariable("Volume");
            }
            else
            {
                // With no old cue, the original volume falls back to -4, the same as maxVolume.
                originalVolume = -4;
            }
            maxVolume = -4;
            minVolume = -96;
            currentStep = 0;

            AudioManager.playMusic(musicName, newMusicCue);
            newCue = AudioManager.getPlayingCue(musicName);
            if (newCue != null)
            {
                newCue.SetVariable("Volume", (float)minVolume);
            }
        }

        public void update()
        {
            if (newCue != null)
            {
                if (oldCue != null && oldCue.IsPlaying)
                {
                    // A linear blend between original and minimum volume. For an original of -4 at
                    // step 0.25, the volume is 0.75 * 92 - 96 = -27.
                    oldCue.SetVariable("Volume", (1.0f - currentStep) * (originalVolume - minVolume) + minVolume);
                }
                if (newCue.IsPlaying)
                {
                    // The new cue rises along the same scale; at step 0.25 it is 0.25 * 92 - 96 =
                    // -73.
                    newCue.SetVariable("Volume", currentStep * (maxVolume - minVolume) + minVolume);
                }
                currentStep += 0.01f;
                if (currentStep >= 1.0f && oldCue != null)
                {
                    oldCue.Stop(AudioStopOptions.Immediate);
                }
            }
        }
    }
}
