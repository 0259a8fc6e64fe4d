/*
 * Makes its sprite a solid obstacle, using the sprite's existing collision definition as its
 * single collision rectangle, set once at construction.
 */
using Owlboy.ScreenManagement.Animators;
using Owlboy.ScreenManagement;

namespace Owlboy.GameMovements.Movements
{
    public class ArbitraryObstacle : SpriteAnimator
    {

        public ArbitraryObstacle(Level level, TextureSprite self) : base(level, self)
        {
            self.ObstacleEnabled = true;
            self.ObstacleCollisionList = new Microsoft.Xna.Framework.Rectangle[1];

            self.ObstacleCollisionList[0] = self.collisionDefinition;
        }
    }
}
