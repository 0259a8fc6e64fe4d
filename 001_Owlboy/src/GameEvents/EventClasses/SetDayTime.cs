/*
 * Sets the level's day and night cycle to a given time and finishes at once. The manager is the
 * DayNightCycleManager animator on the "DayNightCycleManager" entry of npcList, and SetTime is
 * called with true as its second argument.
 */
using Owlboy.GameMovements;
using Owlboy.GameMovements.Movements;
using Owlboy.ScreenManagement.SpriteClasses;

namespace Owlboy.GameEvents.EventClasses {
    public class SetDayTime : GameEvent {
        private int time;

        public override event EventFinishedHandler onFinish;

        public SetDayTime(EventQueue thisQueue, int time) : base(thisQueue) {
            this.time = time;
        }

        public override void createEvent() {
            base.createEvent();

            Sprite sprDayNightCycle = level.npcList["DayNightCycleManager"];
            DayNightCycleManager dayNightCycle = sprDayNightCycle.MustGetAnimator<DayNightCycleManager>();
            dayNightCycle.SetTime(time, true);
            onFinish(this, new EventFinishedArgs());
            destroy();
        }
    }
}
