using GamedevUtility;
using Microsoft.Xna.Framework;
using Owlboy.GameMovements.EnemyMovements;
using Owlboy.ScreenManagement.Animators;

namespace Owlboy.GameMovements.Movements
{
    /// <summary>
    /// A pooled mote of dust (the 13-frame "sprParticle1_2x2" strip): it twinkles, drifts at the
    /// velocity its maker sets, and after a random while fades out and goes back to its pool. The
    /// velocity is kept when the sprite is placed again.
    /// </summary>
    public class FloatingDustParticle : SpriteAnimator, IResettable
    {
        private Vector2 pos;
        private Vector2 velocity;
        private int life;

        public FloatingDustParticle(Level level, TextureSprite self) : base(level, self)
        {
            var twinkle = new LightweightAnimator(level, self, 13, 0.12f);
            twinkle.CurrentFrame = Utility.Randomize(13);
            self.AddAnimator(twinkle);
            pos = self.Pos;
        }

        /// <summary>
        /// Speed in pixels a frame, angle in radians.
        /// </summary>
        public void SetVelocity(float speed, float angle)
        {
            velocity = Geometry.ToVector(speed, angle);
        }

        public void Reset()
        {
            pos = self.Pos;
            self.Alpha = 1f;
            life = 60 + Utility.Randomize(120);
            self.UpdateOffscreen = true;
        }

        public override void Update(Sprite parent)
        {
            pos += velocity;
            self.SetPosition(pos);

            if (life > 0)
            {
                life--;
            }
            else
            {
                self.Alpha -= 0.02f;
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
