using System.Linq;
using System.Xml.Linq;
using GamedevUtility;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework;
using Owlboy.GameMovements.PlayerMovements;
using Microsoft.Xna.Framework.Graphics;

namespace Owlboy.GameEvents.EventClasses
{
    // Moves a sprite to the specified position, or somewhere around the target area depending on if an equation or numbers are given.
    public class MoveTo : GameEvent
    {
        /// <summary>
        /// Signals the queue once, at creation when not waiting or on arrival when waiting; the
        /// event always keeps moving the sprite until it arrives.
        /// </summary>
        public override event EventFinishedHandler onFinish;
        readonly string spriteName;
        /// <summary>
        /// Pixels per frame along the straight line to the target.
        /// </summary>
        readonly float speed;
        PositionExpression targetX, targetY;
        Point target;
        readonly bool wait;
        /// <summary>
        /// Float position tracked separately so fractional steps add up instead of being lost to
        /// the sprite's integer coordinates.
        /// </summary>
        Vector2 pos;
        Sprite sprite;
        bool flippedSprite;

        /// <summary>
        /// Moves a sprite with a given ID towards the specified position at a certain speed. Can optionally wait until the sprite arrives.
        /// </summary>
        /// <param name="thisQueue"></param>
        /// <param name="spriteName">ID of the sprite to move.</param>
        /// <param name="speed">Speed in pixels per frame.</param>
        /// <param name="x">Target x position.</param>
        /// <param name="y">Target y position.</param>
        /// <param name="wait">True if the event is to wait until the sprite arrives to the target, else false.</param>
        /// <param name="flippedSprite">True to turn the sprite to face away from its direction of movement.</param>
        public MoveTo(EventQueue thisQueue, string spriteName, float speed, PositionExpression x, PositionExpression y, bool wait, bool flippedSprite = false) : base(thisQueue)
        {
            this.spriteName = spriteName;
            this.speed = speed;
            this.wait = wait;
            this.flippedSprite = flippedSprite;
            targetX = x;
            targetY = y;
        }

        public override void createEvent()
        {
            base.createEvent();
            sprite = thisQueue.GetSprite(spriteName);
            pos = new Vector2(sprite.X, sprite.Y);
            // The movement component is switched to flying so the walker does not apply ground
            // movement while the event moves the sprite.
            PlatformMovement walker = sprite.GetAnimator<PlatformMovement>();
            if (walker is PlatformMovement)
            {
                walker.IsFlying = true;
                walker.PlayFlyingAnimation();
            }

            // Evaluate the target position.
            int x = EvaluatePosition(targetX);
            int y = EvaluatePosition(targetY);

            target = new Point(x, y);
            // Facing is based only on the horizontal part of the starting direction; a purely
            // vertical move faces right.
            float direction = Geometry.PointDirection(sprite.Position, target);
            Vector2 v = Geometry.ToVector(speed, direction);
            sprite.IsFlipped = v.X < 0;
            // Flips the sprite to face the other way, this is useful for characters like Kernelle and Albus.
            if (flippedSprite)
            {
                sprite.IsFlipped = !sprite.IsFlipped;
            }

            // If we don't need to wait for the animation to finish, we can move on with the event queue.
            if (!wait)
            {
                onFinish(this, new EventFinishedArgs());
            }
        }

        public override void update(GameTime gameTime)
        {
            base.update(gameTime);
            // The direction is recomputed every frame from the current position, so the step
            // always aims straight at the target.
            float direction = Geometry.PointDirection(pos, new Vector2(target.X, target.Y));
            Vector2 v = Geometry.ToVector(speed, direction);

            // Each axis steps by the size of its velocity part and stops at the target, so it
            // cannot overshoot; at speed 5 and 45 degrees each axis moves about 3.54.
            pos.X = Utility.StepTowards(pos.X, Utility.Abs(v.X), target.X);
            pos.Y = Utility.StepTowards(pos.Y, Utility.Abs(v.Y), target.Y);

            sprite.SetPosition(pos);

            // Once we arrive at the chosen target position, destroy this object!
            if (Utility.IsCloseTo(pos.X, target.X)
                && Utility.IsCloseTo(pos.Y, target.Y))
            {
                if (wait)
                {
                    // Inform the queue this event is done!
                    onFinish(this, new EventFinishedArgs());
                }
                // Remove itself from the queue.
                destroy();
            }
        }
    }
}
