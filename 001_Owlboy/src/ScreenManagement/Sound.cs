/*
 * Wraps an XACT cue so that its Volume variable can be faded. Sound keeps the last volume given to
 * SetVolume or SetVariable and a fade factor; SetVolume sends the cue that volume scaled by the
 * factor. Both Play methods register the wrapper with AudioManager before starting the cue.
 * PlayingCue and PlayingCue3D only hold a Sound or a Cue3D, and Cue3D pairs a Sound with the
 * IAudioEmitter it is heard from.
 */
using Microsoft.Xna.Framework.Audio;
using GamedevUtility;
using Microsoft.Xna.Framework;

namespace Owlboy.ScreenManagement
{
    class PlayingCue3D
    {
        public Cue3D cue3D;

        public PlayingCue3D(Cue3D cue3D)
        {
            this.cue3D = cue3D;
        }
    }

	public class Sound
	{
		private Microsoft.Xna.Framework.Audio.Cue cue;
		private float volume;
		private float fadeFactor;

		public Sound(Microsoft.Xna.Framework.Audio.Cue cue)
		{
			this.cue = cue;
            fadeFactor = 1.0f;
            volume = 0f;
		}

        /// <summary>
        /// Sends the stored volume through SetVolume again, so a new fade reaches a playing cue at
        /// once.
        /// </summary>
        public void SetFadeFactor(float fade)
        {
            fadeFactor = fade;
            SetVolume(volume);
        }

        public void SetVariable(string name, float value) 
		{
            // A Volume set this way is kept for a later SetFadeFactor, but it reaches the cue
            // without the current fade factor.
            if (name == "Volume")
            {
                volume = value;
                cue.SetVariable("Volume", value);
                return;
            }
            cue.SetVariable(name, value);
        }

        public float GetVariable(string name) 
		{
			return cue.GetVariable(name);
		}

        public void Play() 
		{
            AudioManager.RegisterPlayingCue(this);
            cue.Play();
            // The factor returns to 1 only after the cue has started, and the volume already sent
            // to the cue is not worked out again.
            fadeFactor = 1.0f;
		}

        public void Play(float volume)
        {
            AudioManager.RegisterPlayingCue(this);
            SetVolume(volume);
            cue.Play();
        }

        public void Stop()
        {
            cue.Stop(AudioStopOptions.Immediate);
        }

		public void Stop(AudioStopOptions options)
		{
			cue.Stop(options);
		}

		public void Pause() 
		{
			cue.Pause();
		}

		public void Resume() 
		{
			cue.Resume();
		}

		public void SetVolume(float value) 
		{
            volume = value;
            float min = -96;
            float max = 6;
            // The volume is a point between -96 and 6, and fadeFactor shrinks its distance above
            // -96. Volume 0 with fade 0.5 gives a ratio of 96/102 and sends -96 + 102 × 0.5 ×
            // 96/102 = -48. Fade 0 sends -96 whatever the volume.
            float ratio = (value - min) / (max - min);
            cue.SetVariable("Volume", min + (max-min) * fadeFactor * ratio);
        }

        public void Dispose()
        {
            cue.Dispose();
            fadeFactor = 1.0f;
        }

        public string Name
        {
            get { return cue.Name; }
        }

        public bool IsPrepared
        {
            get { return cue.IsPrepared; }
        }

        public bool IsPreparing
        {
            get { return cue.IsPreparing; }
        }

        public bool IsPlaying
        {
            get { return cue.IsPlaying; }
        }

        public bool IsPaused
        {
            get { return cue.IsPaused; }
        }

        public bool IsDisposed
        {
            get { return cue.IsDisposed; }
        }

        public bool IsStopped
        {
            get { return cue.IsStopped; }
        }
	}

    class PlayingCue
    {
        public Sound asyncCue;

        public PlayingCue(Sound asyncCue)
        {
            this.asyncCue = asyncCue;
        }
    }

    public class Cue3D
    {
        public Sound Cue;
        public IAudioEmitter Emitter;
        public Cue3D() { }
    }
}
