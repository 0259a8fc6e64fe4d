/*
 * Two wrappers that color sprites with an effect. FullColorShader sends one fill color, by default
 * to "solidColor" with white. BlendColorShader sends a fill color and a blend amount to
 * "blendColor", but only while Active. Both restart the batch in immediate mode with their effect.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Owlboy.Shaders {
	public class FullColorShader : SpriteShader {
	
		public Color color;
		
		public FullColorShader ( SpriteHandler spriteHandler, string effectname, Color color ) : base( spriteHandler, effectname ) {
			this.color = color;
		}
		
		public FullColorShader( SpriteHandler spriteHandler, Color color ) : this( spriteHandler, "solidColor", color ) {}
		
		/// <summary>
		/// Chains through both constructors to reach the "solidColor" effect filled with white.
		/// </summary>
		public FullColorShader( SpriteHandler spriteHandler ) : this( spriteHandler, Color.White ) {}
		
		public void SetColor ( Color color) {
			this.color = color;
		}
		
		public override void BeginEffect(SpriteBatch spriteBatch, GameTime gameTime) {
			spriteBatch.End();
			// The color is sent as a Vector4 with each channel in the 0 to 1 range.
			effect.Parameters["fillColor"].SetValue(color.ToVector4());
			spriteBatch.Begin(SpriteSortMode.Immediate, BlendState.NonPremultiplied, SamplerState.PointClamp, DepthStencilState.Default, RasterizerState.CullNone, effect);
		}
	}
	
	public class BlendColorShader : SpriteShader {
	
		/// <summary>
		/// MaskShader also reads this as a tint for masked sprites on a layer that uses this
		/// shader.
		/// </summary>
		public Color Color;
		/// <summary>
		/// Sent to the effect as alpha, 0 unless given.
		/// </summary>
		public float Alpha;
		
		public BlendColorShader ( SpriteHandler spriteHandler, Color color, float alpha = 0f ) : base( spriteHandler, "blendColor" ) {
			this.Color = color;
			this.Alpha = alpha;
		}
		
		public override void BeginEffect ( SpriteBatch spriteBatch, GameTime gameTime ) {
			if (Active) {
				effect.Parameters["fillColor"].SetValue(Color.ToVector4());
				effect.Parameters["alpha"].SetValue(Alpha);
				spriteBatch.End();
				spriteBatch.Begin(SpriteSortMode.Immediate, BlendState.NonPremultiplied, SamplerState.PointClamp, DepthStencilState.Default, RasterizerState.CullNone, effect);
			}
		}
	
		
	}
}
