/*
 * A texture renderer whose drawing is supplied from outside as a delegate. Draw and DrawTinted
 * both call the same drawFunction with the sprite batch, the sprite and this renderer, so this
 * class does not apply the tint argument. The optional CreateRenderTargetFunction is called for
 * render-target setup when set; otherwise that step does nothing. The base is built from the
 * parent sprite's existing TexRenderer.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using GamedevUtility;
using Owlboy.GameMovements.BulletMovements;
using Owlboy.GameMovements.PlayerMovements;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Renderers;
using Owlboy.Shaders;

namespace Owlboy.GameMovements.Movements
{
public class GenericRenderer : TextureSpriteRenderer
{
	public GenericRenderer(TextureSprite parent, Action<ScaledSpriteBatch, Sprite, TextureSpriteRenderer> drawFunction) : base(parent.TexRenderer)
	{
		this.drawFunction = drawFunction;
	}

	public Action<ScaledSpriteBatch, Sprite, TextureSpriteRenderer> CreateRenderTargetFunction { get; set; }

	public override void CreateRenderTargets(ScaledSpriteBatch sb, Sprite parent)
	{
		if (CreateRenderTargetFunction != null)
		{
			CreateRenderTargetFunction(sb, parent, this);
		}
	}

	public override void Draw(ScaledSpriteBatch spriteBatch, Sprite parent)
	{
		// A textureIndex of -1 makes the real source rectangle be recomputed before every draw,
		// before the delegate can read it through the renderer argument.
		if (textureIndex == -1)
		{
			RecalculateRealSourceRect();
		}
		drawFunction(spriteBatch, parent, this);
	}

	public override void DrawTinted(ScaledSpriteBatch spriteBatch, Sprite parent, Color tint)
	{
		if (textureIndex == -1)
		{
			RecalculateRealSourceRect();
		}
		drawFunction(spriteBatch, parent, this);
	}

	private readonly Action<ScaledSpriteBatch, Sprite, TextureSpriteRenderer> drawFunction;
}
}
