/*
 * Gives its sprite an always-on WaveShader without darkening, and each update resets the wave
 * length to 180 and the sine step to 0.002.
 */
using Microsoft.Xna.Framework;
using Owlboy.ScreenManagement.Animators;
using Owlboy.Shaders;

namespace Owlboy.GameMovements.Movements
{
    public class WaveShaded : SpriteAnimator
    {
        public WaveShaded(Level level, TextureSprite self) : base(level, self)
        {
            self.TexRenderer.shader = new WaveShader(level.sprites, self, 40) { Darken = false };
            self.TexRenderer.shader.LoadEffect();
            self.TexRenderer.SetUseEffect(true);
        }

        public override void Update(Sprite parent)
        {
            base.Update(parent);

            var waveShader = (WaveShader)self.TexRenderer.shader;

            // Set on every update, so these values override whatever the shader was built with.
            waveShader.WaveLength = 180;
            waveShader.SinIncrement = .002f;
        }
    }
}
