/*
 * Shows a pad indicator fully while its frame is non-zero and fades it toward invisible by 0.05
 * per update at frame 0. It starts invisible.
 */
using Owlboy.ScreenManagement.Animators;

using GamedevUtility;


namespace Owlboy.Screens
{
    public class TutorialPadButton : SpriteAnimator
    {
        public TutorialPadButton(SpriteHandler handler, TextureSprite self) : base(handler, self)
        {
            self.Alpha = 0f;
        }

        public override void Update(Sprite parent)
        {
            if (self.Animator.CurrentFrame == 0)
            {
                if (self.Alpha > 0)
                {
                    self.Alpha = Utility.StepTowards(self.Alpha, 0.05f, 0);
                }
            }
            else
            {
                self.Alpha = 1;
            }

            base.Update(parent);
        }
    }
}
