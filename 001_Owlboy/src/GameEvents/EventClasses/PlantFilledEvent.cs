/*
 * Marks a named sprite's plant growth as finished: createEvent calls SetFinished on the first
 * PlantMovement among its animators, then finishes at once.
 */
using Owlboy.GameMovements.Movements;
using Owlboy.ScreenManagement.Animators;

namespace Owlboy.GameEvents.EventClasses
{
    public class PlantFilledEvent : GameEvent
    {
        public override event EventFinishedHandler onFinish;

        private string spriteName;

        public PlantFilledEvent(EventQueue thisQueue, string spriteName) : base(thisQueue)
        {
            this.spriteName = spriteName;
        }

        public override void createEvent()
        {
            base.createEvent();

            Sprite target = thisQueue.GetSprite(spriteName);
            // The loop stops at the first match; a sprite with no PlantMovement is left as is and
            // the event still finishes.
            foreach (var anim in target.SpriteAnimators)
            {
                PlantMovement plantMov = anim as PlantMovement;
                if (plantMov != null)
                {
                    plantMov.SetFinished();
                    break;
                }
            }

            this.onFinish(this, new EventFinishedArgs());
            this.destroy();
        }
    }
}
