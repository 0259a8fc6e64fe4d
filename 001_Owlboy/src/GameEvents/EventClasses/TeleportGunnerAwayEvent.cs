/*
 * Moves gunners off-screen to (-1000, -1000) in a single step. If the hero is carrying a gunner,
 * that gunner is teleported out first. Then each of the three named gunners that the level reports
 * as unlocked is teleported through the hero's CallGunnerMovement animator. The event finishes and
 * destroys itself at once.
 */
using GamedevUtility;
using Microsoft.Xna.Framework;
using Owlboy.GameMovements.NPCMovements;
using Owlboy.GameMovements.PlayerMovements;
using Owlboy.Screens;

namespace Owlboy.GameEvents.EventClasses
{
    public class TeleportGunnerAwayEvent : GameEvent
    {
        [EventDebuggerDisplay]
        public override event EventFinishedHandler onFinish;

        public TeleportGunnerAwayEvent(EventQueue thisQueue) : base(thisQueue) {

        }

        public override void createEvent()
        {
            base.createEvent();
            if (level.heroMove.IsCarryingGunner())
            {
                level.heroMove.TeleportGunnerOut();
            }

            // MustGetAnimator is used here, so the hero is expected to have this animator before
            // the event runs.
            CallGunnerMovement gunnerController = level.hero.MustGetAnimator<CallGunnerMovement>();
            if (level.IsGunnerUnlocked("Mechanic"))
            {
                gunnerController.TeleportToPosition("Mechanic", -1000, -1000);
            }
            if (level.IsGunnerUnlocked("Alphonse"))
            {
                gunnerController.TeleportToPosition("Alphonse", -1000, -1000);
            }
            if (level.IsGunnerUnlocked("Spiderguy")) {
                gunnerController.TeleportToPosition("Spiderguy", -1000, -1000);

                // This gunner also has separate parts driven by its own movement animator; they
                // are moved to the same far-off point when that animator exists.
                Option<GunnerSpiderguyMovement> twig = thisQueue.GetSprite("Spiderguy").TryGetAnimator<GunnerSpiderguyMovement>();
                if (twig.HasValue) {
                    twig.Value.MoveParts(-1000, -1000);
                }
            }

            onFinish(this, new EventFinishedArgs());
            this.destroy();
        }
    }
}
