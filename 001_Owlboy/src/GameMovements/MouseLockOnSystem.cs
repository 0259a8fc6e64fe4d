/*
 * Picks the sprite nearest the mouse cursor among the enemy searcher's sprites near the camera
 * view, but only while active is set. A sprite counts only if its center lies within about 15.8 px
 * of the cursor. Choosing a new sprite triggers the crosshair lock-on, the zoom and a sound, and
 * the crosshair is whitened on every update that a sprite stays held.
 */
using Microsoft.Xna.Framework;
using GamedevUtility;
using Owlboy.ScreenManagement.SpriteClasses;
using Owlboy.ScreenManagement;

namespace Owlboy.GameMovements {
    public class MouseLockOnSystem {
        public MouseLockOnSystem(Level level) {
            this.level = level;
        }

        public bool ForceLock { get; set; }

        public Sprite GetFocusedSprite() {
            // Clearing the last sprite while inactive makes the first focus after reactivation
            // count as new.
            if (!active) {
                lastFocusedSprite = null;
                return null;
            }
            if (ForceLock)
                return lastFocusedSprite;
            Rectangle viewRect = level.cam.ViewRect;
            FastClearList<Sprite> closeSprites = level.enemySearcher.GetCloseSprites(viewRect);
            Sprite focusSprite = null;
            var leastFocusDist = float.MaxValue;
            foreach (Sprite sprite in closeSprites) {
                Vector2 mouseInWorld = Input.adjustedMousePos;
                // Squared distance, so the 250 limit below means a radius of about 15.8 px.
                float focusDist = Geometry.DistanceSquared(sprite.Center.AsVector2(), mouseInWorld);
                if (focusDist >= leastFocusDist)
                    continue;
                leastFocusDist = focusDist;
                focusSprite = sprite;
            }
            // Also covers an empty list, where the least distance stays at float.MaxValue.
            if (leastFocusDist >= 250f) {
                lastFocusedSprite = null;
                return null;
            }
            FocusedSprite = focusSprite;
            level.cam.CrosshairFlash.Whiten();
            // The lock-on, zoom and sound play only when the focused sprite changes.
            if (lastFocusedSprite != FocusedSprite) {
                level.cam.CrosshairFlash.SetLockedOn(true);
                level.cam.StartZoomInCrosshair(Utility.ToRadians(270));
                AudioManager.PlaySoundPitched("MouseLockOnSystemZoomInCrossHair", "select", 0.1f, -3f, true);
            }
            lastFocusedSprite = FocusedSprite;
            return FocusedSprite;
        }

        public Sprite FocusedSprite { get; set; }

        public bool active { get; set; }

        private Sprite lastFocusedSprite;
        private readonly Level level;
    }
}
