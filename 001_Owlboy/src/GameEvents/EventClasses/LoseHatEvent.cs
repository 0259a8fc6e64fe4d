/*
 * Acts once in createEvent. It reads the level's CurrentHat flag, and if it is anything but the
 * None hat it shows hit lines, plays a sound and makes the hero's hat drop. The queue moves on
 * immediately either way.
 */
using System.Xml.Linq;
using Owlboy.ScreenManagement;

namespace Owlboy.GameEvents.EventClasses
{
    // Upon being triggered, the player drops the hat they are currently wearing, if any.
    public class LoseHatEvent : GameEvent
    {
        public override event EventFinishedHandler onFinish;

        public LoseHatEvent(EventQueue thisQueue) : base(thisQueue) { }

        public override void createEvent()
        {
            base.createEvent();
            if(level.Flags["CurrentHat"] != (int)GameMovements.MenuMovements.CharacterHat.None)
            {

                // The lines appear 64 pixels above the hero's position.
                level.effects.CreateHitLines(level.hero.X, level.hero.Y - 64, 4);
               
                AudioManager.PlaySound("loseHat", "bush3");
                level.heroMove.hat.DropHat(false);
            }
            onFinish(this, new EventFinishedArgs());
            destroy();
        }
    }
}
