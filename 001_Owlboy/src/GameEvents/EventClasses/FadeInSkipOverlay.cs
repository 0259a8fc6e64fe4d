/*
 * Fades the skip overlay out from its current alpha, lowering it each update until it reaches
 * zero, then destroys the event.
 */
using GamedevUtility;
using System;

namespace Owlboy.GameEvents.EventClasses
{
    public class FadeInSkipOverlay : GameEvent
    {
        readonly int speed;
        readonly bool wait;
        float skipAlpha;

        public override event EventFinishedHandler onFinish;

        public FadeInSkipOverlay(EventQueue thisQueue, int speed, bool wait = true) : base(thisQueue)
        {
            this.speed = speed;
            this.wait = wait;
        }

        public override void createEvent()
        {
            base.createEvent();
            skipAlpha = level.MainGameFrame.SkipOverlayAlpha;
            // With wait false, the queue is released at once while the fade keeps running; with
            // wait true, onFinish comes when the overlay reaches zero.
            if (!wait)
            {
                onFinish.Invoke(this, new EventFinishedArgs());
            }
        }

        public override void update(Microsoft.Xna.Framework.GameTime gameTime)
        {
            base.update(gameTime);

            // speed is in 0 to 255 units: a speed of 51 removes 0.2 per update, so a full overlay
            // at 1.0 fades in 5 updates.
            skipAlpha -= speed / 255f; 
            skipAlpha = Math.Max(skipAlpha, 0f);

            level.MainGameFrame.SkipOverlayAlpha = skipAlpha;

            if (skipAlpha <= 0)
            {
                if (wait)
                {
                    onFinish.Invoke(this, new EventFinishedArgs());
                }
                destroy();
            }
        }
    }
}
