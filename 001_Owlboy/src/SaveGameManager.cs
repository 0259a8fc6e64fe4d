/*
 * Finds the per-platform save folder, then writes and reads save files for numbered slots and for
 * per-slot autosave folders. Saving copies the level's unlock flags into the current player info,
 * writes it to a temporary file and swaps that into place, keeping the previous file as a backup.
 * Loading checks the file header, parses the save, records the checkpoint position unless the load
 * is pure, and on failure logs details and opens a failure dialog. Going to a loaded game stores a
 * clone in LevelCreator.LoadedSave and closes the current screen; that screen's close event starts
 * the loading screen that moves to the saved map.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.Xna.Framework;
using GamedevUtility;
using Owlboy.GameMovements;
using Owlboy.ScreenManagement;
using SDL2;
using Owlboy.SavedGames;
using System.Runtime.InteropServices;

namespace Owlboy
{
	public class SaveGameManager
	{
		/// <summary>
		/// The level supplies the player info to write and the main game frame to close on load;
		/// saving needs a non-null level, because the write reads level.CurrentPlayerInfo.
		/// </summary>
		public SaveGameManager(Level level)
		{
			this.level = level;
		}

		public void SaveGame(int slotNumber)
		{
			this.InternalSaveGame(this.GetSavePath(slotNumber));
		}

		/// <summary>
		/// The file is named order_checkpointName.sav in the slot's autosave folder; for example,
		/// order "3" and checkpoint "Forest" give "3_Forest.sav".
		/// </summary>
		public void AutoSave(string order, string checkpointName, int slotNumber)
		{
			this.InternalSaveGame(this.GetAutosavePath(order, checkpointName, slotNumber));
		}

		public bool DoesAutoSaveExist(string order, string checkpointName, int slotNumber)
		{
			return FileExt.Exists(this.GetAutosavePath(order, checkpointName, slotNumber));
		}

		public void SaveGame(string fileName, bool forceFileSystem = false)
		{
			this.InternalSaveGame(fileName);
		}

		public void LoadGame(SaveGameStructure saveGameStructure)
		{
			this.InternalCreateNewScreen(saveGameStructure, null);
		}

		public void LoadGame(int slotNumber, GameScreen previousScreen = null, Action onLoadCompleted = null)
		{
			this.InternalGoToLoadedGame(this.GetSavePath(slotNumber), previousScreen);
		}

		public void LoadGame(string fileName, GameScreen previousScreen = null, Action onLoadCompleted = null)
		{
			this.InternalGoToLoadedGame(fileName, previousScreen);
		}

		/// <summary>
		/// Removes the slot's main save, then every file in its autosave folder, whatever the
		/// extension.
		/// </summary>
		public void DeleteGame(int slotNumber)
		{
			string savePath = this.GetSavePath(slotNumber);
			this.DeleteGame(savePath);
			string[] autosaveFiles = this.GetAutosaveFiles(slotNumber);
			for (int i = 0; i < autosaveFiles.Length; i++)
			{
				this.DeleteGame(autosaveFiles[i]);
			}
		}

		/// <summary>
		/// Each call checks the folder and may create it, and every path helper below calls this,
		/// so each lookup touches the file system.
		/// </summary>
		public static string GetSaveFolder()
		{
			string platform = SDL.SDL_GetPlatform();
			string saveFolder;
			if (platform.Equals("Linux") || platform.Equals("FreeBSD") || platform.Equals("OpenBSD") || platform.Equals("NetBSD"))
			{
				saveFolder = Environment.GetEnvironmentVariable("XDG_DATA_HOME");
				// If XDG_DATA_HOME is unset, the code falls back to HOME/.local/share; with no
				// HOME it uses the working directory, and the game subfolder is still appended.
				if (string.IsNullOrEmpty(saveFolder))
				{
					saveFolder = Environment.GetEnvironmentVariable("HOME");
					if (string.IsNullOrEmpty(saveFolder))
					{
						saveFolder = ".";
					}
					else
					{
						saveFolder = Path.Combine(saveFolder, ".local/share");
					}
				}
				saveFolder = Path.Combine(saveFolder, "Owlboy/Saves");
			}
			else if (platform.Equals("Mac OS X"))
			{
				saveFolder = Environment.GetEnvironmentVariable("HOME");
				// With no HOME, "." is returned as is, with no game subfolder appended.
				if (string.IsNullOrEmpty(saveFolder))
				{
					saveFolder = ".";
				}
				else
				{
					saveFolder = Path.Combine(saveFolder, "Library/Application Support/Owlboy/Saves");
				}
			}
			else if (platform.Equals("Windows"))
			{
				saveFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "Saved Games", "Owlboy", "Saves");
			}
			else
			{
				saveFolder = Path.Combine(SDL.SDL_GetPrefPath("MelviNex", "Owlboy"), "Saves");
			}
			// Creation errors are swallowed, so callers can get a path whose folder does not
			// exist.
			try
			{
				if (!Directory.Exists(saveFolder))
				{
					Directory.CreateDirectory(saveFolder);
				}
			}
			catch
			{
			}
			return saveFolder;
		}

		public string GetPremadeSaveFolder()
		{
			// This path is relative, so it resolves against the process's working directory.
			return Path.Combine("Data", "Saves");
		}

		public string GetSavePath(int slotNumber)
		{
			return Path.Combine(SaveGameManager.GetSaveFolder(), "save" + slotNumber.ToString() + SaveGameManager.SaveExtension);
		}

		/// <summary>
		/// Yields full paths sorted as strings, or an empty array when the folder is missing, for
		/// example when GetAutosaveFolder could not create it.
		/// </summary>
		public string[] GetAutosaveFiles(int slotNumber)
		{
			string autosaveFolder = this.GetAutosaveFolder(slotNumber);
			DirectoryInfo directoryInfo = new DirectoryInfo(autosaveFolder);
			if (!directoryInfo.Exists)
			{
				return new string[0];
			}
			return directoryInfo.GetFiles().Select((FileInfo file) => file.FullName).OrderBy((string name) => name).ToArray<string>();
		}

		private static string GetFileName(string path)
		{
			return Path.GetFileName(path);
		}

		private static bool IsSaveExtension(string name)
		{
			return name.EndsWith(SaveGameManager.SaveExtension);
		}

		/// <summary>
		/// Reads every autosave without touching checkpoint state, labels each by its file name
		/// without the extension, and keeps only names of the form number_name, sorted by that
		/// label.
		/// </summary>
		public List<SaveGameStructure> GetAutosaves(int slotNumber)
		{
			string[] autosaveFiles = this.GetAutosaveFiles(slotNumber);
			List<SaveGameStructure> autosaves = new List<SaveGameStructure>();
			foreach (string text in autosaveFiles)
			{
				try
				{
					// A pure load parses the file without updating GameInfo.lastCheckpoint, so
					// listing autosaves does not move the current checkpoint.
					SaveGameStructure saveGameStructure = this.InternalLoadGame(text, true, false);
					string fileName = SaveGameManager.GetFileName(text);
					saveGameStructure.mapCommonName = fileName;
					if (SaveGameManager.IsSaveExtension(fileName))
					{
						// Replace removes every occurrence of the extension, not only the trailing
						// one.
						saveGameStructure.mapCommonName = saveGameStructure.mapCommonName.Replace(SaveGameManager.SaveExtension, "");
						autosaves.Add(saveGameStructure);
					}
				}
				catch (Exception ex)
				{
					GameInfo.AddLog(string.Concat(new object[]
					{
						"Couldn't parse autosave file at path: ",
						text,
						"\nThe error was: ",
						ex
					}));
				}
			}
			// Bad entries are collected first and removed after the loop, because removing from
			// the list while enumerating it would throw.
			List<SaveGameStructure> wronglyNamed = new List<SaveGameStructure>(0);
			using (List<SaveGameStructure>.Enumerator enumerator = autosaves.GetEnumerator())
			{
				while (enumerator.MoveNext())
				{
					SaveGameStructure saveFile = enumerator.Current;
					string[] nameParts = saveFile.mapCommonName.Split(new char[]
					{
						'_'
					});
					// "3_Forest" splits into ["3","Forest"] and is kept; "Forest" gives one part
					// and is dropped; "A_Forest" fails the integer parse and is dropped.
					bool lacksNamePart = nameParts.Length < 2;
					int order;
					bool orderUnparsed = !int.TryParse(nameParts[0], out order);
					if (lacksNamePart || orderUnparsed)
					{
						wronglyNamed.Add(saveFile);
						GameInfo.AddLog("Removed autosave " + saveFile.mapCommonName + " as the name had the wrong format.");
						if (lacksNamePart)
						{
							GameInfo.AddLog("It didn't have a number part and a name part.");
						}
						if (orderUnparsed)
						{
							GameInfo.AddLog("Couldn't parse the order number.");
						}
					}
				}
			}
			using (List<SaveGameStructure>.Enumerator enumerator = wronglyNamed.GetEnumerator())
			{
				while (enumerator.MoveNext())
				{
					SaveGameStructure item = enumerator.Current;
					autosaves.Remove(item);
				}
			}
			// The sort is by text, not by number, so "10_B" sorts before "2_A".
			autosaves = autosaves.OrderBy((SaveGameStructure save) => save.mapCommonName).ToList<SaveGameStructure>();
			return autosaves;
		}

		/// <summary>
		/// Folder creation is attempted on each call; a failure is logged, and the path is still
		/// returned.
		/// </summary>
		public string GetAutosaveFolder(int slotNumber)
		{
			string saveFolder = SaveGameManager.GetSaveFolder();
			string autosaveFolder = Path.Combine(saveFolder, "AutoSaves" + slotNumber.ToString());
			try
			{
				if (!Directory.Exists(autosaveFolder))
				{
					Directory.CreateDirectory(autosaveFolder);
				}
			}
			catch (Exception ex)
			{
				GameInfo.AddLog(string.Concat(new object[]
				{
					"Couldn't create autosave folder for slot ",
					slotNumber,
					"\nat path: ",
					autosaveFolder,
					". The error was:\n",
					ex
				}));
			}
			return autosaveFolder;
		}

		public string GetAutosavePath(string order, string checkpointName, int slotNumber)
		{
			string autosaveFolder = this.GetAutosaveFolder(slotNumber);
			return Path.Combine(autosaveFolder, order + "_" + checkpointName + SaveGameManager.SaveExtension);
		}

		/// <summary>
		/// Counts only .sav files directly in the save folder, and ignores any whose name ends in
		/// save0.sav; if save0.sav is the only one, the result is false.
		/// </summary>
		public static bool HasSaves()
		{
			string saveFolder = SaveGameManager.GetSaveFolder();
			DirectoryInfo directoryInfo = new DirectoryInfo(saveFolder);
			if (directoryInfo.Exists)
			{
				FileInfo[] files = directoryInfo.GetFiles("*" + SaveGameManager.SaveExtension);
				return Utility.Any<FileInfo>(files, (FileInfo f) => !f.Name.EndsWith("save0" + SaveGameManager.SaveExtension));
			}
			return false;
		}

		/// <summary>
		/// Missing files are skipped; other IO errors from File.Delete reach the caller.
		/// </summary>
		public void DeleteGame(string fileName)
		{
			if (FileExt.Exists(fileName))
			{
				File.Delete(fileName);
			}
		}

		public SaveGameStructure GetSavedGame(int slotNumber, bool reportErrors = false)
		{
			string savePath = this.GetSavePath(slotNumber);
			return this.GetSavedGame(savePath, reportErrors);
		}

		public SaveGameStructure GetSavedDebugGame(string fileName, bool reportErrors = false)
		{
			return this.InternalLoadDebugSave(fileName);
		}

		public SaveGameStructure GetSavedGame(string fileName, bool reportErrors = false)
		{
			return this.InternalLoadGame(fileName, false, reportErrors);
		}

		/// <summary>
		/// In GDC mode nothing is written; otherwise unlock flags are copied into the player's
		/// gameFlags, overwriting equal keys, only when a hero exists.
		/// </summary>
		private void InternalSaveGame(string fileName)
		{
			if (GameInfo.Options.GDCMode)
			{
				return;
			}
			if (this.level != null && this.level.hero != null)
			{
				foreach (KeyValuePair<string, int> keyValuePair in this.level.Unlocks.GetFlags())
				{
					this.level.CurrentPlayerInfo.gameFlags[keyValuePair.Key] = keyValuePair.Value;
				}
			}
			this.SaveToPath(fileName);
		}

		/// <summary>
		/// Writes to fileName.temp first, so a failed serialization leaves the existing save
		/// untouched.
		/// </summary>
		private void SaveToPath(string fileName)
		{
			string tempPath = fileName + ".temp";
			bool saveFailed = false;
			try
			{
				using (FileStream fileStream = File.Open(tempPath, FileMode.Create))
				{
					this.Serialize(fileStream);
				}
			}
			catch (Exception e)
			{
				saveFailed = true;
				SaveGameManager.HandleSaveException(e);
			}
			finally
			{
				// The swap runs only after a complete write; an exception there is reported the
				// same way as a failed write.
				if (!saveFailed)
				{
					string backupPath = fileName + ".bak";
					try
					{
						// The first save simply moves the temp file in; later saves delete the old
						// .bak, then File.Replace puts the temp file in place and keeps the
						// previous save as the new .bak.
						if (!FileExt.Exists(fileName))
						{
							File.Move(tempPath, fileName);
						}
						else
						{
							File.Delete(backupPath);
							File.Replace(tempPath, fileName, backupPath);
						}
					}
					catch (Exception e2)
					{
						SaveGameManager.HandleSaveException(e2);
					}
				}
			}
		}

		/// <summary>
		/// Enables the troubleshooting button, shows on-screen messages chosen by the kind of
		/// failure, and logs the message and stack trace.
		/// </summary>
		private static void HandleSaveException(Exception e)
		{
			GameInfo.ScreenManager.IsTroubleshootingButtonEnabled = true;
			if (SaveGameManager.IsDiskFull(e))
			{
				GameInfo.ScreenManager.AddMessage("WARNING: Couldn't save! No disk space.");
			}
			else if (e is UnauthorizedAccessException)
			{
				GameInfo.ScreenManager.AddMessage("WARNING: Couldn't save!");
				GameInfo.ScreenManager.AddMessage("Owlboy was denied permission to access the save file.");
				GameInfo.ScreenManager.AddMessage("Press F10 to open a troubleshooting document.");
			}
			else
			{
				GameInfo.ScreenManager.AddMessage("WARNING: Couldn't save!");
				GameInfo.ScreenManager.AddMessage("Press F10 to open a troubleshooting document.");
			}
			GameInfo.AddLog("Failure to write a save file! The error was:");
			GameInfo.AddLog(e.Message + "\n\n" + e.StackTrace);
		}

		/// <summary>
		/// Only Windows is checked; on other platforms a full disk falls through to the generic
		/// message.
		/// </summary>
		private static bool IsDiskFull(Exception ex)
		{
			string platform = SDL.SDL_GetPlatform();
			if (platform.Equals("Windows"))
			{
				int hresult = Marshal.GetHRForException(ex);
				// Masks the HRESULT to its low 16 bits, where HRESULTs that wrap a Windows system
				// error carry the error code, and compares that code with the two values treated
				// as disk full.
				int errorCode = hresult & 65535;
				return errorCode == 39 || errorCode == 112;
			}
			return false;
		}

		private void InternalGoToLoadedGame(string fileName, GameScreen previousScreen = null)
		{
			SaveGameStructure loadedGame = this.InternalLoadGame(fileName, false, false);
			this.InternalCreateNewScreen(loadedGame, previousScreen);
		}

		/// <summary>
		/// A null save leaves LevelCreator.LoadedSave at its earlier value. If neither a previous
		/// screen nor a main game frame exists, no close event fires and no map load starts.
		/// </summary>
		private void InternalCreateNewScreen(SaveGameStructure loadedGame, GameScreen previousScreen = null)
		{
			if (loadedGame != null)
			{
				LevelCreator.LoadedSave = SaveGameStructure.CloneStructure(loadedGame);
			}
			if (previousScreen == null && this.level != null && this.level.MainGameFrame != null)
			{
				previousScreen = this.level.MainGameFrame;
			}
			if (previousScreen != null)
			{
				// The map load is tied to the screen's close event; a zero transition time and
				// position make the close happen without a fade-out.
				previousScreen.OnClose += this.LoadNextMap;
				previousScreen.TransitionOffTime = TimeSpan.Zero;
				previousScreen.TransitionPosition = 0f;
				previousScreen.ExitScreen();
			}
		}

		/// <summary>
		/// Reads through ResExt instead of FileExt, always as a non-pure load, so a successful read
		/// also updates the last checkpoint; a missing file returns null.
		/// </summary>
		private SaveGameStructure InternalLoadDebugSave(string fileName)
		{
			if (!ResExt.Exists(fileName))
			{
				return null;
			}
			FileStream stream = ResExt.MakeFileStream(fileName, FileMode.Open, FileAccess.Read);
			var ie = this.Load(stream, false);
			SaveGameStructure save = ie.Item1;
			Exception loadError = ie.Item2;
			return save;
		}

		public SaveGameStructure TryLoadGame(string fileName)
		{
			using (Stream stream = FileExt.OpenRead(fileName))
			{
				var ie = this.Load(stream, true);
				SaveGameStructure save = ie.Item1;
				Exception loadError = ie.Item2;
				return save;
			}
		}

		/// <summary>
		/// A missing file returns null quietly; a file that exists but yields no save, or throws,
		/// is logged, sets LoadFailed and opens a failure dialog.
		/// </summary>
		private SaveGameStructure InternalLoadGame(string fileName, bool pure = false, bool reportErrors = false)
		{
			if (!FileExt.Exists(fileName))
			{
				return null;
			}
			try
			{
				using (Stream stream = FileExt.OpenRead(fileName))
				{
					var ie = this.Load(stream, pure);
					SaveGameStructure save = ie.Item1;
					Exception loadError = ie.Item2;
					if (save == null)
					{
						bool unauthorized = SaveGameManager.HandleLoadException(loadError);
						SaveGameManager.ShowLoadFailureDialog(fileName, reportErrors, unauthorized);
					}
					return save;
				}
			}
			catch (Exception ex)
			{
				bool unauthorized = SaveGameManager.HandleLoadException(ex);
				SaveGameManager.ShowLoadFailureDialog(fileName, reportErrors, unauthorized);
			}
			return null;
		}

		/// <summary>
		/// Returns the save with no error, no save with the exception, or neither when the header
		/// does not match a save file.
		/// </summary>
		private (SaveGameStructure, Exception) Load(Stream stream, bool pure)
		{
			try
			{
				PeekableStream peekableStream = new PeekableStream(stream);
				if (this.IsSaveFile(peekableStream))
				{
					// Parsing reads from the original stream, not from the peekable wrapper.
					SaveGameStructure saveGameStructure = SaveGameStructure.ReadSaveFile(stream);
					if (saveGameStructure != null && !pure)
					{
						// A non-pure load moves GameInfo.lastCheckpoint to the saved position and
						// map.
						GameInfo.lastCheckpoint.position = new Vector2(saveGameStructure.savedX, saveGameStructure.savedY);
						GameInfo.lastCheckpoint.levelName = saveGameStructure.mapfileName;
					}
					return (saveGameStructure, null);
				}
			}
			catch (Exception ex)
			{
				return (null, ex);
			}
			return (null, null);
		}

		/// <summary>
		/// Maps exactly save1.sav to save4.sav to slots 1 to 4; any other name, a missing file or
		/// an error gives -1.
		/// </summary>
		private static int GetSlot(string fileName)
		{
			int result = -1;
			try
			{
				FileInfo fileInfo = new FileInfo(fileName);
				if (fileInfo.Exists)
				{
					switch (fileInfo.Name)
					{
					case "save1.sav":
						result = 1;
						break;
					case "save2.sav":
						result = 2;
						break;
					case "save3.sav":
						result = 3;
						break;
					case "save4.sav":
						result = 4;
						break;
					}
				}
			}
			catch (Exception)
			{
				result = -1;
			}
			return result;
		}

		/// <summary>
		/// Always sets LoadFailed and opens a dialog; reportErrors selects which title and text it
		/// shows.
		/// </summary>
		private static void ShowLoadFailureDialog(string fileName, bool reportErrors, bool unauthorized)
		{
			int slot = SaveGameManager.GetSlot(fileName);
			SaveGameManager.LoadFailed = true;
			if (reportErrors)
			{
				GameInfo.ScreenManager.CreateLoadFailureDialog(fileName, "Failed to load a save file", "It's possible that something on your PC is\ndenying you access.\nWe recommend troubleshooting, or loading an\nautosave.\nUsing an autosave WILL revert your progress\nto that checkpoint.", slot);
				return;
			}
			GameInfo.ScreenManager.CreateLoadFailureDialog(fileName, "Permission denied", "Your operating system has denied you access\nto your save file.\nWe recommend troubleshooting, or loading an\nautosave.\nUsing an autosave WILL revert your progress\nto that checkpoint.", slot);
		}

		/// <summary>
		/// Logs a description built from the INI parse flags and the nearby lines, or the full
		/// exception for other errors. The result is true only for an UnauthorizedAccessException.
		/// </summary>
		private static bool HandleLoadException(Exception e)
		{
			SaveGameManager.LoadFailed = true;
			if (e is INIException)
			{
				INIException ex = (INIException)e;
				string message = "Failed to parse the save file.\n";
				if (ex.FailedToReadFile)
				{
					message += "The file couldn't be read at all. Perhaps the file is already in use.\n";
				}
				if (ex.NoCategoryFound)
				{
					message += "An INI category was expected. The save file is likely blank or incomplete.\n";
				}
				if (ex.NoEqualsFound)
				{
					message += "An equals sign was expected. The save file is likely incomplete.\n";
				}
				if (ex.NoNewlineFound)
				{
					message += "A newline was expected. Maybe you need to convert the newlines to UNIX newlines in your text editor?\n";
				}
				GameInfo.AddLog(message);
				if (ex != null && !string.IsNullOrWhiteSpace(ex.lastLine))
				{
					GameInfo.AddLog("Last line before crash: " + ex.lastLine);
				}
				if (ex != null && !string.IsNullOrWhiteSpace(ex.nextLine))
				{
					GameInfo.AddLog("Next line after crash: " + ex.nextLine);
				}
				GameInfo.AddLog("To recover the save file, contact support@savehelp.example.");
				GameInfo.AddLog("");
			}
			else
			{
				string message = "Failed to parse the save file.\n";
				message += e.ToString();
				GameInfo.AddLog(message);
				GameInfo.AddLog("To recover the save file, contact support@savehelp.example.");
				GameInfo.AddLog("");
				if (e is UnauthorizedAccessException)
				{
					return true;
				}
			}
			return false;
		}

		private bool IsIniMapFile(PeekableStream stream)
		{
			return stream.CompareCharRun("[meta]\nmapName");
		}

		private bool IsSaveFile(PeekableStream stream)
		{
			// Both LF and CRLF line endings after the [meta] header are accepted.
			return stream.CompareCharRun("[meta]\nsaveSlot") || stream.CompareCharRun("[meta]\r\nsaveSlot");
		}

		/// <summary>
		/// Reads forward one byte at a time until the marker matches, and gives up after 300 bytes;
		/// for example, a marker at byte 10 gives true, and none in the first 300 gives false.
		/// </summary>
		private bool IsMapFile(PeekableStream stream)
		{
			int bytesRead = 0;
			bool limitReached = false;
			while (!stream.CompareCharRun("// MAP NAME:") && !limitReached)
			{
				bytesRead++;
				stream.ReadByte();
				limitReached = (bytesRead >= 300);
			}
			return !limitReached;
		}

		private void LoadNextMap()
		{
			LoadingScreen.Load(GameInfo.ScreenManager, new EventHandler<EventArgs>(this.LoadGameplayScreen), true, false, false, null, false);
		}

		/// <summary>
		/// Runs from the loading screen and moves to the map in LevelCreator.LoadedSave with a
		/// circle-fade transition.
		/// </summary>
		protected void LoadGameplayScreen(object sender, EventArgs e)
		{
			LevelCreator.MoveToMap(LevelCreator.LoadedSave, null, null, false, null, null, false, null, Transitions.CircleFade, 1f, null, false);
		}

		private void Serialize(Stream stream)
		{
			// After the player info is written, an active checkmov is deactivated.
			this.level.CurrentPlayerInfo.WriteSaveFile(stream);
			if (GameInfo.checkmov != null)
			{
				GameInfo.checkmov.Deactivate();
			}
		}

		/// <summary>
		/// Static and writable, so changing it changes the extension for every path built and every
		/// file filter used above.
		/// </summary>
		public static string SaveExtension = ".sav";

		public const bool LoadFromContentProject = true;

		public static int CurrentSlot;

		private readonly Level level;

		/// <summary>
		/// Set on any load failure; nothing here resets it.
		/// </summary>
		public static bool LoadFailed;
	}
}
