using GamedevUtility;
using Microsoft.Xna.Framework;

namespace Owlboy.GameEvents.EventClasses
{
    // A more general version of FadeIn, allows you to fade a screen overlay from a chosen percent opacity.
    public class FadeInEvent : GameEvent
    {
        /// <summary>
        /// Signals the queue once, either at creation when not waiting or when both the fade and
        /// the skip overlay reach zero.
        /// </summary>
        public override event EventFinishedHandler onFinish;
        readonly int speed;
        readonly bool wait;
        int alpha;
        float skipAlpha;

        public FadeInEvent(EventQueue thisQueue, int speed, bool wait = true)
            : base(thisQueue)
        {
            this.speed = speed;
            this.wait = wait;
            // Overwritten in createEvent from the current screen fade, so this start value is only
            // used if update runs before createEvent.
            alpha = 255;
        }

        public override void createEvent()
        {
            base.createEvent();
            // Fade black out to reveal the room.
            alpha = level.MainGameFrame.ScreenFade;
            skipAlpha = level.MainGameFrame.SkipOverlayAlpha;
            // If we don't need to wait for the animation to finish, we can move on with the event queue.
            if (!wait)
            {
                onFinish(this, new EventFinishedArgs());
            }
        }

        public override void update(GameTime gameTime)
        {
            base.update(gameTime);
            alpha -= speed; // Fade out.
            // The overlay alpha is a 0 to 1 float, so the byte speed is scaled down; a speed of 51
            // removes 0.2 per frame.
            skipAlpha -= speed / 255f;

            // Utility.Min is used here as a floor, keeping the value from dropping below zero.
            alpha = Utility.Min(alpha, 0); // Ensure alpha has a minimum of 0, after which no further processing is required.
            skipAlpha = Utility.Min(skipAlpha, 0f);

            level.MainGameFrame.SkipOverlayAlpha = skipAlpha;
            level.MainGameFrame.ScreenFade = alpha;

            // Both values must reach zero, so a skip overlay that starts higher than the screen
            // fade keeps the event alive longer.
            if (alpha <= 0 && skipAlpha <= 0f)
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
