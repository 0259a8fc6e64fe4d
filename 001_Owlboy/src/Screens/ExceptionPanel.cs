using System;
using System.Collections.Generic;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.SpriteClasses;
using Owlboy.SavedGames;
using Owlboy.GameMovements;

namespace Owlboy.Screens
{
	/// <summary>
	/// Use this DebugPanelBuilder to report errors from a thrown exceptions.
	/// </summary>
	public class ExceptionPanel : DebugPanelBuilder
	{
		private readonly Exception exception;
		private readonly GamedevUtility.Option<Level> crashedLevel;
		private readonly string filePath;
		private readonly SpriteHandler spriteHandler;
		private string errorMessage;

		public ExceptionPanel(Exception exception, DebugScreen screen, GamedevUtility.Option<Level> crashedLevel)
		{
			// internal vars
			this.spriteHandler = screen.sprites;

			// DebugPanelBuilder vars
			this.parentScreen = screen;

			// private vars
			this.exception = exception;
			this.crashedLevel = crashedLevel;
		}

		/// <summary>
		/// Create a menu widget to display on the debug screen.
		/// </summary>
		public override List<Widget> GetDefaultMenu()
		{
			List<Widget> menu = new List<Widget>();
	
			#region Setup Panel
	
			// the panel that widget will be displayed on
			Panel panel = new Panel(spriteHandler.LoadHandle, null, 1000, 100);
	
			// move the panel to the center of the screen.
			panel.Move(150, 50);
			panel.SetMargins(0, 0);
			panel.SetPadding(5, 5);

			// Enable troubleshooting via F10 hooking.
			GameInfo.ScreenManager.IsTroubleshootingButtonEnabled = true;

			// grab the stack trace from the error and cut out some unneeded chars
			this.errorMessage = "An error has occurred in Owlboy. This is probably a bug in the game" +
				" and we'd appreciate it if you sent this error to support@gamehelp.example.\n\nIf " +
				"you cannot avoid this bug and therefore cannot play your saved game, try " +
				"pressing the F10 key for some troubleshooting guides.\n\n" +
				"The error message is:\n\n" +
				this.exception.Message + "\n";

			// stack traces can be null
			if (exception.StackTrace != null)
			{
				string stackTrace = exception.StackTrace;
				// Trims the namespace prefix from each frame line so more of the trace fits in the
				// limited label space; other frames keep their full text.
				stackTrace = stackTrace.Replace("   at Owlboy.", "at ");
				this.errorMessage += stackTrace;
			}

			// create all child widgets for debug screen to show error text.
			string[] messageLines = errorMessage.Split('\n');
			int msgLength = 0;
			int lineCount;
			// Stops once about 15 wrapped sub-lines have been counted, not 15 source lines, so a
			// single very long line can use up the whole budget.
			for (lineCount = 0; lineCount < messageLines.Length && msgLength < 15; lineCount++) // max 15 lines
			{
				string msgLine = messageLines[lineCount];
				// Adds the number of full-width chunks, not the label count; the trailing label of
				// each line is not counted toward the 15-line limit.
				msgLength += CreateWrappedLabel(panel, msgLine, 250); // 250 about wide enough for a resolution of 1280x720.
			}
			#endregion

			// get command strings
			string pressB = "B", pressY = "Y", pressA = "A";
			// Face button names differ per controller family, and on Switch the letters are
			// swapped relative to the Xbox layout, so the labels must match the physical button
			// that triggers each action.
			switch (GameInfo.Options.Controller)
			{
				case SupportedController.PS4:
					pressB = "Circle";
					pressY = "Triangle";
					pressA = "X";
					break;
				case SupportedController.Switch:
					pressB = "A";
					pressY = "X";
					pressA = "B";
					break;
				case SupportedController.Xbox:
					// use defaults
					break;
				default:
					break;
			}
			pressB = " (" + pressB + " on controller)";
			pressY = " (" + pressY + " on controller)";
			pressA = " (" + pressA + " on controller)";

			#region Setup FButtons
			// button to exit to the main menu
			Button reloadCheckPointButton = new Button(spriteHandler.LoadHandle, panel, "Exit to main menu" + pressB, null);
			reloadCheckPointButton.SetPadding(0, 20);
			reloadCheckPointButton.SetMargins(0, 20);
			reloadCheckPointButton.Clicked += ExitToMenu;
			Widget prevButton = reloadCheckPointButton;
			// Only the panel is returned; the buttons and controller widget are attached to it as
			// children when constructed.
			menu.Add(panel);

			// Loading a checkpoint needs both the level that crashed and a saved checkpoint;
			// without either the button is not shown.
			if (crashedLevel.HasValue && GameInfo.LastCheckPointSave != null)
			{
				// button to load the last checkpoint
				Button loadCheckPointButton = new Button(spriteHandler.LoadHandle, panel, "Load from checkpoint" + pressY, null); // Load the last save
				// Each button is placed 20 pixels to the right of the previous one, so the copy
				// button shifts left when the checkpoint button is absent.
				loadCheckPointButton.Move(prevButton.Position.X + prevButton.BoundingRect.Width + 20, prevButton.Position.Y);
				loadCheckPointButton.SetPadding(0, 20); // Add padding so trigger has area
				loadCheckPointButton.SetMargins(0, 20); // add x margin to space from other buttons.
				loadCheckPointButton.Clicked += LoadFromCheckpoint;
				prevButton = loadCheckPointButton;
			}


			// button to copy the error text to the clipboard
			Button copyToClipboardButton = new Button(spriteHandler.LoadHandle, panel, "Copy to clipboard" + pressA, null);
			copyToClipboardButton.Move(prevButton.Position.X + prevButton.BoundingRect.Width + 20, prevButton.Position.Y);
			copyToClipboardButton.SetPadding(0, 20); // Add padding so trigger has area
			copyToClipboardButton.SetMargins(0, 20); // add x margin to space from other buttons.
			copyToClipboardButton.Clicked += CopyTraceTextToClipboard;
			prevButton = copyToClipboardButton;

			#endregion

			#region Setup Controller Widget buttons
			ControllerButtonWidget cWidget = new ControllerButtonWidget(spriteHandler.LoadHandle, panel);
			cWidget.OnBPressed += ExitToMenu;
			// The Y handler is bound even when the checkpoint button is hidden; LoadFromCheckpoint
			// repeats the same check, so pressing Y then does nothing.
			cWidget.OnYPressed += LoadFromCheckpoint;
			cWidget.OnAPressed += CopyTraceTextToClipboard;
			#endregion

			return menu;
		}

		#region Controls

		/// <summary>
		/// Set whether to save crash dumps to the crash dumps folder on encountering an exception/crash.
		/// </summary>
		private void ToggleCrashDumps(object widget, EventArgs alsoUseless)
		{
			Button b = (Button)widget;
			GameInfo.Options.EnableCrashDumps = !GameInfo.Options.EnableCrashDumps;
			string text = GameInfo.Options.EnableCrashDumps ? "Disable crash dumps" : "Enable crash dumps";
			b.SetText(text);
		}

		private void CopyTraceTextToClipboard(object useless, EventArgs alsoUseless)
		{
			// Copies the full message including the whole stack trace, not just the lines that fit
			// on the panel.
			SDL2.SDL.SDL_SetClipboardText(errorMessage);
			GameInfo.ScreenManager.AddMessage("Added text to clipboard");
		}

		private void ReloadLevel(object useless, EventArgs alsoUseless)
		{
			GameInfo.ScreenManager.IsTroubleshootingButtonEnabled = false;
			GameInfo.ScreenManager.ExitAllScreens();

			LoadingScreen.Load(GameInfo.ScreenManager, LoadCrashedMapFromStart);
		}

		private void ReloadAtOldPosition(object useless, EventArgs alsoUseless)
		{
			GameInfo.ScreenManager.IsTroubleshootingButtonEnabled = false;
			GameInfo.ScreenManager.ExitAllScreens();

			LoadingScreen.Load(GameInfo.ScreenManager, LoadCrashedMapAtOldPosition);
		}

		private void LoadCrashedMapFromStart(object sender, EventArgs e)
		{
			GameInfo.ScreenManager.IsTroubleshootingButtonEnabled = false;
			LevelCreator.CreateNewGame(GameInfo.levelName, false);
		}

		/// <summary>
		/// Create a new Level using the last saved State of this player position.
		/// </summary>
		private void LoadCrashedMapAtOldPosition(object sender, EventArgs e)
		{
			GameInfo.ScreenManager.IsTroubleshootingButtonEnabled = false;
			if (crashedLevel.HasValue) {
				Level parent = crashedLevel.Value;

				int heroX = parent.hero.X;
				int heroY = parent.hero.Y;
				LevelCreator.MoveToMap(GameInfo.levelName, parent.CurrentPlayerInfo, x: heroX, y: heroY);
			}
		}

		private void LoadFromCheckpoint(object useless, EventArgs alsoUseless)
		{
			if (!crashedLevel.HasValue || GameInfo.LastCheckPointSave == null)
				return;
			GameInfo.ScreenManager.IsTroubleshootingButtonEnabled = false;
			// Screens are exited before the level loads, only when a checkpoint exists.
			GameInfo.ScreenManager.ExitAllScreens();
			// also relies on crashedLevel
			crashedLevel.Value.LoadGame(GameInfo.LastCheckPointSave);
		}

		/// <summary>
		/// Splits the message into chunks of wrapLength characters, at most 12 full chunks plus one
		/// remainder label, and grows the panel by their total height. Returns the number of full
		/// chunks. Example: a 600-character line with wrapLength 250 gives chunks 0-249 and
		/// 250-499, then a remainder label of 100 characters, and returns 2.
		/// </summary>
		private int CreateWrappedLabel(Panel panel, string message, int wrapLength)
		{
			int currentPos = wrapLength;
			int totalHeight = 0, msgBound = 0;
			// The loop runs only while a full chunk fits before the end; a line of 250 characters
			// or fewer becomes just the remainder label. With the 12-chunk cap, text past 3250
			// characters ends up in the remainder label unwrapped.
			for (msgBound = 0; currentPos < message.Length && msgBound < 12; currentPos += wrapLength, msgBound++)
			{

				// create the wrapped Label
				string msgLine = message.Substring(currentPos - wrapLength, wrapLength);
				Label msgLabel = new Label(spriteHandler.LoadHandle, panel, msgLine, "Arial");

				// adjust the height by a characters height.
				totalHeight += msgLabel.BoundingRect.Height;
			}

			// create the non wrapped Label
			int lastPos = currentPos - wrapLength;
			string lastMsgLine = message.Substring(lastPos, message.Length - lastPos);
			Label lastLabel = new Label(spriteHandler.LoadHandle, panel, lastMsgLine, "Arial");
			totalHeight += lastLabel.BoundingRect.Height;

			// resize panel to accomodate error text.
			panel.Resize(panel.Size.X, panel.Size.Y + totalHeight);


			return msgBound;
		}

		private void ExitToMenu(object sender, EventArgs e)
		{

			GameInfo.ScreenManager.IsTroubleshootingButtonEnabled = false;
			// Cleared so returning to the title does not close the game.
			GameInfo.exitGame = false;
			parentScreen.ExitScreen();
			GameInfo.ScreenManager.ExitAllScreens();

			//Return to the title MenuScreen
			var screener = TextureHandler.CreateAssetCache("intro", false);
			// The title screen is added after all screens have exited, so it is the only screen
			// left.
			GameInfo.ScreenManager.AddScreen(new MenuScreen("Menus/titleScreen", screener), -1);
		}
		#endregion
	}
}
