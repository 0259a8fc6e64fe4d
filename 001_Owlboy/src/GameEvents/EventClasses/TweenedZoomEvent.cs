/*
 * Tweens the level camera's LayerScale from its value at creation to a target zoom. A 0-to-1 ratio
 * advances by a fixed amount each update, and the named tween function eases it. The target is
 * raised to the camera's minimum scale unless ignoreRooms is set. Completion is reported at
 * creation, so the queue moves on while the zoom runs, and the event destroys itself once the
 * ratio reaches 1.
 */
namespace Owlboy.GameEvents.EventClasses
{
    using Microsoft.Xna.Framework;
    using Owlboy.GameMovements.Movements;
    using System;

    public class TweenedZoomEvent : GameEvent
    {
        public override event EventFinishedHandler onFinish;

        CameraMovement camera;

        float zoomLevel;
        float nonAdjustedZoomLevel;
        float diff;

        float ratio;
        float startZoom;

        TweenFunction function;

        bool ignoreRooms;

        public TweenedZoomEvent(EventQueue thisQueue, float zoomLevel, string tweenType, float speed, bool ignoreRooms = false) : base(thisQueue)
        {
            this.nonAdjustedZoomLevel = zoomLevel;
            // speed is the amount added to ratio each update: for example, 0.25 reaches 1 on the
            // fourth update.
            this.diff = speed;

            this.ignoreRooms = ignoreRooms;
            // Tween type names are matched without regard to case.
            switch (tweenType.ToUpperInvariant())
            {
                case "LINEAR":
                    this.function = Tween.LinearTween;
                    break;
                case "EASEOUT":
                    this.function = Tween.EaseOutSine;
                    break;
                case "EASEIN":
                    this.function = Tween.EaseInSine;
                    break;
                case "EASEINOUT":
                    this.function = Tween.EaseInOutSine;
                    break;
                case "POP":
                    this.function = Tween.PopOut;
                    break;
            }
        }

        public override void createEvent()
        {
            base.createEvent();
            camera = level.cam;

            if (ignoreRooms)
            {
                zoomLevel = nonAdjustedZoomLevel;
            }
            else
            {
                zoomLevel = Math.Max(this.nonAdjustedZoomLevel, camera.getMinScale());
            }

            startZoom = this.camera.LayerScale;

            onFinish(this, new EventFinishedArgs());
        }

        public override void update(GameTime gameTime)
        {
            ratio += this.diff;

            camera.LayerScale = Tween.ByFunction(startZoom, zoomLevel, this.ratio, function);
            if (ratio >= 1)
            {
                // Snaps to the exact target, because the last step can push ratio past 1.
                camera.LayerScale = zoomLevel;
                this.destroy();
            }
            base.update(gameTime);
        }
    }
}
