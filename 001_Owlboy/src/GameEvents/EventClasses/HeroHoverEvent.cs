/*
 * Makes the hero airborne and finishes at once. True starts normal flight; false sets the flying
 * flag and zeroes gravity's MaxPull, PullDelay and force without calling StartFlight.
 */
namespace Owlboy.GameEvents.EventClasses {
    public class HeroHoverEvent : GameEvent {

        bool fly;

        public override event EventFinishedHandler onFinish;

        public HeroHoverEvent(EventQueue thisQueue, bool fly) : base(thisQueue) {
            this.fly = fly;
        }

        public override void createEvent() {
            base.createEvent();
            if (fly == true) {
                level.heroMove.StartFlight();
            } else {
                level.heroMove.IsFlying = true;
                level.heroMove.gravity.MaxPull = 0;
                level.heroMove.gravity.PullDelay = 0;
                level.heroMove.gravity.force = 0;
            }
            this.onFinish(this, new EventFinishedArgs());
            this.destroy();
        }


    }
}
