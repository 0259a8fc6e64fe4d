/*
 * Shows or hides the GUI tutorial sprite once the event is created, then finishes at once so the
 * queue can go on within the same call. The marker name "hide" selects hiding, and any other name
 * is shown with the given rectangle and frame count.
 */
using System.IO;
using Owlboy.ScreenManagement.Animators;
using Owlboy.Screens;

namespace Owlboy.GameEvents.EventClasses
{
    public class SetTutorialSpriteEvent : GameEvent
    {
        string spriteName;
        int x;
        int y;
        int width;
        int height;
        int animFrames;

        public override event EventFinishedHandler onFinish;

        public SetTutorialSpriteEvent(EventQueue thisQueue, string spriteName, int x, int y, int width, int height, int animFrames) : base(thisQueue)
        {
            this.spriteName = spriteName;
            this.x = x;
            this.y = y;
            this.width = width;
            this.height = height;
            this.animFrames = animFrames;
        }

        public override void createEvent()
        {
            base.createEvent();

            if (spriteName == "hide")
            {
                MainGameFrame.guiRender.HideTutorialSprite();
            }
            else
            {
                MainGameFrame.guiRender.SetTutorialSprite(spriteName, x, y, width, height, animFrames, MainGameFrame.sprites);
            }

            // onFinish is raised before destroy(), so whatever listens runs while this event is
            // still in place.
            onFinish(this, new EventFinishedArgs());

            destroy();
        }
    }
}
