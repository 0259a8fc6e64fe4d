/*
 * Fades one music track in while the hero is inside the sprite's defined rectangles and out once
 * the hero leaves. LoadAdditionalContent snaps the track straight to full or silent volume, based
 * on where the hero starts. Update then reacts only to transitions, setting a target volume once
 * on entry and once on exit. A null music cue is skipped through the null-conditional calls.
 */
using Owlboy.ScreenManagement;
using Microsoft.Xna.Framework;

namespace Owlboy.GameMovements.Movements
{
    public class MusicTrackFader : Owlboy.ScreenManagement.Animators.SpriteAnimator
    {
        bool isInside;
        string musicTrack;

        public MusicTrackFader(Level level, TextureSprite self, Arguments args)
            : base(level, self)
        {
            self.UpdateOffscreen = true;
            musicTrack = args[0];
        }

        public override void LoadAdditionalContent()
        {
            // Checking here sets the starting state, so Update does not treat a hero who is
            // already inside as a fresh entry.
            isInside = false;

            foreach (Rectangle r in self.definedRectangles)
            {
                if (level.hero.Intersects(r))
                {
                    isInside = true;
                }
            }

            var m = AudioManager.GetMusicCue(musicTrack);

            if (isInside)
            {
                m?.SetCurrentTrackVolume(AudioManager.MaxVolume, true);
            }
            else
            {
                m?.SetCurrentTrackVolume(-96f, true);
            }

            base.LoadAdditionalContent();
        }

        public override void Update(Sprite parent)
        {
            if (!isInside)
            {
                foreach (Rectangle r in self.definedRectangles)
                {
                    if (level.hero.Intersects(r))
                    {
                        var m = AudioManager.GetMusicCue(musicTrack);

                        m?.SetTargetVolume(AudioManager.MaxVolume, 0.15f);

                        isInside = true;
                    }
                }
            }
            else
            {

                // Reset and scanned again each frame so that leaving every rectangle is detected;
                // the fade-out target is set only on that frame.
                isInside = false;
                foreach (Rectangle r in self.definedRectangles)
                {
                    if (level.hero.Intersects(r))
                    {
                        isInside = true;

                    }
                }

                if(!isInside)
                {
                    var m = AudioManager.GetMusicCue(musicTrack);
                    m?.SetTargetVolume(-96f, 0.25f);
                }
            }

            base.Update(parent);
        }
    }
}
