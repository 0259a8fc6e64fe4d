/*
 * Makes the gunner with the given id the active one: createEvent stores the id, looks it up in the
 * level's gunner list, records that sprite's spriteID as the active gunner name and finishes.
 */
using GamedevUtility;

namespace Owlboy.GameEvents.EventClasses
{
    public class SelectGunner : GameEvent
    {
        private int gunnerId;
        public override event EventFinishedHandler onFinish;

        public SelectGunner(EventQueue thisQueue, int gunnerId) 
            : base(thisQueue)
        {
            this.gunnerId = gunnerId;
        }

        public override void createEvent()
        {
            base.createEvent();

            this.level.currentGunner = this.gunnerId;
            Option<Sprite> gunner = this.level.gunnerList[this.gunnerId];
            Sprite g = gunner.Value;
            this.level.activeGunnerName = g.spriteID;

            this.onFinish(this, new EventFinishedArgs());
            this.destroy();
        }
    }
}
