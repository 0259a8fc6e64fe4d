using Microsoft.Xna.Framework;
using GamedevUtility;
using Owlboy.ScreenManagement.Animators;
using Owlboy.GameMovements.NPCMovements;
using Owlboy.GameMovements.ItemMovements;

namespace Owlboy.GameMovements.Movements
{
    // To use this class, you will need to create an alarm door and name it.
    // The main difference with this class and HeavyButtonInstaDoor is that pressing adds an open-factor value to the door instead of opening it.
    public class HeavyButtonInstaDoorFactor : HeavyButtonInstaBase
    {
        string alarmDoorName;
        AlarmDoor alarmDoor;
        float factor;

        public HeavyButtonInstaDoorFactor(Level level, TextureSprite self, Arguments args)
            : base(level, self)
        {
            alarmDoorName = args[0];
            // The same factor is added and removed, so a balanced press and release leaves the
            // door's total unchanged.
            factor = Parse.AsFloat(args[1]);
        }

        public override void LoadAdditionalContent()
        {
            alarmDoor = level.storedSprites[alarmDoorName].MustGetAnimator<AlarmDoor>();
            base.LoadAdditionalContent();
        }

        protected override void PressAction()
        {
            alarmDoor.AddOpenFactor(factor);
        }

        protected override void ReleaseAction()
        {
            alarmDoor.RemoveOpenFactor(factor);
        }
    }
}
