/*
 * Plays one current music cue and cross-fades out earlier ones. StartNewTrack and
 * FadeOutCurrentTrack move the playing cue into cuesToFade. Update, called repeatedly, steps the
 * current volume toward its target minus any ducking, and lowers each fading cue by volOutPerStep
 * until it reaches AudioManager.MinVolume, at which point the cue is stopped and removed.
 * cuesToFade is locked on every access, and Pause/Unpause keep a request count so that nested
 * pauses resume only once all of them are released.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework.Audio;
using GamedevUtility;

namespace Owlboy.ScreenManagement
{
    public class MusicCue
    {
        // Cross-thread accessed
        private readonly HashSet<DeletedCue> cuesToFade;

        // Not accessed or modified by multiple threads
        private readonly List<DeletedCue> toDelete;

        private Sound currentCue;
        private string currentCueName;

        private float volCurrent, volCurrentTarget, volInPerStep, volOutPerStep;

        private int pauseRequests = 0;

        private bool isDucking;
        private float duckVolume;
        private float duckFactor;

        public MusicCue()
        {
            cuesToFade = new HashSet<DeletedCue>();
            toDelete = new List<DeletedCue>(3);
        }

        /// <summary>
        /// volStart is applied at once, and volTarget is then reached through Update at inPerStep
        /// per call. outPerStep replaces the shared fade-out rate, so it also changes the speed of
        /// cues that are already fading. A null name, or "none" in any letter case, leaves no
        /// current track.
        /// </summary>
        public void StartNewTrack(string musicName, float volStart, float volTarget, float inPerStep = .5f, float outPerStep = .5f, bool stopLastCueNow = false)
        {
            Name = musicName;

            // Stopping here clears the older fading cues before the current one is queued, so the
            // track being replaced still fades out rather than cutting off.
            if (stopLastCueNow)
            {
                StopLastTrack();
            }

            lock (cuesToFade)
            {
                if (currentCue != null && currentCue.IsStopped == false)
                {
                    // add old cue to fadeout list
                    cuesToFade.Add(new DeletedCue(currentCue, volCurrent, currentCueName));
                }
            }

            currentCueName = musicName;
            if (currentCueName.IsNotNull() && currentCueName.ToLowerInvariant() != "none")
            {
                currentCue = AudioManager.GetCue(currentCueName);
            }
            else
            {
                currentCue = null;
                currentCueName = null;
            }

            volCurrent = volStart;
            volCurrentTarget = volTarget;

            volInPerStep = inPerStep;
            volOutPerStep = outPerStep;

            PlayCurrentTrack();
            SetCurrentTrackVolume(volStart, false);
        }
        public string Name { get; private set; }


        // Get the current volume of the music
        public float GetVolume()
        {
            return volCurrent;
        }

        /// <summary>
        /// duckVolume is subtracted from the target at full duck. Duck and Unduck only set a flag;
        /// Update moves duckFactor by 0.05 per call toward 1 or 0, so a full duck or release takes
        /// 20 updates. Example: a target of 0.8 with duckVolume 0.3 settles at 0.5.
        /// </summary>
        public void SetDuckValue(float d)
        {
            duckVolume = d;
        }
        public void Duck()
        {
            isDucking = true;
        }
        public void Unduck()
        {
            isDucking = false;
        }

        /// <summary>
        /// The cue is queued even if it has already stopped. currentCueName is kept, so
        /// PlayCurrentTrack can start the same track again, while Update stops stepping the current
        /// volume until a cue is set.
        /// </summary>
        public void FadeOutCurrentTrack()
        {
            lock (cuesToFade)
            {
                if (currentCue != null)
                {
                    cuesToFade.Add(new DeletedCue(currentCue, volCurrent, currentCueName));
                }
            }
            currentCue = null;
        }

        public void PlayCurrentTrack()
        {
            if (currentCueName.IsNotNull())
            {
                currentCue = AudioManager.GetCue(currentCueName);
                currentCue.Play(volCurrent);
                SetCurrentTrackVolume(volCurrent, false);
            }
        }
        /// <summary>
        /// Stops the current cue immediately and all fading cues, and resets ducking and the pause
        /// count.
        /// </summary>
        public void StopBothTracks()
        {
            Unduck();
            if (currentCue != null && currentCue.IsPlaying)
            {
                currentCue.Stop();
            }
            StopLastTrack();
            pauseRequests = 0;
        }

        public void StopCurrentTrack()
        {
            if (currentCue != null && currentCue.IsPlaying)
            {
                currentCue.Stop(AudioStopOptions.AsAuthored);
            }
        }

        public void StopLastTrack()
        {
            lock (cuesToFade)
            {
                foreach (var cue in cuesToFade)
                {
                    if (cue.cue.IsPlaying)
                    {
                        cue.cue.Stop(AudioStopOptions.AsAuthored);
                    }
                }
                cuesToFade.Clear();
            }
        }

        public bool IsMusicPaused { get { return pauseRequests > 0; } }

        /// <summary>
        /// Every call increments the count and pauses each unstopped cue, including cues that are
        /// already paused.
        /// </summary>
        public void Pause()
        {
            pauseRequests++;
            if (currentCue != null)
            {
                lock (currentCue)
                {
                    if (currentCue.IsStopped == false)
                    {
                        currentCue.Pause();
                    }
                }
            }

            lock (cuesToFade)
            {
                foreach (var cue in cuesToFade)
                {
                    lock (cue.cue)
                    {
                        if (cue.cue.IsStopped == false)
                        {
                            cue.cue.Pause();
                        }
                    }
                }
            }
        }

        public void Unpause()
        {
            // The count is not held at zero. After an Unpause with no matching Pause, the next
            // Pause leaves IsMusicPaused false until the count climbs above zero.
            pauseRequests--;
            if (pauseRequests <= 0)
            {
                if (currentCue != null)
                {
                    lock (currentCue)
                    {
                        if (currentCue.IsStopped == false)
                        {
                            currentCue.Resume();
                        }
                    }
                }

                lock (cuesToFade)
                {
                    foreach (var cue in cuesToFade)
                    {
                        lock (cue.cue)
                        {
                            if (cue.cue.IsStopped == false)
                            {
                                cue.cue.Resume();
                            }
                        }
                    }
                }
            }
        }

        public void SetTargetVolume(float targetVolume, float volumePerStep)
        {
            volCurrentTarget = targetVolume;
            volInPerStep = volumePerStep;
        }

        /// <summary>
        /// The volume is clamped to AudioManager's range, and the call does nothing when there is
        /// no current cue. Passing fixTargetVolume as true also sets the target, so Update then
        /// only steps toward it for ducking.
        /// </summary>
        public void SetCurrentTrackVolume(float volume, bool fixTargetVolume)
        {
            volume = Utility.Clamp(volume, AudioManager.MinVolume, AudioManager.MaxVolume);

            if (currentCue != null)
            {
                volCurrent = volume;
                if (fixTargetVolume)
                {
                    volCurrentTarget = volCurrent;
                }
                currentCue.SetVariable("Volume", volume);
            }
        }

        /// <summary>
        /// The clamped value is stored as lastVolume, so the next Update continues the fade from
        /// it.
        /// </summary>
        void SetLastTrackVolume(DeletedCue cue, float volume)
        {
            volume = Utility.Clamp(volume, AudioManager.MinVolume, AudioManager.MaxVolume);
            cue.cue.SetVariable("Volume", volume);
            cue.lastVolume = volume;
        }

        public bool HasCurrentTrackStarted()
        {
            return currentCue != null && currentCue.IsPlaying;
        }

        public bool IsCurrentTrackPlaying()
        {
            return HasCurrentTrackStarted() && !currentCue.IsStopped;
        }

        public bool IsLastTrackPlaying()
        {
            bool ret = false;
            lock (cuesToFade)
            {
                foreach (var cue in cuesToFade)
                {
                    ret |= cue.cue.IsPlaying;
                }
            }
            return ret;
        }

        /// <summary>
        /// Must be called each tick, because this is the only place where fade-outs and ducking
        /// advance.
        /// </summary>
        public void Update()
        {
            if (currentCue != null)
            {
                float addVolume = 0f;
                if (isDucking)
                {
                    duckFactor = Utility.StepTowards(duckFactor, 0.05f, 1f);
                }
                else
                {
                    duckFactor = Utility.StepTowards(duckFactor, 0.05f, 0f);
                }
                addVolume = -duckVolume * duckFactor;

                float target = volCurrentTarget + addVolume;
                if (volCurrent < target || volCurrent > target)
                {
                    volCurrent = Utility.StepTowards(volCurrent, volInPerStep, target);
                }
            }
            // Runs even without a current cue; SetCurrentTrackVolume then does nothing.
            SetCurrentTrackVolume(volCurrent, false);

            // fade out old sounds, mark for deletion if faded out
            lock (cuesToFade)
            {
                // Stopped cues are collected in toDelete and removed in a second pass, because a
                // HashSet cannot be changed while it is being enumerated.
                foreach (var cue in cuesToFade)
                {
                    float targetVol = cue.lastVolume;
                    targetVol = Utility.StepTowards(targetVol, volOutPerStep, AudioManager.MinVolume);
                    SetLastTrackVolume(cue, targetVol);
                    if (targetVol <= AudioManager.MinVolume)
                    {
                        cue.cue.Stop(AudioStopOptions.AsAuthored);
                        toDelete.Add(cue);
                    }
                }
            }

            // delete stopped cues
            lock (cuesToFade)
            {
                foreach (var cue in toDelete)
                {
                    cuesToFade.Remove(cue);
                }
            }
            toDelete.Clear();
        }

        /// <summary>
        /// A cue queued for fade-out, together with the volume it last had. Entries hash by their
        /// Sound, and Equals compares this entry's Sound name with the other entry's stored name;
        /// cuesToFade uses both of these to reject duplicates.
        /// </summary>
        private class DeletedCue
        {
            public Sound cue;
            public float lastVolume;
            public string name;

            public DeletedCue(Sound cue, float lastVolume, string name)
            {
                this.cue = cue;
                this.lastVolume = lastVolume;
                this.name = name;
            }

            public override int GetHashCode()
            {
                return cue.GetHashCode();
            }

            public override bool Equals(object obj)
            {
                var otherCue = (DeletedCue)obj;
                return cue.Name.Equals(otherCue.name);
            }
        }
    }
}
