/*
 * Stores a horizontal rolling speed for a zone sprite. A falling BoulderRollingMovement that lands
 * inside this sprite's first defined rectangle rolls at 1.5 times this speed.
 */
using Microsoft.Xna.Framework;
using Owlboy.ScreenManagement.Animators;

namespace Owlboy.GameMovements.Movements
{
    public class BoulderRollingCheckerMovement : SpriteAnimator
    {
        public float rollingSpeed;

        public BoulderRollingCheckerMovement(Level level, TextureSprite self, float newHorizontalRollingSpeed) : base (level, self)
        {
            rollingSpeed = newHorizontalRollingSpeed;
            Rectangle collisionAreaOfChecker = self.definedRectangles[0];
        }
    }
}
