/*
 * Prepares a sprite with two three-frame animations at 0.18 per frame, the first defined with a
 * last argument of 1 and the second with 0, and scales it to 1.1.
 */
using Owlboy.GameMovements.EnemyMovements;
using Owlboy.GameMovements.BulletMovements;
using Owlboy.Shaders;
using Owlboy.ScreenManagement;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Owlboy.ScreenManagement.Animators;

namespace Owlboy.GameMovements.Movements
{
    public class DreamSky : SpriteAnimator
    {
        public DreamSky(Level level, TextureSprite self) : base(level, self)
        {
            self.CreateAnimations(level, 2, true);
            self.DefineAnimation(3, 0, 0, .18f, 1);
            self.DefineAnimation(3, 0, 0, .18f, 0);
            self.SetScale(1.1f);
        }
    }
}
