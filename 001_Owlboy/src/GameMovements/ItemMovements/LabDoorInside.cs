/*
 * Runs a lab door sprite seen from inside. It opens while the hero is on animation 58 and collides
 * with the door's first defined rectangle; otherwise it replays its close animation once, 45
 * updates after creation.
 */
using GamedevUtility;
using Owlboy.GameMovements.EnemyMovements;
using Owlboy.GameMovements.Movements;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;
using Owlboy.ScreenManagement.SpriteClasses;

namespace Owlboy.GameMovements.ItemMovements
{
    public class LabDoorInside : SpriteAnimator
    {
        int closeDelay;
        public LabDoorInside(Level level, TextureSprite self) : base(level, self)
        {
            self.CreateAnimations(level, 2, false);
            self.DefineAnimation(6, 0, 0, 0.12f, -1, "open");
            self.DefineAnimation(6, 0, 0, 0.12f, -1, "close");
            self.Animator.setAnimation(1, true, 0);
            closeDelay = 45;
        }

        public override void Update(Sprite parent)
        {
            // The open branch takes priority, so while the hero stays on animation 58 the
            // countdown does not advance, even if the hero is not touching the door.
            if (level.heroMove.Animator.CurrentAnimation == 58)
            {
                if (level.hero.CollidesWith(self.definedRectangles[0]))
                {
                    self.Animator.active = true;
                    self.Animator.setAnimation(0, false, 0);
                }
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
        }
    }
}
