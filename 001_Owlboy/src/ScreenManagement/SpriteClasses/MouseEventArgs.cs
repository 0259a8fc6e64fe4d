using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using GamedevUtility;
using Owlboy.Screens;

namespace Owlboy.ScreenManagement.SpriteClasses
{
	public delegate void MouseEventHandler(object sender, MouseEventArgs e);

	/// <summary>
	/// The buttons held in a MouseEventArgs; several can be set at once.
	/// </summary>
	[Flags]
	public enum MouseButton
	{
		None = 0,
		Left = 1,
		Right = 2,
		Middle = 4,
	}

	/// <summary>
	/// Snapshot of one mouse state for widget input; Position is in the un-scaled 1280x720 viewport
	/// when the debug camera is active in fullscreen.
	/// </summary>
	public class MouseEventArgs : EventArgs
	{
		private bool hasButton;

		public Point Position;

		public MouseEventArgs(MouseState state)
		{
			var pos = new Vector2(state.X, state.Y);

			// If DebugScreen is active, it's camera is handling the scaling of the 
			// fullscreen, so just convert it to the normal un-scaled viewport coordinates.
			if (DebugScreen.cam != null)
      {
				var pSettings = GameInfo.ScreenManager?.GraphicsDevice?.PresentationParameters;
				if (pSettings != null && GameInfo.ScreenManager.IsFullScreen)
				{
					// Get the current window width
					int windowWidth = pSettings.BackBufferWidth;
					int windowHeight = pSettings.BackBufferHeight;

					// Calculate the scaling factors
					float scaleX = ((float)(windowWidth * 1.0f)) / (1280);
					// Factors map the back buffer onto 1280x720, e.g. a 1920x1080 buffer gives
					// 1.5, so a click at 960 becomes 640.
					float scaleY = ((float)(windowHeight * 1.0f)) / (720);


					// Guards against division by zero when the back buffer reports a zero size.
					if (scaleX > 0f && scaleY > 0f)
          {
						// Adjust the pos vector based on the scaling
						pos.X /= scaleX;
						pos.Y /= scaleY;
					}
				}
			}

			// Truncates toward zero rather than rounding, so 639.9 becomes 639.
			Position = new Point((int)pos.X, (int)pos.Y);
			// Buttons accumulate as flags; several can be held at once.
			if (state.LeftButton == ButtonState.Pressed)
			{
				this.Button |= MouseButton.Left;
				this.hasButton = true;
			}
			if (state.RightButton == ButtonState.Pressed)
			{
				this.Button |= MouseButton.Right;
				this.hasButton = true;
			}
			if (state.MiddleButton == ButtonState.Pressed)
			{
				this.Button |= MouseButton.Middle;
				this.hasButton = true;
			}
		}

		public bool Handled
		{
			get;
			set;
		}

		public MouseButton Button
		{
			get;
			private set;
		}

		public bool HasClick()
		{
			return this.hasButton;
		}

		/// <summary>
		/// Checks a raw state without building event args.
		/// </summary>
		internal static bool HasClick(MouseState m)
		{
			return m.LeftButton == ButtonState.Pressed || m.RightButton == ButtonState.Pressed || m.MiddleButton == ButtonState.Pressed;
		}
	}
}
