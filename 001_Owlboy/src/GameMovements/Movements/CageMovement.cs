/*
 * Attaches to a sprite but adds no behaviour of its own: the constructor ignores its arguments,
 * and Update only calls the SpriteAnimator base.
 */
using Owlboy.GameMovements.PlayerMovements;

namespace Owlboy.GameMovements.Movements
{
    public class CageMovement : Owlboy.ScreenManagement.Animators.SpriteAnimator
    {
        public CageMovement(Level level, TextureSprite self, string[] args) : base(level, self)
        {

        }

        public override void Update(Sprite parent)
        {
            base.Update(parent);
        }
    }
}
