/*
 * Animates a wave over a sprite through the "wave" effect. Each BeginEffect restarts the batch
 * with the effect, sends the wave settings and the current SinCounter, then advances SinCounter by
 * SinIncrement for the next call. The defaults are wave length 20, amplitude 0.09, a step of 0.01
 * and darkening on.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Owlboy.Shaders {
	public class WaveShader : SpriteShader {

		private readonly SpriteHandler spriteHandler;
		private TextureSprite self;

		public WaveShader ( SpriteHandler spriteHandler, TextureSprite self, float waveHeight ) : base( spriteHandler, "wave" ) {
			this.spriteHandler = spriteHandler;
			this.self = self;
			SinIncrement = 0.01f;
			WaveLength = 20;
			Amplitude = 0.09f;
			Darken = true;
		}

		public float SinCounter { get; set; }
		public float WaveLength { get; set; }
		public float Amplitude { get; set; }
		public float SinIncrement { get; set; }
		public bool Darken{ get; set; }


		public override void BeginEffect( SpriteBatch spriteBatch, GameTime gameTime ) {
			spriteBatch.End();
			spriteBatch.Begin( SpriteSortMode.Immediate, BlendState.NonPremultiplied, SamplerState.PointClamp, DepthStencilState.Default, RasterizerState.CullNone, effect );

			// Counts frame rows in the first texture with integer division, e.g. a 128-pixel-tall
			// texture and a 32-pixel sprite give 4.
			var texRows = self.TexRenderer._texture[0].Height / self.Height;
			effect.Parameters["WaveLength"].SetValue( WaveLength );
			effect.Parameters["Amplitude"].SetValue( Amplitude );
			effect.Parameters["SinCounter"].SetValue( SinCounter );
			effect.Parameters["NumTextureRows"].SetValue( texRows );
			effect.Parameters["Darken"].SetValue( Darken );
			SinCounter += SinIncrement;
		   
			// The parameters change after Begin, so the pass is applied again to make the effect
			// use the new values.
			effect.CurrentTechnique.Passes[0].Apply();
		}
	}
}
