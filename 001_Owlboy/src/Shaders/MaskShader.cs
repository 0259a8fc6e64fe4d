/*
 * Cuts a sprite's shape with one frame of a mask texture through the "mask" effect. The result is
 * tinted by the sprite's drawing color and, when the sprite's layer uses a BlendColorShader, by
 * that shader's color too. BeginEffectWithColor sends the sprite's current texture size and source
 * rectangle plus the mask layout, then restarts the batch with the effect. Most values are cached
 * in static fields shared by every MaskShader, so a value is re-sent only when it differs from the
 * last one any instance sent.
 */
using GamedevUtility;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Owlboy.Shaders {
	public class MaskShader : SpriteShader {

		private Mask mask;
		private TextureSprite self;
		
		private int offsetX;
		private int offsetY;
		
		/// <summary>
		/// Set when any mask layout value changes, so that the normalized X bounds are computed
		/// again.
		/// </summary>
		private bool dirtyMaxMin = false;

		public MaskShader(SpriteHandler spriteHandler, TextureSprite self, Mask mask) : this(spriteHandler, self, mask, GameInfo.ScreenManager.GraphicsDevice) {}

		public MaskShader(SpriteHandler spriteHandler, TextureSprite self, Mask mask, GraphicsDevice graphicsDevice) : base( spriteHandler, "mask" ) {
			this.graphicsDevice = graphicsDevice;
			this.mask = mask;
			this.self = self;
			// The size difference uses the whole mask texture, not one frame. Example: a 64-wide
			// destination and a 40-wide mask give 24 for Utility.Randomize, and a negative
			// difference gives an offset of 0.
			var widthDiff = self.DestinationRect.Width - mask.texture.Width;
			var heightDiff = self.DestinationRect.Height - mask.texture.Height;
			offsetX = widthDiff < 0 ? 0 : Utility.Randomize(widthDiff);
			offsetY = heightDiff < 0 ? 0 :  Utility.Randomize(heightDiff);
		}

		/// <summary>
		/// Center of one mask frame, based on the frame width rather than the full texture width.
		/// Odd sizes are rounded down.
		/// </summary>
		public Vector2 GetOriginMiddle {
			get { return new Vector2(mask.width / 2, mask.texture.Height / 2); }
		}

		public override void BeginEffectTinted( SpriteBatch spriteBatch, GameTime gameTime, Color color ) {
			BeginEffectWithColor(spriteBatch, color);
		}
		
		public override void BeginEffect ( SpriteBatch spriteBatch, GameTime gameTime ) {
			// A BlendColorShader on the sprite's layer supplies a tint, so masked sprites still
			// take the layer's color.
			var blend = self.Layer.LayerShader as BlendColorShader;
			if (blend != null) {
				var tint = blend.Color;
				BeginEffectWithColor(spriteBatch, tint);
			} else {
				BeginEffectWithColor(spriteBatch);
			}
		}

		private void BeginEffectWithColor(SpriteBatch spriteBatch, Color? color = null) {
			if (Active) {
				var texture = self.TexRenderer.CurrentTexture;
				
				// Each check compares against the shared static cache, so a second instance with
				// the same values sends nothing new.
				if (currentTexture != mask.texture) {
					effect.Parameters["mask"].SetValue(mask.texture);
					currentTexture = mask.texture;
				}
				

				if (_spriteTextureWidth != texture.Texture.Width) {
					var w = texture.Texture.Width;
					effect.Parameters["spriteTextureWidth"].SetValue(w);
					_spriteTextureWidth = w;
				}

				if (_spriteTextureHeight != texture.Texture.Height) {
					var h = texture.Texture.Height;
					effect.Parameters["spriteTextureHeight"].SetValue(h);
					_spriteTextureHeight = h;
				}

				if (_spriteSourceWidth != texture.RealSourceRect.Width) {
					var sw = texture.RealSourceRect.Width;
					effect.Parameters["spriteSourceWidth"].SetValue(sw);
					_spriteSourceWidth = sw;
				}

				if (_spriteSourceHeight != texture.RealSourceRect.Height) {
					var sh = texture.RealSourceRect.Height;
					effect.Parameters["spriteSourceHeight"].SetValue(sh);
					_spriteSourceHeight = sh;
				}

				if (_spriteSourceX != texture.RealSourceRect.X) {
					var sx = texture.RealSourceRect.X;
					effect.Parameters["spriteSourceX"].SetValue(sx);
					_spriteSourceX = sx;
				}

				if (_spriteSourceY != texture.RealSourceRect.Y) {
					var sy = texture.RealSourceRect.Y;
					effect.Parameters["spriteSourceY"].SetValue(sy);
					_spriteSourceY = sy;
				}

				if (_width != mask.width) {
					var w = mask.width;
					effect.Parameters["width"].SetValue(w);
					_width = w;
					dirtyMaxMin = true;
				}

				if (_height != mask.texture.Height) {
					var h = mask.texture.Height;
					effect.Parameters["height"].SetValue(h);
					_height = h;
					dirtyMaxMin = true;
				}

				if (_numFrames != mask.numMasksInTexture) {
					var nfmt = mask.numMasksInTexture;
					effect.Parameters["numFrames"].SetValue(nfmt);
					_numFrames = nfmt;
					dirtyMaxMin = true;
				}

				if (_maskSrcX != mask.srcX) {
					var srcx = mask.srcX;
					effect.Parameters["srcX"].SetValue(srcx);
					_maskSrcX = srcx;
					dirtyMaxMin = true;
				}

				// Example: 3 frames 100 wide with srcX 200 give minX 200/300 ≈ 0.667 and maxX
				// 300/300 = 1. That is the frame's span in normalized texture X.
				if (dirtyMaxMin) {
					_maxX = (float) (_maskSrcX + _width) /  (mask.width * _numFrames);
					_minX = (float) _maskSrcX /  (mask.width * _numFrames);
						
					
					effect.Parameters["minY"].SetValue(0);
					effect.Parameters["maxY"].SetValue(1);

					effect.Parameters["minX"].SetValue(_minX);
					effect.Parameters["maxX"].SetValue(_maxX);
				
					dirtyMaxMin = false;
				}

				// A given color is multiplied channel by channel with the sprite's drawing color.
				// Without one, the drawing color alone is the tint.
				var tintToVector = color != null ? CombineColors((Color) color, self.DrawingColor).ToVector4() : self.DrawingColor.ToVector4();
				effect.Parameters["Tint"].SetValue(tintToVector);
				// The offsets are sent on every call because each instance has its own.
				effect.Parameters["offsetX"].SetValue(offsetX);
				effect.Parameters["offsetY"].SetValue(offsetY);
				spriteBatch.End();
				// Sort mode comes from ScaledSpriteBatch.SpriteSortMode, not the fixed Immediate
				// mode used elsewhere.
				spriteBatch.Begin(ScaledSpriteBatch.SpriteSortMode, BlendState.NonPremultiplied, SamplerState.PointClamp, DepthStencilState.Default, RasterizerState.CullNone, effect);
			}
		}

		/// <summary>
		/// Scales each channel of color by the matching tint channel as a fraction of 255. Example:
		/// R 200 with tint R 128 gives (int)(200 × 0.502) = 100. FromNonPremultiplied then
		/// premultiplies by the resulting alpha.
		/// </summary>
		private Color CombineColors(Color color, Color tint) {
			var alpha = (int) (color.A * (tint.A / 255f));
			var r = (int) (color.R * (tint.R / 255f));
			var g = (int) (color.G * (tint.G / 255f));
			var b = (int) (color.B * (tint.B / 255f));
			return Color.FromNonPremultiplied(r, g, b, alpha);
		}

		/// <summary>
		/// The cached ints start at 0, so a real value of 0 counts as already sent until some other
		/// value has been sent first.
		/// </summary>
		private static Texture2D currentTexture;
		
		private static int _spriteTextureWidth;

		private static int _spriteTextureHeight;

		private static int _spriteSourceWidth;

		private static int _spriteSourceHeight;

		private static int _spriteSourceX;

		private static int _spriteSourceY;

		private static int _width;

		private static int _height;

		private static int _numFrames;

		private static int _maskSrcX;

		private static float _offsetX;

		private static float _offsetY;

		private static float _maxX;

		private static float _minX;

	}
}
