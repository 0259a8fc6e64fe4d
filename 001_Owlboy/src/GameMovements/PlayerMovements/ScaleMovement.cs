/*
 * Changes a sprite's scale by a fixed step on every update, starting from a given scale, so a
 * negative step shrinks it; the new scale is applied before the base update runs.
 */
using Owlboy.ScreenManagement;

namespace Owlboy.GameMovements.PlayerMovements {
    public class ScaleMovement : Owlboy.ScreenManagement.Animators.SpriteAnimator {
        private float scale;
        private float scalePerStep;

        public ScaleMovement(Level level, TextureSprite self, float startScale, float scalePerStep = 0.1f) : base(level,
            self) {
            this.scale = startScale;
            this.scalePerStep = scalePerStep;
            self.SetScale(scale);
        }

        public override void Update(Sprite parent) {
            this.scale += scalePerStep;
            self.SetScale(scale);
            base.Update(parent);
        }
    }
}
