/*
 * Moves a sprite in a straight line at a set speed and angle, but only while its alpha is exactly
 * 1. Fractional movement is carried between ticks, so speeds below one pixel still move it.
 */
using System;
using Owlboy.ScreenManagement.Animators;

namespace Owlboy.GameMovements.Movements
{
    public class OwlHeadBeamMovement : SpriteAnimator
    {
        public OwlHeadBeamMovement(Level level, TextureSprite self) : base(level, self)
        {
        }

        public float Velocity
        {
            get;
            set;
        }

        public float Angle
        {
            get;
            set;
        }

        public bool StopWhenInvisible
        {
            get;
            set;
        }

        float cumulativeMovementX;
        float cumulativeMovementY;
        public override void Update(Sprite parent)
        {
            
            if (this.active && this.self.Alpha == 1)
            {
                // Angle is in radians, and 0 moves the sprite up. Both components are subtracted,
                // so a positive sine part moves it left.
                var movementX = (float)(Math.Sin(this.Angle) * this.Velocity);
                var movementY = (float)(Math.Cos(this.Angle) * this.Velocity);

                // Example: velocity 2.5 at angle 0 moves Y by 2 on the first tick, leaving 0.5;
                // the next tick moves it by 3, averaging 2.5 pixels a tick.
                this.cumulativeMovementX += movementX;
                this.self.X -= (int)cumulativeMovementX;
                this.cumulativeMovementX -= ((int)cumulativeMovementX);
                
                this.cumulativeMovementY += movementY;
                this.self.Y -= (int)cumulativeMovementY;
                this.cumulativeMovementY -= ((int)cumulativeMovementY);
            }
        }
    }
}
