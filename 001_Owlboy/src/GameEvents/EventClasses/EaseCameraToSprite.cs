/*
 * Points the level camera at a named sprite, with a given speed and easing switched on.
 */
using GamedevUtility;
using Microsoft.Xna.Framework;
using Owlboy.GameMovements.Movements;
using Owlboy.ScreenManagement.Renderers;
using Owlboy.ScreenManagement.SpriteClasses;
using Owlboy.ScreenManagement;

namespace Owlboy.GameEvents.EventClasses
{
    public class EaseCameraToSprite : GameEvent
    {
        string spriteName;
        float speed;
        public override event EventFinishedHandler onFinish;
        public EaseCameraToSprite(EventQueue thisQueue, string spriteName, float speed) : base(thisQueue)
        {
            this.spriteName = spriteName;
            this.speed = speed;
        }

        public override void createEvent()
        {
            base.createEvent();

            var target = thisQueue.GetSprite(spriteName);

            level.cam.setTarget(target);
            level.cam.TargetSpeed = speed;
            level.cam.EaseIn = true;
            // The event finishes right after setting the target, so later events do not wait for
            // the camera to reach the sprite.
            onFinish.Invoke(this, new EventFinishedArgs());
            destroy();
        }
    }
}
