/*
 * Destroys its sprite once its Y exceeds the given limit; being equal to the limit does not count.
 */
using Owlboy.ScreenManagement.Animators;

namespace Owlboy.GameMovements.ParticleMovements
{
    public class DestroyBelow : SpriteAnimator
    {
        readonly int y;

        public DestroyBelow(Level level, TextureSprite self, int y) : base(level, self)
        {
            this.y = y;
        }

        public override void Update(Sprite parent)
        {
            base.Update(parent);

            if (!active) return;

            if (self.Y > y)
            {
                self.destroy();
            }
        }
    }
}
