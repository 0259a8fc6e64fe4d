using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Owlboy.GameMovements;
using Owlboy.GameMovements.Movements;
using GamedevUtility;
using static GamedevUtility.PositionStructExtensions;
using static GamedevUtility.Utility;

namespace Owlboy.ScreenManagement.Renderers
{
	/// <summary>
	/// Draws a sprite from one or more textures stacked vertically, so a source rect whose Y runs
	/// past the first texture's height lands in a later texture.
	/// </summary>
	public class TextureSpriteRenderer : SpriteRenderer
	{
		/*==============Fields===============*/
		//the actual textures of the sprite
		private TextureCollection m_texture;

		//the texture names of the sprite
		public string[] textureName;

		//determines if texture is repeated when drawn
		public bool Repeat;

		//determines if the sprite is recolored. (useful for UI sprites).
		public bool Recolored;

		/// <summary>
		/// The source rect that has been corrected to make sure it is applied to the proper texture (for textures with index value > 0).
		/// </summary>
		protected internal Rectangle realSourceRect;

		/// <summary>
		/// Never assigned here except from another renderer's parent in the clone constructor, so
		/// it starts as null; it is handed to TextureHandler when recoloring.
		/// </summary>
		private TextureSprite parent;

		public readonly SpriteHandler spriteHandler;

		//the texture currently used for drawing
		protected internal Texture2D texture;

		/// <summary>
		/// Was the sprite visible on the last draw call?
		/// </summary>
		public bool IsSpriteVisible { get; protected set; }

		//the index of the texture collection list to be used.
		protected int textureIndex = -1;

		/// <summary>
		/// Use precise position?
		/// </summary>
		public bool Precise = true;
		/*====================================*/

		/*==============Constructors===============*/
		public TextureSpriteRenderer(SpriteHandler spriteHandler)
		{
			this.spriteHandler = spriteHandler;
		}

		/// <summary>
		/// Provide the sprite with its texture(s).
		/// </summary>
		/// <param name="spriteHandler">spriteHandler handler</param>
		/// <param name="texture">Name of the texture as it appears in the sprite folder.</param>
		public TextureSpriteRenderer(SpriteHandler spriteHandler, string texture)
		{
			this.spriteHandler = spriteHandler;
			// Names are stored lower-cased so lookups do not depend on the caller's casing.
			textureName = new string[] { texture.ToLowerInvariant() };
		}

		/// <summary>
		/// Provide the sprite with its texture(s).
		/// </summary>
		/// <param name="spriteHandler">spriteHandler handler</param>
		/// <param name="texture">List of texture names (use content manager notation).</param>
		public TextureSpriteRenderer(SpriteHandler spriteHandler, string[] texture)
		{
			this.spriteHandler = spriteHandler;
			// Lower-cases the caller's array in place and keeps that same array, so later changes
			// by the caller show up here.
			for (int i = 0; i < texture.Length; i++)
			{
				texture[i] = texture[i].ToLowerInvariant();
			}
			textureName = texture;
		}

		/// <summary>
		/// Only used for Dynamically generated sprites directly tied to a texture.
		/// </summary>
		/// <param name="spriteHandler">spriteHandler handler</param>
		/// <param name="texture">the Texture2D object.</param>
		public TextureSpriteRenderer(SpriteHandler spriteHandler, Texture2D texture)
		{
			this.spriteHandler = spriteHandler;
			_texture = new TextureCollection(this, texture);
			// Setting the slot once the collection is full triggers the source rect recalculation
			// for this single texture.
			_texture[0] = texture;
		}

		/// <summary>
		/// Only used for Dynamically generated sprites directly tied to multiple textures.
		/// </summary>
		/// <param name="spriteHandler">spriteHandler handler</param>
		/// <param name="textures">the Texture2D list.</param>
		public TextureSpriteRenderer(SpriteHandler spriteHandler, Texture2D[] textures)
		{
			this.spriteHandler = spriteHandler;
			// The array is kept as given, not copied; with an empty array the collection has no
			// texture to draw.
			_texture = new TextureCollection(this, textures);
		}

		/// <summary>
		/// Retrieves the sprite's texture(s).
		/// </summary>
		/// <param name="textureSpriteRenderer">The parent SpriteRenderer of this texture sprite.</param>
		protected TextureSpriteRenderer(TextureSpriteRenderer textureSpriteRenderer)
		{
			spriteHandler = textureSpriteRenderer.spriteHandler;
			_texture = textureSpriteRenderer._texture;
			// Texture goes through its setter, which reloads every texture by name and replaces
			// the shared collection assigned just above.
			Texture = textureSpriteRenderer.Texture;
			SourceRect = textureSpriteRenderer.SourceRect;
		}

		/// <summary>
		/// Special constructor used by <code>Sprite.Clone()</code>.
		/// </summary>
		/// <param name="spriteHandler">spriteHandler handler</param>
		/// <param name="orig">Sprite to take values from.</param>
		/// <param name="palette">Recoloring Scheme</param>
		/// <param name="newTextureNames">Extra texture names of this image. Does not contain the original textures, they are taken from <paramref name="orig" />.</param>
		public TextureSpriteRenderer(SpriteHandler spriteHandler, TextureSpriteRenderer orig, ColorSwap palette, params string[] newTextureNames)
		{
			this.spriteHandler = spriteHandler;
			parent = orig.parent;
			Recolored = orig.Recolored;
			SourceRect = orig.SourceRect;

			// Textures already loaded on the original are reused as they are; palette recoloring
			// then only touches the extra names.
			TextureCollection oldTexture = orig._texture;
			string[] oldTextureName = orig.textureName;

			_texture = new TextureCollection(this, oldTextureName.Length + newTextureNames.Length);
			textureName = new string[oldTextureName.Length + newTextureNames.Length];

			for (int i = 0; i < oldTextureName.Length; i++)
			{
				textureName[i] = oldTextureName[i];
			}

			for (int i = 0; i < newTextureNames.Length; i++)
			{
				textureName[i + oldTextureName.Length] = newTextureNames[i];
			}

			if (oldTexture != null)
			{
				for (int i = 0; i < oldTexture.Length; i++)
				{
					_texture[i] = oldTexture[i];
				}
			}
			else if (palette == null || Recolored)
			{
				for (int i = 0; i < oldTextureName.Length; i++)
				{
					_texture[i] = TextureHandler.GetTexture(oldTextureName[i], spriteHandler.GameScreen.LoadHandle);
				}
			}
			else
			{
				for (int i = 0; i < oldTextureName.Length; i++)
				{
					// Recoloring yields a new texture name, which replaces the stored name so this
					// sprite refers to the recolored texture.
					_texture[i] = TextureHandler.GetRecoloredTexture(parent, out string newName, textureName[i], palette, spriteHandler.GameScreen.LoadHandle);
					textureName[i] = newName;
				}
			}

			if (palette == null)
			{
				for (int i = oldTextureName.Length; i < textureName.Length; i++)
				{
					_texture[i] = TextureHandler.GetTexture(textureName[i], spriteHandler.GameScreen.LoadHandle);
				}
			}
			else
			{
				for (int i = oldTextureName.Length; i < textureName.Length; i++)
				{
					_texture[i] = TextureHandler.GetRecoloredTexture(parent, out string newName, textureName[i], palette, spriteHandler.GameScreen.LoadHandle);
					textureName[i] = newName;
					// Set inside the loop, so this only becomes true when at least one extra name
					// is given.
					Recolored = true;
				}
			}
		}
		/*==========================================*/

		/// <summary>
		/// Used to assign textures to the sprite.
		/// </summary>
		public override void loadTexture()
		{
			// Textures already present, such as generated ones, are kept and not reloaded by name.
			if (m_texture == null)
			{
				Texture = textureName;
			}
			if (shader != null)
			{
				shader.LoadEffect();
			}
		}

		/// <summary>
		/// Array of all the textures that this sprite has.
		/// Sets <code>textureName</code> to the proper names Overload
		/// </summary>
		public string[] Texture
		{
			get { return textureName; }
			set
			{
				// A null value leaves both the names and the textures unchanged.
				if (value == null) { return; }
				textureName = value;
				// Assigns the field directly, skipping the _texture setter; the recalculation
				// happens when the last slot is filled below.
				m_texture = new TextureCollection(this, value.Length);
				// The length comes from the new collection, which was made from value.Length, so
				// names and slots match one to one.
				for (int i = 0; i < _texture.Length; i++)
				{
					_texture[i] = TextureHandler.GetTexture(value[i], spriteHandler.GameScreen.LoadHandle);
				}
			}
		}

		/*====================Automatic flushing of sprite source rects, when one has been set.====================*/
		/// <summary>
		/// The texture(s) of the sprite
		/// </summary>
		public TextureCollection _texture
		{
			get { return m_texture; }
			set
			{
				m_texture = value;

				// Any texture change recomputes which stacked texture and offset the source rect
				// points to.
				RecalculateRealSourceRect();
			}
		}

		/// <summary>
		/// Has this sprite non-null texture?
		/// </summary>
		public bool HasTexture { get { return m_texture != null; } }
		/*================================================*/

		/*========Sprite src rect stored in this class for extra control==========*/
		private Rectangle m_sourceRect;

		/// <summary>
		/// The sprite image's width.
		/// </summary>
		public int Width { get { return SourceRect.Width; } set { SetSourceRectWidth(value); } }

		/// <summary>
		/// The sprite image's height.
		/// </summary>
		public int Height { get { return SourceRect.Height; } set { SetSourceRectHeight(value); } }

		/// <summary>
		/// Source Rectangle of the texture on the actual texture map. (X, Y, W, H)
		/// </summary>
		public Rectangle SourceRect
		{
			get { return m_sourceRect; }
			set
			{
				m_sourceRect = value;

				RecalculateRealSourceRect();
			}
		}

		/// <summary>
		/// Adds an amount to the source rectangle's width.
		/// </summary>
		/// <param name="w">Amount to add to the source rectangle's width.</param>
		public void AddSourceRectWidth(int w)
		{
			// Every source rect change must go through RecalculateRealSourceRect, or drawing uses
			// a stale texture and offset.
			m_sourceRect.Width += w;
			RecalculateRealSourceRect();
		}

		/// <summary>
		/// Adds an amount to the source rectangle's height.
		/// </summary>
		/// <param name="h">Amount to add to the source rectangle's height.</param>
		public void AddSourceRectHeight(int h)
		{
			m_sourceRect.Height += h;
			RecalculateRealSourceRect();
		}

		/// <summary>
		/// Adds an amount to the source rectangle's x.
		/// </summary>
		/// <param name="x">Amount to add to the source rectangle's x.</param>
		public void AddSourceRectX(int x)
		{
			m_sourceRect.X += x;
			RecalculateRealSourceRect();
		}

		/// <summary>
		/// Adds an amount to the source rectangle's y.
		/// </summary>
		/// <param name="y">Amount to add to the source rectangle's y.</param>
		public void AddSourceRectY(int y)
		{
			m_sourceRect.Y += y;
			RecalculateRealSourceRect();
		}

		/// <summary>
		/// Assign a new value for the width source rectangle's.
		/// </summary>
		/// <param name="w">The width value to be assigned to the source rectangle.</param>
		public void SetSourceRectWidth(int w)
		{
			m_sourceRect.Width = w;
			RecalculateRealSourceRect();
		}

		/// <summary>
		/// Assign a new value for the height source rectangle's.
		/// </summary>
		/// <param name="h">The height value to be assigned to the source rectangle.</param>
		public void SetSourceRectHeight(int h)
		{
			m_sourceRect.Height = h;
			RecalculateRealSourceRect();
		}

		/// <summary>
		/// Assign a new value for the x source rectangle's.
		/// </summary>
		/// <param name="x">The x value to be assigned to the source rectangle.</param>
		public void SetSourceRectX(int x)
		{
			m_sourceRect.X = x;
			RecalculateRealSourceRect();
		}

		/// <summary>
		/// Assign a new value for the y source rectangle's.
		/// </summary>
		/// <param name="y">The y value to be assigned to the source rectangle.</param>
		public void SetSourceRectY(int y)
		{
			m_sourceRect.Y = y;
			RecalculateRealSourceRect();
		}

		/// <summary>
		/// Assign a new value for both the width and the height source rectangle's.
		/// </summary>
		/// <param name="w">The width value to be assigned to the source rectangle.</param>
		/// <param name="h">The height value to be assigned to the source rectangle.</param>
		public void SetSourceRectBounds(int w, int h)
		{
			m_sourceRect.Width = w;
			m_sourceRect.Height = h;
			RecalculateRealSourceRect();
		}

		/// <summary>
		/// Assign a new value for both, the x and the y source rectangle's.
		/// </summary>
		/// <param name="x">The x value to be assigned to the source rectangle.</param>
		/// <param name="y">The y value to be assigned to the source rectangle.</param>
		public void SetSourceRectPos(int x, int y)
		{
			m_sourceRect.X = x;
			m_sourceRect.Y = y;
			RecalculateRealSourceRect();
		}
		/*=======================================================================*/

		/*===========Recalculate source Rectangle===========*/
		/// <summary>
		/// works out the source rect based on the given parameters
		/// </summary>
		protected void RecalculateRealSourceRect()
		{
			// Without textures, textureIndex stays -1, which makes Draw try again later.
			if (_texture != null)
			{
				// Restarts from the first texture each time, so the result depends only on the
				// current SourceRect.
				textureIndex = 0;
				realSourceRect = SourceRect;
				//find the texture that has the part of the texture we want
				if (textureIndex >= 0 && textureIndex < _texture.Length)
					texture = _texture[textureIndex];
				else
					texture = null;
				// With Repeat on, the first texture is always used and Y is left as it is, since
				// wrap sampling tiles it.
				if (!Repeat)
					while (texture != null && realSourceRect.Y >= texture.Height)
					{
						// For example, two textures 64 high and SourceRect.Y 100 give index 1 and
						// realSourceRect.Y 36.
						realSourceRect.Y -= texture.Height;
						// If Y runs past every texture, texture becomes null.
						textureIndex++;
						if (textureIndex >= 0 && textureIndex < _texture.Length)
							texture = _texture[textureIndex];
						else
							texture = null;
					}
			}
		}
		/*==================================================*/

		/*===================Renderer Functions============*/

		public CroppedTexture CurrentTexture
		{
			get
			{
				int index = 0;
				// A local copy, so reading this property never changes the realSourceRect field.
				Rectangle realSourceRect = new Rectangle(SourceRect.X, SourceRect.Y, SourceRect.Width, SourceRect.Height);
				//find the texture that has the part of the texture we want
				while (realSourceRect.Y >= _texture[index].Height)
				{
					realSourceRect.Y -= _texture[index].Height;
					// With Repeat on the index stays 0 and Y is reduced modulo the first texture's
					// height by repeated subtraction.
					if (!Repeat)
						++index;
				}
				//create it 
				return new CroppedTexture(_texture[index], realSourceRect);
			}
		}

		/// <summary>
		/// Recolors all the textures of this image.
		/// </summary>
		/// <param name="palette">ColorSwap scheme to apply</param>
		public void RecolorTextures(ColorSwap palette)
		{
			// Only one recolor is ever applied; later calls do nothing even with another palette.
			if (Recolored) { return; }

			if (_texture == null)
			{
				loadTexture();
			}
			// A null or empty palette still reloads the plain textures and marks the sprite as
			// recolored.
			if (palette != null && palette.FromColors.Count > 0)
			{
				for (int i = 0; i < _texture.Length; i++)
				{
					_texture[i] = TextureHandler.GetRecoloredTexture(parent, out string newName, textureName[i], palette, spriteHandler.GameScreen.LoadHandle);
					textureName[i] = newName;
				}
			}
			else
			{
				for (int i = 0; i < _texture.Length; i++)
				{
					_texture[i] = TextureHandler.GetTexture(textureName[i], spriteHandler.GameScreen.LoadHandle);
				}
			}
			Recolored = true;
		}

		/// <summary>
		/// draws the texture
		/// </summary>
		/// <param name="spriteBatch">spriteBatch to draw on</param>
		/// <param name="parent">Sprite associated with the spriteRenderer</param>
		public override void Draw(ScaledSpriteBatch spriteBatch, Sprite parent)
		{
			// The result is kept so callers can see whether the last draw was culled.
			IsSpriteVisible = spriteBatch.IsSpriteVisible(parent, ref spriteBatch.Camera.LayerAdjustedViewRect);
			if (!IsSpriteVisible) return;

			// Renderers whose textures arrive late still have textureIndex -1 here, so the mapping
			// is computed on first draw.
			if (textureIndex == -1)
				RecalculateRealSourceRect();

			if (Repeat)
			{
				// Tiling needs wrap sampling, so the batch is restarted with PointWrap just for
				// this sprite.
				spriteBatch.End();
				spriteBatch.Begin(ScaledSpriteBatch.SpriteSortMode, BlendState.NonPremultiplied, SamplerState.PointWrap, DepthStencilState.Default, RasterizerState.CullNone);

				if (shader != null && shader.Active)
				{
					shader.BeginEffect(spriteBatch, null);
					DrawSprite(spriteBatch, parent);
					shader.EndEffect(spriteBatch, parent.Layer);
				}
				else
				{
					DrawSprite(spriteBatch, parent);
				}

				// Restoring the layer's shader after the restart, because End/Begin dropped the
				// effect that was active for the layer.
				if (parent.Layer != null && parent.Layer.LayerShader != null)
				{
					spriteBatch.End();
					spriteBatch.Begin(ScaledSpriteBatch.SpriteSortMode, BlendState.NonPremultiplied, SamplerState.PointClamp, DepthStencilState.Default, RasterizerState.CullNone);
					parent.Layer.LayerShader.BeginEffect(spriteBatch, null);
					return;
				}
				else
				{
					// Goes back to PointClamp, which the rest of the layer is assumed to use.
					spriteBatch.End();
					spriteBatch.Begin(ScaledSpriteBatch.SpriteSortMode, BlendState.NonPremultiplied, SamplerState.PointClamp, DepthStencilState.Default, RasterizerState.CullNone);
				}

				return;
			}

			if (shader != null && shader.Active)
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
			IsSpriteVisible = spriteBatch.IsSpriteVisible(parent, ref spriteBatch.Camera.LayerAdjustedViewRect);
			if (!IsSpriteVisible) return;

			if (textureIndex == -1)
				RecalculateRealSourceRect();

			// Captured once so the batch is restored even if Repeat changes during drawing.
			bool repeatAppliedToSpriteBatch = Repeat;
			if (repeatAppliedToSpriteBatch)
			{
				spriteBatch.End();
				spriteBatch.Begin(ScaledSpriteBatch.SpriteSortMode, BlendState.NonPremultiplied, SamplerState.PointWrap, DepthStencilState.Default, RasterizerState.CullNone);
			}

			if (shader != null && shader.Active)
			{
				shader.BeginEffectTinted(spriteBatch, null, tint);
				DrawSprite(spriteBatch, parent, tint);
				shader.EndEffect(spriteBatch, parent.Layer);
			}
			else
			{
				DrawSprite(spriteBatch, parent, tint);
			}

			if (repeatAppliedToSpriteBatch)
			{
				spriteBatch.End();
				spriteBatch.Begin(ScaledSpriteBatch.SpriteSortMode, BlendState.NonPremultiplied, SamplerState.PointClamp, DepthStencilState.Default, RasterizerState.CullNone);
			}
		}

		protected void DrawSprite(ScaledSpriteBatch spriteBatch, Sprite parent)
		{
			// Despite its name, this is true when precise positions are turned off globally;
			// either that or Precise being false falls back to integer rect drawing.
			bool usePreciseDrawing = !GraphicsInfo.PrecisePositions;
			if (!Precise || usePreciseDrawing)
			{
				Rectangle destinationRect = new Rectangle(parent.DestinationRect.X + parent.offsetX, parent.DestinationRect.Y + parent.offsetY, parent.DestinationRect.Width, parent.DestinationRect.Height);
				spriteBatch.Draw(texture, destinationRect, realSourceRect, parent.DrawingColor, parent.angle, parent.origin, parent.flipped, 0f);
			}
			else if (Repeat)
			{
				Rectangle destinationRect = new Rectangle(parent.DestinationRect.X + parent.offsetX, parent.DestinationRect.Y + parent.offsetY, parent.DestinationRect.Width, parent.DestinationRect.Height);
				Vector2 destinationPos = new Vector2(destinationRect.X, destinationRect.Y);
				// Position-based drawing at scale 1 draws the source rect at its own size, which
				// lets a wide source rect tile with wrap sampling.
				spriteBatch.Draw(texture, destinationPos, realSourceRect, parent.DrawingColor, parent.angle, parent.origin, 1f, parent.flipped, 0f);
			}
			else
			{
				Vector2 rect = parent.PrecisePos.WithOffset(parent.offsetX, parent.offsetY);
				int width = parent.DestinationRect.Width;
				int height = parent.DestinationRect.Height;
				spriteBatch.PreciseDraw(texture, rect, width, height, realSourceRect, parent.DrawingColor, parent.angle, parent.origin, parent.flipped);
			}

			DrawSpriteID(spriteBatch, parent);
		}

		protected void DrawSprite(ScaledSpriteBatch spriteBatch, Sprite parent, Color tint)
		{
			Rectangle destinationRect = new Rectangle(parent.DestinationRect.X + parent.offsetX, parent.DestinationRect.Y + parent.offsetY, parent.DestinationRect.Width, parent.DestinationRect.Height);
			// The tint's alpha and the sprite's Alpha multiply; for example tint A 128 and Alpha
			// 0.5 give about 0.25, so 64.
			float alpha = (tint.A / 255f) * parent.Alpha;
			// Each channel is the product scaled back to 0–255; for example 255 × 128 / 255 = 128.
			Color color = new Color(tint.R * parent.Tint.R / 255, tint.G * parent.Tint.G / 255, tint.B * parent.Tint.B / 255, (int)(alpha * 255));

			bool usePreciseDrawing = !GraphicsInfo.PrecisePositions;
			if (!Precise || usePreciseDrawing)
			{
				spriteBatch.Draw(texture, destinationRect, realSourceRect, color, parent.angle, parent.origin, parent.flipped, 0f);
			}
			else if (Repeat)
			{
				Vector2 destinationPos = new Vector2(destinationRect.X, destinationRect.Y);
				spriteBatch.Draw(texture, destinationPos, realSourceRect, color, parent.angle, parent.origin, 1f, parent.flipped, 0f);
			}
			else
			{
				Vector2 rect = parent.PrecisePos.WithOffset(parent.offsetX, parent.offsetY);
				int width = parent.DestinationRect.Width;
				int height = parent.DestinationRect.Height;
				spriteBatch.PreciseDraw(texture, rect, width, height, realSourceRect, color, parent.angle, parent.origin, parent.flipped);
			}
		}

		public virtual void DrawSprite(ScaledSpriteBatch spriteBatch, Sprite parent, int xOffset, int yOffset, Color tint)
		{
			// The offset is applied to the sprite for this one draw and then removed; an exception
			// in the draw leaves it applied.
			parent.offsetX += xOffset;
			parent.offsetY += yOffset;
			DrawSprite(spriteBatch, parent, tint);
			parent.offsetX -= xOffset;
			parent.offsetY -= yOffset;
		}

		public void DrawSpriteAtPosition(ScaledSpriteBatch spriteBatch, Sprite parent, int posX, int posY, Color tint)
		{
			//Work out x and y offset
			int xOffset = posX - parent.X;
			// Turns an absolute position into an offset from where the sprite already is.
			int yOffset = posY - parent.Y;
			DrawSprite(spriteBatch, parent, xOffset, yOffset, tint);
		}

		public virtual void DrawSprite(ScaledSpriteBatch spriteBatch, Sprite parent, int xOffset, int yOffset)
		{
			parent.offsetX += xOffset;
			parent.offsetY += yOffset;
			DrawSprite(spriteBatch, parent);
			parent.offsetX -= xOffset;
			parent.offsetY -= yOffset;
		}

		public void DrawSpriteAtPosition(ScaledSpriteBatch spriteBatch, Sprite parent, int posX, int posY)
		{
			//Work out x and y offset
			int xOffset = posX - parent.X;
			int yOffset = posY - parent.Y;

			if (textureIndex == -1)
				RecalculateRealSourceRect();

			//Draw it
			DrawSprite(spriteBatch, parent, xOffset, yOffset);
		}

		public RenderTarget2D SwitchToRenderTarget(ScaledSpriteBatch spriteBatch, RenderTarget2D renderTarget, BlendState blendState)
		{
			spriteBatch.End();

			// Only the first bound target is saved; with the back buffer bound the binding's
			// RenderTarget is null, so null comes back.
			RenderTargetBinding previous = spriteBatch.GraphicsDevice.GetRenderTargets().FirstOrDefault();
			RenderTarget2D previousRenderTarget = (RenderTarget2D)previous.RenderTarget;

			// The batch was ended first so queued draws go to the old target before the switch.
			spriteBatch.GraphicsDevice.SetRenderTarget(renderTarget);
			spriteBatch.Begin(ScaledSpriteBatch.SpriteSortMode, blendState, SamplerState.PointClamp, DepthStencilState.Default, RasterizerState.CullNone);

			return previousRenderTarget;
		}

		public RenderTarget2D SwitchToRenderTarget(ScaledSpriteBatch spriteBatch, RenderTarget2D renderTarget)
		{
			return SwitchToRenderTarget(spriteBatch, renderTarget, BlendState.AlphaBlend);
		}

		[Obsolete]
		public void UnsafeDrawSprite(ScaledSpriteBatch spriteBatch, Rectangle destRect, Rectangle sourceRect, Color drawingColor, Vector2 origin, float angle, SpriteEffects flipped)
		{
			spriteBatch.Draw(texture, destRect, sourceRect, drawingColor, angle, origin, flipped, 0);
		}

		public void DrawRectangleFilled(ScaledSpriteBatch spriteBatch, Rectangle rect, Color color)
		{
			spriteBatch.Draw(TextureHandler.GetTexture("white", spriteHandler.GameScreen.LoadHandle), rect, color);
		}
		/*=================================================*/

		/*===========Render Debug Function=============*/
		/// <summary>
		/// Draws the Sprite ID if the game info says so.
		/// </summary>
		/// <param name="spriteBatch">The actual SpriteBatch</param>
		/// <param name="parent">The sprite it is drawn on</param>
		protected void DrawSpriteID(ScaledSpriteBatch spriteBatch, Sprite parent)
		{
			// The sprite ID is drawn only when the flag is on and the ID is not blank.
			if (GameInfo.DrawSpriteIDs && !string.IsNullOrWhiteSpace(parent.spriteID))
				BitmapFonts.PaddedFloatFont.DrawOnMap(spriteBatch, parent.spriteID, new Vector2(parent.X, parent.Y), Color.White, 1f, int.MaxValue);

			// The cursor position is shown only under the sprite with ID "Arrow", 16 pixels below
			// it.
			if (GameInfo.DrawCursorPosition && parent.spriteID == "Arrow")
			{
				Point mousePoint = Input.adjustedMousePos.AsPoint();
				string pointMessage = mousePoint.X + ", " + mousePoint.Y;
				BitmapFonts.PaddedFloatFont.DrawOnMap(spriteBatch, pointMessage, new Vector2(parent.X, parent.Y + 16), Color.White, 1f, int.MaxValue);
			}

		}

		/// <summary>
		/// Draws the collision rectangle if the game info says so.
		/// </summary>
		/// <param name="spriteBatch">The actual SpriteBatch</param>
		/// <param name="parent">The sprite it is drawn on</param>
		[System.Diagnostics.Conditional("DEBUG")]
		protected void DrawCollisionRect(ScaledSpriteBatch spriteBatch, Sprite parent)
		{
			if (GameInfo.DrawCollisionRects)
			{
				Gravity g = parent.GetAnimator<Gravity>();
				if (g != null)
				{
					Rectangle calcBot = new Rectangle(g.detectorBottom.X + parent.X, g.detectorBottom.Y + parent.Y, g.detectorBottom.Width, g.detectorBottom.Height);
					Rectangle calcLeft = new Rectangle(g.detectorLeft.X + parent.X, g.detectorLeft.Y + parent.Y, g.detectorLeft.Width, g.detectorLeft.Height);
					Rectangle calcRight = new Rectangle(g.detectorRight.X + parent.X, g.detectorRight.Y + parent.Y, g.detectorRight.Width, g.detectorRight.Height);
					Rectangle calcTop = new Rectangle(g.detectorTop.X + parent.X, g.detectorTop.Y + parent.Y, g.detectorTop.Width, g.detectorTop.Height);
					spriteBatch.Draw(TextureHandler.GetTexture("white", spriteHandler.GameScreen.LoadHandle), calcBot, Color.Yellow);
					spriteBatch.Draw(TextureHandler.GetTexture("white", spriteHandler.GameScreen.LoadHandle), calcLeft, Color.Yellow);
					spriteBatch.Draw(TextureHandler.GetTexture("white", spriteHandler.GameScreen.LoadHandle), calcRight, Color.Yellow);
					spriteBatch.Draw(TextureHandler.GetTexture("white", spriteHandler.GameScreen.LoadHandle), calcTop, Color.Yellow);
				}
				// The collision rect is drawn in translucent pink over the detectors.
				spriteBatch.Draw(TextureHandler.GetTexture("black", spriteHandler.GameScreen.LoadHandle), parent.collisionRect, new Color(255, 128, 128, 128));
			}
			return;
		}

		[System.Diagnostics.Conditional("DEBUG")]
		protected void DrawObstacleCollisions(ScaledSpriteBatch spriteBatch, Sprite parent)
		{
			if (GameInfo.DrawCollisionRects)
			{
				if (parent.ObstacleCollisionList != null && parent.ObstacleEnabled)
				{
					for (int i = 0; i < parent.ObstacleCollisionList.Length; i++)
					{
						Rectangle rect = new Rectangle(parent.X + parent.ObstacleCollisionList[i].X, parent.Y + parent.ObstacleCollisionList[i].Y, parent.ObstacleCollisionList[i].Width, parent.ObstacleCollisionList[i].Height);
						spriteBatch.Draw(TextureHandler.GetTexture("white", spriteHandler.GameScreen.LoadHandle), rect, new Color(255, 255, 64, 128));
					}
				}
			}
		}

		[System.Diagnostics.Conditional("DEBUG")]
		protected void DrawRealDestinationRects(ScaledSpriteBatch spriteBatch, Sprite parent)
		{
			if (GameInfo.DrawRealDestinationRects)
			{
				Rectangle rect = parent.RealDestRect;
				spriteBatch.Draw(TextureHandler.GetTexture("white", spriteHandler.GameScreen.LoadHandle), rect, new Color(255, 255, 64, 128));
			}
		}

		[System.Diagnostics.Conditional("DEBUG")]
		protected void DrawOrigin(ScaledSpriteBatch spriteBatch, Sprite parent)
		{
			if (GameInfo.DrawOrigins)
			{
				Point origin = parent.Position;
				spriteBatch.Draw(TextureHandler.GetTexture("white", spriteHandler.GameScreen.LoadHandle), new Rectangle(origin.X - 2, origin.Y - 2, 4, 4), new Color(255, 120, 120, 255));
			}
		}
		/*=============================================*/

		/*==========TextureCollection Object==========*/
		public class TextureCollection
		{
			private Texture2D[] _texture;
			private TextureSpriteRenderer renderer;

			public TextureCollection(TextureSpriteRenderer renderer, Texture2D[] _texture)
			{
				this.renderer = renderer;
				this._texture = _texture;
			}

			public TextureCollection(TextureSpriteRenderer renderer, Texture2D texture)
				: this(renderer, new Texture2D[] { texture })
			{
			}

			public TextureCollection(TextureSpriteRenderer renderer, int length)
				: this(renderer, new Texture2D[length])
			{
			}

			/// <summary>
			/// index the array of textures
			/// </summary>
			/// <param name="index">index of the texture we want</param>
			/// <returns>texture we are looking for</returns>
			public Texture2D this[int index]
			{
				get { return _texture[index]; }
				set
				{
					_texture[index] = value;

					// Recalculation waits until the last slot is filled, so a collection filled in
					// order is measured once all textures exist.
					if (_texture[Length - 1] != null)
						renderer.RecalculateRealSourceRect();
				}
			}

			/// <summary>
			/// Returns the texture at the index if index is >= 0 and &lt; Length; otherwise an empty GamedevUtility.Option. For safety.
			/// </summary>
			public Option<Texture2D> GetMaybe(int index)
			{
				// Indexes out of range give an empty Option instead of throwing.
				if (index < 0 || index >= _texture.Length)
					return default(Option<Texture2D>);
				return _texture[index];
			}

			public int Length
			{
				get { return _texture.Length; }
			}

			public Texture2D[] Textures
			{
				// Returns the inner array itself, so writing into it skips the recalculation done
				// by the indexer.
				get { return _texture; }
			}
		}
		/*============================================*/
	}
	public class SpriteDrawException : Exception
	{
		public SpriteDrawException(TextureSpriteRenderer render, Exception e) : base("Failure to draw a sprite.", e) { }
	}
}
