/*
 * While active, resets the parent's flip to SpriteEffects.None every frame after the base update,
 * undoing any flip set earlier that frame.
 */
using Microsoft.Xna.Framework.Graphics;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;

namespace Owlboy.GameMovements.Movements
{
    public class StillSprite : SpriteAnimator
    {
        public StillSprite(SpriteHandler sprites) : base(sprites)
        {
            this.active = true;
        }

        public override void Update(Sprite parent)
        {
            base.Update(parent);

            if (active)
            {
                parent.flipped = SpriteEffects.None;
            }
        }
    }
}
