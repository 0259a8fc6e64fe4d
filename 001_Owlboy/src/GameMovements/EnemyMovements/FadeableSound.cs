using System;
using Owlboy.ScreenManagement;

namespace Owlboy.GameMovements.EnemyMovements
{
    /// <summary>
    /// A looping sound whose volume glides toward a target by a fixed amount each Update. It starts
    /// at minVolume and begins playing once a fade is asked for; FadeIn aims at maxVolume, FadeOut at
    /// minVolume. Volumes are the cue's "Volume" variable, -96 being silence.
    /// </summary>
    public class FadeableSound
    {
        private readonly GameCue cue;
        private readonly float minVolume;
        private readonly float maxVolume;
        private readonly float fadeSpeed;
        private float volume;
        private float target;
        private bool wanted;

        public FadeableSound(string soundName, float minVolume, float maxVolume, float fadeSpeed = 0.5f)
        {
            this.cue = new GameCue(soundName);
            this.minVolume = minVolume;
            this.maxVolume = maxVolume;
            this.fadeSpeed = fadeSpeed;
            this.volume = minVolume;
            this.target = minVolume;
        }

        public string owner
        {
            get { return cue.owner; }
            set { cue.owner = value; }
        }

        public bool IsFadedOut => volume <= minVolume;

        public void FadeIn()
        {
            FadeTo(maxVolume);
        }

        public void FadeOut()
        {
            FadeTo(minVolume);
        }

        public void FadeTo(float volume)
        {
            target = volume;
            wanted = true;
        }

        /// <summary>
        /// Silences the sound; it plays again only after the next fade is asked for.
        /// </summary>
        public void Stop()
        {
            wanted = false;
            cue.Stop();
        }

        public void Update()
        {
            if (!wanted)
                return;

            if (volume < target)
                volume = Math.Min(volume + fadeSpeed, target);
            else if (volume > target)
                volume = Math.Max(volume - fadeSpeed, target);

            if (cue.IsPlaying())
                cue.SetVolume(volume);
            else
                cue.Play(volume);
        }
    }
}
