/*
 * Wraps a SpriteBatch so callers can pass world-space positions and rectangles, which are turned
 * into screen pixels before being handed to the base batch. resize fits the game's half-resolution
 * area into the game surface and sets the shared static scale and centring offsets. Each frame,
 * CalculateView caches the camera position, zoom and half-screen size, and CalculateCameraPosition
 * applies one layer's scrolling coefficient. After that, the NewScaleVector family maps a position
 * as (world − camera) × totalScale + offset + half screen, while ScaleRect and
 * CalculatePositionVector use a separate layer-relative mapping. Begin and End also swap the
 * device viewport when the public Viewport field is set, and the window-mode methods rebuild the
 * render targets before calling resize.
 */
using GamedevUtility;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Owlboy.GameMovements.Movements;
using Owlboy.ScreenManagement;
using System;
using System.Linq;

namespace Owlboy
{
	public class ScaledSpriteBatch : SpriteBatch
	{
		/// <summary>
		/// Sort mode used by SwitchToRenderTarget when it restarts the batch on the new target.
		/// </summary>
		public static SpriteSortMode SpriteSortMode = SpriteSortMode.Deferred;

		/// <summary>
		/// Set by fixRoomSize and resize to record whether the camera's room is narrower than
		/// originalWidth, in which case the x offset was widened to centre it.
		/// </summary>
		public bool smallRoom;

		/// <summary>
		/// Half the game resolution width, in world units; resize recalculates it from
		/// GameInfo.GameResolution before fitting.
		/// </summary>
		public static int originalWidth = (int)(GameInfo.GameResolution.X / 2f);

		public static int originalHeight = (int)(GameInfo.GameResolution.Y / 2f);

		/// <summary>
		/// World-to-pixel factor shared by all instances. It stays 1 until resize runs, and every
		/// mapping method multiplies by it directly or through totalScale and
		/// realCurrentLayerScale.
		/// </summary>
		private static float _scale = 1f;

		/// <summary>
		/// Extra multiplier that resize folds into _scale and into both offsets; a new value only
		/// takes effect on the next resize that passes its size check.
		/// </summary>
		private static float manualScale = 1f;

		/// <summary>
		/// Optional clipping area in world units; when its Width is positive, SetViewport scales
		/// and offsets it into the device viewport at Begin.
		/// </summary>
		public Viewport Viewport;

		/// <summary>
		/// When true, the NewScaleVector overloads round positions and scale them by _scale alone
		/// without the half-screen term, and the layer scale setters drop their parallax blend.
		/// </summary>
		public static bool ZoomWithoutPerspective = false;

		/// <summary>
		/// Set by both constructors when the display mode is less than 720 pixels tall.
		/// </summary>
		public static bool isStandardDef = false;

		/// <summary>
		/// Pixel offsets that centre the fitted game area on the surface; added to almost every
		/// mapped or "Offset" position.
		/// </summary>
		private static int _xoffset;

		private static int _yoffset;

		/// <summary>
		/// X offset as computed by resize before any small-room widening, so fixRoomSize can start
		/// again from it instead of adding to an already widened value.
		/// </summary>
		private static int _originalxoffset;

		private Vector2 _position;

		/// <summary>
		/// Scratch results written by a scale step and read by the following base draw; each draw
		/// call overwrites them.
		/// </summary>
		private Rectangle _destRect;

		private Vector2 _destVector;

		/// <summary>
		/// Device viewport saved by SetViewport and put back by End, with _viewportOverride marking
		/// that a restore is still owed.
		/// </summary>
		private Viewport _origViewport;

		private bool _viewportOverride;

		private Vector2 _destScaleVector;

		private Rectangle originalSize;

		private Texture2D black;

		private CameraMovement camera;

		/// <summary>
		/// Layer scrolling coefficients divided by the camera's own; these drive the parallax blend
		/// in the layer scale setters and the layer edges in CalculateCameraPosition.
		/// </summary>
		private Vector2 currentScrollingCoeff;

		public static SpriteSortMode SortMode = SpriteSortMode.Deferred;

		private Room currentRoom;

		private bool _ignoreLayerScale;

		public bool currentAttachToBottom;

		public float sceneRotation;

		/// <summary>
		/// Camera position truncated to whole units, filled by CalculateView and read by
		/// CalculateCameraPosition.
		/// </summary>
		private float camX;

		private float camY;

		/// <summary>
		/// Half the real screen size in pixels at the camera's zoom and _scale, added by the
		/// perspective branches to put the camera point at screen centre.
		/// </summary>
		private float camW;

		private float camH;

		/// <summary>
		/// _scale × camera.LayerScale, cached by CalculateView.
		/// </summary>
		private float totalScale;

		/// <summary>
		/// Camera position multiplied by the current layer's scrolling coefficient; subtracted from
		/// world positions by the NewScaleVector and GetDrawPosition methods.
		/// </summary>
		private float cameraPosX;

		private float cameraPosY;

		/// <summary>
		/// Camera left and top edges scaled by currentScrollingCoeff, the origin used by
		/// CalculatePositionVector.
		/// </summary>
		private float currentLayerLeft;

		private float currentLayerTop;

		/// <summary>
		/// Layer zoom after the parallax blend; realCurrentLayerScale is this times _scale and is
		/// what sizes sprites and text.
		/// </summary>
		private float currentLayerScale = 1f;

		private float _layerScale = 1f;

		private float realCurrentLayerScale;

		public bool ignoreLayerScale
		{
			get
			{
				return _ignoreLayerScale;
			}
			set
			{
				// Setting false recomputes the blended scale from the stored _layerScale; setting
				// true pins the layer at scale 1 so realCurrentLayerScale equals _scale.
				_ignoreLayerScale = value;
				if (!_ignoreLayerScale)
				{
					float parallaxDepth = 0f;
					if (!ZoomWithoutPerspective)
					{
						parallaxDepth = 1f - currentScrollingCoeff.Y;
					}
					// With ZoomWithoutPerspective off, layers that scroll slower than the camera
					// are pulled towards scale 1. For example, _layerScale 0.5 and a Y coefficient
					// of 0.5 give parallaxDepth 0.5, so the result is 0.5 + 0.5 * 0.5 * 1.1 = 0.775. With
					// ZoomWithoutPerspective on, parallaxDepth stays 0 and the layer keeps _layerScale
					// exactly. This setter reads the Y coefficient.
					currentLayerScale = _layerScale + parallaxDepth * 1f * (1f - _layerScale) * 1.1f;
					realCurrentLayerScale = currentLayerScale * _scale;
				}
				else
				{
					currentLayerScale = 1f;
					realCurrentLayerScale = currentLayerScale * _scale;
				}
			}
		}

		public float layerScale
		{
			get
			{
				return _layerScale;
			}
			set
			{
				_layerScale = value;
				// Same blend as the ignoreLayerScale setter, but this one reads the X coefficient,
				// so the two can give different scales when a layer's X and Y coefficients differ.
				if (!_ignoreLayerScale)
				{
					float parallaxDepth = 0f;
					if (!ZoomWithoutPerspective)
					{
						parallaxDepth = 1f - currentScrollingCoeff.X;
					}
					currentLayerScale = _layerScale + parallaxDepth * 1f * (1f - _layerScale) * 1.1f;
					realCurrentLayerScale = currentLayerScale * _scale;
				}
				else
				{
					currentLayerScale = 1f;
					realCurrentLayerScale = currentLayerScale * _scale;
				}
			}
		}

		/// <summary>
		/// Read and written freely; resize is what applies it.
		/// </summary>
		public static float ManualScale
		{
			get
			{
				return manualScale;
			}
			set
			{
				manualScale = value;
			}
		}

		public Room CurrentRoom
		{
			set
			{
				currentRoom = value;
			}
		}

		/// <summary>
		/// Stores the layer coefficient relative to the camera's. For example, a layer coefficient
		/// of 0.5 with a camera xScrollCoeff of 1 stores 0.5, and with a camera value of 0.5 it
		/// stores 1, so the layer then moves like the camera.
		/// </summary>
		public float XScrollingCoeff
		{
			set
			{
				currentScrollingCoeff.X = value / camera.xScrollCoeff;
			}
		}

		public float YScrollingCoeff
		{
			set
			{
				currentScrollingCoeff.Y = value / camera.yScrollCoeff;
			}
		}

		/// <summary>
		/// Input is repointed only when the camera object changes, but layerScale is re-applied on
		/// every set so the layer follows the camera's current zoom.
		/// </summary>
		public CameraMovement Camera
		{
			get
			{
				return camera;
			}
			set
			{
				if (camera != value)
				{
					camera = value;
					GameMovements.Input.camera = camera;
				}
				layerScale = camera.LayerScale;
			}
		}

		public static int XOffset
		{
			get
			{
				return _xoffset;
			}
			set
			{
				_xoffset = value;
			}
		}

		public static int YOffset
		{
			get
			{
				return _yoffset;
			}
			set
			{
				_yoffset = value;
			}
		}

		public static float Scale
		{
			get
			{
				return _scale;
			}
		}

		/// <summary>
		/// Same product CalculateView caches in totalScale, but computed on demand for any camera.
		/// </summary>
		public float GetTotalScale(CameraMovement camera)
		{
			return _scale * camera.LayerScale;
		}

		public ScaledSpriteBatch(GraphicsDevice graphicsDevice, CameraMovement cam)
			: base(graphicsDevice)
		{
			originalSize.Width = originalWidth;
			originalSize.Height = originalHeight;
			black = TextureHandler.LoadSharedTexture("black");
			currentScrollingCoeff = default(Vector2);
			camera = cam;
			// Reads the display mode height, not the window or back buffer size.
			isStandardDef = base.GraphicsDevice.DisplayMode.Height < 720;
		}

		public ScaledSpriteBatch(GraphicsDevice graphicsDevice)
			: base(graphicsDevice)
		{
			originalSize.Width = originalWidth;
			originalSize.Height = originalHeight;
			black = TextureHandler.LoadSharedTexture("black");
			currentScrollingCoeff = default(Vector2);
			// With no camera supplied, a fresh CameraMovement is built so members that read camera
			// have an object to use.
			camera = new CameraMovement(new SpriteHandler(null));
			isStandardDef = base.GraphicsDevice.DisplayMode.Height < 720;
		}

		/// <summary>
		/// Maps through the layer-relative CalculatePositionVector. Position is rounded up with
		/// Utility.Ceil and size with Math.Ceiling, so a width of 10 at realCurrentLayerScale 1.25
		/// becomes 13, not 12.
		/// </summary>
		private void ScaleRect(ref Rectangle target, Rectangle source)
		{
			Vector2 vector = CalculatePositionVector(source.X, source.Y);
			target.X = Utility.Ceil(vector.X);
			target.Y = Utility.Ceil(vector.Y);
			target.Width = (int)Math.Ceiling(source.Width * realCurrentLayerScale);
			target.Height = (int)Math.Ceiling(source.Height * realCurrentLayerScale);
		}

		public static Point OnScreenPoint(int x, int y, CameraMovement cam, SpriteList list)
		{
			return new Point(OnScreenX(x, cam, list), OnScreenY(y, cam, list));
		}

		/// <summary>
		/// Static, so it uses none of the batch's state: it applies a fixed factor of 2 ×
		/// LayerScale instead of _scale. With x 100, cam.x 40, coefficient 1, LayerScale 1 and real
		/// width 640, the result is 60 × 2 + 320 × 2 = 760.
		/// </summary>
		public static int OnScreenX(int x, CameraMovement cam, SpriteList list)
		{
			return (int)((x - cam.x * list.scrollingCoeff.X) * (2f * cam.LayerScale) + (cam.getRealScreenWidth() / 2) * cam.LayerScale * 2f);
		}

		public static int OnScreenY(int y, CameraMovement cam, SpriteList list)
		{
			return (int)((y - cam.y * list.scrollingCoeff.Y) * (2f * cam.LayerScale) + (cam.getRealScreenHeight() / 2) * cam.LayerScale * 2f);
		}

		public void ScaleVector(ref Vector2 target, Vector2 source)
		{
			target = CalculatePositionVector(source.X, source.Y);
		}

		/// <summary>
		/// The perspective branch places the camera at screen centre: with _scale 2 and LayerScale
		/// 1.5 (totalScale 3), X 110, cameraPosX 100, offset 20 and camW 480, the result is 30 + 20
		/// + 480 = 530. The other branch rounds and omits camW. scale is multiplied by totalScale
		/// in both branches.
		/// </summary>
		public void NewScaleVector(ref Vector2 targetPosition, ref float scale, int width, int height)
		{
			if (ZoomWithoutPerspective)
			{
				targetPosition.X = (int)Math.Round((targetPosition.X - cameraPosX) * _scale + _xoffset);
				targetPosition.Y = (int)Math.Round((targetPosition.Y - cameraPosY) * _scale + _yoffset);
			}
			else
			{
				targetPosition.X = (targetPosition.X - cameraPosX) * totalScale + _xoffset + camW;
				targetPosition.Y = (targetPosition.Y - cameraPosY) * totalScale + _yoffset + camH;
			}
			scale *= totalScale;
		}

		/// <summary>
		/// The scale is only the destination-to-source size ratio times scale, with no camera zoom,
		/// so 32 over a 16-pixel source at scale 1 gives 2. Y is truncated to an integer before the
		/// camera is subtracted, while X is not.
		/// </summary>
		public void GetDrawPosition(ref Vector2 targetPosition, ref Vector2 targetScale, Vector2 pos, Vector2 widthAndHeight, Rectangle? sourceRect, float scale)
		{
			if (sourceRect.HasValue)
			{
				targetScale.X = widthAndHeight.X / sourceRect.Value.Width;
				targetScale.Y = widthAndHeight.Y / sourceRect.Value.Height;
			}
			else
			{
				targetScale.X = 1f;
				targetScale.Y = 1f;
			}
			targetScale.X *= scale;
			targetScale.Y *= scale;
			targetPosition.X = (pos.X - cameraPosX) * totalScale + _xoffset + camW;
			targetPosition.Y = ((int)pos.Y - cameraPosY) * totalScale + _yoffset + camH;
		}

		/// <summary>
		/// Rectangle form of the overload above; the destination's X and Y give the position and
		/// its size gives the ratio.
		/// </summary>
		public void GetDrawPosition(ref Vector2 targetPosition, ref Vector2 targetScale, Rectangle dest, Rectangle? sourceRect, float scale)
		{
			if (sourceRect.HasValue)
			{
				targetScale.X = (float)dest.Width / sourceRect.Value.Width;
				targetScale.Y = (float)dest.Height / sourceRect.Value.Height;
			}
			else
			{
				targetScale.X = 1f;
				targetScale.Y = 1f;
			}
			targetScale.X *= scale;
			targetScale.Y *= scale;
			targetPosition.X = (dest.X - cameraPosX) * totalScale + _xoffset + camW;
			targetPosition.Y = (dest.Y - cameraPosY) * totalScale + _yoffset + camH;
		}

		/// <summary>
		/// Both branches compute the destination-to-source size ratio, then differ in zoom and
		/// placement. Without perspective, size uses realCurrentLayerScale and position is rounded
		/// from _scale alone. Otherwise both use totalScale, so a 64-wide destination over a
		/// 32-wide source at totalScale 3 draws at 6.
		/// </summary>
		public void NewScaleVector(ref Vector2 targetPosition, ref Vector2 targetScale, Rectangle source, Rectangle? sourceRect)
		{
			if (ZoomWithoutPerspective)
			{
				if (sourceRect.HasValue)
				{
					targetScale.X = (float)source.Width / sourceRect.Value.Width;
					targetScale.Y = (float)source.Height / sourceRect.Value.Height;
				}
				else
				{
					targetScale.X = 1f;
					targetScale.Y = 1f;
				}
				targetScale.X *= realCurrentLayerScale;
				targetScale.Y *= realCurrentLayerScale;
				targetPosition.X = (int)Math.Round((source.X - cameraPosX) * _scale + _xoffset);
				targetPosition.Y = (int)Math.Round((source.Y - cameraPosY) * _scale + _yoffset);
				return;
			}
			if (sourceRect.HasValue)
			{
				targetScale.X = (float)source.Width / sourceRect.Value.Width;
				targetScale.Y = (float)source.Height / sourceRect.Value.Height;
			}
			else
			{
				targetScale.X = 1f;
				targetScale.Y = 1f;
			}
			targetScale.X *= totalScale;
			targetScale.Y *= totalScale;
			targetPosition.X = (source.X - cameraPosX) * totalScale + _xoffset + camW;
			targetPosition.Y = (source.Y - cameraPosY) * totalScale + _yoffset + camH;
		}

		/// <summary>
		/// Same as the overload above, except that the size ratio without perspective is taken from
		/// origDestinationRect rather than from source.
		/// </summary>
		public void NewScaleVector(ref Vector2 targetPosition, ref Vector2 targetScale, ref Rectangle source, ref Rectangle origDestinationRect, Rectangle? sourceRect)
		{
			if (ZoomWithoutPerspective)
			{
				targetPosition.X = (int)Math.Round((source.X - cameraPosX) * _scale + _xoffset);
				targetPosition.Y = (int)Math.Round((source.Y - cameraPosY) * _scale + _yoffset);
				if (sourceRect.HasValue)
				{
					targetScale.X = (float)origDestinationRect.Width / sourceRect.Value.Width;
					targetScale.Y = (float)origDestinationRect.Height / sourceRect.Value.Height;
				}
				else
				{
					targetScale.X = 1f;
					targetScale.Y = 1f;
				}
				targetScale.X *= realCurrentLayerScale;
				targetScale.Y *= realCurrentLayerScale;
				return;
			}
			if (sourceRect.HasValue)
			{
				targetScale.X = (float)source.Width / sourceRect.Value.Width;
				targetScale.Y = (float)source.Height / sourceRect.Value.Height;
			}
			else
			{
				targetScale.X = 1f;
				targetScale.Y = 1f;
			}
			targetScale.X *= totalScale;
			targetScale.Y *= totalScale;
			targetPosition.X = (source.X - cameraPosX) * totalScale + _xoffset + camW;
			targetPosition.Y = (source.Y - cameraPosY) * totalScale + _yoffset + camH;
		}

		/// <summary>
		/// Layer-relative mapping through CalculatePositionVector, with whole-pixel positions when
		/// the layer scale is exactly 1.
		/// </summary>
		[Obsolete]
		public void ObsoleteNewScaleVector(ref Vector2 targetPosition, ref Vector2 targetScale, Vector2 source, Rectangle? sourceRect, float scale)
		{
			targetPosition = CalculatePositionVector(source.X, source.Y);
			if (currentLayerScale == 1f)
			{
				targetPosition.X = (int)targetPosition.X;
				targetPosition.Y = (int)targetPosition.Y;
			}
			targetScale.X = scale * realCurrentLayerScale;
			targetScale.Y = scale * realCurrentLayerScale;
		}

		/// <summary>
		/// Position uses the camera-centred mapping with totalScale, but size uses
		/// realCurrentLayerScale. Truncation happens only when currentLayerScale is exactly 1,
		/// which keeps unzoomed layers on whole pixels.
		/// </summary>
		public void NewScaleVector(ref Vector2 targetPosition, ref Vector2 targetScale, Vector2 source, Rectangle? sourceRect, float scale)
		{
			targetPosition.X = (source.X - cameraPosX) * totalScale + _xoffset + camW;
			targetPosition.Y = (source.Y - cameraPosY) * totalScale + _yoffset + camH;
			if (currentLayerScale == 1f)
			{
				targetPosition.X = (int)targetPosition.X;
				targetPosition.Y = (int)targetPosition.Y;
			}
			targetScale.X = scale * realCurrentLayerScale;
			targetScale.Y = scale * realCurrentLayerScale;
		}

		public void ScaleVector2(ref Vector2 target, Vector2 source)
		{
			target = CalculatePositionVector(source.X, source.Y);
		}

		/// <summary>
		/// Measures from the layer's scrolled top-left edge and subtracts the device viewport
		/// origin, so results stay correct after SetViewport moves the viewport. For example, x 50
		/// with left 30, scale 2, offset 20 and viewport X 0 gives 60.
		/// </summary>
		private Vector2 CalculatePositionVector(float x, float y)
		{
			return new Vector2((x - currentLayerLeft) * realCurrentLayerScale + _xoffset - base.GraphicsDevice.Viewport.X, (y - currentLayerTop) * realCurrentLayerScale + _yoffset - base.GraphicsDevice.Viewport.Y);
		}

		private void CheckDisposed(SpriteFont font)
		{
		}

		public void DrawString(Font font, string text, Vector2 position, Color color)
		{
			// Draws through the font's own map path at scale 1; the int.MaxValue and -1 arguments
			// are passed through unchanged.
			font.DrawOnMap(this, text, position, color, 1f, int.MaxValue, -1, true, false);
		}

		public void DrawString(Font font, string text, Vector2 position, Color color, float rotation, Vector2 origin, float scale, SpriteEffects effects, float layerDepth)
		{
			// Only scale reaches the font; rotation, origin, effects and layerDepth are not passed
			// on.
			font.DrawOnMap(this, text, position, color, scale, int.MaxValue, -1, true, false);
		}

		/// <summary>
		/// Screen-space text: only the centring offsets and the font's verticalOffset are added,
		/// with no camera or zoom.
		/// </summary>
		public void DrawStringOffset(Font font, string text, Vector2 position, Color color)
		{
			position.X += _xoffset;
			position.Y += _yoffset;
			font.DrawOnScreen(this, text, position + new Vector2(0f, font.verticalOffset), color, 1f, -1, false);
		}

		public void DrawStringIgnoreScale(Font font, string text, Vector2 position, Color color)
		{
			font.DrawOnScreen(this, text, position, color, 1f, -1, false);
		}

		public void DrawStringIgnoreScale(Font font, string text, Vector2 position, Color color, float scale)
		{
			font.DrawOnScreen(this, text, position, color, scale, -1, false);
		}

		/// <summary>
		/// Dynamic fonts are drawn by their own renderer at the layer scale. Other fonts go to the
		/// base batch with a 0.1-pixel nudge plus the font's own vertical offset.
		/// </summary>
		public void DrawString(SpriteFont font, string text, Vector2 position, Color color)
		{
			CheckDisposed(font);
			ScaleVector(ref _destVector, position);
			Vector2 textSize = font.MeasureString(text) * realCurrentLayerScale;
			if (font.isDynamic)
			{
				font.DynamicFont.DrawStringIgnoreScale(this, text, _destVector, color, realCurrentLayerScale);
			}
			else
			{
				Vector2 fontOffset = new Vector2(0f, font.offset);
				base.DrawString(font.XnaFont, text, _destVector + new Vector2(0.1f, 0.1f) + fontOffset, color, 0f, Vector2.Zero, realCurrentLayerScale, SpriteEffects.None, 0f);
			}
		}

		public void DrawString(SpriteFont font, string text, Vector2 position, Color color, float rotation, Vector2 origin, float scale, SpriteEffects effects, float layerDepth)
		{
			CheckDisposed(font);
			ScaleVector(ref _destVector, position);
			Vector2 textSize = font.MeasureString(text) * realCurrentLayerScale * scale;
			// Text is drawn only if its scaled box overlaps the area inside the centring offsets.
			// With an offset of 20 and a viewport 1320 wide, that means x + width > 20 and x <
			// 1300; the same test applies vertically.
			if (_destVector.X + textSize.X > _xoffset)
			{
				if (_destVector.X < (base.GraphicsDevice.Viewport.Width - _xoffset) && _destVector.Y + textSize.Y > _yoffset)
				{
					if (_destVector.Y < (base.GraphicsDevice.Viewport.Height - _yoffset))
					{
						if (font.isDynamic)
						{
							font.DynamicFont.DrawStringIgnoreScale(this, text, _destVector, color, scale * realCurrentLayerScale);
						}
						else
						{
							Vector2 fontOffset = new Vector2(0f, font.offset);
							base.DrawString(font.XnaFont, text, _destVector + new Vector2(0.1f, 0.1f) + fontOffset, color, 0f, origin, scale * realCurrentLayerScale, effects, layerDepth);
						}
					}
				}
			}
		}

		/// <summary>
		/// Screen-space variant that adds the centring offsets but does not scale.
		/// </summary>
		public void DrawStringOffset(SpriteFont font, string text, Vector2 position, Color color)
		{
			CheckDisposed(font);
			position.X += _xoffset;
			position.Y += _yoffset;
			if (font.isDynamic)
			{
				font.DynamicFont.DrawStringIgnoreScale(this, text, position, color);
				return;
			}
			Vector2 fontOffset = new Vector2(0f, font.offset);
			base.DrawString(font.XnaFont, text, position + new Vector2(0.1f, 0.1f) + fontOffset, color);
		}

		/// <summary>
		/// Draws exactly at the given screen position with no offsets, camera or scaling.
		/// </summary>
		public void DrawStringIgnoreScale(SpriteFont font, string text, Vector2 position, Color color)
		{
			CheckDisposed(font);
			if (font.isDynamic)
			{
				font.DynamicFont.DrawStringIgnoreScale(this, text, position, color);
				return;
			}
			Vector2 fontOffset = new Vector2(0f, font.offset);
			base.DrawString(font.XnaFont, text, position + new Vector2(0.1f, 0.1f) + fontOffset, color);
		}

		/// <summary>
		/// Unlike the overload above, this path adds no 0.1 nudge and applies the caller's scale to
		/// both axes.
		/// </summary>
		public void DrawStringIgnoreScale(SpriteFont font, string text, Vector2 position, Color color, float scale)
		{
			CheckDisposed(font);
			if (font.isDynamic)
			{
				font.DynamicFont.DrawStringIgnoreScale(this, text, position, color, scale);
				return;
			}
			Vector2 fontOffset = new Vector2(0f, font.offset);
			base.DrawString(font.XnaFont, text, position + fontOffset, color, 0f, Vector2.Zero, new Vector2(scale, scale), SpriteEffects.None, 0f);
		}

		/// <summary>
		/// Throws on a disposed texture, then places the rectangle with the layer-relative
		/// ScaleRect mapping rather than the camera-centred one.
		/// </summary>
		public void Draw(Texture2D texture, Rectangle destinationRectangle, Color color)
		{
			if (texture.IsDisposed)
			{
				throw new InvalidOperationException("The texture was disposed before attempting to draw it.");
			}
			ScaleRect(ref _destRect, destinationRectangle);
			base.Draw(texture, _destRect, color);
		}

		public void Draw(Texture2D texture, Rectangle destinationRectangle, Rectangle? sourceRectangle, Color color)
		{
			if (texture.IsDisposed)
			{
				throw new InvalidOperationException("The texture was disposed before attempting to draw it.");
			}
			ScaleRect(ref _destRect, destinationRectangle);
			base.Draw(texture, _destRect, sourceRectangle, color, 0f, Vector2.Zero, SpriteEffects.None, 0f);
		}

		/// <summary>
		/// Pixel-space rectangle shifted only by the centring offsets; its size is not scaled.
		/// </summary>
		public void DrawOffset(Texture2D texture, Rectangle destinationRectangle, Rectangle? sourceRectangle, Color color)
		{
			if (texture.IsDisposed)
			{
				throw new InvalidOperationException("The texture was disposed before attempting to draw it.");
			}
			destinationRectangle.X += _xoffset;
			destinationRectangle.Y += _yoffset;
			base.Draw(texture, destinationRectangle, sourceRectangle, color);
		}

		/// <summary>
		/// Unlike the throwing variants, a disposed texture is skipped here without any error.
		/// </summary>
		public void DrawIgnoreScaleAndCamera(Texture2D texture, Rectangle destinationRectangle, Color color)
		{
			if (!texture.IsDisposed)
			{
				base.Draw(texture, destinationRectangle, color);
			}
		}

		public void DrawOffset(Texture2D texture, Vector2 position, Color color)
		{
			if (texture.IsDisposed)
			{
				throw new InvalidOperationException("The texture was disposed before attempting to draw it.");
			}
			position.X += _xoffset;
			position.Y += _yoffset;
			base.Draw(texture, position, color);
		}

		public void DrawIgnoreScaleAndCamera(Texture2D texture, Vector2 position, Color color)
		{
			if (!texture.IsDisposed)
			{
				base.Draw(texture, position, color);
			}
		}

		/// <summary>
		/// With a horizontal flip the origin is mirrored across the source width, so src must be
		/// non-null in that case. For example, width 32 with origin X 10 becomes 22.
		/// </summary>
		public void PreciseDraw(Texture2D texture, Vector2 pos, int dWidth, int dHeight, Rectangle? src, Color color, float rotation, Vector2 origin, SpriteEffects effects)
		{
			if (effects == SpriteEffects.FlipHorizontally)
			{
				origin = new Vector2(src.Value.Width - origin.X, origin.Y);
			}
			if (texture.IsDisposed)
			{
				throw new InvalidOperationException("The texture was disposed before attempting to draw it.");
			}
			NewScaleVector(ref _destVector, ref _destScaleVector, pos, dWidth, dHeight, src);
			base.Draw(texture, _destVector, src, color, rotation, origin, _destScaleVector, effects, 0f);
		}

		/// <summary>
		/// Size ratio comes from the explicit dWidth and dHeight over the source size, then follows
		/// the same zoom and placement rules as the rectangle overloads.
		/// </summary>
		public void NewScaleVector(ref Vector2 targetPosition, ref Vector2 targetScale, Vector2 sourcePos, int dWidth, int dHeight, Rectangle? sourceRect)
		{
			if (ZoomWithoutPerspective)
			{
				if (sourceRect.HasValue)
				{
					targetScale.X = (float)dWidth / sourceRect.Value.Width;
					targetScale.Y = (float)dHeight / sourceRect.Value.Height;
				}
				else
				{
					targetScale.X = 1f;
					targetScale.Y = 1f;
				}
				targetScale.X *= realCurrentLayerScale;
				targetScale.Y *= realCurrentLayerScale;
				targetPosition.X = (int)Math.Round((sourcePos.X - cameraPosX) * _scale + _xoffset);
				targetPosition.Y = (int)Math.Round((sourcePos.Y - cameraPosY) * _scale + _yoffset);
				return;
			}
			if (sourceRect.HasValue)
			{
				targetScale.X = (float)dWidth / sourceRect.Value.Width;
				targetScale.Y = (float)dHeight / sourceRect.Value.Height;
			}
			else
			{
				targetScale.X = 1f;
				targetScale.Y = 1f;
			}
			targetScale.X *= totalScale;
			targetScale.Y *= totalScale;
			targetPosition.X = (sourcePos.X - cameraPosX) * totalScale + _xoffset + camW;
			targetPosition.Y = (sourcePos.Y - cameraPosY) * totalScale + _yoffset + camH;
		}

		/// <summary>
		/// Goes through the camera-centred NewScaleVector, and the origin is mirrored for
		/// horizontal flips as in PreciseDraw.
		/// </summary>
		public void Draw(Texture2D texture, Rectangle destinationRectangle, Rectangle? sourceRectangle, Color color, float rotation, Vector2 origin, SpriteEffects effects, float layerDepth)
		{
			if (effects == SpriteEffects.FlipHorizontally)
			{
				origin = new Vector2(sourceRectangle.Value.Width - origin.X, origin.Y);
			}
			if (texture.IsDisposed)
			{
				throw new InvalidOperationException("The texture was disposed before attempting to draw it.");
			}
			NewScaleVector(ref _destVector, ref _destScaleVector, destinationRectangle, sourceRectangle);
			base.Draw(texture, _destVector, sourceRectangle, color, rotation, origin, _destScaleVector, effects, layerDepth);
		}

		/// <summary>
		/// Uses the layer-relative obsolete mapping; a disposed texture is skipped instead of
		/// throwing.
		/// </summary>
		public void ObsoleteDraw(Texture2D texture, Vector2 position, Rectangle? sourceRectangle, Color color, float rotation, Vector2 origin, float scale, SpriteEffects effects, float layerDepth)
		{
			if (effects == SpriteEffects.FlipHorizontally)
			{
				origin = new Vector2(sourceRectangle.Value.Width - origin.X, origin.Y);
			}
			ObsoleteNewScaleVector(ref _destVector, ref _destScaleVector, position, sourceRectangle, scale);
			if (!texture.IsDisposed)
			{
				base.Draw(texture, _destVector, sourceRectangle, color, rotation, origin, _destScaleVector, effects, layerDepth);
			}
		}

		public void Draw(Texture2D texture, Vector2 position, Rectangle? sourceRectangle, Color color, float rotation, Vector2 origin, float scale, SpriteEffects effects, float layerDepth)
		{
			if (effects == SpriteEffects.FlipHorizontally)
			{
				origin = new Vector2(sourceRectangle.Value.Width - origin.X, origin.Y);
			}
			if (texture.IsDisposed)
			{
				throw new InvalidOperationException("The texture was disposed before attempting to draw it.");
			}
			NewScaleVector(ref _destVector, ref _destScaleVector, position, sourceRectangle, scale);
			if (!texture.IsDisposed)
			{
				base.Draw(texture, _destVector, sourceRectangle, color, rotation, origin, _destScaleVector, effects, layerDepth);
			}
		}

		/// <summary>
		/// Uniform scale: the caller's scale is multiplied by totalScale and applied to both axes.
		/// </summary>
		public void Draw(Texture2D texture, Vector2 pos, Rectangle? sourceRectangle, Color color, int width, int height, float scale)
		{
			if (texture.IsDisposed)
			{
				throw new InvalidOperationException("The texture was disposed before attempting to draw it.");
			}
			NewScaleVector(ref pos, ref scale, width, height);
			base.Draw(texture, pos, sourceRectangle, color, 0f, Vector2.Zero, Vector2.One * scale, SpriteEffects.None, 0f);
		}

		/// <summary>
		/// Pure pass-through to the base batch after the disposed check; the caller supplies final
		/// pixel values.
		/// </summary>
		public void DrawIgnoreScaleAndCamera(Texture2D texture, Vector2 pos, Vector2 scale, Rectangle? sourceRectangle, Color color, float rotation = 0f, Vector2 origin = default, SpriteEffects effects = SpriteEffects.None, float layerDepth = 0f)
		{
			if (texture.IsDisposed)
			{
				throw new InvalidOperationException("The texture was disposed before attempting to draw it.");
			}
			base.Draw(texture, pos, sourceRectangle, color, rotation, origin, scale, effects, layerDepth);
		}

		public void DrawIgnoreScaleAndCamera(Texture2D texture, Rectangle destinationRectangle, Rectangle? sourceRectangle, Color color, float rotation = 0f, Vector2 origin = default, SpriteEffects effects = SpriteEffects.None, float layerDepth = 0f)
		{
			if (texture.IsDisposed)
			{
				throw new InvalidOperationException("The texture was disposed before attempting to draw it.");
			}
			base.Draw(texture, destinationRectangle, sourceRectangle, color, rotation, origin, effects, layerDepth);
		}

		/// <summary>
		/// Plain rectangle overlap between the camera area and the sprite's RealDestRect; touching
		/// edges do not count under Rectangle.Intersects.
		/// </summary>
		public bool IsSpriteVisible(Sprite parent, ref Rectangle cameraRect)
		{
			return cameraRect.Intersects(parent.RealDestRect);
		}

		public bool IsSpriteVisible(Rectangle realDestRect, ref Rectangle cameraRect)
		{
			return cameraRect.Intersects(realDestRect);
		}

		/// <summary>
		/// Unrotated tiles use an origin-shifted rectangle. Rotated tiles are turned about the
		/// origin, moved to the destination, bounded by an axis-aligned box and then shifted back
		/// by the origin before the overlap test.
		/// </summary>
		public bool IsTileVisible(ref BackdropTile parent, Rectangle cameraRect)
		{
			Vector2 origin = parent.origin;
			if (parent.effects == SpriteEffects.FlipHorizontally)
			{
				origin = new Vector2(parent.destRect.Width - origin.X, origin.Y);
			}
			if (parent.angle == 0f)
			{
				Rectangle tileRect = new Rectangle(parent.destRect.X - (int)origin.X, parent.destRect.Y - (int)origin.Y, parent.destRect.Width, parent.destRect.Height);
				return tileRect.Intersects(cameraRect);
			}
			Matrix transform = Matrix.CreateTranslation(new Vector3(-origin, 0f)) * Matrix.CreateRotationZ(parent.angle) * Matrix.CreateTranslation(new Vector3(origin, 0f)) * Matrix.CreateTranslation(new Vector3(new Vector2(parent.destRect.X, parent.destRect.Y), 0f));
			Rectangle rotatedBounds = Collisions.CalculateBoundingRectangle(new Rectangle(0, 0, parent.destRect.Width, parent.destRect.Height), transform);
			rotatedBounds.X -= (int)origin.X;
			rotatedBounds.Y -= (int)origin.Y;
			return rotatedBounds.Intersects(cameraRect);
		}

		public void addSides()
		{
		}

		private void SetViewport()
		{
			// Converts the world-unit Viewport to pixels: X 10 at _scale 2 with an x offset of 20
			// gives 40.
			if (Viewport.Width > 0)
			{
				_origViewport = base.GraphicsDevice.Viewport;
				Viewport viewport = default(Viewport);
				viewport.X = (int)(Viewport.X * _scale + _xoffset);
				viewport.Y = (int)(Viewport.Y * _scale + _yoffset);
				viewport.Width = (int)(Viewport.Width * _scale);
				viewport.Height = (int)(Viewport.Height * _scale);
				base.GraphicsDevice.Viewport = viewport;
				_viewportOverride = true;
			}
		}

		public new void Begin()
		{
			// layerScale is refreshed from the camera first, so sprites drawn in this batch use
			// the camera's current zoom.
			layerScale = camera.LayerScale;
			SetViewport();
			base.Begin();
		}

		/// <summary>
		/// Unlike the parameterless Begin, this one does not refresh layerScale and uses a newly
		/// constructed BlendState.
		/// </summary>
		public new void Begin(SpriteSortMode sortMode)
		{
			SetViewport();
			base.Begin(sortMode, new BlendState());
		}

		public void BeginDefault()
		{
			// Does not touch the viewport, so a matching End has nothing to restore.
			base.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied, SamplerState.PointClamp, DepthStencilState.Default, RasterizerState.CullNone);
		}

		public RenderTarget2D SwitchToRenderTarget(RenderTarget2D renderTarget)
		{
			// End runs first so the batch's queued sprites go to the old target and any viewport
			// override is restored.
			End();
			RenderTargetBinding renderTargetBinding = base.GraphicsDevice.GetRenderTargets().FirstOrDefault();
			// Returns the target bound before the switch; with none bound, the default binding
			// yields null, which SetRenderTarget treats as the back buffer.
			RenderTarget2D result = (RenderTarget2D)renderTargetBinding.RenderTarget;
			base.GraphicsDevice.SetRenderTarget(renderTarget);
			base.Begin(SpriteSortMode, BlendState.AlphaBlend, SamplerState.PointClamp, DepthStencilState.Default, RasterizerState.CullNone);
			return result;
		}

		public new void End()
		{
			// The base End runs before the viewport is restored, so the batch is drawn inside the
			// overridden viewport.
			base.End();
			if (_viewportOverride)
			{
				base.GraphicsDevice.Viewport = _origViewport;
				_viewportOverride = false;
			}
		}

		public void Draw(Sprite s)
		{
			s.Draw(this);
		}

		public void fixRoomSize(bool isTopScreen)
		{
			// Restarts from the unwidened offset. A room 200 wide against an originalWidth of 320
			// is 120 short, which at _scale 3 is 360 pixels, so 180 is added to centre it.
			_xoffset = _originalxoffset;
			if ((float)(camera.currentRoom.maxX - camera.currentRoom.minX) < originalWidth)
			{
				float widthShortfall = originalWidth - (camera.currentRoom.maxX - camera.currentRoom.minX);
				widthShortfall *= _scale;
				_xoffset = _originalxoffset + (int)widthShortfall / 2;
				smallRoom = true;
			}
			else
			{
				smallRoom = false;
			}
		}

		public void resize(ScreenManager screenManager)
		{
			RenderTarget2D gameSurface = ScreenManager.gameSurface;
			float fitWidth = gameSurface.Width - ScreenManager.ScreenPadding.X;
			float fitHeight = gameSurface.Height - ScreenManager.ScreenPadding.Y;
			// Recalculates only when the surface size differs from the size stored on the camera;
			// the stored value is the padded fit size.
			if (gameSurface.Width != camera.OldWindowSize.X || gameSurface.Height != camera.OldWindowSize.Y)
			{
				camera.OldWindowSize.X = fitWidth;
				camera.OldWindowSize.Y = fitHeight;
				originalWidth = (int)(GameInfo.GameResolution.X / 2f);
				originalSize.Width = originalWidth;
				// Letterboxes to the half-resolution aspect. With a 640×360 area on a 1920×1200
				// surface and no padding, 1920 < 2133, so fitHeight becomes 1080. The results are
				// _scale 3, x offset 0 and y offset 60.
				if (fitWidth >= fitHeight * ((float)originalSize.Width / originalSize.Height))
				{
					fitWidth = fitHeight * ((float)originalSize.Width / originalSize.Height);
				}
				else
				{
					fitHeight = fitWidth * ((float)originalSize.Height / originalSize.Width);
				}
				_xoffset = (int)Math.Ceiling((ScreenManager.gameSurface.Width - fitWidth * manualScale) / 2f);
				_yoffset = (int)Math.Ceiling((ScreenManager.gameSurface.Height - fitHeight * manualScale) / 2f);
				_originalxoffset = _xoffset;
				_scale = fitWidth / originalSize.Width * manualScale;
				if ((float)(camera.currentRoom.maxX - camera.currentRoom.minX) < originalWidth)
				{
					float widthShortfall = originalWidth - (camera.currentRoom.maxX - camera.currentRoom.minX);
					widthShortfall *= _scale;
					// Same small-room widening as fixRoomSize, applied to the freshly computed
					// offset.
					_xoffset += (int)widthShortfall / 2;
					smallRoom = true;
				}
				else
				{
					smallRoom = false;
				}
				screenManager.SetCursorScale(_scale);
			}
		}

		public void ChangeResolution(GraphicsDeviceManager graphics, ScreenManager screenManager, int width, int height)
		{
			// Each branch prepares surfaces for the mode the device is already in.
			if (graphics.IsFullScreen)
			{
				PrepareFullScreenMode(graphics, screenManager);
			}
			else
			{
				PrepareWindowedMode(graphics, screenManager);
			}
			// Two toggles leave IsFullScreen unchanged while each one applies the prepared back
			// buffer settings.
			graphics.ToggleFullScreen();
			graphics.ToggleFullScreen();
			screenManager.Game.Window.IsBorderlessEXT = Program.ForceBorderless;
			if (GameInfo.ScreenManager != null)
			{
				GameInfo.ScreenManager.FocusWindow();
			}
			// ResizeAndReload runs before resize because resize reads ScreenManager.gameSurface,
			// which the prepare step just replaced.
			screenManager.ResizeAndReload();
			resize(screenManager);
		}

		private static void PrepareWindowedMode(GraphicsDeviceManager graphics, ScreenManager screenManager)
		{
			int preferredBackBufferWidth = (int)GameInfo.GameResolution.X;
			int preferredBackBufferHeight = (int)GameInfo.GameResolution.Y;
			// Surfaces are 1280 by 720 plus padding in both modes; only the back buffer size
			// differs between them.
			int width = 1280 + ScreenManager.ScreenPadding.X;
			int height = 720 + ScreenManager.ScreenPadding.Y;
			// Old targets are disposed before they are replaced.
			if (ScreenManager.gameSurface != null)
			{
				ScreenManager.gameSurface.Dispose();
			}
			if (screenManager.ShaderTexture != null)
			{
				screenManager.ShaderTexture.Dispose();
			}
			if (screenManager.ShaderRenderTarget != null)
			{
				screenManager.ShaderRenderTarget.Dispose();
			}
			ScreenManager.gameSurface = new RenderTarget2D(graphics.GraphicsDevice, width, height);
			screenManager.ShaderTexture = new RenderTarget2D(graphics.GraphicsDevice, width, height);
			screenManager.ShaderRenderTarget = new RenderTarget2D(graphics.GraphicsDevice, width, height);
			graphics.PreferredBackBufferWidth = preferredBackBufferWidth;
			graphics.PreferredBackBufferHeight = preferredBackBufferHeight;
		}

		private static void PrepareFullScreenMode(GraphicsDeviceManager graphics, ScreenManager screenManager)
		{
			DisplayMode currentDisplayMode = GraphicsAdapter.DefaultAdapter.CurrentDisplayMode;
			int displayWidth = currentDisplayMode.Width;
			int displayHeight = currentDisplayMode.Height;
			int surfaceWidth = 1280 + ScreenManager.ScreenPadding.X;
			int surfaceHeight = 720 + ScreenManager.ScreenPadding.Y;
			if (ScreenManager.gameSurface != null)
			{
				ScreenManager.gameSurface.Dispose();
			}
			if (screenManager.ShaderTexture != null)
			{
				screenManager.ShaderTexture.Dispose();
			}
			if (screenManager.ShaderRenderTarget != null)
			{
				screenManager.ShaderRenderTarget.Dispose();
			}
			ScreenManager.gameSurface = new RenderTarget2D(graphics.GraphicsDevice, surfaceWidth, surfaceHeight);
			screenManager.ShaderTexture = new RenderTarget2D(graphics.GraphicsDevice, surfaceWidth, surfaceHeight);
			screenManager.ShaderRenderTarget = new RenderTarget2D(graphics.GraphicsDevice, surfaceWidth, surfaceHeight);
			// The fullscreen back buffer takes the desktop's current display mode size.
			graphics.PreferredBackBufferWidth = displayWidth;
			graphics.PreferredBackBufferHeight = displayHeight;
		}

		public void toggleFullscreen(GraphicsDeviceManager graphics, ScreenManager screenManager)
		{
			// Prepares for the opposite mode, the one being entered. Failures are logged with
			// their full text and then thrown again.
			if (graphics.IsFullScreen)
			{
				PrepareWindowedMode(graphics, screenManager);
			}
			else
			{
				PrepareFullScreenMode(graphics, screenManager);
			}
			try
			{
				graphics.ToggleFullScreen();
				screenManager.Game.Window.IsBorderlessEXT = Program.ForceBorderless;
			}
			catch (Exception ex)
			{
				GameInfo.AddLog("Problem when fullscreening: \n" + ex?.ToString());
				throw ex;
			}
			screenManager.ResizeAndReload();
			resize(screenManager);
		}

		public void CalculateView(CameraMovement cam)
		{
			// Must run before CalculateCameraPosition and before any camera-centred draw, since
			// cameraPosX, camW and totalScale come from here. With camera x 100.7, this stores
			// 100.
			camX = (int)camera.x;
			camY = (int)camera.y;
			camW = (camera.getRealScreenWidth() / 2) * camera.LayerScale * _scale;
			camH = (camera.getRealScreenHeight() / 2) * camera.LayerScale * _scale;
			totalScale = _scale * camera.LayerScale;
		}

		public void CalculateCameraPosition(Vector2 scrollingCoeff)
		{
			// scrollingCoeff moves the camera-centred origin, while currentScrollingCoeff moves
			// the layer edges used by the layer-relative mapping.
			cameraPosX = camX * scrollingCoeff.X;
			cameraPosY = camY * scrollingCoeff.Y;
			currentLayerLeft = camera.Left() * currentScrollingCoeff.X;
			currentLayerTop = camera.Top() * currentScrollingCoeff.Y;
		}
	}
}
