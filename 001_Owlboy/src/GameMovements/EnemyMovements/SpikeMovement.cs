/*
 * Spike hazard: while active, any overlap between its parent's collision rectangle and the gunner
 * sprite's counts as a throw into the spikes and teleports the gunner out of danger.
 */
using Owlboy.GameMovements.Movements;
using Owlboy.ScreenManagement;

namespace Owlboy.GameMovements.EnemyMovements
{
    public class SpikeMovement : BaseEnemyMovement
    {
        public SpikeMovement(SpriteHandler sprHandler) : base(sprHandler) { }

        public override void Update(Sprite parent)
        {
            base.Update(parent);

            if(active && level.sprGunner != null && parent.collisionRect.Intersects(level.sprGunner.collisionRect))
            {
                level.CurrentGunnerMovement.timesThrownIntoSpikes++;
                level.CurrentGunnerMovement.TeleportOutOfDanger();
            }
        }
    }
}
