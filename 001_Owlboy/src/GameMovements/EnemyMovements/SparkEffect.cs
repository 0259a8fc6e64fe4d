/*
 * A pooled spark that shows one of four identical three-frame animations at a random angle and
 * speed, then fades out and destroys itself. Reset prepares it for each reuse.
 */
using GamedevUtility;
using Microsoft.Xna.Framework;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;

namespace Owlboy.GameMovements.EnemyMovements
{
    public class SparkEffect : SpriteAnimator, IResettable
    {
        public SparkEffect(Level level, TextureSprite self) : base(level, self)
        {
            self.setOriginMiddle();
            // Four variants are defined so Reset can pick one at random.
            self.CreateAnimations(level, 4, true);
            self.DefineAnimation(3, 0, 0, 0.1f, -1);
            self.DefineAnimation(3, 0, 0, 0.1f, -1);
            self.DefineAnimation(3, 0, 0, 0.1f, -1);
            self.DefineAnimation(3, 0, 0, 0.1f, -1);
        }

        public override void Update(Sprite parent)
        {
            // Once the animation has finished, alpha drops 0.05 per tick, so the spark disappears
            // 20 ticks later.
            if (self.Animator.IsFinished)
            {
                self.Alpha -= 0.05f;
                if (self.Alpha <= 0)
                {
                    self.UpdateOffscreen = false;
                    self.destroy();
                }
            }
            
            // Leaving the view destroys it at once, even mid-animation.
            if (!self.IsInsideView(level))
            {
                self.UpdateOffscreen = false;
                self.destroy();
            }
        }

        public void Reset()
        {
            // Restores the alpha that the last fade used up.
            self.Alpha = 1;
            self.angle = Geometry.Rad(Utility.Randomize(360f));
            int animNum = Utility.Randomize(4);
            self.Animator.setAnimation(animNum, true, 0);
            // The speed is 0.06 plus a random extra of up to 0.06.
            self.Animator.setAnimationSpeed(animNum,  0.06f + Utility.Randomize(0.06f));
            self.UpdateOffscreen = true;
        }
    }
}
