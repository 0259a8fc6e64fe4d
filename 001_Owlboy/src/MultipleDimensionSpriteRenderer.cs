/*
 * Draws one frame chosen from a sequence of sprite sheets as if they were one tall sheet. The base
 * SourceRect is read as a column and row, counted in the first sprite's frame size. The row is
 * then walked down through each texture of each sprite in turn, which yields the real texture and
 * source rectangle. Draw and DrawTinted recompute that result before every draw. They then pass
 * it, with that sprite's size and origin, to the batch, wrapped in the shader when one is active.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Owlboy.ScreenManagement.Renderers;
using Owlboy;

namespace Owlboy
{
	/// <summary>
	/// A Hack of a renderer.
	/// </summary>
	class MultipleDimensionSpriteRenderer : TextureSpriteRenderer
	{
		/// <summary>
		/// Sheets in walking order; each one's SpriteRenderer must be a TextureSpriteRenderer,
		/// since its texture array is read directly.
		/// </summary>
		readonly TextureSprite[] sprites;
		
		Rectangle currentSourceRect;
		Texture2D textureToDraw = null;
		Vector2 currentOrigin;
		/// <summary>
		/// The destination size comes from the sprite the frame was found in, not from the parent's
		/// DestinationRect.
		/// </summary>
		int destWidth;
		int destHeight;
		
		public MultipleDimensionSpriteRenderer(SpriteHandler spriteHandler, params TextureSprite[] sprites) : base(spriteHandler)
		{
			// Base texture and name are taken from the first sprite, so at least one sprite must
			// be passed or sprites[0] throws.
			this.sprites = sprites;
			
			_texture = sprites[0].TexRenderer._texture;
			textureName = sprites[0].TexRenderer.textureName;
		}
		
		public Texture2D TextureToDraw { get { return textureToDraw; } }
		
		public Rectangle CurrentSourceRect { get { return currentSourceRect; } }
		
		void CalculateDrawInformation()
		{
			int traverseWorldLevel = 0;
			int traversePosition = 0;
			int textureIndex = 0;
			
			int firstWidth = sprites[0].Width;
			int firstHeight = sprites[0].Height;
			
			// Column and row are counted in the first sprite's frame size, e.g. SourceRect.Y 160
			// with height 32 gives row 5.
			int xOff = SourceRect.X / firstWidth;
			int yOff = SourceRect.Y / firstHeight;
			
			var currentSprite = sprites[traverseWorldLevel];
			var currentRenderer = ((TextureSpriteRenderer)currentSprite.SpriteRenderer);
			var renderSpriteHeight = currentSprite.Height;
			
			var traverseTexture2d = currentRenderer._texture[textureIndex];
			var traverseTextureHeight = traverseTexture2d.Height;
			// Traverse to the right Y offset.
			while (yOff-- > 0)
			{
				// Each row step adds the current sprite's height, and the remainder past a
				// texture's height carries into the next texture, then into the next sprite. With
				// height 32 and textures 128 high, row 5 reaches 128 on the fourth step, which
				// gives position 0 in texture 1, and it ends at Y 32 there.
				traversePosition += renderSpriteHeight;
				if (traversePosition >= traverseTextureHeight)
				{
					traversePosition = traversePosition - traverseTextureHeight;
					textureIndex++;
					if (textureIndex == currentRenderer._texture.Length)
					{
						// Walking past the last sprite throws, so the row must lie within the
						// combined height of all sheets.
						traverseWorldLevel++;
						currentSprite = sprites[traverseWorldLevel];
						currentRenderer = ((TextureSpriteRenderer)currentSprite.SpriteRenderer);
						renderSpriteHeight = currentSprite.Height;
						textureIndex = 0;
					}
					traverseTexture2d = currentRenderer._texture[textureIndex];
					traverseTextureHeight = traverseTexture2d.Height;
				}
			}
			
			// The column is scaled by the width of the sprite reached, which may differ from the
			// first sprite's width.
			var xOffset = xOff * currentSprite.Width;
			
			var currentWidth = currentSprite.Width;
			var currentHeight = currentSprite.Height;
			
			destWidth = currentWidth;
			destHeight = currentHeight;
			
			textureToDraw = traverseTexture2d;
			currentOrigin = currentSprite.origin;
			currentSourceRect = new Rectangle(xOffset, traversePosition, currentWidth, currentHeight);
		}
		
		/// <summary>
		/// Draws the sprite.
		/// </summary>
		/// <param name="spriteBatch">The SpriteBatch that renders the sprite.</param>
		/// <param name="parent">The Sprite that's drawing this shape.</param>
		public override void Draw(ScaledSpriteBatch spriteBatch, Sprite parent)
		{
			// Recomputed on every call, so a changed SourceRect is used on the same draw.
			CalculateDrawInformation();
			if (shader != null && shader.Active == true)
			{
				shader.BeginEffect(spriteBatch, null);
				DrawSprite(spriteBatch, parent);
				shader.EndEffect(spriteBatch, parent.Layer);
			}
			else
			{
				DrawSprite(spriteBatch, parent);
			}
		}
		
		public override void DrawTinted(ScaledSpriteBatch spriteBatch, Sprite parent, Color tint)
		{
			CalculateDrawInformation();
			if (shader != null && shader.Active == true)
			{
				shader.BeginEffect(spriteBatch, null);
				DrawSpriteTinted(spriteBatch, parent, tint);
				shader.EndEffect(spriteBatch, parent.Layer);
			}
			else
			{
				DrawSpriteTinted(spriteBatch, parent, tint);
			}
		}
		
		void DrawSprite(ScaledSpriteBatch spriteBatch, Sprite parent)
		{
			var destRect = new Rectangle(parent.DestinationRect.X + parent.offsetX,
			                             parent.DestinationRect.Y + parent.offsetY,
			                             destWidth,
			                             destHeight);
				
			spriteBatch.Draw(textureToDraw, destRect, currentSourceRect, parent.DrawingColor, parent.angle, currentOrigin, parent.flipped, 0);
		}
		
		void DrawSpriteTinted(ScaledSpriteBatch spriteBatch, Sprite parent, Color tint)
		{
			var destRect = new Rectangle(parent.DestinationRect.X + parent.offsetX,
			                             parent.DestinationRect.Y + parent.offsetY,
			                             destWidth,
			                             destHeight);

            // Alpha multiplies the tint's alpha by the parent's Alpha, e.g. A 255 and Alpha 0.5
            // give (int)127.5 = 127. Each colour channel multiplies tint by parent tint over 255,
            // so 128 and 128 give 64.
            float otherAlpha = (tint.A / 255f) * parent.Alpha;

            Color combined = new Color(tint.R * parent.Tint.R / 255,
                                       tint.G * parent.Tint.G / 255,
                                       tint.B * parent.Tint.B / 255,
                                       (int)(otherAlpha * 255));

            spriteBatch.Draw(textureToDraw, destRect, currentSourceRect, combined, parent.angle, currentOrigin, parent.flipped, 0);
		}
		
		public override void DrawSprite(ScaledSpriteBatch spriteBatch, Sprite parent, int xOffset, int yOffset)
		{
			// Moves the parent only for this draw and moves it back afterwards, so the sprite
			// keeps its own position.
			parent.X += xOffset;
			parent.Y += yOffset;
			Draw(spriteBatch, parent);
			parent.X -= xOffset;
			parent.Y -= yOffset;
		}
	}
}
