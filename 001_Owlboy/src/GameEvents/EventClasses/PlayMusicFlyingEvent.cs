/*
 * Starts a flying music track at the given volume, default -4, and finishes immediately.
 */
using Microsoft.Xna.Framework;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;

namespace Owlboy.GameEvents.EventClasses
{
    public class PlayMusicFlyingEvent : GameEvent
    {
        public override event EventFinishedHandler onFinish;
        [EventDebuggerDisplay]
        private float volume;
        private bool crossFade;
        private string musicName;

        public PlayMusicFlyingEvent(EventQueue thisQueue, string musicName, float volume = -4.0f) : base(thisQueue)
        {
            this.musicName = musicName;
            this.volume = volume;
        }

        public override void createEvent()
        {
            base.createEvent();
            // An empty name skips the AudioManager call entirely, but the event still signals
            // finish.
            if (musicName != "")
            {
                // In the crossFade branch the track starts at -32 and moves to volume; in the
                // other branch both values are volume.
                if (crossFade)
                {
                    AudioManager.PlayMusicFlying(musicName, -32.0f, this.volume, 0.5f, 0.5f);
                }
                else
                {
                    AudioManager.PlayMusicFlying(musicName, this.volume, this.volume, 0.5f, 0.5f);
                }
            }
            onFinish(this, new EventFinishedArgs());
            this.destroy();
        }
    }
}
