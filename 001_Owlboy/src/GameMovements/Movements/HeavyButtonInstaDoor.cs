/*
 * Instant pressure plate that opens a named AlarmDoor when pressed and closes it without the alarm
 * when released.
 */
using Microsoft.Xna.Framework;
using Owlboy.ScreenManagement.Animators;
using Owlboy.GameMovements.NPCMovements;
using Owlboy.GameMovements.ItemMovements;

namespace Owlboy.GameMovements.Movements
{
    // To use this class, you will need to create an alarm door and name it.
    public class HeavyButtonInstaDoor : HeavyButtonInstaBase
    {
        string alarmDoorName;
        AlarmDoor alarmDoor;

        public HeavyButtonInstaDoor(Level level, TextureSprite self, Arguments args)
            : base(level, self)
        {
            // args[0] is the key of the door sprite in level.storedSprites.
            alarmDoorName = args[0];
        }

        public override void LoadAdditionalContent()
        {
            // The door is resolved at load through MustGetAnimator, so the named sprite must carry
            // an AlarmDoor before any press or release.
            alarmDoor = level.storedSprites[alarmDoorName].MustGetAnimator<AlarmDoor>();
            base.LoadAdditionalContent();
        }

        protected override void PressAction()
        {
            alarmDoor.Open();
        }

        protected override void ReleaseAction()
        {
            alarmDoor.CloseWithoutAlarm();
        }
    }
}
