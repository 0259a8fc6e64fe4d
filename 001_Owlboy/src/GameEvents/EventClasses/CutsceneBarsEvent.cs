/*
 * Shows or hides the cutscene bars and the GUI, then finishes at once. Showing turns the bars on,
 * adds a bar request under "cutscene" and hides the GUI; hiding cancels that one request and
 * reverses both settings.
 */
using GamedevUtility;
using Microsoft.Xna.Framework;
using Owlboy.GameMovements.Movements;
using Owlboy.ScreenManagement.SpriteClasses;
using Owlboy.GameMovements;

namespace Owlboy.GameEvents.EventClasses
{
    public class CutsceneBarsEvent : GameEvent
    {
        protected bool show;
        public override event EventFinishedHandler onFinish;
        public CutsceneBarsEvent(EventQueue thisQueue, bool show) : base(thisQueue)
        {
            this.show = show;
        }

        public override void createEvent()
        {
            base.createEvent();
            if (show)
            {
                level.guiRender.ShowCutsceneBars = true;
                level.CutsceneManager.RequestCutsceneBars("cutscene");
                level.guiRender.appear = false;
            }
            else
            {
                // Only the "cutscene" request is cancelled here; ControlPlayerMovement instead
                // removes every bar request when it returns control.
                level.CutsceneManager.CancelCutsceneBarRequest("cutscene");
                level.guiRender.appear = true;
                level.guiRender.ShowCutsceneBars = false;
            }

            onFinish.Invoke(this, new EventFinishedArgs());
            destroy();
        }
    }
}
