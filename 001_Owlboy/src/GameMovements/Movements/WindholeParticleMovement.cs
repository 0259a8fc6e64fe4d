/*
 * Moves its sprite at a fixed velocity and rotation, fading it in to Alpha, holding for 60 frames,
 * then fading it out and destroying it. The constructor hides the sprite and copies its current
 * position, so the sprite must already be placed.
 */
using Microsoft.Xna.Framework;
using Owlboy.ScreenManagement.Animators;


namespace Owlboy.GameMovements.Movements
{
    public class WindholeParticleMovement : SpriteAnimator
    {
        /// <summary>
        /// The 60-frame hold counter; the fade-in runs only while it is still 60.
        /// </summary>
        private int timeTillFade;
        private float x;
        private float y;
        private float xSpeed;
        private float ySpeed;

        public WindholeParticleMovement(SpriteHandler sprites, TextureSprite self, float xSpeed, float ySpeed)
            : base(sprites, self)
        {
            this.xSpeed = xSpeed;
            this.ySpeed = ySpeed;
            Alpha = 0.7f;
            active = true;

            timeTillFade = 60;

            self.Alpha = 0f;
            x = self.X;
            y = self.Y;
        }

        public float RotateSpeed { get; set; }

        public float Alpha { get; set; }

        public override void Update(Sprite parent)
        {
            base.Update(parent);
            if (active == true)
            {
                // Fading in from 0 to 0.7 at 0.02 per frame takes 35 frames, then 60 frames of
                // hold, then about 14 frames at -0.05. The whole life is roughly 109 frames.
                if (parent.Alpha < Alpha && timeTillFade == 60)
                {
                    parent.Alpha += 0.02f;
                }
                else if (timeTillFade > 0)
                {
                    timeTillFade--;
                }
                else
                {
                    parent.Alpha -= 0.05f;
                    if (parent.Alpha <= 0f)
                    {
                        parent.destroy();
                    }
                }

                parent.angle += RotateSpeed;

                // Movement continues during every phase, including the frame on which the sprite
                // is destroyed.
                x += xSpeed;
                y += ySpeed;
                parent.X = (int)x;
                parent.Y = (int)y;
            }
        }
    }
}
