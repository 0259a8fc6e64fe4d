/*
 * Moves the level camera's LayerScale to a target zoom at a constant rate, or in one step when
 * instant is set. The target is raised to the camera's minimum scale unless ignoreRooms is set.
 * Completion is reported at creation, so the queue does not wait for the zoom.
 */
namespace Owlboy.GameEvents.EventClasses
{
    using Microsoft.Xna.Framework;
    using Owlboy.GameMovements.Movements;
    using System;

    public class ZoomEvent : GameEvent
    {
        public override event EventFinishedHandler onFinish;

        CameraMovement camera;
        float zoomLevel;
        float nonAdjustedZoomLevel;

        /// <summary>
        /// Lowering the scale moves by outStep (0.003) per update and raising it by inStep (0.01);
        /// both are public, so they can be changed after construction.
        /// </summary>
        public float outStep;
        public float inStep;

        bool isGreater;

        bool instant;

        bool ignoreRooms;

        public ZoomEvent(EventQueue thisQueue, float zoomLevel, bool instant = false, bool ignoreRooms = false) : base(thisQueue)
        {
            this.nonAdjustedZoomLevel = zoomLevel;
            this.outStep = 0.003f;
            this.inStep = 0.01f;
            this.instant = instant;
            this.ignoreRooms = ignoreRooms;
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

            // Direction is fixed once here: for example, going from scale 1.0 to a target of 0.97
            // lowers the scale by 0.003 per update for about ten updates, then clamps it.
            isGreater = camera.LayerScale > zoomLevel;
            onFinish(this, new EventFinishedArgs());
            if (instant)
            {
                camera.LayerScale = zoomLevel;
                this.destroy();
            }
        }

        public override void update(GameTime gameTime)
        {
            if (isGreater)
            {
                camera.LayerScale -= outStep;
                if (camera.LayerScale < zoomLevel)
                {
                    camera.LayerScale = zoomLevel;
                    this.destroy();
                }
            }
            else
            {
                // If the scale already equals the target, isGreater is false, so one inStep is
                // added, the overshoot is clamped back, and the event ends on the first update.
                camera.LayerScale += inStep;
                if (camera.LayerScale > zoomLevel)
                {
                    camera.LayerScale = zoomLevel;
                    this.destroy();
                }
            }

            base.update(gameTime);
        }
    }
}
