/*
 * Moves its sprite in a straight line, keeping the position as floats, and adds up the distance
 * travelled. Once that passes MaxDistance it lowers the sprite's alpha by FadeOutSpeed per frame
 * until it reaches zero, then destroys the sprite or raises Destroyed. Reset(xSpeed, ySpeed, x, y)
 * must run before the first Update, because the constructor leaves the position at 0,0.
 */
using Microsoft.Xna.Framework.Graphics;
using Owlboy.ScreenManagement.Animators;
using System.Collections.Generic;

namespace Owlboy.GameMovements.Movements
{
    public class WindParticleMovement : SpriteAnimator
    {
        /// <summary>
        /// Raised when the fade ends and DeleteWhenDone is false, so the owner can reuse the
        /// sprite; Reset clears it.
        /// </summary>
        public bool Destroyed;
        /// <summary>
        /// At the default 0, fading starts right after the first move.
        /// </summary>
        public int MaxDistance;
        /// <summary>
        /// Adds |xSpeed| + |ySpeed| each frame. With speeds (1.4, 0) and MaxDistance 80, fading
        /// starts after 58 frames (58 × 1.4 = 81.2 &gt; 80).
        /// </summary>
        private float distance;
        /// <summary>
        /// Float position lets sub-pixel speeds build up; the sprite receives the truncated integer
        /// value.
        /// </summary>
        private float x;
        private float y;
        private float xSpeed;
        private float ySpeed;
        private SortedList<string, Sprite> obstacleList;

        public WindParticleMovement(SpriteHandler sprites, SortedList<string, Sprite> obstacleList, int xSpeed, int ySpeed)
            : base(sprites)
        {
            this.obstacleList = obstacleList;
            this.xSpeed = xSpeed;
            this.ySpeed = ySpeed;
            MaxDistance = 0;
            Alpha = 0.7f;
            FadeOutSpeed = 0.06f;
            active = true;
        }

        public float RotateSpeed { get; set; }
        public bool FadeIn { get; set; }
        public float FadeOutSpeed { get; set; }
        public bool DeleteWhenDone { get; set; }
        public float Alpha { get; set; }

        public void Reset()
        {
            Destroyed = false;
            distance = 0;
        }

        public void Reset(float xSpeed, float ySpeed, float x, float y)
        {
            this.xSpeed = xSpeed;
            this.ySpeed = ySpeed;
            this.x = x;
            this.y = y;
            Reset();
        }

        public override void Update(Sprite parent)
        {
            base.Update(parent);
            if (active == true)
            {
                bool obstacleCollides = false;

                if (!obstacleCollides)
                {
                    x += xSpeed;
                    y += ySpeed;
                    parent.X = (int)x;
                    parent.Y = (int)y;
                    distance += System.Math.Abs(xSpeed) + System.Math.Abs(ySpeed);
                }
                parent.angle += RotateSpeed;

                if (distance > MaxDistance || obstacleCollides)
                {
                    // From 0.7, steps of 0.06 take 12 frames to reach zero or below; the frame
                    // after that destroys the sprite.
                    if (parent.Alpha > 0f)
                    {
                        parent.Alpha -= FadeOutSpeed;
                    }
                    else
                    {
                        if (!DeleteWhenDone)
                            Destroyed = true;
                        else
                            parent.destroy();
                    }
                }
                else if (FadeIn == false)
                {
                    parent.Alpha = Alpha;
                }
                else if (parent.Alpha < Alpha)
                {
                    parent.Alpha += 0.01f;
                }
            }
        }
    }
}
