/*
 * An animator whose only behaviour is registering itself with the level's interactors.
 */
using Owlboy.ScreenManagement.Animators;

namespace Owlboy.GameMovements.EnemyMovements
{
    public class FlameMovement : SpriteAnimator
    {
        public FlameMovement(Level level, TextureSprite self) : base(level, self)
        {
            level.AddToInteractors(this);
        }
    }
}
