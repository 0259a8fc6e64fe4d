/*
 * Runs a house door sprite seen from outside. One step after loading, it checks the
 * exitingBomboHouse flag and, if the flag is set, holds the door still for 30 updates before
 * playing the close animation. It opens only while the hero is on animation 58 and overlaps the
 * door's first defined rectangle.
 */
using GamedevUtility;
using Owlboy.GameMovements.EnemyMovements;
using Owlboy.GameMovements.Movements;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;
using Owlboy.ScreenManagement.SpriteClasses;

namespace Owlboy.GameMovements.ItemMovements
{
    public class BombomanDoorOutside : SpriteAnimator
    {
        int closeDelay;
        public BombomanDoorOutside(Level level, TextureSprite self) : base(level, self)
        {
            self.CreateAnimations(level, 2, false);
            self.DefineAnimation(9, 0, 0, 0.12f, -1, "open");
            self.DefineAnimation(9, 0, 0, 0.12f, -1, "close");
            self.zOrder = int.MinValue;
            closeDelay = 0;
        }
        public override void LoadAdditionalContent()
        {
            Delay(1, TryCloseDoor);
            base.LoadAdditionalContent();
        }

        void TryCloseDoor()
        {
            // The flag is cleared as soon as it is read, so the closing sequence runs once per
            // exit; the hero is also set to face unflipped.
            if (level.Flags["exitingBomboHouse"] == 1)
            {
                level.Flags["exitingBomboHouse"] = 0;
                self.Animator.setAnimation(1, true, 0);
                self.Animator.active = false;
                // Thirty updates later, Update reactivates the animator and plays animation 1.
                closeDelay = 30;
                level.hero.IsFlipped = false;
            }
        }

        public override void Update(Sprite parent)
        {
            if (!active) return;

            if (closeDelay > 0)
            {
                closeDelay--;
                if (closeDelay <= 0)
                {
                    self.Animator.active = true;
                    self.Animator.setAnimation(1);
                }
            }

            if (level.heroMove.Animator.CurrentAnimation == 58)
            {
                if (self.definedRectangles[0].Intersects(level.hero.collisionRect))
                {
                    self.Animator.active = true;
                    self.Animator.setAnimation(0, false, 0);
                }
            }
            // Once the close finishes, the door returns to animation 0 and its animator stops, so
            // the close does not keep looping.
            if (self.Animator.IsFinished && self.Animator.CurrentAnimation == 1)
            {
                self.Animator.setAnimation(0, true, 0);
                self.Animator.active = false;
            }
        }
    }
}
