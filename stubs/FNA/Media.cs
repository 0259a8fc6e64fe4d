// Stand-in for FNA's Microsoft.Xna.Framework.Media (Song, MediaPlayer, Video, VideoPlayer; FNA is
// served by no registry here). Nothing is played; the player state the code reads is kept, and a
// video that doesn't loop stops once it has played its length.
using System;
using System.Diagnostics;
using Microsoft.Xna.Framework.Graphics;

namespace Microsoft.Xna.Framework.Media
{
    public enum MediaState { Stopped, Playing, Paused }

    public class Song : IDisposable
    {
        public string Name { get; private set; }

        public Song(string name) { Name = name; }

        public void Dispose() { }
    }

    public static class MediaPlayer
    {
        public static MediaState State { get; private set; }
        /// <summary>
        /// Starts at 0 here; FNA's MediaPlayer.Volume starts at full volume, 1.
        /// </summary>
        public static float Volume { get; set; }
        public static bool IsRepeating { get; set; }
        /// <summary>
        /// Never advances in this stub, since nothing plays; FNA's moves on with the song.
        /// </summary>
        public static TimeSpan PlayPosition { get; private set; }

        public static void Play(Song song)
        {
            State = MediaState.Playing;
            PlayPosition = TimeSpan.Zero;
        }

        public static void Pause()
        {
            if (State == MediaState.Playing)
                State = MediaState.Paused;
        }

        public static void Resume()
        {
            if (State == MediaState.Paused)
                State = MediaState.Playing;
        }

        public static void Stop() { State = MediaState.Stopped; }
    }

    public class Video
    {
        public int Width { get; set; }
        public int Height { get; set; }
        public TimeSpan Duration { get; set; }
    }

    public class VideoPlayer : IDisposable
    {
        private Video video;
        private MediaState state;
        // Counts only the time spent playing.
        private readonly Stopwatch played = new Stopwatch();

        public MediaState State
        {
            get
            {
                if (state == MediaState.Playing && !IsLooped && played.Elapsed >= video.Duration)
                    Stop();
                return state;
            }
        }

        public bool IsLooped { get; set; }
        public float Volume { get; set; }
        public bool IsDisposed { get; private set; }

        public void Play(Video video)
        {
            this.video = video;
            played.Restart();
            state = MediaState.Playing;
        }

        public void Pause() { played.Stop(); state = MediaState.Paused; }

        public void Resume() { played.Start(); state = MediaState.Playing; }

        public void Stop() { played.Reset(); state = MediaState.Stopped; }

        public Texture2D GetTexture()
        {
            // A new blank texture of the video's size on each call, where FNA hands back the
            // video's current frame.
            return video == null ? null : new Texture2D(null, video.Width, video.Height);
        }

        public void Dispose() { IsDisposed = true; }
    }
}
