/*
 * Plays a one-shot item effect animation on its parent and destroys the parent when the animation
 * reaches frame 13.
 */
using Microsoft.Xna.Framework.Graphics;
using Owlboy.ScreenManagement.Animators;

namespace Owlboy.GameMovements.Movements
{
    public class ItemEffect : SpriteAnimator
    {
        public TextureSpriteAnimator anims;

        public float frame = 0;
        public ItemEffect(SpriteHandler spriteHandler, TextureSpriteAnimator anims)
            : base(spriteHandler)
        {
            this.anims = anims;

            this.anims.setAnimation(0, true);
        }

        public override void Update(Sprite parent)
        {
            base.Update(parent);
            // Adding 0.2 per update advances one frame every five updates, so frame 13 comes after
            // about 65 updates.
            frame += 0.2f;
            anims.CurrentFrame = (int)frame;


            if (anims.CurrentFrame >= 13)
            {
                parent.destroy();
            }

        }
    }
}
