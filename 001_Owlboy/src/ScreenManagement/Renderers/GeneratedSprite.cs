using System;
using Owlboy.GameMovements.Movements;
using GamedevUtility;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Owlboy.ScreenManagement.Renderers
{
	/// <summary>
	/// A sprite that is generated through a function.
	/// </summary>
	public class GeneratedSprite : TextureSprite
	{
		/// <summary>
		/// The renderer keeps generation and draw callbacks; this sprite forwards DrawFunction to
		/// it.
		/// </summary>
		private readonly GeneratedSpriteRenderer gsr;

		/// <param name="spriteHandler">spriteHandler handler</param>
		/// <param name="width">Width of this generated sprite.</param>
		/// <param name="height">Height of this generated sprite.</param>
		public GeneratedSprite(SpriteHandler spriteHandler, Action<ScaledSpriteBatch, Sprite, TextureSpriteRenderer> generateFunction, int width, int height) : base(spriteHandler)
		{
			Width = width;
			Height = height;
			SetDestinationRectBounds(width, height);
			SetSourceRectBounds(width, height);
			gsr = new GeneratedSpriteRenderer(spriteHandler, this, width, height);
			gsr.GenerateFunction = generateFunction;
			SpriteRenderer = gsr;
		}

		/// <summary>
		/// Function called when the generated sprite is drawn.
		/// </summary>
		public Action<ScaledSpriteBatch, Sprite, TextureSpriteRenderer> DrawFunction
		{
			get { return gsr.DrawFunction; }
			set { gsr.DrawFunction = value; }
		}
	}

	/// <summary>
	/// The renderer of a generated sprite.
	/// </summary>
	public class GeneratedSpriteRenderer : TextureSpriteRenderer
	{
		private readonly Sprite sprite;
		private int width, height;

		private bool generated;

		public GeneratedSpriteRenderer(SpriteHandler spriteHandler, Sprite sprite, int width, int height) : base(spriteHandler)
		{
			this.sprite = sprite;
			this.width = width;
			this.height = height;
			// Sprite.Layer must already be set here, because the sprite is registered for render
			// target work at construction.
			sprite.Layer.RendertargetModifiedSprites.Add(sprite);

			MoveHelper.SafeChangeOrigin(sprite, 0, 0);

			SourceRect = new Rectangle(0, 0, width, height);
			// The blank texture is created now and filled in later by CreateRenderTargets.
			Texture2D t = TextureHandler.GenerateTexture(width, height, spriteHandler.GameScreen.LoadHandle);

			_texture = new TextureCollection(this, t);
		}

		/// <summary>
		/// The function to call for generating this texture.
		/// </summary>
		public Action<ScaledSpriteBatch, Sprite, TextureSpriteRenderer> GenerateFunction { get; set; }

		/// <summary>
		/// If the function is empty, this will be called.
		/// </summary>
		public Action<ScaledSpriteBatch, Sprite, TextureSpriteRenderer> DrawFunction { get; set; }

		public override void CreateRenderTargets(ScaledSpriteBatch sb, Sprite parent)
		{
			if (!generated)
			{
				// The temporary target is disposed after its pixels are copied into the kept
				// texture.
				using (RenderTarget2D target = new RenderTarget2D(GameInfo.ScreenManager.GraphicsDevice, width, height))
				{
					RenderTarget2D old = SwitchToRenderTarget(sb, target);
					GenerateFunction(sb, sprite, this);
					// Switching back returns the generated target, whose pixels are then read.
					RenderTarget2D generatedTg = SwitchToRenderTarget(sb, old);

					Color[] cl = new Color[generatedTg.Width * generatedTg.Height];
					generatedTg.GetData(cl);
					// The texture was made at width by height, so its size matches the target's
					// pixel count.
					_texture[0].SetData(cl);

					generated = true;
				}
			}
		}

		public override void resizeAndReload()
		{
			generated = false;
		}

		public override void Draw(ScaledSpriteBatch spriteBatch, Sprite parent)
		{
			// Recalculated on every draw so the source rect keeps pointing at the generated
			// texture.
			RecalculateRealSourceRect();

			if (DrawFunction == null)
			{
				base.Draw(spriteBatch, parent);
				return;
			}
			DrawFunction(spriteBatch, parent, this);
		}

		/// <summary>
		/// Marks this sprite as dirty, and on the next render, it will clear and redraw the target.
		/// </summary>
		public void MarkNeedsRedraw()
		{
			// The texture is regenerated the next time CreateRenderTargets runs.
			generated = false;
		}
	}
}
