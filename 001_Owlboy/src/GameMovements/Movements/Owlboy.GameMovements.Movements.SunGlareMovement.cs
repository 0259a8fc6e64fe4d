/*
 * Flickers the parent's alpha between 1 and 0.5, toggling every second frame. Any alpha other than
 * exactly 1 counts as dimmed and is set back to 1.
 */
using GamedevUtility;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;

namespace Owlboy.GameMovements.Movements
{
    public class SunGlareMovement : SpriteAnimator
    {
        private int cooldown;
        public SunGlareMovement(SpriteHandler spriteHandler) : base(spriteHandler)
        {
            cooldown = 2;
        }

        public override void Update(Sprite parent)
        {
            base.Update(parent);

            if (cooldown > 0)
            {
                cooldown--;
                if (cooldown <= 0)
                {
                    cooldown = 2;

                    if (parent.Alpha == 1f)
                    {
                        parent.Alpha = .5f;
                    }
                    else
                    {
                        parent.Alpha = 1;
                    }
                }
            }
        }
    }
}
