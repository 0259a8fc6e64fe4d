/*
 * Fades the screen toward a color by stepping ScreenFade from a start alpha to a target alpha each
 * update, and finishes once the two are equal.
 */
using GamedevUtility;
using Microsoft.Xna.Framework;

namespace Owlboy.GameEvents.EventClasses
{
    public class FadeScreenToColorEvent : GameEvent
    {
        int alphaPerStep;
        Color color;
        int currentAlpha;
        int targetAlpha;
        public override event EventFinishedHandler onFinish;
        public FadeScreenToColorEvent(EventQueue thisQueue, int alphaPerStep, Color color, int startAlpha, int targetAlpha) : base(thisQueue)
        {
            this.color = color;
            this.alphaPerStep = alphaPerStep;
            this.targetAlpha = targetAlpha;
            this.currentAlpha = startAlpha;
        }

        public override void createEvent()
        {
            base.createEvent();
            // The back buffer color is rebuilt from R, G and B only, so the given color's alpha is
            // replaced by full opacity and the fade amount comes solely from ScreenFade.
            level.MainGameFrame.BackBufferColor = new Color(color.R, color.G, color.B);
        }

        public override void update(GameTime gameTime)
        {
            base.update(gameTime);
            currentAlpha = Utility.StepTowards(currentAlpha, alphaPerStep, targetAlpha);
            level.MainGameFrame.ScreenFade = currentAlpha;
            if (currentAlpha == targetAlpha)
            {
                onFinish(this, new EventFinishedArgs());
                destroy();
            }
        }
    }
}
