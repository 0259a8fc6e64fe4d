/*
 * Shifts hue, saturation, value and per-channel RGB offsets of sprites drawn through the
 * "hueShader" effect. LoadEffect caches the four effect parameters, so it must run before
 * BeginEffect. While Active, BeginEffect sends the public fields to the effect and restarts the
 * batch with it. Reset restores the hue passed at construction and zeroes everything else.
 * HueShaderValue is a separate holder for one such set of numbers.
 */
using GamedevUtility;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Owlboy.Shaders {
		
	public class HueShader : SpriteShader {
		
		private readonly float origHue;
		/// <summary>
		/// Selects NonPremultiplied blending when true and AlphaBlend when false.
		/// </summary>
		private readonly bool isSprite;
		
		private EffectParameter hueOffset;
		private EffectParameter satOffset;
		private EffectParameter valOffset;
		private EffectParameter rgbOffset;

		public float Hue;
		public float Saturation;
		public float Value;
		
		public float rOffset;
		public float gOffset;
		public float bOffset;

		public HueShader ( SpriteHandler spriteHandler, float hue, bool isSprite = true ) : base( spriteHandler, "hueShader" ) {
			this.isSprite = isSprite;
			Hue = hue;
			// Kept so that Reset can return Hue to its starting value.
			origHue = Hue;
		}

		public override void LoadEffect() {
			base.LoadEffect();
			hueOffset = effect.Parameters["hueOffset"];
			satOffset = effect.Parameters["satOffset"];
			valOffset = effect.Parameters["valOffset"];
			rgbOffset = effect.Parameters["rgbOffset"];
		}

		public void Reset() {
			rOffset = 0;
			gOffset = 0;
			bOffset = 0;
			Hue = origHue;
			Saturation = 0;
			Value = 0;
		}

		public override void BeginEffect(SpriteBatch spriteBatch, GameTime gameTime) {
			if (Active) {
				// Hue, saturation and each RGB offset go through Utility.Clamp with bounds 0.00001
				// and 1000. Value is sent without clamping.
				var small = 0.00001f;
				hueOffset.SetValue(Utility.Clamp(Hue, small, 1000f));
				satOffset.SetValue(Utility.Clamp(Saturation, small, 1000f));
				valOffset.SetValue(Value);
				rgbOffset.SetValue(new Vector3(
					Utility.Clamp(rOffset, small, 1000f), 
					Utility.Clamp(gOffset, small, 1000f), 
					Utility.Clamp(bOffset, small, 1000f)
				));
				spriteBatch.End();
				spriteBatch.Begin(SpriteSortMode.Immediate, isSprite ? BlendState.NonPremultiplied : BlendState.AlphaBlend, SamplerState.PointClamp, DepthStencilState.Default, RasterizerState.CullNone, effect);
		    }
		}
	}

	/// <summary>
	/// Plain holder of RGB, brightness and saturation numbers, each set by the constructor.
	/// </summary>
	public class HueShaderValue {
		public float r;
		public float g;
		public float b;
		public float brightness;
		public float saturation;

		public HueShaderValue(float r, float g, float b, float brightness, float saturation) {
			this.r = r;
			this.g = g;
			this.b = b;
			this.brightness = brightness;
			this.saturation = saturation;
		}
	}
}
