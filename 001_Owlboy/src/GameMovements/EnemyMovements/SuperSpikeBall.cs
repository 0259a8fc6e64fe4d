/*
 * Spikeball variant that also blocks movement. Both constructors set an obstacle rectangle made
 * from the collision box inflated by -10 on each axis and register the sprite in the level
 * obstacle list; Kill turns ObstacleEnabled off again.
 */
using GamedevUtility;
using Owlboy.GameMovements.Movements;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Renderers;
using Owlboy.Shaders;
using static GamedevUtility.Parse;

namespace Owlboy.GameMovements.EnemyMovements
{
    public class SuperSpikeBall : SpikeballMovement
    {
        public SuperSpikeBall(Level level, TextureSprite self) : base(level, self)
        {
            self.SetObstacleRect(self.collisionDefinition.WithInflate(-10, -10));
            self.ObstacleEnabled = true;

            level.AddToObstacleList(self);
        }

        public SuperSpikeBall(Level level, TextureSprite self, string[] args) : base(level, self, args)
        {
            self.SetObstacleRect(self.collisionDefinition.WithInflate(-10, -10));
            self.ObstacleEnabled = true;

            level.AddToObstacleList(self);
        }
    }
}
