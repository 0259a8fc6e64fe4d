/*
 * Fades a sound up from a start volume when the hero begins inside the sprite's rectangles, then
 * removes itself. For the first five updates it only counts down. On the fifth it destroys itself
 * if the hero touches no rectangle; otherwise it starts the sound if needed and sets it to
 * startVolume. Later updates raise the cue's Volume by volPerStep until it reaches targetVolume,
 * set it exactly and destroy the sprite.
 */
using Owlboy.ScreenManagement;
using GamedevUtility;
using Microsoft.Xna.Framework.Audio;

namespace Owlboy.GameMovements.Movements
{
    public class SoundFadeOnStart : Owlboy.ScreenManagement.Animators.SpriteAnimator
    {
        string soundName;
        float startVolume = -96f;
        /// <summary>
        /// Arguments in order: sound name, targetVolume (0 when omitted), volPerStep (0.25 by
        /// default) and startVolume (-96 by default).
        /// </summary>
        float targetVolume;

        int checkDelay;

        float volPerStep = 0.25f;

        Sound cue;

        public SoundFadeOnStart(Level level, TextureSprite self, Arguments args)
            : base(level, self)
        {
            soundName = args[0];

            if (args.Count > 1)
            {
                targetVolume = Parse.AsFloat(args[1]);
            }

            if (args.Count > 2)
            {
                volPerStep = Parse.AsFloat(args[2]);
            }

            if (args.Count > 3)
            {
                startVolume = Parse.AsFloat(args[3]);
            }

            self.UpdateOffscreen = true;
            self.Visible = false;
            checkDelay = 5;
        }

        public override void LoadAdditionalContent()
        {
            base.LoadAdditionalContent();
        }

        public override void Update(Sprite parent)
        {
            if (checkDelay > 0)
            {
                checkDelay--;

                if (checkDelay <= 0)
                {
                    // if the hero is not inside the rect once the delay is over
                    // we have to destroy ourselves
                    bool isInside = false;
                    foreach(var r in self.definedRectangles)
                    {
                        if(level.hero.CollidesWith(r))
                        {
                            isInside = true;
                            break;
                        }
                    }

                    if(!isInside)
                    {
                        self.destroy();
                    }
                    else
                    {

                        cue = AudioManager.getPlayingCue(soundName);

                        //start sound here
                        if (cue == null || cue.IsDisposed || cue.IsStopped)
                        {
                            cue = AudioManager.PlaySound("FadeStarter"+soundName, soundName);
                        }
                        cue.SetVariable("Volume", startVolume);

                        self.UpdateOffscreen = true;
                    }
                }
            }
            else
            {
                //start sound here
                if (cue == null || cue.IsDisposed || cue.IsStopped)
                {
                    cue = AudioManager.PlaySound("FadeStarter"+soundName, soundName);
                    
                }

                float v = cue.GetVariable("Volume");
                // Example: a fade from -96 to 0 at 0.25 per step takes 384 frames; a cue already
                // at or above targetVolume is left unchanged.
                if (v < targetVolume)
                {
                    v += volPerStep;
                    cue.SetVariable("Volume", v);
                    if (v >= targetVolume)
                    {
                        //done fading here
                        cue.SetVariable("Volume", targetVolume);
                        self.destroy();
                    }
                }
            }

            base.Update(parent);
        }
    }
}
