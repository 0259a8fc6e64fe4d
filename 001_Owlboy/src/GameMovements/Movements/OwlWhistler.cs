/*
 * Animates an owl statue that plays a randomly chosen whistle sound every 180 ticks while it is
 * inside the view. Its countdowns pause whenever the statue is off screen.
 */
using Owlboy.GameMovements.EnemyMovements;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;

namespace Owlboy.GameMovements.Movements
{
    public class OwlWhistler : SpriteAnimator
    {
        int whistleDelay;
        int particleDelay;
        protected Pool<ReuseSprite> dustPool;

        public OwlWhistler(Level level, TextureSprite self) : base(level, self)
        {
            // Three opening strips are loaded and four animations are defined over them. The
            // 50-sprite dust pool is fetched as a shared pool under the "floatDust" key.
            self.AddTextures(level, "Misc\\OwlWhistlers\\", new string[] { "openPart1_strip10", "openPart2_strip13", "openPart3_strip6" });
            self.CreateAnimations(level, 4);

            self.DefineAnimation(3, -1, 0, 0.12f, -1, "");
            self.DefineAnimation(10, 0, 0, 0.12f, 2, "start");
            self.DefineAnimation(13, 0, 0, 0.12f, 3, "");
            self.DefineAnimation(6, -1, 0, 0.12f, -1, "");

            this.whistleDelay = 180;

            this.dustPool = Pool.SharedSprites<FloatingDustParticle>("floatDust", level, 50, "Effects\\sprParticle1_2x2_strip13");
        }

        public override void Update(Sprite parent)
        {
            if (this.self.IsInsideView(level))
            {
                if (this.whistleDelay > 0)
                {
                    this.whistleDelay--;

                    if (this.whistleDelay <= 0)
                    {
                        // The random number plus 1 picks the suffix of the "owlStatue" sound name.
                        var randWhistle = 1 + GamedevUtility.Utility.Randomize(5);
                        AudioManager.PlaySound("OwlStatueWhistle", "owlStatue"+randWhistle, 6f);

                        // Resets to 180 ticks for the next whistle and starts a 30-tick particle
                        // countdown.
                        this.whistleDelay = 180;
                        this.particleDelay = 30;
                    }
                }

                if (this.particleDelay > 0)
                {
                    this.particleDelay--;
                }
            }

            // The base update runs last on every tick, whether the statue is in view or not.
            base.Update(parent);
        }
    }
}
