/*
 * Fades a named sound in or out as the hero touches the sprite's defined rectangles, with each
 * rectangle choosing a direction. args[0] is the sound, an optional "vol:" argument sets the
 * fade-in level, and each remaining argument holds a direction after its colon, indexed like the
 * rectangles. Touching a rectangle sets the target and starts the fade. Each active frame moves
 * the cue's Volume variable by volPerStep until the target is reached, and then the animator goes
 * idle. SetTargetVolume and Stop let other code drive the same fade.
 */
using Owlboy.ScreenManagement;
using Microsoft.Xna.Framework;
using GamedevUtility;

using System.Linq;
using System.Collections.Generic;

namespace Owlboy.GameMovements.Movements
{
    public class SoundFadeInOrOut : Owlboy.ScreenManagement.Animators.SpriteAnimator
    {
        const float MinVolume = -96;
        /// <summary>
        /// Stays 0 when no "vol:" argument is given.
        /// </summary>
        readonly float maxVolume;

        readonly string soundName;
        readonly bool[] fadeInArray;

        float targetVolume = MinVolume;

        float volPerStep = 0.25f;

        public SoundFadeInOrOut(Level level, TextureSprite self, string[] args)
            : base(level, self)
        {
            soundName = args[0];

            List<string> ss = args.ToList();

            for(int i = 0; i < ss.Count;++i)
            {
                // Only the first "vol:" argument is used; removing it shifts the later arguments
                // so they line up with the rectangles.
                if (args[i].StartsWith("vol:"))
                {
                    var a = args[i].Split(':');
                    maxVolume = Parse.AsFloat(a[1]);
                    ss.RemoveAt(i);
                    break;
                }
            }

            // Example: args Wind, a:in, vol:-10, b:out leave ss as Wind, a:in, b:out, so maxVolume
            // is -10 and fadeInArray is true, false; rectangle 0 fades in and rectangle 1 fades
            // out. Each remaining argument needs a colon, and there must be an entry for every
            // rectangle.
            fadeInArray = new bool[ss.Count - 1];

            self.UpdateOffscreen = true;
            self.Visible = false;
            active = false;

            for(int i = 1; i < ss.Count;++i)
            {
                var s = ss[i].Split(':');
                fadeInArray[i - 1] = s[1] == "in" || s[1] == "true";
            }
        }

        public override void LoadAdditionalContent()
        {
            bool isInside = false;

            for (int i = 0; i < self.definedRectangles.Count; ++i)
            {
                if (self.definedRectangles[i].Intersects(level.hero.collisionRect))
                {
                    isInside = true;
                }
            }

            if(isInside)
            {
                var cue = AudioManager.getPlayingCue(soundName);
                if (cue != null)
                {
                    // targetVolume is still MinVolume here unless SetTargetVolume ran earlier.
                    cue.SetVariable("Volume", targetVolume);
                }
                else
                {
                    cue = AudioManager.PlaySound("SoundFade", soundName);
                    cue.SetVariable("Volume", targetVolume);
                    
                }

                active = false;
            }

            base.LoadAdditionalContent();
        }

        public void SetTargetVolume(float volume, bool setCurrentVolume=false)
        {
            // Clamped to the range -96 to 6; setCurrentVolume applies the value to a playing cue
            // at once instead of fading to it.
            targetVolume = Utility.Clamp(volume, MinVolume, 6);

            active = true;

            if (setCurrentVolume)
            {
                var cue = AudioManager.getPlayingCue(soundName);
                if (cue != null)
                {
                    cue.SetVariable("Volume", targetVolume);
                }
            }
        }

        public void SetVolPerStep(float v) => volPerStep = v;

        public override void Update(Sprite parent)
        {
            for (int i = 0; i < self.definedRectangles.Count;++i)
            {
                // When the hero touches several rectangles, the last one wins, because each match
                // overwrites the target.
                if (self.definedRectangles[i].Intersects(level.hero.collisionRect))
                {
                    active = true;

                    if(fadeInArray[i])
                        targetVolume = maxVolume;
                    else
                        targetVolume = MinVolume;
                }
            }

            if (active)
            {
                // The cast truncates toward zero, so a target of -95.5 becomes -95 and still
                // counts as a fade-in.
                if ((int)targetVolume > MinVolume)
                {
                    var sc = AudioManager.getPlayingCue(soundName);
                    if (sc != null)
                    {
                        if (!sc.IsPlaying)
                        {
                            sc.Play();

                        }

                        float v = sc.GetVariable("Volume");
                        v += volPerStep;

                        // Reaching or passing the target snaps the volume to it, so a cue that is
                        // already louder than the target drops to it in one step.
                        if (v >= targetVolume)
                        {
                            sc.SetVariable("Volume", targetVolume);
                            active = false;
                        }
                        else
                        {
                            sc.SetVariable("Volume", v);
                        }
                    }
                    else
                    {
                        sc = AudioManager.PlaySound("SoundFadeInOut"+soundName, soundName);
                        // A missing cue is started silent, and the ramp begins on the next frame.
                        sc.SetVariable("Volume", MinVolume);
                    }
                }
                else
                {
                    var sc = AudioManager.getPlayingCue(soundName);
                    if (sc != null && !sc.IsStopped)
                    {
                        float v = sc.GetVariable("Volume");
                        v -= volPerStep;

                        // Example: at a volPerStep of 0.25, a fade from 0 takes 384 frames.
                        if ((int)v <= MinVolume)
                        {
                            sc.Stop();
                            AudioManager.stopSound(soundName);
                            active = false;
                        }
                        else
                        {
                            sc.SetVariable("Volume", v);
                        }
                    }
                }
            }

            base.Update(parent);
        }

        public void Stop()
        {
            active = false;
            var sc = AudioManager.getPlayingCue(soundName);
            if (sc != null && !sc.IsStopped)
            {
                sc.Stop();
            }
        }
    }
}
