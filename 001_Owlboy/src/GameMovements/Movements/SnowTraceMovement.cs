/*
 * Fades out and removes a trace sprite. It is destroyed as soon as it leaves the camera's near
 * view; otherwise it stays for 1800 updates and then fades away.
 */
using Owlboy.ScreenManagement.Animators;

namespace Owlboy.GameMovements.Movements
{
    class SnowTraceMovement : SpriteAnimator
    {
        int _fadeTimer = 1800;

        public SnowTraceMovement(Level level, TextureSprite self) :base(level, self)
        {
            // UpdateOffscreen is set so Update keeps running off screen and can still remove the
            // trace there.
            self.UpdateOffscreen = true;
        }

        public override void Update(Sprite parent)
        {
            if (active)
            {
                if (!level.cam.IsCloseWithinView(self.X, self.Y))
                {
                    self.destroy();
                    return;
                }

                _fadeTimer--;
                if (_fadeTimer <= 0)
                {
                    // From an alpha of 1, this takes 100 more updates to reach zero and destroy
                    // the sprite.
                    self.Alpha -= 0.01f;
                    if (self.Alpha <= 0f)
                    {
                        self.destroy();
                    }
                }
            }
        }
    }
}
