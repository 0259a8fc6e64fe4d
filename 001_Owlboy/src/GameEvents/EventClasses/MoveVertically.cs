using Owlboy.GameMovements.Movements;
using GamedevUtility;

namespace Owlboy.GameEvents.EventClasses
{
    using Microsoft.Xna.Framework;

    /// <summary>
    /// Moves a sprite toward a target Y at a fractional number of pixels per frame.
    /// </summary>
    public class MoveVertically : GameEvent
    {
        public override event EventFinishedHandler onFinish;

        private readonly PositionExpression targetYExpr;
        private readonly string spriteID;
        private readonly float speed;
        private readonly bool wait;

        Option<AnimationController> anims;

        Sprite sprite;
        int targetY;

        private float cumulativeY;

        public MoveVertically(EventQueue thisQueue, string spriteID,
            PositionExpression targetYExpr, float speed, bool wait) : base(thisQueue)
        {
            this.targetYExpr = targetYExpr;
            this.spriteID = spriteID;
            this.speed = speed;
            this.wait = wait;
        }

        public override void createEvent()
        {
            base.createEvent();

            this.targetY = EvaluatePosition(this.targetYExpr);
            this.sprite = this.thisQueue.GetSprite(this.spriteID);
            this.anims = this.sprite.TryGetAnimator<AnimationController>();

            if (!this.wait)
                this.onFinish(this, new EventFinishedArgs());
        }

        /// <summary>
        /// Only the whole part of the accumulated speed is applied each frame. With a speed of 0.4
        /// the sprite moves 0, 0, 1, 0, 1 px over five frames.
        /// </summary>
        public override void update(GameTime gameTime)
        {
            base.update(gameTime);

            this.cumulativeY += this.speed;
            int changeInY = (int)this.cumulativeY;

            /* We need Y = k, but are unable to achieve this with the X: a - b semantics,
             * therefore we opt to using moveTowards function on the extreme ends of the actual spectrum, making the Y position an inconsequential distance from desired (+/- 1px)
             */
            this.sprite.Y = this.sprite.Y.StepTowards(changeInY, targetY);
            // Remove the change in Y from this value to make way for decimal (remaining)
            this.cumulativeY -= changeInY;

            if (this.anims.HasValue)
                this.anims.Value.PlayFlyingAnimation();

            // Completion needs an exact match, so StepTowards has to stop on targetY rather than
            // overshoot it. A speed of 0 never completes.
            bool done = this.sprite.Y == this.targetY;
            if (done)
            {
                this.destroy();
                if (this.wait)
                    this.onFinish(this, new EventFinishedArgs());
            }
        }
    }
}
