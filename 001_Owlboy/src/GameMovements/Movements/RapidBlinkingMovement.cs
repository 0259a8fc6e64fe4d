/*
 * Sets its sprite to 0.25 alpha when created, then pins it at 0.2 on every active update, before
 * the base update runs.
 */
using GamedevUtility;
using Owlboy.ScreenManagement.Animators;
using Owlboy.GameMovements.PlayerMovements;

namespace Owlboy.GameMovements.Movements
{
    public class RapidBlinkingMovement : SpriteAnimator
    {
        public RapidBlinkingMovement(Level level, TextureSprite self) : base(level, self)
        {
            self.Alpha = .25f;
        }

        public override void Update(Sprite parent)
        {
            if (active == true)
            {
                self.Alpha = .2f;
            }
            base.Update(parent);
        }
    }
}
