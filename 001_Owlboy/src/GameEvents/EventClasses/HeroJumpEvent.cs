/*
 * Makes the hero jump with a given force. Without flight the event finishes in createEvent. With
 * willFly it waits in update until the hero's gravity force is no longer negative, then starts
 * flight and finishes.
 */
namespace Owlboy.GameEvents.EventClasses {
    public class HeroJumpEvent : GameEvent {

        // "spriteName" is not used in this event: the jump always applies to the hero.
        private string spriteName;

        private float force;
        private bool willFly;
        private bool jumped;

        public override event EventFinishedHandler onFinish;

        public HeroJumpEvent(EventQueue thisQueue, string spriteName, float force, bool willFly) : base(thisQueue) {
            this.spriteName = spriteName;
            this.force = force;
            this.willFly = willFly;

        }

        public override void createEvent() {
            base.createEvent();

            // jumped keeps a repeated createEvent from jumping a second time.
            if (jumped == false) {
                jumped = true;

                // With no hero movement no jump is made, but the finish logic below still runs.
                if (level.heroMove != null) {
                    level.heroMove.Jump(force);

                }

                if (willFly == false) {
                    this.onFinish(this, new EventFinishedArgs());
                    this.destroy();
                }
            }
        }

        public override void update(Microsoft.Xna.Framework.GameTime gameTime) {

            // This check runs before base.update on each frame.
            if (willFly == true && level.heroMove.gravity.force >= 0) {
                level.heroMove.StartFlight();
                this.onFinish(this, new EventFinishedArgs());
                this.destroy();
            }

            base.update(gameTime);

        }


    }
}
