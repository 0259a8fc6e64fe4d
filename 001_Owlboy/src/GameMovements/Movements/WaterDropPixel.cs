/*
 * Drops a single pixel straight down under gravity. When it passes bottomY or touches the hero, it
 * bursts into small particles in its own tint, plays a random drip sound and destroys itself.
 */
using GamedevUtility;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;

namespace Owlboy.GameMovements.Movements
{
    public class WaterDropPixel : SpriteAnimator
    {
        public WaterDropPixel(Level level, TextureSprite self, int bottomY) : base(level, self)
        {
            this.bottomY = bottomY;
            posY = self.Y;
            // A 1x1 collision box makes hero contact depend on the pixel itself.
            self.SetCollisionDefinition(0, 0, 1, 1);
            for (var i = 1;
                i < 4;
                i++)
            {
                var text = "raindrop" + i;
                // Preloads raindrop1 to raindrop3, the sound names played on impact.
                AudioManager.PreloadSound(text);
            }
        }

        public override void Update(Sprite parent)
        {
            if (active)
            {
                velocityY += 0.1f;
                if (velocityY > 6f)
                {
                    velocityY = 6f;
                }

                // posY keeps the fractional position so that small early speeds still add up; the
                // sprite is placed at the floored value.
                posY += velocityY;
                self.Y = Utility.Floor(posY);
                if (self.Y > bottomY || self.collisionRect.Intersects(level.hero.collisionRect))
                {
                    level.effects.CreatePixelParticleEffect(self.X, self.Y, 4, Utility.ToRadians(270f), 45f,
                        0, self.Tint, 2f, 4f, 0.4f, 0.025f, 0f);
                    var soundNumber = 1 + Utility.Randomize(3);
                    AudioManager.PlaySound("WaterDropPixelDrip", "raindrop" + soundNumber, 0f);
                    self.destroy();
                }
            }

            base.Update(parent);
        }

        private int bottomY;

        private float velocityY;

        private float posY;
    }
}
