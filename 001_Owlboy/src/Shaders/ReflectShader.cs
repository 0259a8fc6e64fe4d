/*
 * Scrolls a reflection effect across a target sprite. Each UpdateEffect call advances Offset by
 * Speed, or by 0.01923077 when no speed was given. BeginEffect wraps Offset into the 0 to 1 range
 * and sends it, along with the target's current texture size and source rectangle, to the effect.
 */
using GamedevUtility;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Owlboy.ScreenManagement.Renderers;

namespace Owlboy.Shaders {
	public class ReflectShader : SpriteShader {

		public ReflectShader(SpriteHandler spriteHandler, TextureSprite target, float? speed = null, float? offset = null) : base(spriteHandler, "reflectEffect") {
			Target       = target;
			Speed        = speed.ToOption();
			StartOffset  = offset.ToOption();

			if (Speed.HasValue) {
				// Ticks counts updates per full cycle, e.g. speed 0.05 gives 20. It stays empty
				// when no speed is given.
				Ticks = (int) (1 / Speed.Value) ;
			}

			if (StartOffset.HasValue) {
				Offset = StartOffset.Value;
			}

		}

		public float Offset { get; set; }

		public TextureSprite Target { get; set; }

		public Option<float> Speed { get; set; }

		public Option<int> Ticks { get; set; }

		public Option<float> StartOffset {get; set;}
		public override void BeginEffect(SpriteBatch spriteBatch, GameTime gameTime) {
			// Each wrap moves Offset by only one step, so a value exactly 1 or 0 is kept.
			if (Offset > 1f) { Offset -= 1f; }
			if (Offset < 0f) { Offset += 1f; }


			var renderer = Target.TexRenderer;
			var texture = renderer.CurrentTexture;
			var tex = texture.Texture;
			var source = texture.RealSourceRect;
			var width = (float) tex.Width;
			var height = (float) tex.Height;
			
			effect.Parameters["offset"].SetValue(Offset);
			effect.Parameters["Width"].SetValue(width);
			effect.Parameters["Height"].SetValue(height);
			effect.Parameters["SourceX"].SetValue(source.X);
			effect.Parameters["SourceY"].SetValue(source.Y);
			effect.Parameters["SourceWidth"].SetValue(source.Width);
			effect.Parameters["SourceHeight"].SetValue(source.Height);
			spriteBatch.End();
			spriteBatch.Begin(SpriteSortMode.Immediate, BlendState.NonPremultiplied, SamplerState.PointClamp, DepthStencilState.Default, RasterizerState.CullNone);
			// The batch restarts without the effect, and the pass is applied by hand here instead.
			effect.CurrentTechnique.Passes[0].Apply();
		}

		public override void UpdateEffect() {
			Offset += Speed.OrElse(0.01923077f);
		}
	}
}
