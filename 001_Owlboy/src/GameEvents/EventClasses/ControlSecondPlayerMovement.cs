/*
 * Sets the second-player movement switch on GameInfo and finishes in the same call.
 */
using GamedevUtility;
using Microsoft.Xna.Framework;
using Owlboy.GameMovements.Movements;
using Owlboy.ScreenManagement.SpriteClasses;

namespace Owlboy.GameEvents.EventClasses
{
    public class ControlSecondPlayerMovement : GameEvent
    {
        public override event EventFinishedHandler onFinish;
        protected bool enable;

        public ControlSecondPlayerMovement(EventQueue thisQueue, bool enable) : base(thisQueue)
        {
            this.enable = enable;
        }

        public override void createEvent()
        {
            base.createEvent();

            // The value is stored on GameInfo rather than on the level, so it persists until
            // another event changes it.
            GameInfo.p2MovementEnabled = enable;

            onFinish.Invoke(this, new EventFinishedArgs());
            destroy();
        }
    }
}
