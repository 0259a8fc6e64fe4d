using Owlboy.ScreenManagement;

namespace Owlboy.GameEvents.EventClasses
{
    // When triggered, this event informs the level about the player gaining the specified gunner's progress report.
    // The level then has a chance to react to this event on the next update (opens a progress menu on the correct character / item).
    public class GunnerProgressEvent : GameEvent
    {
        public override event EventFinishedHandler onFinish;
        int gunnerIndex;

        /// <summary>
        /// Names are matched without regard to case, and several aliases map to the same index.
        /// </summary>
        public GunnerProgressEvent(EventQueue thisQueue, string gunnerName)
            : base(thisQueue)
        {
            // Any unrecognised name leaves the index at 0.
            gunnerIndex = 0;
            string gunnerNameUpper = gunnerName.ToUpperInvariant();

            switch (gunnerNameUpper)
            {
                case "MECHANIC":
                case "GEDDY":
                    gunnerIndex = 1;
                    break;
                case "ALPHONSE":
                    gunnerIndex = 2;
                    break;
                case "TWIG":
                case "SPIDERGUY":
                case "SPIDERMAN":
                    gunnerIndex = 3;
                    break;
                case "KERNELLE":
                    gunnerIndex = 4;
                    break;
            }
        }

        /// <summary>
        /// base.createEvent is not called here, unlike the other events.
        /// </summary>
        public override void createEvent()
        {
            // Set before the menu opens so the menu can read which gunner gained progress.
            GameInfo.GainedQuestProgress = gunnerIndex;
            level.heroMove.OpenMenu(null, false, null, false, false);
            onFinish(this, new EventFinishedArgs());
            destroy();
        }
    }
}
