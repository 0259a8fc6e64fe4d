/*
 * Particle base for the chase scene; its cast chase field lets subclasses such as
 * ChaseBoulderFragment call GetCamTop for offscreen cleanup.
 */
using GamedevUtility;
using Microsoft.Xna.Framework;
using Owlboy.GameMovements.Movements;
using Owlboy.Shaders;

namespace Owlboy.GameMovements.EnemyMovements {
    public abstract class ChaseParticle : Particle {
        protected readonly GuardianChaseTimingManager chase;

        public ChaseParticle(Level level, TextureSprite self) : base(level, self) {
            chase = (GuardianChaseTimingManager)level.vars;
        }
    }
}
