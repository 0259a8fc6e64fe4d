/*
 * Sets the level-wide GravityEnabled switch to the constructor's value and finishes at once.
 */
using GamedevUtility;
using Microsoft.Xna.Framework;
using Owlboy.GameMovements.Movements;
using Owlboy.ScreenManagement.Renderers;
using Owlboy.ScreenManagement.SpriteClasses;
using Owlboy.ScreenManagement;

namespace Owlboy.GameEvents.EventClasses
{
    public class ChangeGravityEnabled : GameEvent
    {
        bool active;
        public override event EventFinishedHandler onFinish;
        public ChangeGravityEnabled(EventQueue thisQueue, bool active) : base(thisQueue)
        {
            this.active = active;
        }

        public override void createEvent()
        {
            base.createEvent();

            // This is a level property rather than a per-sprite setting, and it keeps its value
            // after the event is destroyed.
            level.GravityEnabled = active;

            onFinish.Invoke(this, new EventFinishedArgs());
            destroy();
        }
    }
}
