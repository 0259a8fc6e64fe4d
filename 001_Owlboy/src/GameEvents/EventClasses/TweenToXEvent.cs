/*
 * Eases a named sprite's X to an evaluated value along an ease-out sine curve, leaving Y alone.
 * The ratio starts at 0 and grows by speed each update, so the first update already moves the
 * sprite; wait decides whether finish fires at creation or on completion.
 */
using System;
using Microsoft.Xna.Framework;
using Owlboy.GameMovements.Movements;
using Owlboy.ScreenManagement.Animators;

namespace Owlboy.GameEvents.EventClasses
{
    public class TweenToXEvent : GameEvent
    {
        private readonly PositionExpression targetExpr;
        [EventDebuggerDisplay]
        private readonly string spriteName;
        [EventDebuggerDisplay]
        private readonly float speed;
        private readonly bool wait;

        private Sprite sprite;
        private float ratio;
        private int startX;
        [EventDebuggerDisplay]
        private int targetX;

        public override event EventFinishedHandler onFinish;

        public TweenToXEvent(EventQueue thisQueue, string spriteName, float speed, PositionExpression targetExpr, bool wait = true) : base(thisQueue)
        {
            this.spriteName = spriteName;
            this.targetExpr = targetExpr;
            this.speed = speed;
            this.wait = wait;

            // The speed check runs after the fields are set and rejects values outside 0..1 with
            // ArgumentException.
            if (speed < 0 || speed > 1)
            {
                throw new ArgumentException("The speed of the tween to x-event must be between 0 and 1.");
            }
        }

        public override void createEvent()
        {
            base.createEvent();
            this.sprite = this.thisQueue.GetSprite(this.spriteName);
            this.startX = sprite.X;
            this.targetX = EvaluatePosition(this.targetExpr);

            if (!wait)
            {
                this.onFinish(this, new EventFinishedArgs());
            }
        }

        public override void update(GameTime gameTime)
        {
            base.update(gameTime);
            this.ratio += speed;
            // Reaching 1 clamps the ratio so the final X is exactly the target: speed 0.3 gives
            // 0.3, 0.6, 0.9, then 1.2 clamped to 1.
            if (this.ratio >= 1)
            {
                this.ratio = 1;
                this.destroy();
                if (wait) 
                {
                    this.onFinish(this, new EventFinishedArgs());
                }
            }
            // The eased value is truncated to int each update, including the final one.
            sprite.X = (int)Tween.ByFunction(startX, targetX, ratio, Tween.EaseOutSine);
        }
    }
}
