/*
 * This animator has no behaviour of its own; it only passes the level and sprite to
 * SpriteAnimator.
 */
using Owlboy.GameMovements.Movements;
using Owlboy.ScreenManagement;
using Microsoft.Xna.Framework;
using GamedevUtility;
using Owlboy.ScreenManagement.Animators;

namespace Owlboy.GameMovements.EnemyMovements
{
    class MesosStorm : SpriteAnimator
    {
        public MesosStorm(Level level, TextureSprite self) : base(level, self)
        {
        }
    }
}
