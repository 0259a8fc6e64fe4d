/*
 * Pulsing light that copies a followed sprite's position each update and destroys itself when that
 * sprite is marked for deletion. StartFade stops the following and shrinks the light until both
 * sprites are destroyed.
 */
using Owlboy.ScreenManagement.Renderers;

namespace Owlboy.LightSystem.LightSources
{
    public class FollowPulseLight : PulseLight
    {
        TextureSprite spriteToFollow;

        bool isFade;

        public FollowPulseLight(Level level, TextureSprite self, TextureSprite spriteToFollow, bool register, float radius) : base(level, self, register, radius)
        {
            this.spriteToFollow = spriteToFollow;
        }

        public override void Update(Sprite parent)
        {
            if (isFade)
            {
                // This check runs before base.Update shrinks the radius, so destruction happens on
                // the update after currentRadius first reaches zero.
                if (currentRadius <= 0)
                {
                    spriteToFollow.destroy();
                    self.destroy();
                }
            }
            else
            {
                self.SetPosition(spriteToFollow.Pos);

                if (spriteToFollow.ShouldDelete())
                {
                    self.destroy();
                }
            }

            base.Update(parent);
        }

        public void StartFade()
        {
            isFade = true;
            // Sets the step passed to StepTowards to 4, half of the 8 that PulseLight's
            // constructor sets.
            SetRadiusPerStep(4);
            targetRadius = 0;
        }
    }
}
