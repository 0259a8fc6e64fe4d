/*
 * A popup GameScreen that hosts a list of Widgets, either a debug menu or an exception report.
 * Reflection builds it with the default panel. FromException also stops all sounds, logs the
 * message and stack trace, and turns off the keyboard close. Init gives the screen its own
 * SpriteHandler, a one-room camera sized to the game resolution and a crosshair sprite. While the
 * screen is uncovered and focused, Update turns mouse and keyboard state into widget events and
 * then updates every widget. Draw and CreateRenderTargets each wrap the widget calls in a single
 * sprite batch Begin/End.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using GamedevUtility;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Owlboy.GameMovements;
using Owlboy.GameMovements.EnemyMovements;
using Owlboy.GameMovements.Movements;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Animators;
using Owlboy.ScreenManagement.SpriteClasses;

namespace Owlboy.Screens
{
	public class DebugScreen : GameScreen
	{
		/// <summary>
		/// Holds the camera of the most recently created DebugScreen; Init overwrites it.
		/// </summary>
		public static CameraMovement cam;

		private Sprite cameraSprite;

		private CameraMovement camera;
		public SpriteHandler sprites;

		/// <summary>
		/// Previous-frame input, used to detect new key presses and to send release events on the
		/// frame after a button or key is let go.
		/// </summary>
		private MouseState lastMouse;
		private KeyboardState lastKeyboard;
		private List<Widget> widgets;

		/// <summary>
		/// Public request flag: the next Update turns StealsFocus back on and clears the flag.
		/// </summary>
		public bool reclaimFocus;

		private DebugPanelBuilder builder;
		private int framesPassed;
		/// <summary>
		/// Exception screens ignore the quote and Escape keys, so they cannot be closed from the
		/// keyboard here.
		/// </summary>
		private bool isExceptionScreen;
		public bool IsErrorScreen;

		public static DebugScreen Reflection(Level level, CameraMovement camera, LoadHandle loadHandle)
		{
			var screen = new DebugScreen(loadHandle);
			screen.builder = new DefaultPanelBuilder(screen.sprites, level, screen);
			screen.widgets = screen.builder.GetDefaultMenu();
			return screen;
		}

		public static DebugScreen FromException(Exception exception, Level level)
		{
			// An exception screen gets its own asset cache; UnloadGraphicsContent unloads textures
			// through that handle.
			var handle = TextureHandler.CreateAssetCache("debugScreen", false);
			var screen = new DebugScreen(handle);
			screen.isExceptionScreen = true;
			AudioManager.StopAllSounds();
			GameInfo.AddLog(exception.Message + "\n\n" + exception.StackTrace);
			screen.builder = new ExceptionPanel(exception, screen, level);
			screen.widgets = screen.builder.GetDefaultMenu();

			return screen;
		}

		private DebugScreen(LoadHandle loadHandle) : base(loadHandle)
		{
			var sprites = new SpriteHandler(this);
			Init(sprites);
		}

		private void Init(SpriteHandler sprites)
		{
			this.sprites = sprites;
			this.cameraSprite = new Sprite();
			camera = new CameraMovement(sprites);
			cam = camera;
			Point res = GameInfo.GameResolution.AsPoint();
			// A single room matching the game resolution, so the camera's bounds equal the screen.
			var testRoom = new Room(0, 0, res.X, res.Y);
			var rooms = new Room[] { testRoom };
			camera.SetRoomList(rooms, res.X, res.Y);
			camera.currentRoom = testRoom;

			cameraSprite.AddAnimator(camera);
			Input.camera = camera;

			//sys layer
			var systemLayer = new SpriteList(sprites, 1, 1);

			sprites.SetSpriteList("5", systemLayer);

			sprites.Camera = camera;

			//SPEC LAYER
			var specLayer = new SpriteList(sprites, 0, 0);
			// The spec layer holds the crosshair and zooms without perspective.
			specLayer.ZoomWithoutPerspective = true;
			sprites.SetSpriteList("z", specLayer);
			camera.setCurrentLayer(systemLayer);
			var camLocator = new Sprite();
			//We created the camera. Let's put it somewhere
			camera.y = 0;
			camLocator.X = 0;
			camLocator.Y = 0;
			// The camera targets a sprite fixed at (0, 0), which keeps the view at the origin.
			camLocator.AddAnimator(camera);
			systemLayer.AddSprite(camLocator);
			camera.setTarget(camLocator);
			//END CAMERA LOADING

			var crossHairSprite = new TextureSprite(sprites, "arrow", 14, 14);
			crossHairSprite.LoadTexture();
			crossHairSprite.Visible = true;
			camera.CrossHairSprite = crossHairSprite;
			crossHairSprite.spriteID = "arrow";

			var crossHairAnimator = new TextureSpriteAnimator(sprites, 4);
			crossHairAnimator.setAnimationDetails(0, 1, -1, 0, 0f, -1, "", 0, null);
			crossHairAnimator.setAnimationDetails(1, 1, -1, 0, 0f, -1, "", 0, null);
			crossHairAnimator.setAnimationDetails(2, 1, -1, 0, 0f, -1, "", 0, null);
			crossHairAnimator.setAnimationDetails(3, 1, -1, 0, 0f, -1, "", 0, null);

			crossHairSprite.AddAnimator(crossHairAnimator);

			specLayer.AddSprite(crossHairSprite);

			// Marks the screen as a popup that takes focus when it opens.
			IsPopup = true;
			StealsFocus = true;
			IsExiting = false;

			// Seeding the previous input with the current state means a key already held when the
			// screen opens does not count as a new press.
			this.lastMouse = Mouse.GetState();
			this.lastKeyboard = Keyboard.GetState();
		}

		public override void CreateRenderTargets(GameTime gameTime)
		{
			// One batch wraps the base class and every widget, which must all draw between this
			// Begin and End.
			ScreenManager.SpriteBatch.Begin(
					ScaledSpriteBatch.SpriteSortMode,
					BlendState.NonPremultiplied,
					SamplerState.PointClamp, DepthStencilState.Default, RasterizerState.CullNone);

			base.CreateRenderTargets(gameTime);
			
			foreach (var widget in widgets)
			{
				widget.CreateRenderTargets(ScreenManager.SpriteBatch);
			}
			ScreenManager.SpriteBatch.End();
		}

		public override void Draw(GameTime gameTime)
		{
			ScreenManager.SpriteBatch.Camera = camera;
			ScreenManager.SpriteBatch.fixRoomSize(false);

			// Begin throws InvalidOperationException if a batch is already open. The catch ends
			// that batch and begins again with the same settings.
			try
			{
				ScreenManager.SpriteBatch.Begin(
					ScaledSpriteBatch.SpriteSortMode,
					BlendState.NonPremultiplied,
					SamplerState.PointClamp, DepthStencilState.Default, RasterizerState.CullNone);
			}
			catch (InvalidOperationException)
			{
				ScreenManager.SpriteBatch.End();
				ScreenManager.SpriteBatch.Begin(
					ScaledSpriteBatch.SpriteSortMode,
					BlendState.NonPremultiplied,
					SamplerState.PointClamp, DepthStencilState.Default, RasterizerState.CullNone);
			}
			
			// Widgets are drawn before the sprites, so the crosshair on the spec layer lands on
			// top.
			foreach (var widget in widgets)
			{
				widget.Draw(ScreenManager.SpriteBatch);
			}

			sprites.Draw(ScreenManager.SpriteBatch);
			
			ScreenManager.SpriteBatch.addSides();
			ScreenManager.SpriteBatch.End();
		}
		public override void Update(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
		{
			base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);

			if (reclaimFocus)
			{
				StealsFocus = true;
				reclaimFocus = false;
			}

			// Input is handled only when nothing covers or has focus. lastMouse and lastKeyboard
			// are not updated meanwhile, so on return they still hold the state from before.
			if (!coveredByOtherScreen && !otherScreenHasFocus)
			{
				sprites.Update(gameTime);
				Input.camera = camera;
				camera.Update(cameraSprite);
				MouseState mouse = Mouse.GetState();
				KeyboardState keyboard = Keyboard.GetState();
				Input input;
				input = Input.State;

				// The key checked is OemQuotes; either it or Escape closes the screen on the frame
				// it goes down.
				var backslashKey = Keys.OemQuotes;
				if (!isExceptionScreen)
				{
					if ((keyboard.IsKeyDown(backslashKey) && !lastKeyboard.IsKeyDown(backslashKey)) || (keyboard.IsKeyDown(Keys.Escape) && !lastKeyboard.IsKeyDown(Keys.Escape)))
					{
						if (!IsExiting)
						{
							GameInfo.exitGame = false;
							this.ExitScreen();
						}
					}
				}
				// Down events come from this frame's mouse and up events from the previous
				// frame's.
				MouseEventArgs mouseDown = new MouseEventArgs(mouse);
				MouseEventArgs mouseUp = new MouseEventArgs(lastMouse);

				//GUI
				
				if (MouseEventArgs.HasClick(mouse))
				{
					// Widgets are visited from last to first, so the most recently added one gets
					// the event first.
					for (int i = this.widgets.Count - 1; i >= 0; i--)
					{
						Widget widget = this.widgets[i];
						widget.OnMouseDown(mouseDown);
					}
				} else if (MouseEventArgs.HasClick(lastMouse))
				{
					// On the frame after a click ends, every widget is deselected first, and only
					// then receives OnMouseUp.
					for (int i = this.widgets.Count - 1; i >= 0; i--)
					{
						Widget widget = this.widgets[i];
						widget.Deselect();
					}

					for (int i = this.widgets.Count - 1; i >= 0; i--)
					{
						Widget widget = this.widgets[i];
						widget.OnMouseUp(mouseUp);
					}
				}
				// OnKeyDown fires on every frame while any key is held. OnKeyUp fires once, with
				// the last state, on the first frame with no keys down.
				if (KeyboardEventArgs.HasKey(keyboard))
				{
					KeyboardEventArgs kbDown = new KeyboardEventArgs(keyboard);
					for (int i = this.widgets.Count - 1; i >= 0; i--)
					{
						Widget widget = this.widgets[i];
						widget.OnKeyDown(kbDown);
					}
				} else if (KeyboardEventArgs.HasKey(lastKeyboard))
				{
					KeyboardEventArgs kbUp = new KeyboardEventArgs(lastKeyboard);
					for (int i = this.widgets.Count - 1; i >= 0; i--)
					{
						Widget widget = this.widgets[i];
						widget.OnKeyUp(kbUp);
					}
				}
				// Update receives the milliseconds component of the elapsed time (0–999), which
				// equals the full elapsed time for frames under one second.
				for (int i = 0; i < this.widgets.Count; i++)
				{
					Widget widget = this.widgets[i];
					widget.mouse = mouseDown;
					widget.lastMouse = mouseUp;
					widget.Update(gameTime.ElapsedGameTime.Milliseconds);
				}

				lastMouse = mouse;
				lastKeyboard = keyboard;
				
			}

			// While StealsFocus is off, every widget is asked to refresh its value each frame,
			// even when the screen is covered.
			if (!StealsFocus)
			{
				foreach (Widget widget in widgets)
				{
					widget.OnUpdateValue(new EventArgs());
				}
			}
		}

		/// <summary>
		/// Lays widgets out left to right with a 5-pixel gap, wrapping to x = 0 below the previous
		/// widget. For example, a previous right edge of 700 plus a new width of 150 gives 850,
		/// which exceeds 800, so the new widget wraps. The first widget keeps its own position.
		/// </summary>
		public void AddTopLevelWidget(Widget widget)
		{
			widgets.Add(widget);

			if (widgets.Count > 1)
			{
				var lastWidget = widgets[widgets.Count - 2];
				var right = lastWidget.BoundingRect.Right;
				var x = right + 5;
				var y = lastWidget.Position.Y;

				if (right + widget.RelativeBoundingRect.Width > 800)
				{
					x = 0;
					var bottom = lastWidget.BoundingRect.Bottom;
					y = bottom;
				}

				widget.Move(x, y);
			}
		}

		public void RemoveTopLevelWidget(Widget widget)
		{
			widgets.Remove(widget);
		}

		/// <summary>
		/// Unloads all textures loaded through this screen's LoadHandle.
		/// </summary>
		public override void UnloadGraphicsContent(bool unloadAllContent)
		{
			base.UnloadGraphicsContent(unloadAllContent);
			TextureHandler.UnloadTextures(this.LoadHandle);
		}
	}
}
