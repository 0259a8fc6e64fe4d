/*
 * Puts a sway shader on the sprite and turns on effect drawing; it adds no per-tick behaviour of
 * its own.
 */
using Owlboy.ScreenManagement.Animators;
using Owlboy.Shaders;

namespace Owlboy.GameMovements.EnvironmentMovements
{
    public class Sway : SpriteAnimator
    {
        public Sway(Level level, TextureSprite self) : base(level, self)
        {
            self.Shader = new SwayShader(_spriteHandler, "sway", GameInfo.ScreenManager.GraphicsDevice);
            self.UseEffect = true;
        }
    }
}
