/*
 * Fades a named sound toward a volume set through SetTargetVolume, moving 0.2 per frame while
 * active. A fade-in never starts below -32, and a missing cue is started at -32. A fade-out runs
 * down to -96, stops the cue and resets the stored volume to -32. The base update only runs while
 * a fade is active.
 */
using Owlboy.ScreenManagement;
using GamedevUtility;
using Microsoft.Xna.Framework.Audio;

namespace Owlboy.GameMovements.Movements
{
    public class SoundFadeMovement : Owlboy.ScreenManagement.Animators.SpriteAnimator
    {
        string soundName;
        float targetVolume = -96;
        float currentVolume = -96;

        public SoundFadeMovement(Level level, TextureSprite self, string soundName)
            : base(level, self)
        {
            this.soundName = soundName;
        }

        public void SetTargetVolume(float targetVolume)
        {
            this.targetVolume = targetVolume;
            active = true;

            var sc = AudioManager.getPlayingCue(soundName);

            if (sc != null)
            {
                // Reading the live cue keeps the fade continuous when a new target arrives in the
                // middle of a fade.
                currentVolume = sc.GetVariable("Volume");
            }

            // Example: a target of 0 with the cue at -90 starts the fade from -32 and reaches 0
            // after 160 frames instead of 450.
            if(targetVolume > -32f && currentVolume < -32f)
            {
                currentVolume = -32f;
            }
        }

        public override void Update(Sprite parent)
        {
            if (active)
            {
                // Because of the int cast, any target whose truncated value is above -96 counts as
                // a fade-in.
                if ((int)targetVolume > -96)
                {
                    var sc = AudioManager.getPlayingCue(soundName);
                    if (sc != null)
                    {
                        currentVolume += 0.2f;
                        currentVolume = Utility.Clamp(currentVolume, -32, targetVolume);

                        sc.SetVariable("Volume", currentVolume);

                        if (currentVolume >= targetVolume)
                        {
                            active = false;
                        }
                    }
                    else
                    {
                        sc = AudioManager.PlaySound("SoundFade", soundName);
                        sc.SetVariable("Volume", -32);
                        currentVolume = -32;
                    }
                }
                else
                {
                    var sc = AudioManager.getPlayingCue(soundName);

                    if (sc != null)
                    {
                        currentVolume -= 0.2f;
                        currentVolume = Utility.Clamp(currentVolume, -96, 3);

                        sc.SetVariable("Volume", currentVolume);

                        if ((int)currentVolume <= -96)
                        {
                            sc.Stop(AudioStopOptions.AsAuthored);
                            AudioManager.stopSound(soundName);
                            // Resetting to -32 matches the starting level that the next fade-in
                            // uses.
                            currentVolume = -32;
                            active = false;
                        }
                    }
                }

                base.Update(parent);
            }
        }
    }
}
