/*
 * Forces its parent sprite to zOrder 1 and walks the animator through animations 0, 1 and 2,
 * moving on only when the current one has finished.
 */
using Microsoft.Xna.Framework;
using Owlboy.GameMovements.EnemyMovements;
using Owlboy.ScreenManagement.Animators;

namespace Owlboy.GameMovements.Movements
{
    public class GnomeDoorMovement : SpriteAnimator
    {
        public TextureSpriteAnimator animations;
        private SpriteList spriteLayer;

        public GnomeDoorMovement(SpriteHandler spriteHandler, TextureSpriteAnimator anims, SpriteList sprLayer) : base(spriteHandler)
        {
            active = true;
            animations = anims;
            spriteLayer = sprLayer;
        }

        public override void Update(Sprite parent)
        {
            var self = parent as TextureSprite;
            if (self == null || !active)
                return;

            self.zOrder = 1;
            // At most one step per frame; animation 2 has no follow-up, so it stays set. Parents
            // that are not TextureSprite are skipped above.
            if (animations.CurrentAnimation == 0 && animations.AnimationFinished)
            {
                animations.setAnimation(1, false);
                return;
            }

            if (animations.CurrentAnimation == 1 && animations.AnimationFinished)
            {
                animations.setAnimation(2, false);
                return;
            }
        }
    }
}
