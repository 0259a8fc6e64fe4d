/*
 * Holds the queue until the named sound stops playing, polling AudioManager on every update. The
 * sound therefore has to be playing by the first update; otherwise the event finishes and destroys
 * itself straight away.
 */
namespace Owlboy.GameEvents.EventClasses
{
    using Owlboy.GameMovements;
    using Owlboy.ScreenManagement;
    using global::System;
    using Microsoft.Xna.Framework;

    public class WaitForSoundEvent : GameEvent
    {
        public override event EventFinishedHandler onFinish;

        string soundName;

        public WaitForSoundEvent(EventQueue thisQueue, string soundName) : base (thisQueue)
        {
            this.soundName = soundName;
        }

        public override void createEvent()
        {
            base.createEvent();
        }

        public override void update(GameTime gameTime)
        {
            Input input = Input.State;
            bool skip = input.XPressed;
            bool soundPlaying = AudioManager.isSoundPlaying(this.soundName);
            if (!soundPlaying)
            {
                onFinish(this, new EventFinishedArgs());
                this.destroy();
            }

            base.update(gameTime);
        }
    }
}
