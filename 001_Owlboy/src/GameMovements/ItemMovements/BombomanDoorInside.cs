/*
 * Runs a house door sprite seen from inside: it opens whenever the hero's animation index is 58,
 * wherever the hero stands, and otherwise replays its close animation once after a countdown. Once
 * the close animation finishes, the door is parked on animation 0 with its animator stopped.
 */
using GamedevUtility;
using Owlboy.GameMovements.EnemyMovements;
using Owlboy.GameMovements.Movements;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;
using Owlboy.ScreenManagement.SpriteClasses;

namespace Owlboy.GameMovements.ItemMovements
{
    public class BombomanDoorInside : SpriteAnimator
    {
        int closeDelay;
        public BombomanDoorInside(Level level, TextureSprite self) : base(level, self)
        {
            self.CreateAnimations(level, 2, false);
            self.DefineAnimation(8, 0, 0, 0.12f, -1, "open");
            self.DefineAnimation(8, 0, 0, 0.12f, -1, "close");
            self.Animator.setAnimation(1);
            self.zOrder = int.MinValue;
            // Counted down once per Update while the hero is not on animation 58, so from 45 the
            // close plays on the 45th such update.
            closeDelay = 45;
        }

        public override void Update(Sprite parent)
        {
            if (level.heroMove.Animator.CurrentAnimation == 58)
            {
                self.Animator.active = true;
                self.Animator.setAnimation(0, false, 0);
            }
            else if (closeDelay > 0)
            {
                closeDelay--;
                if (closeDelay <= 0)
                {
                    self.Animator.active = true;
                    self.Animator.setAnimation(1);
                }
            }
            if (self.Animator.IsFinished && self.Animator.CurrentAnimation == 1)
            {
                self.Animator.setAnimation(0, true, 0);
                self.Animator.active = false;
            }
        }
    }
}
