/*
 * Tints the whole view with a flickering red overlay once StartFlicker is called. Each frame, the
 * overlay is stretched over the camera view and its colour drifts toward targetTint. Every 90
 * ticks, the target alpha toggles between 0 and 0.075 and the tint is re-rolled to a random red.
 */
using Owlboy.ScreenManagement.Animators;
using GamedevUtility;
using Microsoft.Xna.Framework;

namespace Owlboy.GameMovements.EnvironmentMovements
{
    public class HeatFlickerDreadnaughtManager : SpriteAnimator
    {
        float targetAlpha;
        Vector3 tint;
        Vector3 targetTint;
        TextureSprite sprOverlay;

        public HeatFlickerDreadnaughtManager(Level level, TextureSprite self) : base(level, self)
        {
            active = false;
            tint = new Vector3(255, 0, 0);
            // A white 32x32 sprite stretched each frame, so the tint alone supplies its colour.
            sprOverlay = TextureSprite.CreateSprite(level, "white", 32, 32, self.Layer);
            sprOverlay.SetOrigin(0, 0);
            sprOverlay.Tint = new Color(tint.X, tint.Y, tint.Z);
            sprOverlay.Alpha = 0;
            self.UpdateOffscreen = true;
        }

        public override void Update(Sprite parent)
        {
            base.Update(parent);
            if (!active)
            {
                return;
            }
            var camRect = level.cam.ViewRect;
            // Covers the view with a 16-pixel margin on every side.
            sprOverlay.X = camRect.X - 16;
            sprOverlay.Y = camRect.Y - 16;
            sprOverlay.SetDestinationRectBounds(camRect.Width + 32, camRect.Height + 32);

            // targetTint is never assigned in this class, so it stays (0, 0, 0). Each channel
            // therefore drops by 0.1 per frame after every re-roll.
            tint.X = Utility.StepTowards(tint.X, 0.1f, targetTint.X);
            tint.Y = Utility.StepTowards(tint.Y, 0.1f, targetTint.Y);
            tint.Z = Utility.StepTowards(tint.Z, 0.1f, targetTint.Z);
            sprOverlay.Tint = new Color((int)tint.X, (int)tint.Y, (int)tint.Z);

            if (level.ticks % 90 == 0)
            {
                if (targetAlpha > 0)
                {
                    targetAlpha = 0;
                }
                else
                {
                    targetAlpha = 0.075f;
                }
                // Red is reduced by a random amount up to 64, green is a random amount up to 64,
                // and blue is zero.
                tint = new Vector3(255 - Utility.Randomize(64), Utility.Randomize(64), 0);
            }

            // At 0.0015 per frame, going from 0 to 0.075 takes 50 frames, which fits inside the
            // 90-tick window.
            sprOverlay.Alpha = Utility.StepTowards(sprOverlay.Alpha, 0.0015f, targetAlpha);
        }

        public void StartFlicker()
        {
            active = true;
        }
    }
}
