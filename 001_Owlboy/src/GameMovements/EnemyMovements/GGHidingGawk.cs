/*
 * Acts as a hiding gawk that assists the golden gawk boss. It registers itself as an interactor so
 * the boss can find it, joins the enemy list only once it appears, and respawns after being
 * destroyed.
 */
using GamedevUtility;

namespace Owlboy.GameMovements.EnemyMovements
{
    internal class GGHidingGawk : GawkHiding
    {
        public GGHidingGawk(Level level, TextureSprite self, Arguments args) : base(level, self, args)
        {
            ChasesPersistently = true;
            level.AddToInteractors(this);
        }

        public override void AppearEffect()
        {
            base.AppearEffect();
            level.AddToEnemyList(self);
        }

        /// <summary>
        /// Called by the boss on its death; it also removes the gawk from the enemy list.
        /// </summary>
        public void KilledWithBoss()
        {
            Kill();
            level.RemoveFromEnemyList(self);
        }

        public bool IsHiding()
        {
            return status == Status.hide;
        }
        
        public override void OnDestroy(Sprite parent)
        {
            base.OnDestroy(parent);
            Delay(1, Respawn);
        }
    }
}
