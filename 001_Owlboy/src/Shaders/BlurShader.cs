/*
 * Holds a blur strength; when the effect begins, it restarts the sprite batch in immediate mode
 * with non-premultiplied blending and point-clamp sampling, then writes that strength to the
 * effect's blurAmount parameter.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Owlboy.Shaders {
	public class BlurShader : SpriteShader {
		public float blurAmount;

		public BlurShader(SpriteHandler spriteHandler, string effectname, float blurAmount) : base(spriteHandler, effectname) {
			this.blurAmount = blurAmount;
		}


		public override void BeginEffect(SpriteBatch spriteBatch, GameTime gameTime) {
			spriteBatch.End();
			spriteBatch.Begin(SpriteSortMode.Immediate, BlendState.NonPremultiplied, SamplerState.PointClamp, DepthStencilState.Default, RasterizerState.CullNone);
			this.effect.Parameters["blurAmount"].SetValue(this.blurAmount);
		}
	}
}
