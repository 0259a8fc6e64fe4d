/*
 * Eases a named sprite's Y to an evaluated value along an ease-in-out sine curve, leaving X alone.
 * createEvent stores the start Y and target; each update raises the ratio by speed and writes the
 * eased, truncated Y. wait decides whether finish fires at creation or once the ratio reaches 1.
 */
using System;
using Microsoft.Xna.Framework;
using Owlboy.GameMovements.Movements;
using Owlboy.ScreenManagement.Animators;

namespace Owlboy.GameEvents.EventClasses
{
    public class TweenToYEvent : GameEvent
    {
        private readonly PositionExpression targetExpr;
        [EventDebuggerDisplay]
        private readonly string spriteName;
        [EventDebuggerDisplay]
        private readonly float speed;
        private readonly bool wait;

        private Sprite sprite;
        private float ratio;
        private int startY;
        [EventDebuggerDisplay]
        private int targetY;

        public override event EventFinishedHandler onFinish;

        public TweenToYEvent(EventQueue thisQueue, string spriteName, float speed, PositionExpression targetExpr, bool wait = true) : base(thisQueue)
        {
            this.spriteName = spriteName;
            this.targetExpr = targetExpr;
            this.speed = speed;
            this.wait = wait;

            // speed is the ratio step per update and must be in 0..1; a speed of 0 never
            // completes.
            if (speed < 0 || speed > 1)
            {
                throw new ArgumentException("The speed of the tween to y-event must be between 0 and 1.");
            }
        }

        public override void createEvent()
        {
            base.createEvent();
            this.sprite = this.thisQueue.GetSprite(this.spriteName);
            this.startY = sprite.Y;
            this.targetY = EvaluatePosition(this.targetExpr);

            if (!wait)
            {
                this.onFinish(this, new EventFinishedArgs());
            }
        }

        public override void update(GameTime gameTime)
        {
            base.update(gameTime);
            this.ratio += speed;
            // The update that reaches 1 clamps the ratio, marks the event for deletion and, in
            // wait mode, signals finish, then still writes the final Y; speed 0.5 ends on the
            // second update.
            if (this.ratio >= 1)
            {
                this.ratio = 1;
                this.destroy();
                if (wait)
                {
                    this.onFinish(this, new EventFinishedArgs());
                }
            }
            sprite.Y = (int)Tween.ByFunction(startY, targetY, ratio, Tween.EaseInOutSine);
        }
    }
}
