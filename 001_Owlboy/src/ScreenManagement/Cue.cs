/*
 * Wraps an XNA audio cue and keeps the last volume set, so a fade factor can be applied on top of
 * it. SetFadeFactor reapplies that stored volume through SetVolume, which scales it within the -96
 * to 6 range.
 */
using Microsoft.Xna.Framework.Audio;

namespace Owlboy.ScreenManagement
{
    public class Cue
    {
        private float volume;
        private float fadeFactor;
        public Microsoft.Xna.Framework.Audio.Cue cue; // the actual cue

        public Cue(Microsoft.Xna.Framework.Audio.Cue cue)
        {
            this.cue = cue;
            fadeFactor = 1;
            volume = 0f;
        }

        public void SetFadeFactor(float fade)
        {
            fadeFactor = fade;
            SetVolume(volume);
        }

        public void SetVariable(string name, float value)
        {
            // A Volume set through this path is stored and sent on as it is, without the fade
            // factor.
            if (name == "Volume")
            {
                volume = value;
                cue.SetVariable(name, value);
            }
            else
                cue.SetVariable(name, value);
        }

        public float GetVariable(string name)
        {
            return cue.GetVariable(name);
        }

        public void Play()
        {
            cue.Play();
            // Play and Dispose reset the fade to 1 without reapplying the volume, so the change
            // takes effect only at the next SetVolume or SetFadeFactor.
            fadeFactor = 1;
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
            const float low = -96f;
            const float high = 6f;
            var advance = (value - low) / (high - low);
            // advance is the value's position in the range, and fadeFactor pulls the result toward
            // -96. For value 6 and fade 0.5, the result is -96 + 102 × 0.5 × 1 = -45. A fade of 0
            // always gives -96.
            cue.SetVariable("Volume", low + ((high - low) * fadeFactor * advance));

        }

        public void Dispose()
        {
            cue.Dispose();
            fadeFactor = 1;
        }
        #region Properties

        public bool IsPrepared { get { return cue.IsPrepared; } }
        public bool IsPreparing { get { return cue.IsPreparing; } }
        public bool IsPlaying { get { return cue.IsPlaying; } }
        public bool IsDisposed { get { return cue.IsDisposed; } }
        public bool IsStopped { get { return cue.IsStopped; } }
        #endregion
    }
}
