/*
 * Follows a sprite and shows an electric spark over it, drawn one z-order above, while tinting the
 * followed sprite gray and white in step with the animation frames. The spark replays after 120
 * ticks, then every 60.
 */
using Microsoft.Xna.Framework;
using GamedevUtility;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;

namespace Owlboy.GameMovements.EnemyMovements
{
    public class HurtSpark : SpriteAnimator
    {
        int effectDelay;
        TextureSprite sprToFollow;

        public HurtSpark(Level level, TextureSprite self, TextureSprite spriteToFollow) : base(level, self)
        {
            // The first replay comes after 120 ticks; later replays use 60.
            effectDelay = 120;
            self.CreateAnimations(level, 1, true);
            self.DefineAnimation(4, 0, 0, 0.12f, -1, "");
            self.Animator.setAnimation(0, true, 0);
            self.setOriginMiddle();
            sprToFollow = spriteToFollow;
            // Gray here matches frame 0 of the animation started just above.
            sprToFollow.Tint = Color.Gray;
            PlaySparkSound();
        }

        public override void Update(Sprite parent)
        {
            if (effectDelay > 0)
            {
                effectDelay--;
                if (effectDelay <= 0)
                {
                    effectDelay = 60;
                    // Animator.active is set back to true so the replay runs.
                    self.Animator.active = true;
                    self.Animator.setAnimation(0, true, 0);
                    PlaySparkSound();
                    sprToFollow.Tint = Color.Gray;
                }
            }

            // Frames 1 and 3 restore white and frame 2 turns gray again with a sound, which gives
            // two flashes per play.
            if (self.Animator.ChangedFrameTo(1))
            {
                sprToFollow.Tint = Color.White;
            }
            if (self.Animator.ChangedFrameTo(2))
            {
                PlaySparkSound();
                sprToFollow.Tint = Color.Gray;
            }
            
            if (self.Animator.ChangedFrameTo(3))
            {
                sprToFollow.Tint = Color.White;
            }

            self.zOrder = sprToFollow.zOrder + 1;
            self.SetPosition(sprToFollow.CenterPos);
            
            base.Update(parent);
        }

        private void PlaySparkSound()
        {
            // Picks a numbered spark sound at random.
            var rand = 1 + Utility.Randomize(4);
            string soundName = "spark" + rand;
            AudioManager.PlaySound("HurtSparkSparkSound", soundName, -6);
        }
    }
}
