/*
 * Fades a color shift back to neutral over repeated draws. Each BeginEffect moves rValue down by 5
 * and gValue and bValue up by 5, clamped, until all three reach 0. It then sends them, with a
 * fixed 255 alpha, as the effect's rgbValues. ResetValues restarts the fade from 255, -255 and
 * -255, so a full fade takes 51 calls.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Owlboy.Shaders {

	public class FadeColorShader : SpriteShader {
	
		public Color color;
	    public float rValue = 255;
	    public float gValue = -255;
	    public float bValue = -255;

		public FadeColorShader ( SpriteHandler spriteHandler, string effectname, Color color ) : base( spriteHandler, effectname ) {
			this.color = color;
		}
		
		public void SetColor ( Color color) {
			this.color = color;
		}

		public void ResetValues() {
		    rValue = 255;
		    gValue = -255;
		    bValue = -255;
		}
		
		public override void BeginEffect(SpriteBatch spriteBatch, GameTime gameTime) {
		    // Example: one call after a reset gives 250, -250 and -250. The clamps hold each value
		    // at 0 once it gets there.
		    if (rValue > 0) {
		        rValue -= 5f;
		        rValue = MathHelper.Clamp(rValue, 0f, 255f);
		    }
		    if (gValue < 0) {
		        gValue += 5f;
		        gValue = MathHelper.Clamp(gValue, -255f, 0f);
		    }
		    if (bValue < 0) {
		        bValue += 5f;
		        bValue = MathHelper.Clamp(bValue, -255f, 0f);
		    }
		    
		    var rgb = new Vector4(rValue, gValue, bValue, 255);
            spriteBatch.End();
            // The batch restarts without the effect, so the first pass is applied by hand below.
            spriteBatch.Begin(SpriteSortMode.Immediate, BlendState.NonPremultiplied, SamplerState.PointClamp, DepthStencilState.Default, RasterizerState.CullNone);
            effect.CurrentTechnique.Passes[0].Apply();
            effect.Parameters["rgbValues"].SetValue(rgb);
		}
	}
}
