/*
 * Keeps the game's display and effects settings in a small line-based text file, config.cfg,
 * inside a per-platform directory chosen by GetConfigDirPath. Read loads that file, and falls back
 * to SetDefaultConfig when the file is absent, too short or throws while parsing. Save writes the
 * values back in the same fixed line order. Resolution and StretchMode forward straight to
 * ScreenManager. The fullscreen flag read from the file only lands in ShouldBeFullScreen, while
 * the FullScreen setter both persists to GameInfo.Options and toggles the live screen.
 */
using System;
using System.IO;
using GamedevUtility;
using Microsoft.Xna.Framework;
using Owlboy.ScreenManagement;
using SDL2;

namespace Owlboy.SavedGames
{
	public static class Config
	{
		public static int EffectsLevel = 2;

		public static bool ShouldBeFullScreen = false;

		public static Vector2 Resolution
		{
			get
			{
				return ScreenManager.Resolution;
			}
			set
			{
				ScreenManager.Resolution = value;
			}
		}

		public static ScreenManager.Stretch StretchMode
		{
			get
			{
				return ScreenManager.StretchMode;
			}
			set
			{
				ScreenManager.StretchMode = value;
			}
		}

		public static bool FullScreen
		{
			get
			{
				return GameInfo.ScreenManager.IsFullScreen;
			}
			// Saves the preference first, then toggles the window only when a SpriteBatch exists
			// and the current state differs, so setting the same value twice does not flip it
			// back.
			set
			{
				GameInfo.Options.StartInFullscreen = value;
				GameInfo.Options.Save();
				if (GameInfo.ScreenManager.SpriteBatch != null)
				{
					if (value)
					{
						if (!GameInfo.ScreenManager.IsFullScreen)
						{
							GameInfo.ScreenManager.ToggleFullScreen();
						}
					}
					else if (GameInfo.ScreenManager.IsFullScreen)
					{
						GameInfo.ScreenManager.ToggleFullScreen();
					}
				}
			}
		}

		public static void Read()
		{
			string path = Path.Combine(GetConfigDirPath(), "config.cfg");
			if (!FileExt.Exists(path))
			{
				SetDefaultConfig();
				return;
			}
			using (Stream stream = FileExt.OpenRead(path))
			{
				using (StreamReader re = new StreamReader(stream))
				{
					OpenConfigFile(re);
				}
			}
		}

		public static void Save()
		{
			string path = Path.Combine(GetConfigDirPath(), "config.cfg");
			using (StreamWriter writer = new StreamWriter(FileExt.MakeFileStream(path, FileMode.Create, FileAccess.Write)))
			{
				SaveConfig(writer);
			}
		}

		public static string GetConfigDirPath()
		{
			string platform = SDL.SDL_GetPlatform();
			string dirPath;
			// Unix-like systems follow the XDG layout: XDG_CONFIG_HOME, else HOME/.config, else
			// the working directory, with the game folder appended in every case.
			if (platform.Equals("Linux") || platform.Equals("FreeBSD") || platform.Equals("OpenBSD") || platform.Equals("NetBSD"))
			{
				dirPath = Environment.GetEnvironmentVariable("XDG_CONFIG_HOME");
				if (string.IsNullOrEmpty(dirPath))
				{
					dirPath = Environment.GetEnvironmentVariable("HOME");
					if (string.IsNullOrEmpty(dirPath))
					{
						dirPath = ".";
					}
					else
					{
						dirPath = Path.Combine(dirPath, ".config");
					}
				}
				dirPath = Path.Combine(dirPath, "Owlboy");
			}
			else if (platform.Equals("Mac OS X"))
			{
				dirPath = Environment.GetEnvironmentVariable("HOME");
				// Without HOME this falls back to the working directory itself, with no subfolders
				// added.
				dirPath = ((!string.IsNullOrEmpty(dirPath)) ? Path.Combine(dirPath, "Library/Application Support/Owlboy/Config") : ".");
			}
			else if (platform.Equals("Windows"))
			{
				dirPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "Saved Games", "Owlboy", "Config");
			}
			else
			{
				// Other platforms use SDL's per-user preference path.
				dirPath = SDL.SDL_GetPrefPath("MelviNex", "Owlboy");
			}
			// Creating the directory here lets Save open the file without checking for the folder
			// first.
			if (!Directory.Exists(dirPath))
			{
				Directory.CreateDirectory(dirPath);
			}
			return dirPath;
		}

		private static void SaveConfig(StreamWriter writer)
		{
			writer.WriteLine("// Effects configuration");
			writer.WriteLine(EffectsLevel);
			writer.WriteLine();
			writer.WriteLine("// Screen configuration");
			// Stretch modes are stored as 1 for Always, 2 for Never and 0 for any other value;
			// OpenConfigFile maps only 1 back to Always, so 0 and 2 both reload as Never.
			int stretchValue = 0;
			switch (StretchMode)
			{
			case ScreenManager.Stretch.Always:
				stretchValue = 1;
				break;
			case ScreenManager.Stretch.Never:
				stretchValue = 2;
				break;
			}
			writer.WriteLine(stretchValue);
			writer.WriteLine(Resolution.X);
			writer.WriteLine(Resolution.Y);
			// Written from the live screen state, not from ShouldBeFullScreen.
			writer.WriteLine((!FullScreen) ? "0" : "1");
		}

		private static void OpenConfigFile(StreamReader re)
		{
			try
			{
				// Lines are read by position: effects header, level, blank, screen header,
				// stretch, width, height, then fullscreen; the third and fourth are read and
				// discarded.
				string effectsHeader = re.ReadLine();
				string effectsLine = re.ReadLine();
				re.ReadLine();
				re.ReadLine();
				string stretchLine = re.ReadLine();
				string widthLine = re.ReadLine();
				string heightLine = re.ReadLine();
				// A null among these means the file ended early, so defaults replace everything
				// rather than applying partial values.
				if (effectsHeader == null || effectsLine == null || stretchLine == null || widthLine == null || heightLine == null)
				{
					SetDefaultConfig();
					return;
				}
				StretchMode = ((Parse.AsInt(stretchLine) == 1) ? ScreenManager.Stretch.Always : ScreenManager.Stretch.Never);
				EffectsLevel = Parse.AsInt(effectsLine);
				Resolution = new Vector2(Parse.AsInt(widthLine), Parse.AsInt(heightLine));
				// The fullscreen line is optional: a missing eighth line reads as null and gives
				// false.
				ShouldBeFullScreen = re.ReadLine() == "1";
			}
			catch (Exception ex)
			{
				// Parse failures are logged and replaced by defaults instead of propagating to the
				// caller.
				GameInfo.AddLog("Failed to load Config.cfg:\n" + ((ex == null) ? null : ex.ToString()));
				SetDefaultConfig();
			}
		}

		private static void SetDefaultConfig()
		{
			// EffectsLevel 2 matches the field's initial value, but ShouldBeFullScreen becomes
			// true here, unlike its initial false.
			StretchMode = ScreenManager.Stretch.Always;
			EffectsLevel = 2;
			Resolution = new Vector2(1280f, 720f);
			ShouldBeFullScreen = true;
		}
	}
}
