/*
 * Sprite animator for a Kaboon ladder that only passes its level and sprite to the base
 * constructor.
 */
using Owlboy.GameMovements.Movements;
using Owlboy.ScreenManagement.Animators;

namespace Owlboy.GameMovements.EnemyMovements
{
    public class KaboonLadderManager : SpriteAnimator
    {
        public KaboonLadderManager(Level level, TextureSprite self) : base(level, self)
        {
        }
    }
}
