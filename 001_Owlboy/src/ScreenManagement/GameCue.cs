using GamedevUtility;

namespace Owlboy.ScreenManagement
{
    /// <summary>
    /// A named sound that its owner starts, stops and adjusts itself (loops such as wind or
    /// engines). Volumes are the cue's "Volume" variable, -96 being silence. While it plays it is
    /// registered with AudioManager, so pausing or stopping all sounds reaches it too.
    /// </summary>
    public class GameCue
    {
        private readonly string soundName;
        private float volume;
        private float pitch = -1;

        public Sound cue;
        public string owner;

        public GameCue(string soundName)
        {
            this.soundName = soundName;
        }

        public void Play()
        {
            Play(volume);
        }

        /// <summary>
        /// Starts the sound anew; one already playing is stopped first. Nothing plays while sound
        /// is disabled.
        /// </summary>
        public void Play(float volume)
        {
            Stop();
            this.volume = volume;
            if (!GameInfo.soundEnabled) return;

            cue = AudioManager.GetCue(soundName);
            cue.SetVariable("Volume", volume);
            if (pitch >= 0) cue.SetVariable("DopplerPitchScalar", pitch);
            AudioManager.RegisterGameCue(this);
            cue.Play();
        }

        public void Stop()
        {
            if (cue == null) return;
            if (!cue.IsDisposed && !cue.IsStopped) cue.Stop();
            AudioManager.RemoveGameCue(this);
            cue = null;
        }

        public bool IsPlaying()
        {
            return cue != null && !cue.IsDisposed && cue.IsPlaying;
        }

        public void SetVolume(float volume)
        {
            this.volume = volume;
            if (cue != null && !cue.IsDisposed) cue.SetVariable("Volume", volume);
        }

        public float GetVolume()
        {
            return volume;
        }

        // Utility.Max caps a value and Utility.Min floors it.
        public void IncreaseVolume(float amount, float max = 0)
        {
            SetVolume(Utility.Max(volume + amount, max));
        }

        public void DecreaseVolume(float amount, float min = AudioManager.MinVolume)
        {
            SetVolume(Utility.Min(volume - amount, min));
        }

        /// <summary>
        /// Pitch runs from 0 to 1, as AudioManager plays pitched sounds.
        /// </summary>
        public void SetPitch(float pitch)
        {
            this.pitch = Utility.Clamp(pitch, 0, 1);
            if (cue != null && !cue.IsDisposed) cue.SetVariable("DopplerPitchScalar", this.pitch);
        }
    }
}
