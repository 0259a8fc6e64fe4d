/*
 * Unlocks a gunner by name. Each of three known names sets its matching flag in the level's unlock
 * record, and other names set none. Then the GUI icon is set, the gunner becomes the level's
 * active gunner, and the hero's menu opens on it. The event finishes and destroys itself in the
 * same call.
 */
namespace Owlboy.GameEvents.EventClasses
{
    using Owlboy.GameMovements.PlayerMovements;

    public class UnlockGunner : GameEvent
    {
        string gunnerName;

        public override event EventFinishedHandler onFinish;

        public UnlockGunner(EventQueue thisQueue, string gunnerName) : base(thisQueue)
        {
            this.gunnerName = gunnerName;
        }

        public override void createEvent()
        {
            switch (gunnerName)
            {
                case "Mechanic":
                    level.Unlocks.GeddyUnlocked = true;
                    break;
                case "Alphonse":
                    level.Unlocks.AlphonseUnlocked = true;
                    break;
                case "Spiderguy":
                    level.Unlocks.TwigUnlocked = true;
                    break;
            }
            base.createEvent();
            level.guiUpdater.SetGunnerIcon(gunnerName, false);
            level.activeGunnerName = gunnerName;
            level.heroMove.OpenMenu(gunnerName, false, null);
            onFinish(this, new EventFinishedArgs());
            this.destroy();
        }
    }
}
