/*
 * Renders the darkness overlay. CreateRenderTargets fills an offscreen target with white. It then
 * draws registered lights with a per-channel minimum blend, draws darkness sprites normally and
 * restores the previously bound target. Draw lays that texture over the screen at the camera's
 * top-left through the "subtractLight" shader, coloured by the parent sprite's drawing colour.
 * DarknessControlMovement creates this renderer, forwards source registration to it and writes
 * currentDarknessAlpha on each update.
 */
using Owlboy.GameMovements.Movements;
using Owlboy.LightMovements;
using Owlboy.LightSystem.LightSources;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Renderers;
using Owlboy.Shaders;
using System;
using System.Collections.Generic;
using System.Linq;
using GamedevUtility;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace Owlboy.LightMovements
{
	public class DarknessRender : TextureSpriteRenderer
	{
		/// <summary>
		/// The screen rectangle grown by 20 on every side. For example, 1280×720 becomes X -20, Y
		/// -20, width 1320, height 760.
		/// </summary>
		public Rectangle OuterBoundary;
		private List<LightSource> lightSources;
		private List<DarknessSource> darknessSources;

		// ReSharper disable once InconsistentNaming
		protected RenderTarget2D tempRenderTarget;

		/// <summary>
		/// Created at a fixed 1285×725 and rebuilt only when missing, lost or disposed.
		/// </summary>
		RenderTarget2D renderTarget;
		protected Texture2D textureTarget;

		Effect lightShader;
		public float currentDarknessAlpha;

		protected BlendState lightBlend;

		DarknessControlMovement darknessControl;
		
		Level level;

		public DarknessRender(Level level, DarknessControlMovement darknessControl) : base(level.sprites)
		{
			this.level = level;
			darknessControl.self.Layer.RendertargetModifiedSprites.Add(darknessControl.self);
			textureName = new[] {"white"};
			// ReSharper disable once VirtualMemberCallInContructor
			lightShader = TextureHandler.GetShader("subtractLight", level.sprites.GameScreen.LoadHandle);

			lightSources = new List<LightSource>();
			darknessSources = new List<DarknessSource>();

			// With Min on every channel, a light can only lower the white fill. Overlapping lights
			// keep the lowest value instead of adding up.
			lightBlend = new BlendState
			{
				AlphaBlendFunction = BlendFunction.Min,
				AlphaSourceBlend = Blend.One,
				AlphaDestinationBlend = Blend.One,

				ColorBlendFunction = BlendFunction.Min,
				ColorSourceBlend = Blend.One,
				ColorDestinationBlend = Blend.One
			};  

			this.darknessControl = darknessControl;
		}
		
		public void AddDarknessSource(DarknessSource darkness)
		{
			darknessSources.Add(darkness);
		}

		/// <summary>
		/// Duplicates are allowed here, and Remove drops only one occurrence.
		/// </summary>
		public void RemoveDarknessSource(DarknessSource darkness)
		{
			darknessSources.Remove(darkness);
		}
		
		/// <summary>
		/// Adding the same light twice is ignored.
		/// </summary>
		public void AddLightSource(LightSource light)
		{
			if (!lightSources.Contains(light))
				lightSources.Add(light);
		}

		public void RemoveLightSource(LightSource light)
		{
			if (lightSources.Contains(light))
				lightSources.Remove(light);
		}

		public override void CreateRenderTargets(ScaledSpriteBatch sb, Sprite parent)
		{
			var cam = level.cam;
			var screenWidth = cam.getRealScreenWidth();
			var screenHeight = cam.getRealScreenHeight();

			OuterBoundary = new Rectangle(0, 0, screenWidth, screenHeight);
			OuterBoundary.Inflate(20, 20); // this makes sure there is a 20px wide area around the rectangle

			var device = sb.GraphicsDevice;
			// With nothing bound, FirstOrDefault yields a default binding whose RenderTarget is
			// null. The later SetRenderTarget(null) then returns drawing to the back buffer.
			tempRenderTarget = (RenderTarget2D)sb.GraphicsDevice.GetRenderTargets().FirstOrDefault().RenderTarget;

			if(renderTarget == null || renderTarget.IsContentLost || renderTarget.IsDisposed)
				renderTarget = TextureHandler.GenerateRenderTarget(1285, 725, spriteHandler.GameScreen.LoadHandle);

			device.SetRenderTarget(renderTarget);
			
			// Ends the caller's batch so it can restart on the new target. The method ends by
			// beginning a NonPremultiplied batch for the caller to continue with.
			sb.End();
			sb.Begin(ScaledSpriteBatch.SpriteSortMode, BlendState.NonPremultiplied, SamplerState.PointClamp, DepthStencilState.Default, RasterizerState.CullNone);

			// Stretches a 4×4 region of the "white" texture over OuterBoundary, ignoring the
			// camera.
			sb.DrawIgnoreScaleAndCamera(_texture[0], OuterBoundary, new Rectangle(0, 0, 4, 4), Color.White, 0.0f,
				 Vector2.Zero, SpriteEffects.None, 0.0f);

			sb.End();
			sb.Begin(ScaledSpriteBatch.SpriteSortMode, lightBlend, SamplerState.PointClamp, DepthStencilState.Default, RasterizerState.CullNone);

			// Lights go first. Darkness sources switch back to NonPremultiplied blending, so they
			// paint over the lights.
			DrawLightSources(sb);
			DrawDarknessSources(sb);
			
			sb.End();
			sb.GraphicsDevice.SetRenderTarget(tempRenderTarget);

			sb.Begin(ScaledSpriteBatch.SpriteSortMode, BlendState.NonPremultiplied, SamplerState.PointClamp, DepthStencilState.Default, RasterizerState.CullNone);
			textureTarget = renderTarget;
		}

		protected void DrawDarknessSources (ScaledSpriteBatch spriteBatch)
		{
			if (darknessSources.Count > 0)
			{
				spriteBatch.End();
				spriteBatch.Begin(ScaledSpriteBatch.SpriteSortMode, BlendState.NonPremultiplied, SamplerState.PointClamp, DepthStencilState.Default, RasterizerState.CullNone);
				
				var cam = level.cam;
				var screenRect = cam.GetViewRect();
				// Culls sprites against the view grown by 128 on each side. Positions are then
				// made screen-relative by subtracting the camera's left and top.
				screenRect.Inflate(128, 128);

				foreach (var darkness in darknessSources)
				{
					var destRect = darkness.self.DestinationRect;

					if (destRect.Intersects(screenRect))
					{
						var render = darkness.self.TexRenderer;

						destRect.X -= cam.getLeftScreenX();
						destRect.Y -= cam.getTopScreenY();

						spriteBatch.DrawIgnoreScaleAndCamera(render._texture[0], destRect, render.SourceRect,
							darkness.self.Tint, darkness.self.angle, darkness.self.origin, darkness.self.flipped, 0.0f);
					}
				}
			}
		}
		
		/// <summary>
		/// Rebuilds level.CurrentlyDrawnLights from the lights that pass the checks. A light
		/// flagged for deletion still draws this pass if it passes them. It is collected and
		/// removed only after the loop, because removing during the foreach would break the
		/// enumeration.
		/// </summary>
		protected void DrawLightSources(ScaledSpriteBatch spriteBatch)
		{
			var cam = level.cam;
			var removeList = new List<LightSource>();
			var viewRect = cam.LayerAdjustedViewRect;

			level.CurrentlyDrawnLights.Clear();
			
			foreach (var light in lightSources)
			{
				if (light.self.ShouldDelete())
					removeList.Add(light);

				var lightRect = light.self.RealDestRect;

				// Zero-sized, off-view or deactivated lights are skipped.
				if (lightRect.Width > 0 && lightRect.Height > 0 && lightRect.Intersects(viewRect) && light.Activated)
				{
					var destRect = light.GetDestRect();
					
					level.CurrentlyDrawnLights.Add(light);

					destRect.X -= cam.getLeftScreenX();
					destRect.Y -= cam.getTopScreenY();

					var render = light.self.TexRenderer;

					if (render.shader != null && render.shader.Active)
					{
						render.shader.BeginEffect(spriteBatch, null);

						spriteBatch.DrawIgnoreScaleAndCamera(render._texture[0], destRect,
							render.SourceRect, light.self.Tint, light.self.angle, light.self.origin,
							light.self.flipped, 0.0f);

						render.shader.EndEffect(spriteBatch, null);
					}
					else
					{
						spriteBatch.DrawIgnoreScaleAndCamera(render._texture[0], destRect,
						render.SourceRect, light.self.Tint, light.self.angle, light.self.origin,
						light.self.flipped, 0.0f);
					}
				}
			}

			while (removeList.Count > 0)
			{
				RemoveLightSource(removeList[0]);
				removeList.RemoveAt(0);
			}
		}
		
		/// <summary>
		/// Draws nothing until a target texture exists or while the parent's drawing colour is
		/// fully transparent. The shader batch is ended afterwards so later sprites draw without
		/// the effect.
		/// </summary>
		public override void Draw(ScaledSpriteBatch spriteBatch, Sprite parent)
		{
			if (textureTarget != null)
			{
				if (parent.DrawingColor.A != 0)
				{
					spriteBatch.End();
					spriteBatch.Begin(ScaledSpriteBatch.SpriteSortMode, BlendState.NonPremultiplied, SamplerState.PointClamp, DepthStencilState.Default, RasterizerState.CullNone, lightShader);
					spriteBatch.ObsoleteDraw(textureTarget, new Vector2(level.cam.getLeftScreenX(), level.cam.getTopScreenY()),
							  new Rectangle(0, 0, textureTarget.Width, textureTarget.Height), parent.DrawingColor, 0.0f, Vector2.Zero, 1f, SpriteEffects.None, 0.0f);

					spriteBatch.End();
					spriteBatch.Begin(ScaledSpriteBatch.SpriteSortMode, BlendState.NonPremultiplied, SamplerState.PointClamp, DepthStencilState.Default, RasterizerState.CullNone);
				}
			}
		}

		/// <summary>
		/// The tint argument is ignored; drawing is the same as Draw.
		/// </summary>
		public override void DrawTinted(ScaledSpriteBatch spriteBatch, Sprite parent, Color tint)
		{
			Draw(spriteBatch, parent);
		}
	}
}
