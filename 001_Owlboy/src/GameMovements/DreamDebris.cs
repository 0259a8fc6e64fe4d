/*
 * Moves a parent sprite by integrating a float position from per-axis velocities each active
 * frame. Friction pulls each velocity toward zero on its own. If deactivateOnVelocityStop is set,
 * the animator can switch itself off when an axis stops. Only the truncated position is written
 * back to the parent sprite.
 */
using Microsoft.Xna.Framework;
using Owlboy.GameMovements.EnemyMovements;
using Owlboy.ScreenManagement.Animators;

namespace Owlboy.GameMovements
{
    public class DreamDebris : SpriteAnimator
    {
        public float velocityX;
        public float velocityY;
        /// <summary>
        /// The float position keeps sub-pixel movement between frames, while the parent only ever
        /// receives whole numbers.
        /// </summary>
        public float xPos, yPos;
        public float frictionX, frictionY;
        /// <summary>
        /// This applies as soon as either axis is brought to zero by friction, not only once both
        /// have stopped.
        /// </summary>
        public bool deactivateOnVelocityStop;

        /// <summary>
        /// Holds the velocities given at construction, while friction changes only velocityX and
        /// velocityY.
        /// </summary>
        public Vector2 orgVelocity;

        public DreamDebris(SpriteHandler spriteHandler, TextureSprite self, float velocityX, float velocityY)
            : base (spriteHandler)
        {
            this.velocityX = velocityX;
            this.velocityY = velocityY;
            this.self = self;

            xPos = self.X;
            yPos = self.Y;
            orgVelocity = new Vector2(velocityX, velocityY);
        }

        public override void Update(Sprite parent)
        {
            base.Update(parent);

            if (active)
            {
                // The position moves before friction is applied, so the first frame uses the full
                // starting speed. With velocityX 3 and frictionX 1, the debris moves 3, then 2,
                // then 1, and stops after 6 in total.
                xPos += velocityX;
                yPos += velocityY;

                #region friction X
                // Friction is subtracted toward zero and clamped at zero, so it cannot reverse the
                // direction of travel. An axis already at zero is left alone and never triggers
                // deactivation.
                if (frictionX != 0)
                {
                    if (velocityX != 0)
                    {
                        if (velocityX > 0)
                        {
                            velocityX -= frictionX;
                            if (velocityX <= 0)
                            {
                                velocityX = 0;
                                if (deactivateOnVelocityStop) active = false;
                            }
                        }
                        if (velocityX < 0)
                        {
                            velocityX += frictionX;
                            if (velocityX >= 0)
                            {
                                velocityX = 0;
                                if (deactivateOnVelocityStop) active = false;
                            }
                        }
                    }
                }
                #endregion
                #region friction Y
                if (frictionY != 0)
                {
                    if (velocityY != 0)
                    {
                        if (velocityY > 0)
                        {
                            velocityY -= frictionY;
                            if (velocityY <= 0)
                            {
                                velocityY = 0;
                                if (deactivateOnVelocityStop) active = false;
                            }
                        }
                        if (velocityY < 0)
                        {
                            velocityY += frictionY;
                            if (velocityY >= 0)
                            {
                                velocityY = 0;
                                if (deactivateOnVelocityStop) active = false;
                            }
                        }
                    }
                }
                #endregion

                // The cast truncates toward zero, so 2.9 becomes 2 and -2.9 becomes -2.
                parent.X = (int)xPos;
                parent.Y = (int)yPos;
            }
        }
    }
}
