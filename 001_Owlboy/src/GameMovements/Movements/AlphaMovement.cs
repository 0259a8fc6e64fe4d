/*
 * Sets the sprite's alpha once, at construction, to the first argument read as a float.
 */
using GamedevUtility;
using Owlboy.ScreenManagement.Animators;

namespace Owlboy.GameMovements.Movements
{
    public class AlphaMovement : SpriteAnimator
    {
        public AlphaMovement(Level level, TextureSprite self, Arguments args) : base(level, self) {

            self.Alpha = args[0].AsFloat();
        }
    }
}
