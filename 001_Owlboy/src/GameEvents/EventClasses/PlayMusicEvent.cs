/*
 * Starts a ground and a flying music track together and finishes immediately; maxVolume defaults
 * to -4 and crossFade to true.
 */
using Microsoft.Xna.Framework;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;

namespace Owlboy.GameEvents.EventClasses
{
    public class PlayMusicEvent : GameEvent
    {
        public override event EventFinishedHandler onFinish;
        [EventDebuggerDisplay]
        private bool crossFade;
        private float maxVolume;
        private string musicGround;
        private string musicFlying;

        public PlayMusicEvent(EventQueue thisQueue, string musicGround, string musicFlying, float maxVolume = -4.0f, bool crossFade = true) : base(thisQueue)
        {
            this.musicGround = musicGround;
            this.musicFlying = musicFlying;
            this.maxVolume = maxVolume;
            this.crossFade = crossFade;
        }

        public override void createEvent()
        {
            base.createEvent();
            // With crossFade the ground track starts at -48 and goes to maxVolume; without it,
            // both values are maxVolume. In both branches the flying track gets -96 as its start
            // and target value.
            if (crossFade)
            {
                AudioManager.PlayMusicGround(musicGround, -48.0f, this.maxVolume, 0.5f, 0.5f, false, true);
                AudioManager.PlayMusicFlying(musicFlying, -96.0f, -96.0f, 0.5f, 0.5f);
            }
            else
            {
                AudioManager.PlayMusicGround(musicGround, this.maxVolume, this.maxVolume, 0.5f, 0.5f, false, true);
                AudioManager.PlayMusicFlying(musicFlying, -96.0f, -96.0f, 0.5f, 0.5f);
            }
            onFinish(this, new EventFinishedArgs());
            this.destroy();
        }
    }
}
