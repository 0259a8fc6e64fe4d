using GamedevUtility;
using Owlboy.GameMovements.EnemyMovements;
using Owlboy.ScreenManagement.Animators;

namespace Owlboy.GameMovements.Movements
{
    /// <summary>
    /// A pooled speck of light (the 4-frame "lightParticle_1x1" strip) that stays where it is
    /// placed, twinkles for a random while, then fades out and goes back to its pool.
    /// </summary>
    public class LightParticle : SpriteAnimator, IResettable
    {
        private int life;

        public LightParticle(Level level, TextureSprite self) : base(level, self)
        {
            var twinkle = new LightweightAnimator(level, self, 4, 0.12f);
            twinkle.CurrentFrame = Utility.Randomize(4);
            self.AddAnimator(twinkle);
        }

        public void Reset()
        {
            self.Alpha = 1f;
            life = 30 + Utility.Randomize(60);
            self.UpdateOffscreen = true;
        }

        public override void Update(Sprite parent)
        {
            if (life > 0)
            {
                life--;
            }
            else
            {
                self.Alpha -= 0.05f;
                if (self.Alpha <= 0)
                {
                    self.UpdateOffscreen = false;
                    self.destroy();
                }
            }

            base.Update(parent);
        }
    }
}
