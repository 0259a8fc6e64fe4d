/*
 * Damages the hero while the attached spike plays animation 1, using a 32-pixel box centred on the
 * sprite.
 */
using GamedevUtility;
using Microsoft.Xna.Framework;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;

namespace Owlboy.GameMovements.EnemyMovements
{
    public class SpikeDeath : SpriteAnimator
    {
        Rectangle hurtRect;

        public SpikeDeath(Level level, TextureSprite self )
            : base(level, self)
        {
            hurtRect = new Rectangle(self.X-16, self.Y-16, 32, 32);
        }

        public override void Update(Sprite parent)
        {
            // The box is moved after the test, so each frame checks where the sprite stood on the
            // previous update; each hit deals 25 damage.
            if(self.Animator.CurrentAnimation == 1)
            {
                if(hurtRect.Intersects(level.hero.collisionRect))
                {
                    level.heroMove.HurtPlayer(25, true, false, true, 30);
                }
                hurtRect.X = self.X - 16;
                hurtRect.Y = self.Y - 16;
            }
            base.Update(parent);
        }

    }
}
