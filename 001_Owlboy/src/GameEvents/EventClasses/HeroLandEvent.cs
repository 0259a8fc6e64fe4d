/*
 * Lands the hero if flying and holds the queue until the gravity collision flag at index 3 is set.
 * Land is called again on each update while IsFlying is still true; here destroy comes before
 * onFinish.
 */
namespace Owlboy.GameEvents.EventClasses {
    public class HeroLandEvent : GameEvent {

        public override event EventFinishedHandler onFinish;

        public HeroLandEvent(EventQueue thisQueue) : base(thisQueue) {
        }

        public override void createEvent() {
            base.createEvent();

            if (level.heroMove.IsFlying)
                level.heroMove.Land();

        }

        public override void update(Microsoft.Xna.Framework.GameTime gameTime) {
            base.update(gameTime);


            if (this.level.heroMove.IsFlying)
                level.heroMove.Land();

            if (this.level.heroMove.gravity.collision[3] == true) {
                this.destroy();
                this.onFinish(this, new EventFinishedArgs());
            }
        }
    }
}
