/*
 * Walks a named sprite horizontally toward an evaluated X, speed pixels per update. createEvent
 * resolves the target, faces the sprite along the walk and keeps its animation controller; update
 * advances a float position, plays the walk animation while moving and restores the animation on
 * arrival. With wait false the finish signal fires at creation so the queue runs alongside the
 * walk; with wait true it fires only on arrival.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Owlboy.GameMovements.Movements;

namespace Owlboy.GameEvents.EventClasses
{
    public class MoveSpriteHorizontalEvent : GameEvent
    {
        public override event EventFinishedHandler onFinish;

        private Sprite target;
        private int targetX;

        private float currentX;

        private bool waitUntilFinish;
        private bool moveRight;

        private IAnimationController anims;
        private bool flippedSprite;
        [EventDebuggerDisplay]
        private string spriteName;
        [EventDebuggerDisplay]
        private PositionExpression newX;
        [EventDebuggerDisplay]
        private float speed;

        public MoveSpriteHorizontalEvent(EventQueue thisQueue, string spriteName, PositionExpression newX, float speed, bool wait, bool flippedSprite = false) : base(thisQueue)
        {
            this.spriteName = spriteName;
            this.newX = newX;
            this.speed = speed;
            this.flippedSprite = flippedSprite;
            this.waitUntilFinish = wait;
        }

        public override void createEvent()
        {
            base.createEvent();
            target = thisQueue.GetSprite(this.spriteName);
            currentX = target.X;
            targetX = EvaluatePosition(this.newX);
            // Equal positions take the leftward branch and end on the first update.
            moveRight = (target.X < targetX);
            if (moveRight)
            {
                // flippedSprite inverts the facing for art drawn the other way round.
                target.flipped = (flippedSprite == false ? SpriteEffects.None : SpriteEffects.FlipHorizontally);
            }
            else
            {
                target.flipped = (flippedSprite == false ? SpriteEffects.FlipHorizontally : SpriteEffects.None);
            }

            //Deal with animations
            anims = null;
            // Only the first IAnimationController among the animators is kept.
            foreach (var anim in target.SpriteAnimators)
            {
                if (anims == null)
                {
                    anims = anim as IAnimationController;
                }
            }

            if (!waitUntilFinish)
                onFinish(this, new EventFinishedArgs());
        }

        public override void update(GameTime gameTime)
        {
            base.update(gameTime);

            // While the hero flies, its gravity values stay zeroed for the whole walk.
            if(spriteName == "hero" && level.heroMove.IsFlying)
            {
                level.heroMove.gravity.MaxPull = 0;
                level.heroMove.gravity.PullDelay = 0;
                level.heroMove.gravity.force = 0;
            }

            if (moveRight)
            {
                // The last step can overshoot by less than speed: 100 toward 105 at speed 2 stops
                // at 106, and arrival is noticed one update later.
                if (currentX < targetX)
                {
                    currentX += speed;
                    if (null != anims)
                        this.anims.PlayWalkingAnimation();
                }
                else
                {
                    if (null != anims)
                        this.anims.RestoreAnimation();
                    // destroy runs before the finish signal, and finish fires here only in wait
                    // mode because the other mode already fired it in createEvent.
                    this.destroy();
                    if (waitUntilFinish)
                        this.onFinish(this, new EventFinishedArgs());
                }
            }
            else
            {
                if (currentX > targetX)
                {
                    currentX -= speed;
                    if (null != anims)
                        this.anims.PlayWalkingAnimation();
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

            // Position is truncated to int every update; references are released once the event is
            // marked for deletion.
            target.X = (int)currentX;
            if (this.ShouldDelete)
            {
                this.target = null;
                this.anims = null;
            }
        }
    }
}
