/*
 * Two one-shot events that point the camera at a sprite and finish at once. The name "hero"
 * resolves to the FocusPointHero animator on the "HeroFocusPoint" sprite, falling back to the hero
 * sprite if that lookup gives null; any other name is looked up directly. Both set the X weight to
 * 0 and turn EaseIn off, and the second also sets a target offset.
 */
using Owlboy.GameMovements.Movements;

namespace Owlboy.GameEvents.EventClasses {
    public class FocusCameraOnSprite : GameEvent {
        [EventDebuggerDisplay]
        string spriteName;
        public override event EventFinishedHandler onFinish;

        public FocusCameraOnSprite(EventQueue thisQueue, string spriteName) : base(thisQueue) {
            this.spriteName = spriteName;
        }

        public override void createEvent() {
            base.createEvent();

            ICameraTarget target;
            if (spriteName == "hero") {
                // Focus on the player, not on the hero. For this, we have a focus point in charge of holding its position.
                target = thisQueue.GetSprite("HeroFocusPoint").MustGetAnimator<FocusPointHero>();
                if (target == null) {
                    target = thisQueue.GetSprite("hero");
                }
            } else {
                target = thisQueue.GetSprite(spriteName);
            }

            CameraMovement camera = thisQueue.GetCamera();
            camera.setTarget(target);
            // Only the X weight is reset here; the Y weight keeps whatever value it had before.
            camera.setWeightX(0);
            camera.EaseIn = false;

            onFinish(this, new EventFinishedArgs());
            destroy();
        }

    }

    /// <summary>
    /// Same steps as FocusCameraOnSprite, then SetCamTargetOffset with offsetX and offsetY.
    /// </summary>
    public class FocusCameraOnSpriteWithOffset : GameEvent {
        [EventDebuggerDisplay]
        string spriteName;
        public override event EventFinishedHandler onFinish;
        int offsetX;
        int offsetY;

        public FocusCameraOnSpriteWithOffset(EventQueue thisQueue, string spriteName, int offsetX, int offsetY) : base(thisQueue) {
            this.spriteName = spriteName;
            this.offsetX = offsetX;
            this.offsetY = offsetY;
        }

        public override void createEvent() {
            base.createEvent();

            ICameraTarget target;
            if (spriteName == "hero") {
                // Focus on the player, not on the hero. For this, we have a focus point in charge of holding its position.
                target = thisQueue.GetSprite("HeroFocusPoint").MustGetAnimator<FocusPointHero>();
                if (target == null) {
                    target = thisQueue.GetSprite("hero");
                }
            } else {
                target = thisQueue.GetSprite(spriteName);
            }

            CameraMovement camera = thisQueue.GetCamera();
            camera.setTarget(target);
            camera.setWeightX(0);
            camera.EaseIn = false;
            // The offset is applied after the target has been set on the same camera.
            camera.SetCamTargetOffset(offsetX, offsetY);

            onFinish(this, new EventFinishedArgs());
            destroy();
        }

    }
}
