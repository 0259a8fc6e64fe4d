/*
 * Holds the ruin's animations for a sprite. One constructor builds them with AnimationCreator and
 * installs them as the sprite's animator; the other takes a ready animator and sprite layer and
 * switches itself on. It adds no update logic of its own.
 */
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;

namespace Owlboy.GameMovements.Movements
{
    public class RuinMovement : SpriteAnimator
    {
        TextureSpriteAnimator animations;
        SpriteList spriteLayer;

        public RuinMovement(Level level, TextureSprite self) : base (level, self)
        {
            animations = self.Animator = AnimationCreator.CreateRuinAnimation(level.sprites, self);
        }

        public RuinMovement(SpriteHandler spriteHandler, TextureSpriteAnimator anims, SpriteList sprLayer) : base(spriteHandler)
        {
            active = true;
            animations = anims;
            spriteLayer = sprLayer;
        }
    }
}
