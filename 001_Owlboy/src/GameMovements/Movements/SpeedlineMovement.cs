/*
 * Drives a vertical speed line that scrolls through the camera view and wraps to the opposite edge
 * after it leaves. Each instance gets a random speed factor and height scale when it is built.
 * SetVelocityY sets its speed, and Reset places it at a random spot. Update moves the parent and
 * calls Reset(cam) once the line has passed the top or bottom of the view. Hide makes it
 * transparent and inactive.
 */
#region

using GamedevUtility;
using Microsoft.Xna.Framework;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;

#endregion

namespace Owlboy.GameMovements.Movements
{
    public class SpeedlineMovement : SpriteAnimator
    {
        private readonly SpriteList origLayer;
        private float speedFactor;
        private float velocityY;

        public SpeedlineMovement(Level level, TextureSprite self) : base(level, self)
        {
            // This per-instance multiplier is applied in SetVelocityY, so lines given one base
            // speed move at different rates. For example, factor 1.25 with SetVelocityY(-8) gives
            // a velocityY of -10.
            speedFactor = 0.75f + Utility.Randomize(1f);
            float scale = 1f + Utility.Randomize(2f);
            int height = (int) (self.Height * scale);
            self.SetDestinationRectHeight(height);

            self.setOriginMiddle();
            self.Alpha = 0;
            self.UpdateOffscreen = true;

            origLayer = self.Layer;
        }

        public static SpeedlineMovement Unscaled(Level level, TextureSprite self)
        {
            var me = new SpeedlineMovement(level, self);
            // Undoes the constructor's random height scaling and keeps the sprite's own height.
            me.self.SetDestinationRectHeight(self.Height);
            return me;
        }

        public void Reset()
        {
            Rectangle cam = level.cam.ViewRect;
            self.X = cam.X + Utility.Randomize(cam.Width);
            self.Y = cam.Y + Utility.Randomize(cam.Height);
            self.IsFlipped = Utility.Randomize(2) == 0;
            self.Active = true;
        }

        public void Reset(Rectangle rect)
        {
            self.X = rect.X + Utility.Randomize(rect.Width);

            // The line respawns past the edge it travels away from: 32 pixels plus half its height
            // below the bottom when it goes up, or above the top when it goes down. This way it
            // always enters from offscreen.
            if (velocityY < 0)
                self.Y = rect.Bottom + 32 + self.DestinationRect.Height / 2;
            else
                self.Y = rect.Top - (32 + self.DestinationRect.Height / 2);

            self.IsFlipped = Utility.Randomize(2) == 0;
            self.Active = true;
        }

        public void Hide()
        {
            self.Alpha = 0;
            self.Active = false;
        }

        public void SetVelocityY(float y)
        {
            velocityY = y * speedFactor;
        }

        public override void Update(Sprite parent)
        {
            base.Update(parent);

            // The float velocity is truncated on each update, so speeds below 1 in size don't move
            // the line at all; for example, -0.9 moves it by 0.
            parent.Y += (int) velocityY;
            Rectangle cam = level.cam.ViewRect;
            if (velocityY < 0) // going up
            {
                if (parent.Y < cam.Y - self.DestinationRect.Height / 2)
                {
                    Reset(cam);
                }
            }
            else
            {
                if (parent.Y > cam.Bottom + self.DestinationRect.Height / 2)
                {
                    Reset(cam);
                }
            }
        }
    }
}
