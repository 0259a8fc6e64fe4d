/*
 * Two one-shot events that change gunner teleport settings on the level and finish at once.
 * EnableTeleportInCutscene also makes "Mechanic" the active gunner and sets the hero movement's
 * cutscene flag, while EnableTeleport switches the level's callGunners.active.
 */
using Owlboy.GameMovements;
using Owlboy.GameMovements.Movements;
using Owlboy.ScreenManagement.Animators;
using Owlboy.ScreenManagement.SpriteClasses;

namespace Owlboy.GameEvents.EventClasses {
    public class EnableTeleportInCutscene : GameEvent {

        protected bool canTeleport;

        public override event EventFinishedHandler onFinish;

        public EnableTeleportInCutscene(EventQueue thisQueue, bool canTeleport) : base(thisQueue) {
            this.canTeleport = canTeleport;
        }

        public override void createEvent() {
            base.createEvent();

            // The active gunner is set to "Mechanic" whether canTeleport is true or false.
            level.activeGunnerName = "Mechanic";
            level.heroMove.canTeleportGunnerInCutscene = this.canTeleport;

            this.onFinish(this, new EventFinishedArgs());
            this.destroy();
        }
    }

    public class EnableTeleport : GameEvent {

        protected bool canTeleport;

        public override event EventFinishedHandler onFinish;

        public EnableTeleport(EventQueue thisQueue, bool canTeleport) : base(thisQueue) {
            this.canTeleport = canTeleport;
        }

        public override void createEvent() {
            base.createEvent();
            level.callGunners.active = this.canTeleport;
            this.onFinish(this, new EventFinishedArgs());
            this.destroy();
        }
    }
}
