/*
 * Walks a named sprite horizontally toward an evaluated X at speed pixels per update, then sets
 * its final facing. createEvent resolves the target, faces the sprite along the walk, picks its
 * animation controller and signals finish straight away, so the queue carries on while update
 * keeps moving the sprite each frame until it arrives and destroys itself.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Owlboy.GameMovements.Movements;

namespace Owlboy.GameEvents.EventClasses
{
    public class MoveHorizontalThenTurn : GameEvent
    {
        public override event EventFinishedHandler onFinish;

        private string spriteName;
        private Sprite target;
        private PositionExpression targetX;
        private int newX;
        private float speed;

        private float currentX;

        private bool turnLeft;
        private bool moveRight;

        private IAnimationController anims;
        private bool flippedSprite;

        public MoveHorizontalThenTurn(EventQueue thisQueue, string spriteName, PositionExpression targetX, float speed, bool right, bool flippedSprite = false) : base(thisQueue)
        {
            this.spriteName = spriteName;
            this.speed = speed;
            this.flippedSprite = flippedSprite;
            this.targetX = targetX;
            // The constructor's right flag is kept as turnLeft and decides the facing applied
            // after arrival.
            this.turnLeft = right;
        }

        public override void createEvent()
        {
            base.createEvent();
            target = thisQueue.GetSprite(this.spriteName);
            currentX = target.X;
            this.newX = EvaluatePosition(this.targetX);
            // Equal positions count as moving left; the first update then has nothing to cover and
            // ends the walk.
            moveRight = (target.X < newX);
            if (moveRight)
            {
                // flippedSprite marks art drawn the other way round, so it swaps which direction
                // gets FlipHorizontally.
                target.flipped = (flippedSprite == false ? SpriteEffects.None : SpriteEffects.FlipHorizontally);
            }
            else
            {
                target.flipped = (flippedSprite == false ? SpriteEffects.FlipHorizontally : SpriteEffects.None);
            }

            //Deal with animations
            anims = null;
            // Only the first animator that is an IAnimationController is kept; later matches are
            // ignored because anims is no longer null.
            foreach (var anim in target.SpriteAnimators)
            {
                if (anims == null)
                {
                    anims = anim as IAnimationController;
                }
            }

            this.onFinish(this, new EventFinishedArgs());
        }

        public override void update(GameTime gameTime)
        {
            base.update(gameTime);

            // While the hero is flying, its gravity pull, delay and force are zeroed on every
            // update of the walk.
            if (spriteName == "hero" && level.heroMove.IsFlying)
            {
                level.heroMove.gravity.MaxPull = 0;
                level.heroMove.gravity.PullDelay = 0;
                level.heroMove.gravity.force = 0;
            }

            if (moveRight)
            {
                // Steps of speed can overshoot: X 100 toward 105 at speed 2 gives 102, 104, 106,
                // and the next update ends the walk at 106.
                if (currentX < newX)
                {
                    currentX += speed;
                    if (null != anims)
                        this.anims.PlayWalkingAnimation();
                }
                else
                {
                    if (null != anims)
                    {
                        this.anims.RestoreAnimation();

                        // The final facing is set only when an animation controller was found;
                        // with flippedSprite IsFlipped equals turnLeft, otherwise its inverse.
                        if (flippedSprite)
                        {
                            target.IsFlipped = this.turnLeft;
                        }
                        else
                        {
                            target.IsFlipped = !this.turnLeft;
                        }
                    }

                    this.destroy();
                }
            }
            else
            {
                if (currentX > newX)
                {
                    currentX -= speed;
                    if (null != anims)
                        this.anims.PlayWalkingAnimation();
                }
                else
                {
                    if (null != anims)
                    {
                        this.anims.RestoreAnimation();

                        if (flippedSprite)
                        {
                            target.IsFlipped = this.turnLeft;
                        }
                        else
                        {
                            target.IsFlipped = !this.turnLeft;
                        }
                    }
                    
                    this.destroy();
                }
            }

            // The truncated float position is written back every update, including the one that
            // ends the walk, and references are dropped after destroy.
            target.X = (int)currentX;
            if (this.ShouldDelete)
            {
                this.target = null;
                this.anims = null;
            }
        }
    }
}
