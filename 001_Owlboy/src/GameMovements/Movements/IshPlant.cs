/*
 * Plays a growth sequence built from three strip textures. When the current animation has finished
 * and the sprite is visible, a countdown runs, and at zero animation 1 advances to 2 and animation
 * 2 advances to 3. The first wait is 60 frames and the second is 30.
 */
using GamedevUtility;
using Owlboy.ScreenManagement.Animators;
using Owlboy.GameMovements.EnemyMovements;

namespace Owlboy.GameMovements.Movements
{
    public class IshPlant : SpriteAnimator
    {
        private int delay;

        public IshPlant(Level level, TextureSprite self) : base(level, self)
        {
            self.AddTextures(level, @"Misc\IshPlant\", new string[] { "grow1_strip8", "grow2_strip9", "grow3_strip3" });
            self.CreateAnimations(level, 4, true);
            self.DefineAnimation(1, 0, 0, .12f, -1, "");
            self.DefineAnimation(8, 0, 0, .12f, -1, "");
            self.DefineAnimation(9, 0, 0, .12f, -1, "");
            self.DefineAnimation(3, 0, 0, .12f, 0, "");

            delay = 60;
        }

        public override void Update(Sprite parent)
        {
            // delay only counts down while the animation is finished and the sprite is visible.
            // Once animation 3 is set, no branch changes it, so the plant stays there.
            if (self.Animator.IsFinished && self.Visible)
            {
                delay--;
                if (delay <= 0)
                {
                    if (self.Animator.CurrentAnimation == 1)
                    {
                        // Reset before advancing, so the wait between animations 2 and 3 is 30
                        // frames instead of 60.
                        delay = 30;
                        self.Animator.setAnimation(2);
                    }
                    else if (self.Animator.CurrentAnimation == 2)
                    {
                        self.Animator.setAnimation(3);
                    }
                }
            }

            base.Update(parent);
        }
    }
}
