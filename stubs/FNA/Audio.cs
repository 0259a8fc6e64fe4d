// Stand-in for FNA's Microsoft.Xna.Framework.Audio (XACT engine, sound and wave banks, cues,
// categories, 3D listener and emitter; FNA is served by no registry here). Nothing is played, but
// the state the code reads back is kept: playing, paused, stopped, volumes and cue variables; the
// banks read no file. Each cue started is reported through FNALoggerEXT.LogInfo, in place of sound.
using System;
using System.Collections.Generic;

namespace Microsoft.Xna.Framework.Audio
{
    public enum AudioStopOptions { AsAuthored, Immediate }

    public class AudioEngine : IDisposable
    {
        private readonly Dictionary<string, AudioCategory> categories = new Dictionary<string, AudioCategory>();

        public string SettingsFile { get; private set; }

        public AudioEngine(string settingsFile) { SettingsFile = settingsFile; }

        public AudioCategory GetCategory(string name)
        {
            AudioCategory category;
            if (!categories.TryGetValue(name, out category))
                categories[name] = category = new AudioCategory(name);
            return category;
        }

        public void Update() { }

        public void Dispose() { }
    }

    // A class here, not a struct, so that every copy the game keeps shares one volume.
    public class AudioCategory
    {
        public string Name { get; private set; }
        public float Volume { get; private set; }

        internal AudioCategory(string name)
        {
            Name = name;
            Volume = 1f;
        }

        public void SetVolume(float volume) { Volume = volume; }

        public void Stop(AudioStopOptions options) { }

        public void Pause() { }

        public void Resume() { }
    }

    public class WaveBank : IDisposable
    {
        public string FileName { get; private set; }
        // Nothing is read or streamed, so a bank is ready as soon as it is made.
        public bool IsPrepared { get { return true; } }

        public WaveBank(AudioEngine audioEngine, string nonStreamingWaveBankFilename) { FileName = nonStreamingWaveBankFilename; }

        public WaveBank(AudioEngine audioEngine, string streamingWaveBankFilename, int offset, short packetsize)
        {
            FileName = streamingWaveBankFilename;
        }

        public void Dispose() { }
    }

    public class SoundBank : IDisposable
    {
        public AudioEngine AudioEngine { get; private set; }
        public string FileName { get; private set; }

        public SoundBank(AudioEngine audioEngine, string filename)
        {
            AudioEngine = audioEngine;
            FileName = filename;
        }

        public Cue GetCue(string name) { return new Cue(name); }

        public void PlayCue(string name) { GetCue(name).Play(); }

        public void Dispose() { }
    }

    public class AudioListener
    {
        public Vector3 Position { get; set; }
        public Vector3 Forward { get; set; }
        public Vector3 Up { get; set; }
        public Vector3 Velocity { get; set; }
    }

    public class AudioEmitter
    {
        public Vector3 Position { get; set; }
        public Vector3 Forward { get; set; }
        public Vector3 Up { get; set; }
        public Vector3 Velocity { get; set; }
    }

    public class Cue : IDisposable
    {
        private readonly Dictionary<string, float> variables = new Dictionary<string, float>();

        public string Name { get; private set; }
        public bool IsPrepared { get; private set; }
        public bool IsPreparing { get { return false; } }
        public bool IsPlaying { get; private set; }
        public bool IsPaused { get; private set; }
        public bool IsStopped { get; private set; }
        public bool IsDisposed { get; private set; }

        internal Cue(string name)
        {
            Name = name;
            IsPrepared = true;
        }

        public void Play()
        {
            if (FNALoggerEXT.LogInfo != null)
                FNALoggerEXT.LogInfo("Cue started: " + Name);
            IsPrepared = false;
            IsPlaying = true;
            IsPaused = false;
            IsStopped = false;
        }

        public void Pause()
        {
            if (IsPlaying)
                IsPaused = true;
        }

        public void Resume() { IsPaused = false; }

        public void Stop(AudioStopOptions options)
        {
            IsPlaying = false;
            IsPaused = false;
            IsStopped = true;
        }

        public void SetVariable(string name, float value) { variables[name] = value; }

        public float GetVariable(string name)
        {
            float value;
            return variables.TryGetValue(name, out value) ? value : 0f;
        }

        public void Apply3D(AudioListener listener, AudioEmitter emitter) { }

        public void Dispose()
        {
            Stop(AudioStopOptions.Immediate);
            IsDisposed = true;
        }
    }
}
