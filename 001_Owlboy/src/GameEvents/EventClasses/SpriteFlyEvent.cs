/*
 * Moves a named sprite toward a target Y evaluated from a position expression. For the sprite
 * named "hero" the event sets the position itself, stepping a float Y up by 2 or down by 3 each
 * update with gravity zeroed. For any other sprite it gives the Gravity animator a negative force
 * and lets gravity carry the sprite. createEvent finds the animators and, unless waiting, reports
 * completion at once; otherwise completion is reported when the move ends.
 */
namespace Owlboy.GameEvents.EventClasses
{
    using GameMovements.Movements;
    using Owlboy.ScreenManagement.Animators;
    using Microsoft.Xna.Framework;

    public class SpriteFlyEvent : GameEvent
    {
        public override event EventFinishedHandler onFinish;

        public bool land;
        string spriteName;

        Sprite target;

        PositionExpression targetY;
        int newY;

        int force;

        bool waitUntilFinish;
        Gravity gravity;
        AnimationController anims;

        float currentY;

        public SpriteFlyEvent(EventQueue thisQueue, string spriteName, PositionExpression targetY, int force, bool wait, bool land) : base(thisQueue)
        {
            this.spriteName = spriteName;
            this.targetY = targetY;
            this.force = force;
            this.waitUntilFinish = wait;
            this.land = land;
        }

        public override void createEvent()
        {
            base.createEvent();
            target = thisQueue.GetSprite(spriteName);
            newY = EvaluatePosition(targetY);
            this.currentY = target.Y;
            // Keeps the last Gravity and AnimationController found; update reads gravity on both
            // paths, so the sprite needs a Gravity animator.
            foreach(SpriteAnimator sa in target.SpriteAnimators)
            {
                if(sa is Gravity)
                {
                    gravity = (Gravity)sa;
                }
                if(sa is AnimationController)
                {
                    anims = (AnimationController)sa;
                }
            }

            // Without waiting, the queue is told the event is finished while the movement goes on
            // over later updates.
            if (!waitUntilFinish)
            {
                onFinish(this, new EventFinishedArgs());
            }
        }

        public override void update(GameTime gameTime)
        {
            base.update(gameTime);

            if(spriteName == "hero")
            {
                // Update current target Y for smooth movement
                // If they haven't reached the newY, keep moving them there

                this.gravity.MaxPull = 0;
                // These are re-zeroed every update so gravity adds no motion while this event
                // writes Y directly.
                this.gravity.PullDelay = 0;
                this.gravity.force = 0;
                this.level.heroMove.IsFlying = true;

                // Direction is re-chosen each update: going from currentY 141 toward 100, the hero
                // rises 2 per update and reaches 99 on the 21st update, which passes the target
                // and ends the move.
                if (newY < currentY)
                {
                    // Rising up smoothly
                    currentY -= 2f;
                    this.anims.PlayFlyingAnimation();
                    if(this.currentY < this.newY)
                    {
                        if(this.land)
                        {
                            // Landing restores a 0.16 pull and delay, zero force and active
                            // gravity, so the hero can fall after the rise.
                            this.gravity.MaxPull = 0.16f;
                            this.gravity.PullDelay = 0.16f;
                            this.gravity.force = 0f;
                            this.gravity.active = true;

                            level.heroMove.ResetTargetGravityForce();
                        }

                        this.level.heroMove.ResetTargetGravityForce();
                        if (waitUntilFinish)
                        {
                            onFinish(this, new EventFinishedArgs());
                        }
                        this.destroy();
                    }
                }
                else
                {
                    // Descending smoothly
                    currentY += 3f;
                    this.anims.PlayDescendAnimation();
                    // Descent also ends on contact in collision slot 3, even if the target has not
                    // been reached.
                    if (gravity.collision[3] || this.currentY > this.newY)
                    {
                        if (this.land)
                        {
                            this.gravity.MaxPull = 0.16f;
                            this.gravity.PullDelay = 0.16f;
                            this.gravity.force = 0f;
                            this.gravity.active = true;
                        }
                        level.heroMove.ResetTargetGravityForce();
                        if (waitUntilFinish)
                        {
                            onFinish(this, new EventFinishedArgs());
                        }
                        this.destroy();
                    }
                }
                this.target.Y = (int)this.currentY;
            }
            else
            {
                // A push is applied only while the sprite is below the target and gravity's force
                // is zero or above, so the push repeats only after gravity has used up the
                // previous one.
                if (target.Y > newY && this.gravity.force >= 0)
                {
                    this.gravity.force = -force;
                    if (this.anims != null)
                    {
                        anims.PlayFlyingAnimation();
                    }
                }
                else if (this.gravity.collision[3] || (!land && target.Y < newY))
                {
                    // Ends on contact in collision slot 3 or, when land is false, once the sprite
                    // is above the target; with land set, only that contact ends it.
                    this.destroy();
                    if (waitUntilFinish)
                    {
                        onFinish(this, new EventFinishedArgs());
                    }
                }
            }

            // Once ShouldDelete is true, the sprite and animator references are cleared.
            if (this.ShouldDelete)
            {
                this.target = null;
                this.gravity = null;
                this.anims = null;
            }
        }
    }
}
