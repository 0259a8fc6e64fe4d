/*
 * Fades the current screen's music to silence, then stops the song. createEvent reads the player's
 * volume. Each update lowers that volume toward zero by fadeSpeed and applies it. Only when it
 * reaches zero does the event stop the song, notify the queue and remove itself, so the queue
 * waits out the whole fade.
 */
using Microsoft.Xna.Framework;
using GamedevUtility;
using Owlboy.Screens;

namespace Owlboy.GameEvents.EventClasses
{
    /// <summary>
    /// GameEvent that fades the music being held by the current screen
    /// </summary>
    public class FadeTimedMusic : GameEvent
    {
        public override event EventFinishedHandler onFinish;
        private readonly float fadeSpeed;
        private float volume;

        public FadeTimedMusic(EventQueue thisQueue, float fadeSpeed)
            : base(thisQueue)
        {
            this.fadeSpeed = fadeSpeed;
        }

        public override void createEvent()
        {
            base.createEvent();
            // Starting from the live volume keeps the fade continuous from whatever level was
            // playing.
            this.volume = MainGameFrame.MusicPlayer.GetVolume();
        }

        public override void update(GameTime gameTime)
        {
            base.update(gameTime);
            this.volume = Utility.StepTowards(volume, this.fadeSpeed, 0);
            MainGameFrame.MusicPlayer.SetVolume(volume);

            if (this.volume <= 0)
            {
                // Stop the music
                MainGameFrame.MusicPlayer.StopSong();

                // Move onto the next event
                onFinish(this, new EventFinishedArgs());
                destroy();
            }
        }
    }
}
