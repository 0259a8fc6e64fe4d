/*
 * Keeps momentum as an angle in radians and a force, and uses it to push the parent sprite while
 * the force decays each Update. Horizontal motion is applied one pixel at a time with the level's
 * collision checks, while vertical motion is handed to the Gravity component's force. Nothing
 * moves while that Gravity is inactive, and the stored force is dropped.
 */
using System;
using System.Linq;
using Owlboy.ScreenManagement.Animators;
using Owlboy.ScreenManagement.SpriteClasses;
using Microsoft.Xna.Framework;

namespace Owlboy.GameMovements.Movements
{
    public class InertiaMovement : SpriteAnimator
    {
        Gravity gravity;
        float force;
        float angle;
        /// <summary>
        /// Sub-pixel position kept between Updates so fractional steps add up.
        /// </summary>
        float x;
        float y;
        public float Deceleration;

        public InertiaMovement(SpriteHandler sprites, Gravity g)
            : base(sprites)
        {
            gravity = g;
            this.force = 0;
            this.angle = 0;
            this.Deceleration = 0.4f;
            active = true;
        }

        public bool IgnoreCollisions { get; set; }

        public void SetAngleAndForce(float angle, float force)
        {
            this.angle = angle;
            this.force = force;
        }

        /// <summary>
        /// Adds the new momentum to the current one as vectors and caps the magnitude at 6; it is
        /// ignored while gravity is inactive. Example: force 4 at angle 0 plus force 4 at angle
        /// pi/2 gives about 5.66 at pi/4.
        /// </summary>
        public void AddAngleAndForce(float angle, float force)
        {
            if (gravity.active) {
                Vector2 addedVector = new Vector2(force * (float)Math.Cos(angle), force * (float)Math.Sin(angle));
                Vector2 currentVector = new Vector2(this.force * (float)Math.Cos(this.angle), this.force * (float)Math.Sin(this.angle));
                Vector2 vecResult = currentVector + addedVector;

                this.force = Math.Min((float)Math.Sqrt(vecResult.X * vecResult.X + vecResult.Y * vecResult.Y), 6f);
                this.angle = (float)Math.Atan2(vecResult.Y, vecResult.X);
            }
        }

        public override void Update(Sprite parent)
        {
            base.Update(parent);

            if (!gravity.active)
                this.force = 0;

            if (active && this.force > 0 && gravity.active) {
                // Resyncs only when the integer part differs, meaning something else moved the
                // sprite; otherwise the stored fraction is kept.
                if ((int)this.x != parent.X)
                    this.x = parent.X;

                if ((int)this.y != parent.Y)
                    this.y = parent.Y;

                this.x += this.force * (float)Math.Cos(this.angle);
                // Sin is negated because screen Y grows downward, so positive angles move the
                // sprite up.
                this.y += this.force * -(float)Math.Sin(this.angle);

                // Example with the default deceleration of 0.4: force 3 at angle 0 moves the
                // sprite 3 pixels right in this Update and leaves 2.6.
                this.force -= this.Deceleration;
                if (this.force < 0)
                    this.force = 0;

                int xDist = (int)this.x - parent.X;
                int yDist = (int)this.y - parent.Y;

                // Each pass refreshes all four collision flags, then steps one pixel toward xDist.
                // It stops early on collision[0] when moving right or collision[2] when moving
                // left, unless IgnoreCollisions is set. yDist is settled in the first pass by
                // making gravity.force at least yDist downward or at most yDist upward.
                while (xDist != 0 || yDist != 0) {
                    level.col.CheckLeft(parent, gravity, null);
                    level.col.CheckRight(parent, gravity, null);
                    level.col.CheckTop(parent, gravity, null);
                    level.col.CheckBottom(parent, gravity, null);

                    if (xDist > 0) {
                        if (!gravity.collision[0] || this.IgnoreCollisions) {
                            parent.X++;
                            xDist--;
                        }
                        else
                            xDist = 0;
                    }
                    else if (xDist < 0) {
                        if (!gravity.collision[2] || this.IgnoreCollisions) {
                            parent.X--;
                            xDist++;
                        }
                        else
                            xDist = 0;
                    }

                    if (yDist > 0) {
                        gravity.force = Math.Max(yDist, gravity.force);
                        yDist = 0;
                    }
                    else if (yDist < 0) {
                        gravity.force = Math.Min(yDist, gravity.force);
                        yDist = 0;
                    }
                }
            }
        }
    }
}
