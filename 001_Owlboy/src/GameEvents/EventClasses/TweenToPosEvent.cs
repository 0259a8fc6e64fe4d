/*
 * Eases a named sprite from its current position to an evaluated point along an ease-in-out sine
 * curve. createEvent captures the start and target; update advances a 0-to-1 ratio by speed each
 * call and places the sprite at the eased point. wait chooses whether finish fires at creation or
 * when the ratio reaches 1.
 */
using Owlboy.GameMovements.Movements;
using System;
using Microsoft.Xna.Framework;

namespace Owlboy.GameEvents.EventClasses
{
    public class TweenToPosEvent : GameEvent
    {
        public override event EventFinishedHandler onFinish;

        [EventDebuggerDisplay]
        private readonly string spriteName;
        [EventDebuggerDisplay]
        private readonly float speed;
        private readonly bool wait;

        private Sprite sprite;
        private float ratio;
        private Vector2 origPos;
        private PositionExpression targetX;
        private PositionExpression targetY;
        [EventDebuggerDisplay]
        private Vector2 targetPos;

        public TweenToPosEvent(EventQueue thisQueue, string spriteName, float speed, PositionExpression targetX, PositionExpression targetY, bool wait = true) : base(thisQueue)
        {
            this.spriteName = spriteName;
            this.speed = speed;
            this.wait = wait;
            this.targetX = targetX;
            this.targetY = targetY;

            // speed is the ratio step per update, so it must lie in 0..1; 0 passes the check, but
            // the ratio then never reaches 1.
            if (speed < 0 || speed > 1)
            {
                throw new ArgumentException("The speed of the tween must be between 0 and 1.");
            }
        }

        public override void createEvent()
        {
            base.createEvent();

            this.sprite = this.thisQueue.GetSprite(this.spriteName);
            this.origPos = this.sprite.Pos;

            var x = EvaluatePosition(targetX);
            var y = EvaluatePosition(targetY);

            this.targetPos = new Vector2(x, y);

            if (!wait)
            {
                this.onFinish(this, new EventFinishedArgs());
            }
        }

        public override void update(GameTime gameTime)
        {
            base.update(gameTime);
            this.ratio += speed;
            // With speed 0.25 the fourth update reaches 1; the ratio is clamped so the last frame
            // lands exactly on the target, and destroy runs before finish.
            if (this.ratio >= 1)
            {
                this.ratio = 1;
                this.destroy();
                if (wait)
                {
                    this.onFinish(this, new EventFinishedArgs());
                }
            }
            var pos = Tween.ByFunction(origPos, targetPos, ratio, Tween.EaseInOutSine);
            sprite.SetPosition(pos);
        }
    }
}
