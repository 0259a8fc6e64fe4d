/*
 * Base for chase-scene enemy movements that casts level.vars once to GuardianChaseTimingManager
 * and keeps it as chase.
 */
using Microsoft.Xna.Framework.Graphics;

namespace Owlboy.GameMovements.EnemyMovements {
    public abstract class ChaseEnemy : BaseEnemyMovement {
        protected readonly GuardianChaseTimingManager chase;
        
        protected ChaseEnemy(Level level, TextureSprite self) : base(level, self) {
            chase = (GuardianChaseTimingManager)level.vars;
        }
    }
}
