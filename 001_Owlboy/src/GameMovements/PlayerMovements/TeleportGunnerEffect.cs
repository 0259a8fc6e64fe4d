/*
 * Drives one pooled teleport mist sprite: an eight-frame animation around its middle with the
 * highest zOrder, then a fade of 0.1 alpha per update and destruction once the animation finishes.
 * A set target makes it follow 12 px below the target's drawn center, and Reset clears the target
 * and restarts the animation at full alpha.
 */
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;

namespace Owlboy.GameMovements.PlayerMovements {
    public class TeleportGunnerEffect : SpriteAnimator, EnemyMovements.IResettable
    {
        private TextureSprite target;

        public TeleportGunnerEffect(Level level, TextureSprite self) : base(level, self) {
            self.setOriginMiddle();

            self.CreateAnimations(level);
            self.DefineAnimation(8, 0, 0, .06f, -1);
            self.zOrder = int.MaxValue;
        }

        public void SetTarget(TextureSprite t) {
            target = t;
        }

        public override void Update(Sprite parent) {
            if (self.Animator.IsFinished) {
                self.Alpha -= 0.1f;
                if (self.Alpha <= 0.0f) {
                    self.UpdateOffscreen = false;
                    self.destroy();
                }
            }

            if (target != null) {
                self.SetPosition(target.RealDestRect.Center.X, target.RealDestRect.Center.Y + 12);
            }

            base.Update(parent);
        } 

        public void Reset()
        {
            target = null;
            self.Alpha = 1f;
            self.Animator.setAnimation(0, true);
            self.UpdateOffscreen = true;
        }
    }
}
