/*
 * Ends a script: it turns fast forward on, sets the hero's jump cooldown to 10, sends the queue to
 * the "zzzend" label and finishes, all in the same call.
 */
using Owlboy.ScreenManagement;
using Owlboy.GameMovements;
using Owlboy.GameMovements.ItemMovements;
using Owlboy.GameMovements.Movements;
using Microsoft.Xna.Framework;
using Owlboy.ScreenManagement.SpriteClasses;

namespace Owlboy.GameEvents.EventClasses {
    public class EndEvent : GameEvent {
        public override event EventFinishedHandler onFinish;

        public EndEvent(EventQueue thisQueue) : base(thisQueue) { }

        public override void createEvent() {
            base.createEvent();
            GameInfo.FastForwardEnabled = true;
            level.heroMove.jumpCooldown = 10;
            // The jump is made before onFinish is raised.
            thisQueue.JumpToLine("zzzend");
            onFinish(this, new EventFinishedArgs());
            destroy();
        }
    }
}
