/*
 * Plays a sound while the hero overlaps any of the sprite's defined rectangles, fading it in while
 * inside and out after leaving. Update reads isInside from the previous frame, adjusts the cue,
 * and only then tests the overlap again, so entering or leaving takes effect one frame later.
 * Inside, a stopped cue is replayed after a frame delay. Outside, the volume drains until the cue
 * is stopped and dropped. A hero exit and UnloadContent both stop the cue.
 */
using Owlboy.ScreenManagement;
using GamedevUtility;
using Microsoft.Xna.Framework.Audio;

namespace Owlboy.GameMovements.Movements
{
    public class AudioArea : Owlboy.ScreenManagement.Animators.SpriteAnimator
    {
        const float MinVolume = -96;
        readonly string soundName;
        Sound sndCue;
        bool isInside;
        readonly float maxVolume = 6;

        float volume = MinVolume;
        /// <summary>
        /// -1 (no third argument) means no wait: the timer is already &lt;= 0, so a stopped cue is
        /// replayed on the next inside frame.
        /// </summary>
        readonly int origFrequencyTimer = -1;
        int frequenyTimer = -1;

        public AudioArea(Level level, TextureSprite self, string[] args) : base(level, self)
        {
            soundName = args[0];

            if (args.Length > 1)
            {
                if (args[1].IsNotNull())
                {
                    maxVolume = Parse.AsFloat(args[1]);
                    // Values above 6 are capped at 6; without this argument maxVolume stays 6.
                    if (maxVolume > 6)
                    {
                        maxVolume = 6;
                    }
                }
            }
            if (args.Length > 2)
            {

                if (args[2].IsNotNull())
                {
                    origFrequencyTimer = Parse.AsInt(args[2]);
                    frequenyTimer = origFrequencyTimer;
                }
            }

            sndCue = AudioManager.GetCue(soundName);
            self.Visible = false;
        }

        public override void UnloadContent()
        {
            if (sndCue != null && sndCue.IsPlaying)
                sndCue.Stop(AudioStopOptions.Immediate);

            active = false;
            base.UnloadContent();
        }

        public override void Update(Sprite parent)
        {
            if (active)
            {

                if (level.heroMove.isExiting)
                {
                    if (sndCue != null && sndCue.IsPlaying)
                        AudioManager.StopCue(sndCue);
                }
                else
                {
                    TextureSprite hero = level.hero;

                    if (isInside)
                    {
                        if (sndCue != null)
                        {
                            if (!sndCue.IsPlaying)
                            {
                                // Example: with a delay of 60, the stopped-cue frames count 60
                                // down to 0, and the replay happens on the 61st such frame.
                                if (frequenyTimer <= 0)
                                {
                                    sndCue = AudioManager.PlayCue("SoundFade", soundName);
                                    // The new cue starts silent, but the volume field keeps its
                                    // running value, which the following frames apply and keep
                                    // raising.
                                    sndCue.SetVariable("Volume", MinVolume);
                                    frequenyTimer = origFrequencyTimer;
                                }
                                else
                                    frequenyTimer--;
                            }
                            else
                            {
                                // Rising 0.1 per frame, a full fade from -96 to 6 takes 1020
                                // frames.
                                volume += 0.1f;
                                volume = Utility.Clamp(volume, MinVolume, maxVolume);
                                sndCue.SetVariable("Volume", volume);
                            }
                        }
                        else
                        {
                            sndCue = AudioManager.PlayCue("SoundFade", soundName);
                            sndCue.SetVariable("Volume", MinVolume);
                        }

                        // Reset before the scan so that leaving every rectangle switches to the
                        // fade-out branch on the next frame.
                        isInside = false;

                        foreach (var r in self.definedRectangles)
                        {
                            if (hero.collisionRect.Intersects(r))
                            {
                                isInside = true;
                                break;
                            }
                        }
                    }
                    else
                    {
                        if (sndCue != null && sndCue.IsPlaying)
                        {
                            // Falling 0.035 per frame, the fade-out is slower than the fade-in:
                            // about 2914 frames from 6 to -96.
                            volume -= 0.035f;
                            volume = Utility.Clamp(volume, MinVolume, maxVolume);

                            sndCue.SetVariable("Volume", volume);
                            if (volume <= MinVolume)
                            {
                                AudioManager.StopCue(sndCue);
                                // Clearing the cue makes a later re-entry take the immediate
                                // PlayCue branch rather than waiting on the delay timer.
                                sndCue = null;
                            }
                        }

                        foreach (var r in self.definedRectangles)
                        {
                            if (hero.collisionRect.Intersects(r))
                            {
                                isInside = true;
                                break;
                            }
                        }
                    }
                }
            }
            base.Update(parent);
        }
    }
}
