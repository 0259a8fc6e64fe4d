/*
 * Sends the stored texture name, w, h, fade step count and fade-in delay to the level's GUI
 * renderer as a new map title. It then signals completion and destroys itself in the same call, so
 * the queue never waits while the title shows.
 */
using Owlboy.Screens;

namespace Owlboy.GameEvents.EventClasses
{
    public class MapTitleEvent : GameEvent
    {
        public override event EventFinishedHandler onFinish;
        private string textureName;
        private int w, h;
        private int stepsTillFade;
        private int fadeInDelay;

        public MapTitleEvent(EventQueue thisQueue, string textureName, int w, int h, int stepsTillFade, int fadeInDelay) : base(thisQueue)
        {
            this.fadeInDelay = fadeInDelay;
            this.stepsTillFade = stepsTillFade;
            this.textureName = textureName;
            this.w = w;
            this.h = h;
        }

        public override void createEvent()
        {
            base.createEvent();
            level.guiRender.SetNewMapTitle(textureName, w, h, stepsTillFade, fadeInDelay);
            onFinish(this, new EventFinishedArgs());
            this.destroy();
        }
    }
}
