/*
 * Makes a tutorial pane's button picture mirror the frame of one pad indicator, fully shown while
 * that frame is non-zero and fading out at frame 0.
 */
using Owlboy.ScreenManagement.Animators;

using GamedevUtility;


namespace Owlboy.Screens
{
    public class TutorialButton : SpriteAnimator
    {
        TextureSpriteAnimator animToFollow;

        public TutorialButton(SpriteHandler handler, TextureSprite self, TextureSpriteAnimator animToFollow) : base(handler, self)
        {
            this.animToFollow = animToFollow; //We could follow the sprite handle on this Sprite and get the sprite, but this works too
            self.Alpha = 0f;
        }

        public override void Update(Sprite parent)
        {
            // The frame is copied first so the alpha check reacts on the same update; alpha steps
            // 0.05 toward 0, about 20 updates from fully shown.
            self.Animator.CurrentFrame = animToFollow.CurrentFrame;

            if(self.Animator.CurrentFrame == 0)
            {
                if(self.Alpha > 0)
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
