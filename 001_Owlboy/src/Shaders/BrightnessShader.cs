/*
 * Drives the effect loaded as brightnessShader with two values. LoadEffect caches the parameter
 * handles, and each BeginEffect pushes the current Brightness and Threshold before restarting the
 * sprite batch with the effect attached.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Owlboy.Shaders {
	public class BrightnessShader : SpriteShader {
		private EffectParameter brightness;
		private EffectParameter threshold;

		public BrightnessShader(SpriteHandler spriteHandler, GraphicsDevice graphicsDevice) : base(spriteHandler, "brightnessShader") {
			this.graphicsDevice = graphicsDevice;
			this.Brightness = 1f;
			// Defaults are 1 and 0.2; either can be changed at any time and takes effect at the
			// next BeginEffect.
			this.Threshold = 0.2f;
		}

		public override void LoadEffect() {
			base.LoadEffect();
			this.brightness = this.effect.Parameters["Brightness"];
			this.threshold = this.effect.Parameters["Threshold"];
		}

		public float Brightness { get; set; }

		public float Threshold { get; set; }

		/// <summary>
		/// LoadEffect must have run first, because the cached parameter handles stay null until
		/// then.
		/// </summary>
		public override void BeginEffect(SpriteBatch spriteBatch, GameTime gameTime) {
			this.brightness.SetValue(this.Brightness);
			this.threshold.SetValue(this.Threshold);

			spriteBatch.End();
			spriteBatch.Begin(ScaledSpriteBatch.SpriteSortMode, BlendState.NonPremultiplied, SamplerState.PointClamp, DepthStencilState.Default, RasterizerState.CullNone, this.effect);
		}
	}
}
