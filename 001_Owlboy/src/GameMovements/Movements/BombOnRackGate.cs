/*
 * A gate that a falling bomb opens and that closes only after that bomb is deleted. Open is
 * accepted only from idle (animation 0) and records the bomb. Update keeps the gate open while
 * that bomb exists, and once the bomb is cleared and the opening animation (1) has finished, it
 * starts the closing animation (3).
 */
using Owlboy.ScreenManagement.Animators;
using Owlboy.ScreenManagement.SpriteClasses;

namespace Owlboy.GameMovements.Movements
{
    public class BombOnRackGate : SpriteAnimator
    {
        private BombOnRack currentBomb;

        public BombOnRackGate(Level level, TextureSprite self)
            : base(level, self)
        {
            self.CreateAnimations(level, 4, true);
            self.DefineAnimation(1, -1, 0, 0.12f, -1);//idle
            self.DefineAnimation(10, 0, 0, 0.04f, -1);//open
            self.DefineAnimation(1, -1, 0, 0.12f, -1);//opened
            self.DefineAnimation(5, 0, 0, 0.08f, 0);//close
        }

        public void Open(BombOnRack currentBomb)
        {
            if (self.Animator.CurrentAnimation == 0)
            {
                this.currentBomb = currentBomb;
                self.Animator.setAnimation(1);
            }
        }

        public override void Update(Sprite parent)
        {
            if (currentBomb != null)
            {
                if (currentBomb.self.ShouldDelete())
                {
                    currentBomb = null;
                }
            }
            else if (self.Animator.CurrentAnimation == 1 && self.Animator.AnimationFinished)
            {
                self.Animator.setAnimation(3);
            }
        }
    }
}
