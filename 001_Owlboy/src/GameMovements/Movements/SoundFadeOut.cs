/*
 * Waits until the hero touches one of the sprite's rectangles while the named sound is playing. It
 * then lowers that cue's Volume by volPerStep each update until it reaches -96, and stops it.
 * UpdateOffscreen is on only while fading, so the fade keeps running if the sprite leaves the
 * screen.
 */
using GamedevUtility;
using Owlboy.ScreenManagement;

namespace Owlboy.GameMovements.Movements
{
    /// <summary>
    /// Fades out a playing sound when the hero reaches its rectangle
    /// </summary>
    public class SoundFadeOut : Owlboy.ScreenManagement.Animators.SpriteAnimator
    {
        Sound cue;
        bool isFading;

        string soundName;
        float volPerStep;

        public SoundFadeOut(Level level, TextureSprite self, Arguments args)
            : base(level, self)
        {
            soundName = args[0];

            // With the default step of 0.5, a fade from 0 to -96 takes 192 updates.
            volPerStep = 0.5f;

            if (args.Count > 1)
            {
                volPerStep = Parse.AsFloat(args[1]);
            }
        }

        public override void LoadAdditionalContent()
        {
            base.LoadAdditionalContent();
        }

        public override void Update(Sprite parent)
        {
            if (!isFading)
            {
                foreach (var r in self.definedRectangles)
                {
                    if (level.hero.CollidesWith(r))
                    {
                        cue = AudioManager.getPlayingCue(soundName);

                        if (cue != null && cue.IsPlaying)
                        {
                            isFading = true;
                            self.UpdateOffscreen = true;
                        }
                    }
                }
            }
            else
            {
                float v = cue.GetVariable("Volume");

                if (v > -96)
                {
                    v -= volPerStep;

                    cue.SetVariable("Volume", v);

                    if (v <= -96)
                    {
                        cue.Stop();

                        // Going back to watching does not restart anything: the cue is stopped, so
                        // the IsPlaying check fails until the sound is played again.
                        isFading = false;
                        self.UpdateOffscreen = false;
                    }
                }
            }
        }
    }
}
