/*
 * Gives a school door open and close animations that also remove or restore its blocking rectangle
 * in the level, plus a lock sound with a shake; when otusScolded is 1, it starts on the close
 * animation.
 */
using Owlboy.GameMovements.EnemyMovements;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;

namespace Owlboy.GameMovements.Movements
{
    public class AdventSchoolDoor : SpriteAnimator
    {
        ShakerMovement shake;
        public AdventSchoolDoor(Level level, TextureSprite self) : base(level, self)
        {
            self.CreateAnimations(level, 2, true);

            //3
            self.DefineAnimation(3, 0, 0, 0.12f, -1, "open");

            //4
            self.DefineAnimation(4, 0, 0, 0.12f, -1, "close");

            if (level.Flags["otusScolded"] == 1)
            {
                self.Animator.setAnimation("close", true, 3);
            }

            shake = new ShakerMovement(level, self);
            shake.AddTo(self);
        }

        public void Open()
        {
            self.Animator.setAnimation("open", false, 0);

            // definedRectangles[0] is the blocking area; Open takes it out of the level's
            // collisions and Close adds it back.
            level.RemoveCollisions(self.definedRectangles[0]);
        }

        public void Close()
        {
            self.Animator.setAnimation("close", false, 0);

            level.AddCollisions(self.definedRectangles[0]);
        }

        public void Lock()
        {
            AudioManager.PlaySound("lockDoorAdvent", "click");
            shake.SetShake(3, 0);
        }
    }
}
