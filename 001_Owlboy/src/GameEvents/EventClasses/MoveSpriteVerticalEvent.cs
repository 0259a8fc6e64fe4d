/*
 * Moves a named sprite vertically toward an evaluated Y at speed per update, with no facing change
 * or walk animation. createEvent records the start and direction and keeps the first
 * AnimationController, whose animation is restored on arrival; update steps a float Y until it
 * reaches or passes the target, then destroys itself. wait decides whether finish fires at
 * creation or on arrival.
 */
using GamedevUtility;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Owlboy.GameMovements.Movements;

namespace Owlboy.GameEvents.EventClasses
{
    public class MoveSpriteVerticalEvent : GameEvent
    {
        public override event EventFinishedHandler onFinish;

        private string spriteName;
        private Sprite target;
        private PositionExpression targetY;
        private int newY;
        private float speed;

        private float currentY;

        private bool waitUntilFinish;
        private bool moveUp;

        private AnimationController anims;

        public MoveSpriteVerticalEvent(EventQueue thisQueue, string spriteName, PositionExpression targetY, float speed, bool wait) : base(thisQueue)
        {
            this.spriteName = spriteName;
            this.targetY = targetY;
            this.speed = speed;
            this.waitUntilFinish = wait;
        }

        public override void createEvent()
        {
            base.createEvent();
            target = thisQueue.GetSprite(this.spriteName);
            currentY = target.Y;
            this.newY = EvaluatePosition(this.targetY);
            // Smaller Y counts as up: from Y 200 to 150 moveUp is true; equal values take the
            // downward branch and end on the first update.
            moveUp = (target.Y > newY);

            //Deal with animations
            anims = null;
            foreach (var anim in target.SpriteAnimators)
            {
                if (anims == null)
                {
                    // The match is on the concrete AnimationController type, not the
                    // IAnimationController interface used by the horizontal moves.
                    anims = anim as AnimationController;
                }
            }

            if (!waitUntilFinish)
                this.onFinish(this, new EventFinishedArgs());
        }

        public override void update(GameTime gameTime)
        {
            base.update(gameTime);
            if (!moveUp)
            {
                // Steps can overshoot: Y 100 toward 105 at speed 2 ends at 106.
                if (currentY < newY)
                {
                    currentY += speed;
                }
                else
                {
                    if (null != anims)
                        this.anims.RestoreAnimation();
                    this.destroy();
                    if (waitUntilFinish)
                        this.onFinish(this, new EventFinishedArgs());
                }
            }
            else
            {
                if (currentY > newY)
                {
                    currentY -= speed;
                }
                else
                {
                    if (null != anims)
                        this.anims.RestoreAnimation();
                    this.destroy();
                    if (waitUntilFinish)
                        this.onFinish(this, new EventFinishedArgs());
                }
            }

            // Y is truncated each update, then references are cleared once destroy has marked the
            // event.
            target.Y = (int)currentY;
            if (this.ShouldDelete)
            {
                this.target = null;
                this.anims = null;
            }
        }
    }
}
