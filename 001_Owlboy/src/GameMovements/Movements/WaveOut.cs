/*
 * Sway shader animator whose wave fades as its sprite becomes opaque. Amplitude is tweened between
 * the constructor's amplitude and 0, using the sprite's alpha as progress, and the shader offset
 * advances 0.01 per active update.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;
using Owlboy.Shaders;

namespace Owlboy.GameMovements.Movements
{
    public class WaveOut : SpriteAnimator
    {
        private readonly SwayShader waveShader;
        private readonly float maxAmplitude;

        public WaveOut(Level level, TextureSprite self, float amplitude, float inverseWaveLength)
            : base(level, self)
        {
            maxAmplitude = amplitude;
            waveShader = new SwayShader(_spriteHandler);
            waveShader.amplitude = amplitude;
            waveShader.inverseWaveLength = inverseWaveLength;
            self.Shader = waveShader;
        }

        public override void Update(Sprite parent)
        {
            base.Update(parent);

            if (!active)
                return;
            
            waveShader.amplitude = Tween.ByFunction(maxAmplitude, 0, self.Alpha, Tween.LinearTween);
            waveShader.offset += 0.01f;
            // The shader is switched off when the sprite is invisible or the sway has reached 0.
            self.UseEffect = self.Alpha > 0 && waveShader.amplitude > 0;
        }
    }
}
