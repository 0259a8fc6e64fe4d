/*
 * Moves a sprite down by its own float y. Each frame, speed is added to y, and once y reaches
 * stopY the speed eases toward zero by stopSpeed per frame; the result is written to PreciseY. A
 * ShakerMovement is attached to the same sprite in the constructor.
 */
using GamedevUtility;
using Owlboy.ScreenManagement.Animators;

namespace Owlboy.GameMovements.EnemyMovements
{
    public class EndingFallPiece : SpriteAnimator
    {
        public float y;
        public float speed;
        public float stopY;
        public float stopSpeed;
        private readonly ShakerMovement shaker;
        private bool landed;

        public EndingFallPiece(Level level, TextureSprite self) : base(level, self)
        {
            y = self.Y;
            speed = 0;
            // float.MaxValue is never reached, so without SetStopPoint the piece keeps its speed.
            stopY = float.MaxValue;
            stopSpeed = 0.02f;
            shaker = new ShakerMovement(level, self);
            self.AddAnimator(shaker);
        }

        public void SetOffset(int startY)
        {
            // Moves both the sprite and the tracked y, so the next Update doesn't pull the sprite
            // back to the old y.
            self.Y += startY;
            y = self.Y;
        }

        public void SetStopPoint(float stopPoint)
        {
            stopY = stopPoint;
        }

        public void SetStopSpeed(float newStopSpeed)
        {
            stopSpeed = newStopSpeed;
        }

        public void SetSpeed(float newspeed)
        {
            speed = newspeed;
        }

        public override void Update(Sprite parent)
        {
            base.Update(parent);
            y += speed;
            if (y >= stopY)
            {
                // Example: speed 2 with stopSpeed 0.02 takes 100 frames to halt after passing
                // stopY.
                speed = speed.StepTowards(stopSpeed, 0);
            }

            self.PreciseY = y;
        }
    }
}
