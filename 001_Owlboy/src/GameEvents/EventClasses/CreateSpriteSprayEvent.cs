/*
 * Spawns a burst of sprites through EffectCreator.CreateSpriteSprayEffect, at a position evaluated
 * when the event runs, on the layer named in the constructor. The constructor's spray settings are
 * passed through unchanged, and the event finishes in the same call.
 */
using GamedevUtility;
using Owlboy.GameMovements;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.SpriteClasses;

namespace Owlboy.GameEvents.EventClasses
{
    public class CreateSpriteSprayEvent : GameEvent
    {
        public override event EventFinishedHandler onFinish;
        string sprName;
        string layerName;
        PositionExpression targetX;
        PositionExpression targetY;
        /// <summary>
        /// x and y hold the evaluated target and are refreshed each time createEvent runs.
        /// </summary>
        int x;
        int y;
        int amount;
        float fadePerStep;
        float angle;
        float angleOffset;
        float coordOffset;
        float minSpeed;
        float maxSpeed;
        float friction;
        bool gravity;

        public CreateSpriteSprayEvent(EventQueue thisQueue, string sprName, PositionExpression targetX, PositionExpression targetY, int amount, float fadePerStep, float angle, float angleOffset, float coordOffset, float minSpeed, float maxSpeed, float friction, string layerName) : base(thisQueue)
        {
            this.sprName = sprName;
            this.targetX = targetX;
            this.targetY = targetY;
            this.amount = amount;
            this.fadePerStep = fadePerStep;
            this.angle = angle;
            this.angleOffset = angleOffset;
            this.coordOffset = coordOffset;
            this.minSpeed = minSpeed;
            this.maxSpeed = maxSpeed;
            this.friction = friction;
            this.layerName = layerName;
        }

        public bool Gravity { set { gravity = value; } }

        public override void createEvent()
        {
            base.createEvent();
            x = EvaluatePosition(targetX);
            y = EvaluatePosition(targetY);

            // layerName must be a key of layerDictionary; the final argument to the effect is
            // always 0f.
            var layer = level.layerDictionary[layerName];
            EffectCreator.CreateSpriteSprayEffect(level, sprName, x, y, amount, fadePerStep, angle, angleOffset, coordOffset, minSpeed, maxSpeed, friction, layer, 0f);
            onFinish.Invoke(this, new EventFinishedArgs());
            destroy();
        }
    }
}
