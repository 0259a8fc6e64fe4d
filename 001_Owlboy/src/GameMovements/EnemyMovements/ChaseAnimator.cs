/*
 * Base for chase-scene sprite animators that casts level.vars once to GuardianChaseTimingManager;
 * a vars object of another type makes construction throw.
 */
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;

namespace Owlboy.GameMovements.EnemyMovements {
    public abstract class ChaseAnimator : SpriteAnimator {
        protected readonly GuardianChaseTimingManager chase;
        protected ChaseAnimator(Level level, TextureSprite self) : base(level, self) {
            chase = (GuardianChaseTimingManager)level.vars;
        }
    }
}
