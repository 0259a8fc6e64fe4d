/*
 * Draws sprites through an effect that also samples a second, cutout texture, using a fixed offset
 * and scale given at construction. LoadEffect fetches that texture, so it must run before
 * BeginEffect. BeginEffect ends the caller's batch, binds the texture and sends the four numbers
 * to the effect, then restarts the batch in immediate mode with the effect.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using GamedevUtility;

namespace Owlboy.Shaders {
	public class CutoutShader : SpriteShader {

		private readonly SpriteHandler spriteHandler;
		private Texture2D cutoutTex;
		private string cutoutTexname;
		private float xOffset;
		private float yOffset;
		private float xScale;
		private float yScale;
		
		public CutoutShader(SpriteHandler spriteHandler, string effectname, string cutouttexname, float xOffset, float yOffset, float xScale, float yScale) : base(spriteHandler, effectname) {
			this.spriteHandler = spriteHandler;
			cutoutTexname = cutouttexname;
			this.xOffset = xOffset;
			this.yOffset = yOffset;
			this.xScale = xScale;
			this.yScale = yScale;
		}

		public override void LoadEffect() {
			base.LoadEffect();
			// The texture is loaded through the screen's load handle, together with the base
			// effect.
			cutoutTex = TextureHandler.GetTexture(cutoutTexname, spriteHandler.GameScreen.LoadHandle);
		}

		public override void BeginEffect(SpriteBatch spriteBatch, GameTime gameTime) {
			
			spriteBatch.End();
			// Slot 1 is set while the batch is ended, because the batch itself fills slot 0 with
			// each sprite's texture.
			spriteBatch.GraphicsDevice.Textures[1] = cutoutTex;
			effect.Parameters["xOffset"].SetValue(xOffset);
			effect.Parameters["yOffset"].SetValue(yOffset);
			effect.Parameters["xScale"].SetValue(xScale);
			effect.Parameters["yScale"].SetValue(yScale);
			// Immediate mode applies the effect on each draw, so the values set above reach the
			// sprites drawn next.
			spriteBatch.Begin(SpriteSortMode.Immediate, BlendState.NonPremultiplied, SamplerState.PointClamp, DepthStencilState.Default, RasterizerState.CullNone, effect);
		}

		
	}
}
