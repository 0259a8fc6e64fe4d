/*
 * Hurts the hero through HurtPlayer, with 1000 as the first value, on every frame the hero's
 * collision rect overlaps this sprite's, checked before the base update.
 */
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;

namespace Owlboy.GameMovements.EnemyMovements
{
    internal class HurtPart : SpriteAnimator
    {
        public HurtPart(Level level, TextureSprite self) : base(level, self)
        {
        }

        public override void Update(Sprite parent)
        {
            //Inflict damage if hero touches
            if (self.collisionRect.Intersects(level.hero.collisionRect))
            {
                level.heroMove.HurtPlayer(1000, true, true, true, 30);
            }

            base.Update(parent);
        }
    }
}
