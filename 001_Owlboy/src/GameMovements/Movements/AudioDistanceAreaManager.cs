/*
 * Drives one cue for a sound shared by many distance areas. Each Update takes the loudest
 * RealVolume among the registered areas and drops areas whose sprites should be deleted. It then
 * plays, adjusts or stops the cue, stopping it when the hero exits or no area is above -96.
 */
using GamedevUtility;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;
using Owlboy.ScreenManagement.SpriteClasses;
using static GamedevUtility.Utility;
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace Owlboy.GameMovements.Movements
{
    public class AudioDistanceAreaManager : SpriteAnimator
    {

        readonly string soundName;

        readonly FastClearList<AudioDistanceArea> toDelete;
        readonly List<AudioDistanceArea> areas;

        readonly GameCue sndCue;

        float lastVolume;

        public AudioDistanceAreaManager(Level level, TextureSprite self, string soundName)
            : base(level, self)
        {
            this.soundName = soundName;
            areas = new List<AudioDistanceArea>();
            toDelete = new FastClearList<AudioDistanceArea>();
            sndCue = new GameCue(soundName);
            self.UpdateOffscreen = true;
        }

        public void AddArea(AudioDistanceArea area)
        {
            areas.Add(area);
        }

        public void RemoveArea(AudioDistanceArea area)
        {
            areas.Remove(area);
        }

        public override void Update(Sprite parent)
        {
            base.Update(parent);

            toDelete.Clear();
            // With no areas this stays float.MinValue, which falls into the stop branch below.
            float maxRealVolume = float.MinValue;

            foreach(var area in areas)
            {
                if (area.RealVolume > maxRealVolume)
                {
                    maxRealVolume = area.RealVolume;
                }

                if (area.self.ShouldDelete())
                {
                    toDelete.Add(area);
                }
            }

            // Removal happens after the scan because a List cannot be changed while it is being
            // enumerated; areas removed here still counted toward this frame's maximum.
            foreach(var area in toDelete)
            {
                areas.Remove(area);
            }

            if (level.heroMove.isExiting)
            {
                sndCue.Stop();
                return;
            }

            if (maxRealVolume > -96f)
            {
                var vol = maxRealVolume;
                // play the sound if it hasn't started yet
                if (!sndCue.IsPlaying())
                {
                    sndCue.Play();
                    // Starting at -96 and recording that as lastVolume makes the check below send
                    // the real volume on the same frame.
                    sndCue.SetVolume(-96f);
                    lastVolume = -96f;
                }

                // A volume within 0.05 of the last one sent is skipped, for example -20.03 after
                // -20.
                if (Utility.Abs(vol - lastVolume) > 0.05f)
                {
                    lastVolume = vol;
                    sndCue.SetVolume(vol);
                }
            }
            else
            {
                sndCue.Stop();
            }
        }
    }
}
