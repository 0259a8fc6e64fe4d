/*
 * Base for chase-scene particles built on BaseParticle, holding level.vars cast once to
 * GuardianChaseTimingManager so subclasses need not recast it.
 */
using Owlboy.ScreenManagement;
using Owlboy.GameMovements.Movements;

namespace Owlboy.GameMovements.EnemyMovements {
    public abstract class ChaseEnemyParticle : BaseParticle {
        protected readonly GuardianChaseTimingManager chase;

        protected ChaseEnemyParticle(Level level, TextureSprite self) : base(level, self) {
            chase = (GuardianChaseTimingManager)level.vars;
        }
    }
}
