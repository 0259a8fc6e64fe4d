using Microsoft.Xna.Framework;

namespace Owlboy.GameEvents.EventClasses
{
    // A more general version of FadeToBlack, allows you to fade to black at any speed.
    public class FadeToBlackEvent : GameEvent
    {
        /// <summary>
        /// Signals the queue once, either at creation when not waiting or when the fade reaches
        /// full black.
        /// </summary>
        public override event EventFinishedHandler onFinish;
        readonly int speed;
        readonly bool wait;
        int alpha;

        public FadeToBlackEvent(EventQueue thisQueue, int speed, bool wait = true)
            : base(thisQueue)
        {
            this.speed = speed;
            this.wait = wait;
            alpha = 0;
        }

        public override void createEvent()
        {
            base.createEvent();
            // Swap the back buffer colour to black so the black part shows through the gaps of the tile pieces.
            level.MainGameFrame.BackBufferColor = Color.Black;
            // Start fading from the current screen fade.
            alpha = level.MainGameFrame.ScreenFade;
            // If we don't need to wait for the animation to finish, we can move on with the event queue.
            if (!wait)
            {
                onFinish(this, new EventFinishedArgs());
            }
        }

        public override void update(GameTime gameTime)
        {
            base.update(gameTime);
            // At this point we've allowed game events to complete.
            // We'll wait for it to end to send a signal back to the event manager to go to the next event!
            bool ended = false;

            alpha += speed;
            // An alpha of exactly 255 does not end the fade; it needs one more update to overshoot
            // and be clamped.
            if (alpha > 255)
            {
                alpha = 255;
                // We've finished, no more fading!
                ended = true;
            }
            level.MainGameFrame.ScreenFade = alpha;

            if (ended)
            {
                if (wait)
                {
                    // Inform the queue this event is done!
                    onFinish(this, new EventFinishedArgs());
                }
                // Remove itself from the queue.
                destroy();
            }
        }
    }
}
