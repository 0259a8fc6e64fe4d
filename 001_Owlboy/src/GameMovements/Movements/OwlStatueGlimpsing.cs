/*
 * Plays an 8-frame animation once, then rewinds it to frame 0 and stops the animator, so the
 * statue rests on its first frame until the animator is made active again.
 */
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;

namespace Owlboy.GameMovements.Movements
{
    public class OwlStatueGlimpsing : SpriteAnimator
    {
        public OwlStatueGlimpsing(Level level, TextureSprite self) : base(level, self)
        {
            this.self.CreateAnimations(level, 1, false);
            this.self.DefineAnimation(8, 0, 0, 0.1f, -1, "");
        }

        public override void Update(Sprite parent)
        {
            base.Update(parent);
            if (this.self.Animator.AnimationFinished)
            {
                this.self.Animator.CurrentFrame = 0;
                this.self.Animator.active = false;
            }
        }
    }
}
