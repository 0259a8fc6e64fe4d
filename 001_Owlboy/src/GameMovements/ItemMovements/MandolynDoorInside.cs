/*
 * Runs a house door sprite seen from inside. While the hero is on animation 58 the door opens
 * wherever the hero stands; otherwise a 45-update countdown from creation replays the close
 * animation once.
 */
using GamedevUtility;
using Owlboy.GameMovements.EnemyMovements;
using Owlboy.GameMovements.Movements;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;
using Owlboy.ScreenManagement.SpriteClasses;

namespace Owlboy.GameMovements.ItemMovements
{
    public class MandolynDoorInside : SpriteAnimator
    {
        int closeDelay;
        public MandolynDoorInside(Level level, TextureSprite self) : base(level, self)
        {
            self.CreateAnimations(level, 2, false);
            self.DefineAnimation(7, 0, 0, 0.12f, -1, "open");
            self.DefineAnimation(7, 0, 0, 0.12f, -1, "close");
            self.Animator.setAnimation(1, true, 0);
            closeDelay = 45;
        }

        public override void Update(Sprite parent)
        {
            if (level.heroMove.Animator.CurrentAnimation == 58)
            {
                self.Animator.active = true;
                self.Animator.setAnimation(0, false, 0);
            }
            else if(closeDelay > 0)
            {
                // The countdown only advances on updates where the hero is not on animation 58; at
                // zero it reactivates the animator and closes the door, then stays at zero.
                closeDelay--;
                if(closeDelay <= 0)
                {
                    self.Animator.active = true;
                    self.Animator.setAnimation(1);
                }
            }
        }
    }
}
