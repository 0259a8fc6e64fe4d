/*
 * Sets up the graphics device, user options, localization and saved configuration, picks a
 * back-buffer resolution, and registers one shared screen manager as a game component. The
 * constructor's order matters: Options must exist before the localizer and PickResolution read it,
 * and the config must be read before PickResolution uses its resolution. Initialize then shows a
 * loading screen whose callback opens either a command-line map or the first screen. Draw raises
 * GameInfo.IsInDrawStep only while the base draw runs.
 */
using System;
using System.Runtime.ExceptionServices;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Owlboy.GameMovements;
using Owlboy.ScreenManagement;
using Owlboy.Screens;
using FNALoggerEXT = Microsoft.Xna.Framework.FNALoggerEXT;
using FNALoggerEXTMessage_t = System.Action<string>;
using Owlboy.Localization;

namespace Owlboy
{
	public class Game1 : Game
	{
		public GraphicsDeviceManager graphics;
		/// <summary>
		/// Static so other code can reach it; the constructor also publishes it as
		/// GameInfo.ScreenManager.
		/// </summary>
		public static ScreenManager screenManager;

		public Game1()
		{
			IsFixedTimeStep = true;
			graphics = new GraphicsDeviceManager(this);
			graphics.SynchronizeWithVerticalRetrace = true;

			graphics.PreparingDeviceSettings += delegate(object sender, PreparingDeviceSettingsEventArgs e)
			{
				// Render targets keep their contents when rebound instead of being discarded.
				e.GraphicsDeviceInformation.PresentationParameters.RenderTargetUsage = RenderTargetUsage.PreserveContents;
			};

			GameInfo.Options = new Options();
			Localizer.Lang = new Localizer(GameInfo.Options.Locale);

			SavedGames.Config.Read();
			PickResolution();
			
			screenManager = new ScreenManager(this);
			screenManager.Graphics = graphics;
			GameInfo.ScreenManager = screenManager;

			// As a component, base.Initialize and the game loop reach it without explicit calls
			// here.
			Components.Add(screenManager);
		}

		/// <summary>
		/// The back buffer always starts at the 1280x720 game resolution. The saved resolution is
		/// replaced by the desktop display mode when the options ask for it or when it is below
		/// 640x360, e.g. a saved 320x240 fails the check.
		/// </summary>
		private void PickResolution()
		{
			graphics.PreferredBackBufferWidth = (int)GameInfo.GameResolution.X;
			graphics.PreferredBackBufferHeight = (int)GameInfo.GameResolution.Y;
			Vector2 res = SavedGames.Config.Resolution;
			if (GameInfo.Options.UseDesktopResolution || res.X < 640 || res.Y < 360)
			{
				DisplayMode displayMode = GraphicsAdapter.DefaultAdapter.CurrentDisplayMode;
				SavedGames.Config.Resolution = new Vector2(displayMode.Width, displayMode.Height);
			}
			else
				SavedGames.Config.Resolution = res;
		}

		protected override void Draw(GameTime gameTime)
		{
			GameInfo.IsInDrawStep = true;
			base.Draw(gameTime);
			GameInfo.IsInDrawStep = false;
		}

		/// <summary>
		/// Callback handed to LoadingScreen.Load in Initialize.
		/// </summary>
		private void LoadGameplayScreen(object sender, EventArgs e)
		{
			// A map named on the command line is started directly, as the map test starts its maps.
			if (GameInfo.CommandLineMap != null)
				LevelCreator.CreateNewGame(GameInfo.CommandLineMap);
			else
				screenManager.AddScreen(new DalraTec(), -1);
		}

		private void Window_ClientSizeChanged(object sender, EventArgs e)
		{
			// A 1024x768 window fails on width (1024 < 1280), so the buffer is reset; the sprite
			// batch and screens are resized either way.
			if (Window.ClientBounds.Width < GameInfo.GameResolution.X || Window.ClientBounds.Height < GameInfo.GameResolution.Y)
			{
				//Reset user resolution if the window is smaller than the game resolution
				graphics.PreferredBackBufferWidth = (int)GameInfo.GameResolution.X;
				graphics.PreferredBackBufferHeight = (int)GameInfo.GameResolution.Y;
				graphics.ApplyChanges();
				Window.IsBorderlessEXT = Program.ForceBorderless;
			}

			screenManager.SpriteBatch.resize(screenManager);
			screenManager.ResizeAndReload();
		}

		protected override void Initialize()
		{
			// Runs first so registered components, including the screen manager, are initialized
			// before the loading screen is added to it.
			base.Initialize();

			LoadingScreen.Load(screenManager, LoadGameplayScreen, false, false, false);
		}

		protected override void OnExiting(object sender, EventArgs args)
		{
			base.OnExiting(sender, args);
			screenManager.GameClosed = true;
		}

		private static void FirstChanceException_EventHandler(object sender, FirstChanceExceptionEventArgs e)
		{
			if (e.Exception.GetType() == typeof(OutOfMemoryException))
				return;
		}

		private static void UnhandledException_EventHandler(object sender, UnhandledExceptionEventArgs e)
		{
			// We don't trigger our case if this is an OOM exception. OOM exceptions here aren't always
			// hard crashes and an explicit program shutdown during their raise may not our desired behavior.
			if (e.ExceptionObject != null && e.ExceptionObject.GetType() == typeof(OutOfMemoryException))
				return;

			// ExceptionObject need not be an Exception, so only Exception instances get their
			// message logged; AddLog also echoes it to the console.
			if (e.ExceptionObject != null)
			{
				Exception ex = e.ExceptionObject as Exception;
				if (ex != null)
				{
					string message = "There was a crash. The crash message is: " + ex.Message;
					GameInfo.AddLog(message);
				}
			}
		}
	}
}
