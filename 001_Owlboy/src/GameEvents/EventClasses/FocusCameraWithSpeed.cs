/*
 * Moves the camera toward a sprite with the given weight on both axes, and lets the queue continue
 * straight away. The event stays alive until the camera position equals the target's CameraX and
 * CameraY, then sets both weights back to 0 and destroys itself.
 */
using Owlboy.GameMovements.Movements;
using Owlboy.ScreenManagement.SpriteClasses;

namespace Owlboy.GameEvents.EventClasses {
    class FocusCameraWithSpeed : GameEvent {
        private string spriteName;
        private float weight;

        private CameraMovement camera;

        public override event EventFinishedHandler onFinish;

        public FocusCameraWithSpeed(EventQueue thisQueue, string spriteName, float weight) : base(thisQueue) {
            this.spriteName = spriteName;
            this.weight = weight;
        }

        public override void createEvent() {
            base.createEvent();

            Sprite target = thisQueue.GetSprite(spriteName);

            camera = thisQueue.GetCamera();
            camera.setWeightX(weight);
            camera.setWeightY(weight);
            camera.setTarget(target);
            camera.EaseIn = false;

            // onFinish is raised here without destroy, so update keeps running after the queue has
            // moved on.
            onFinish(this, new EventFinishedArgs());
        }

        public override void update(Microsoft.Xna.Framework.GameTime gameTime) {
            base.update(gameTime);

            // Exact equality is needed on both axes before the weights are reset.
            if (camera.x == camera.getTarget().CameraX && camera.y == camera.getTarget().CameraY) {
                camera.setWeightX(0);
                camera.setWeightY(0);
                destroy();
            }
        }
    }
}
