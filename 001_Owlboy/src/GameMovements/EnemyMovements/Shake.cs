/*
 * Bobs the sprite vertically on a five-update cycle by setting offsetY from a counter. Remainders
 * 0 and 1 give -1, remainders 2 and 3 give 0, and remainder 4 gives +1. The sprite therefore
 * spends two updates at -1, two at 0 and one at +1.
 */
using Microsoft.Xna.Framework;
using Owlboy.ScreenManagement.Animators;

namespace Owlboy.GameMovements.EnemyMovements
{
    public class Shake : SpriteAnimator
    {
        private uint shakeTimer;
        public Shake(Level level, TextureSprite self) : base(level, self)
        { }

        public override void Update(Sprite parent)
        {
            base.Update(parent);

            ++shakeTimer;
            switch (shakeTimer % 5U)
            {
                case 0:
                case 1:
                    self.offsetY = -1;
                    break;
                case 2:
                case 3:
                    self.offsetY = 0;
                    break;
                case 4:
                case 5:
                    self.offsetY = 1;
                    break;
                default:
                    break;
            }
        }
    }
}
