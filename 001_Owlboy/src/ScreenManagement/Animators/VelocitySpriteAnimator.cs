/*
 * VelocitySpriteAnimator moves a sprite by its velocities times the handler's TimeSinceLastUpdate,
 * keeping fractional position in doubles. It can bounce or wrap inside BoundingBox and hides the
 * sprite when it leaves the box. ColorCyclerAnimator gives a sprite a new random tint on each
 * update.
 */
using System;
using Microsoft.Xna.Framework;

namespace Owlboy.ScreenManagement.Animators
{
    public class VelocitySpriteAnimator : SpriteAnimator
    {
        public float XVelocity;
        public float YVelocity;

        /// <summary>
        /// An X of -1 means there is no box: bouncing and wrapping apply only when BoundingBox.X is
        /// 0 or more.
        /// </summary>
        public Rectangle BoundingBox = new Rectangle(-1, -1, -1, -1);

        public bool Wrap;
        public bool Bounce;

        /// <summary>
        /// Position is held as doubles so small per-update steps add up instead of being lost to
        /// int rounding. It is seeded from DestinationRect on the first update.
        /// </summary>
        double curX, curY;
        private bool initialized;

        public VelocitySpriteAnimator(SpriteHandler spriteHandler)
            : base(spriteHandler)
        {
        }

        public override void Update(Sprite parent)
        {
            if (!initialized)
            {
                curX = parent.DestinationRect.X;
                curY = parent.DestinationRect.Y;
                initialized = true;
            }

            double xDiff = XVelocity * _spriteHandler.TimeSinceLastUpdate;
            double yDiff = YVelocity * _spriteHandler.TimeSinceLastUpdate;

            curX += xDiff;
            curY += yDiff;

            if (BoundingBox.X >= 0 && Bounce)
            {
                if (curX > BoundingBox.X + BoundingBox.Width && XVelocity > 0)
                {
                    // Subtracting twice this update's step mirrors the overshoot back inside, and
                    // the velocity flips. With a limit of 100, curX 98 and a step of 4, the
                    // position goes to 102 and then 94, and the velocity turns negative.
                    curX -= 2 * xDiff;
                    XVelocity = -XVelocity;
                }
                if (curY > BoundingBox.Y + BoundingBox.Height && YVelocity > 0)
                {
                    curY -= 2 * yDiff;
                    YVelocity = -YVelocity;
                }
                if (curX < BoundingBox.X && XVelocity < 0)
                {
                    curX += 2 * xDiff;
                    XVelocity = -XVelocity;
                }
                if (curY < BoundingBox.Y && YVelocity < 0)
                {
                    curY += 2 * yDiff;
                    YVelocity = -YVelocity;
                }
            }
            else if (BoundingBox.X >= 0 && Wrap)
            {
                // Wrap shifts the position by one box width or height. Bounce wins when both flags
                // are set.
                if (curX > BoundingBox.X + BoundingBox.Width) curX -= BoundingBox.Width;
                if (curY > BoundingBox.Y + BoundingBox.Height) curY -= BoundingBox.Height;
                if (curX < BoundingBox.X) curX += BoundingBox.Width;
                if (curY < BoundingBox.Y) curY += BoundingBox.Height;
            }

            parent.X = (int)curX;
            parent.Y = (int)curY;

            bool visible = true;

            // Without bouncing, a sprite outside the box is hidden. With the default -1 box, only
            // the left and top checks apply, hiding sprites left of or above -1.
            if (!Bounce)
            {
                if (parent.DestinationRect.X < BoundingBox.X) visible = false;
                if (parent.DestinationRect.Y < BoundingBox.Y) visible = false;
                if (BoundingBox.X >= 0 && parent.DestinationRect.X > BoundingBox.X + BoundingBox.Width) visible = false;
                if (BoundingBox.X >= 0 && parent.DestinationRect.Y > BoundingBox.Y + BoundingBox.Height) visible = false;
            }

            parent.Visible = visible;
        }
    }

    /// <summary>
    /// Each update picks red, green and blue from 64 to 255 independently, so the tint changes
    /// every frame and no channel falls below 64.
    /// </summary>
    public class ColorCyclerAnimator : SpriteAnimator
    {
        Random r = new Random();

        public ColorCyclerAnimator(SpriteHandler spriteHandler)
            : base(spriteHandler)
        {
        }

        public override void Update(Sprite parent)
        {
            parent.Tint = new Microsoft.Xna.Framework.Color(r.Next(64, 256), r.Next(64,256), r.Next(64,256));
        }
    }
}
