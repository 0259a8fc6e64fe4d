/*
 * Sparkle sprite that plays a seven-frame animation at a speed of 0.08 plus a random value of up
 * to 0.04; Reset restarts that animation.
 */
using GamedevUtility;
using Owlboy.GameMovements.EnemyMovements;
using Owlboy.GameMovements.Movements;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;

namespace Owlboy.GameMovements.ItemMovements
{
    public class GlowParticle : SpriteAnimator, IResettable
    {
        private LightweightAnimator anim;

        public GlowParticle(Level level, TextureSprite self) : base(level, self)
        {
            self.setOriginMiddle();
            anim = new LightweightAnimator(level, self, 7, 0.08f + Utility.Randomize(0.04f), true, false);
            self.AddAnimator(anim);
        }

        public void Reset()
        {
            anim.Reset();
        }
    }
}
