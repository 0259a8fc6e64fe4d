/*
 * Makes sprites waver with a moving wave. Each active BeginEffect advances offset by 0.0008 and
 * sends offset, amplitude and wave length to the effect. The three-argument constructor picks
 * presets for the "heatWave" and "sway" effects, and any other name keeps the field defaults.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Owlboy.Shaders {
	public class SwayShader : SpriteShader {

		public float offset = 10f;
		public float amplitude = 0.005f;
		public float inverseWaveLength = 20f;
		
		public SwayShader( SpriteHandler spriteHandler ) : base( spriteHandler, "heatWave" ) {
			
		}
		public SwayShader(SpriteHandler spriteHandler, string effectname, GraphicsDevice graphicsDevice) : base(spriteHandler, effectname) {
			this.graphicsDevice = graphicsDevice;
			if (effectname == "heatWave") {
				offset = 10f;
				amplitude = 0.005f;
				inverseWaveLength = 20f;
			}
			else if (effectname == "sway") {
				offset = 10f;
				amplitude = 0.015f;
				inverseWaveLength = 30f;
			}
		}

		public override void BeginEffect ( SpriteBatch spriteBatch, GameTime gameTime ) {
			if (Active) {
				// The offset grows with every draw call, not with elapsed time, so the wave speed
				// follows the frame rate.
				offset += 0.0008f;
				effect.Parameters["offset"].SetValue(offset);
				effect.Parameters["amplitude"].SetValue(amplitude);
				// The field inverseWaveLength is sent as the effect's waveLength parameter.
				effect.Parameters["waveLength"].SetValue(inverseWaveLength );
				spriteBatch.End();
				spriteBatch.Begin(SpriteSortMode.Immediate, BlendState.NonPremultiplied, SamplerState.PointClamp, DepthStencilState.Default, RasterizerState.CullNone, effect);
			}
		}
		
	}
}
