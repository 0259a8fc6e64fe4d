/*
 * SpikeballShaker variant that also acts as a solid obstacle, using its collision box inflated by
 * -10 on each axis and registering with the level obstacle list.
 */
using GamedevUtility;
using Owlboy.ScreenManagement;

namespace Owlboy.GameMovements.EnemyMovements
{
    public class SuperSpikeballShaker : SpikeballShaker
    {
        public SuperSpikeballShaker(Level level, TextureSprite self, string[] args)
            : base(level, self, args)
        {
            self.SetObstacleRect(self.collisionDefinition.WithInflate(-10, -10));
            self.ObstacleEnabled = true;

            level.AddToObstacleList(self);
        }
    }
}
