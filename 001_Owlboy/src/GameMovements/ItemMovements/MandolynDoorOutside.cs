/*
 * Runs a house door sprite seen from outside. One step after loading, it closes the door if the
 * hero is standing in its first defined rectangle and the exitingMandolynHouse flag is 1. It opens
 * while the hero is on animation 58 inside that rectangle, and a 45-update countdown replays the
 * close after an exit.
 */
using GamedevUtility;
using Owlboy.GameMovements.EnemyMovements;
using Owlboy.GameMovements.Movements;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;
using Owlboy.ScreenManagement.SpriteClasses;

namespace Owlboy.GameMovements.ItemMovements
{
    public class MandolynDoorOutside : SpriteAnimator
    {
        int closeDelay;
        public MandolynDoorOutside(Level level, TextureSprite self) : base(level, self)
        {
            self.CreateAnimations(level, 2, false);
            self.DefineAnimation(7, 0, 0, 0.12f, -1, "open");
            self.DefineAnimation(7, 0, 0, 0.12f, -1, "close");
        }
        public override void LoadAdditionalContent()
        {
            Delay(1, TryCloseDoor);
            base.LoadAdditionalContent();
        }

        void TryCloseDoor()
        {
            if (level.hero.CollidesWith(self.definedRectangles[0]))
            {
                if (level.Flags["exitingMandolynHouse"] == 1)
                {
                    // Clearing the flag makes the exit close run once; both checks must pass, so a
                    // hero placed outside the rectangle leaves the flag set.
                    level.Flags["exitingMandolynHouse"] = 0;
                    self.Animator.setAnimation(1);
                    closeDelay = 45;
                }
            }
        }

        public override void Update(Sprite parent)
        {
            // Nothing happens while this animator is inactive, including the countdown.
            if (!active) return;
            if(level.heroMove.Animator.CurrentAnimation == 58 && level.hero.CollidesWith(self.definedRectangles[0]))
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
        }
    }
}
