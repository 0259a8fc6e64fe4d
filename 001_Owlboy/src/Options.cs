/*
 * Holds the game's player settings and keeps them in an options.ini file in the config directory.
 * The constructor fills in custom defaults and then loads the file over them. Save writes back
 * every public instance field and property not marked DontSerialize, each under its own name in an
 * "options" category, plus a remapInfo entry for key remaps. Loading uses the same reflection
 * filter and parses each value by its type. If anything throws, it sets every serializable bool to
 * false and reapplies the custom defaults. The GodMode and EnableVSync setters also push their
 * value into the current level or the graphics device.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Microsoft.Xna.Framework.Input;
using Owlboy.GameMovements;
using Owlboy.SavedGames;

using GamedevUtility;

namespace Owlboy
{
	/// <summary>
	/// Marks a member that WriteOptions, TryLoad and the reset in TryLoad's catch block all skip.
	/// </summary>
	public class DontSerialize : System.Attribute { }

	/// <summary>
	/// Gives the value a bool field takes when its key is missing from the file; without this
	/// attribute that value is false.
	/// </summary>
	public class DefaultValue : System.Attribute
	{
		public bool def;

		public DefaultValue(bool def)
		{
			this.def = def;
		}
	}

	public class Options
	{
		const bool DefaultEnableLocalizationTools = false;
		const bool DefaultSidePromptValue = true;

		#region volatile variables

		// lvl
		[DontSerialize]
		Level level;

		[DontSerialize]
		public int Particles;

		#endregion

		#region serialized variables

		// settings
		public bool FirstLanguagePromptCleared = false;
		public bool StartInFullscreen;
		public bool Letterboxing;
		public bool DisableInputSwapping;
		public bool DisableShake;
		public bool DisableFlash;
		public bool TeleportOutGunnerOnDodge;
		public bool AimArcEnabled;
		public bool HideAimArcWhileNotThrowing;
		public bool HighResFonts;
		public bool DisableAntiShimmering;
		public bool StartFlightAfterSpin;
		public bool DisableTapToFly;
		public bool DodgeDoubleTap;

		public bool EnableCrashDumps = false;
		public bool FastForwardingAllowed;

		public bool EnableDebugging = false;
		[DefaultValue(DefaultEnableLocalizationTools)]
		public bool EnableLocalization = DefaultEnableLocalizationTools;

		[DontSerialize]
		bool m_godMode;
		public bool ShowHUD = false;
		public bool ShowStaminaBar;
		public bool ShowBossHp;
		public float TextSize = 0;

		public bool aaa_SoundMixerEnabled = false;

		public string ScreenshotFolder;

		public SupportedController Controller;
		public bool KeepMouseInsideWindow = false;

		[DontSerialize]
		public bool GDCMode = false;

		#endregion

		#region debug options

		/// <summary>
		/// Serialized through this property while its backing field is excluded. Turning it off
		/// also clears the hero's invincibility when a level with a hero has been set; turning it
		/// on changes nothing else here.
		/// </summary>
		public bool GodMode
		{
			get
			{
				return m_godMode;
			}
			set
			{
				m_godMode = value;

				if (!value && level != null && level.heroMove != null)
				{
					level.heroMove.invincible = false;
				}
			}
		}

		#endregion

		#region property wrappers

		/// <summary>
		/// Kept out of serialization because the getter throws for any controller not listed, which
		/// would make Save fail.
		/// </summary>
		[DontSerialize]
		public string ControllerName
		{
			get
			{
				switch (Controller)
				{
					case SupportedController.Xbox: return "xbox";
					case SupportedController.PS4: return "ps";
					case SupportedController.Steam: return "steam";
					case SupportedController.Switch: return "switch";
					default: throw new System.NotImplementedException("Options haven't been added for this controller type. \nThis is a serious bug that should be reported.");
				}
			}
		}

		/// <summary>
		/// Serialized through this property; because the setter also updates vertical sync when a
		/// screen manager exists, loading the file applies it too.
		/// </summary>
		public bool EnableVSync
		{
			get
			{
				return m_enableVsync;
			}
			set
			{
				m_enableVsync = value;

				var screenManager = GameInfo.ScreenManager;
				if (screenManager != null)
				{
					screenManager.Graphics.SynchronizeWithVerticalRetrace = value;
				}
			}
		}

		#endregion

		#region variables

		[DontSerialize]
		bool m_enableVsync = true;

        public bool UseDesktopResolution = true;
		public string Locale = "en";
		[DefaultValue(DefaultSidePromptValue)]
		public bool ShowSidePrompts = DefaultSidePromptValue;
		public float MasterVolume = 1;
		public float SoundVolume = 1;
		public float MusicVolume = 1;
		public bool DetectGamePadButtons = true;

        #endregion

        #region methods

        public Options()
		{
			// Custom defaults come first so keys missing from the file keep them, except bool
			// fields, which TryReadField sets from DefaultValue or to false.
			SetCustomDefaults();

			//don't die if options are corrupt, just overuse the defaults.
			TryLoad();
			// Text size is forced back to 0 whatever the file held.
			TextSize = 0;
		}

		void SetCustomDefaults()
		{
			StartInFullscreen = false;
			ShowHUD = true;
			TeleportOutGunnerOnDodge = false;
			AimArcEnabled = true;
			HideAimArcWhileNotThrowing = true;

			// The current user's desktop folder.
			ScreenshotFolder = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Desktop);
			MasterVolume = 1f;
			SoundVolume = 1f;
			MusicVolume = 1f;
			Locale = "en";

			EnableDebugging = false;
			EnableLocalization = false;

			DisableShake = false;
			DisableInputSwapping = false;
			HighResFonts = false;
		}

		public void SetLevel(Level newLevel)
		{
			level = newLevel;
		}

		public void Save()
		{
			// Errors are logged and swallowed so a failed save does not stop the game;
			// FileMode.Create truncates any existing file before writing.
			try
			{
				var configDirPath = Config.GetConfigDirPath();
				var newFilePath = System.IO.Path.Combine(configDirPath, "options.ini");

				using (var stream = GetWriteStream(newFilePath))
				{
					WriteOptions(stream);
					CompleteWrite(newFilePath, stream);
				}
			}
			catch (System.Exception e)
			{
				GameInfo.AddLog("Writing to the Options file failed. Your options file will be replaced with a default options file. The error was: \r\n\r\n");
				GameInfo.AddLog(e.Message);
				GameInfo.AddLog(e.StackTrace);
			}
		}

		System.IO.Stream GetWriteStream(string fileName)
		{
			return FileExt.MakeFileStream(fileName, FileMode.Create, FileAccess.Write);
		}
		void CompleteWrite(string fileName, Stream stream)
		{
			// Do anything needed here. Currently nothing.
		}

		/// <summary>
		/// Values are written with ToString, so bools become True or False, which bool.Parse reads
		/// back, and enums become member names for Enum.Parse.
		/// </summary>
		void WriteOptions(System.IO.Stream stream)
		{
			GamedevUtility.INIWriter.WriteCategory(stream, "options");

			var fields = typeof(Options).GetFields(BindingFlags.Instance | BindingFlags.Public).Where(IsSerializable);
			var properties = typeof(Options).GetProperties(BindingFlags.Instance | BindingFlags.Public).Where(IsSerializable);

			foreach (var field in fields)
			{
				GamedevUtility.INIWriter.WriteField(stream, field.Name, field.GetValue(this).ToString());
			}
			foreach (var field in properties)
			{
				GamedevUtility.INIWriter.WriteField(stream, field.Name, field.GetValue(this, null).ToString());
			}

            #region input
            {
                // Each remap is written as its two Keys values as integers joined by ';', and the
                // pairs are joined by ',', e.g. 65;66,67;68 for two remaps.
                var remappings = GameMovements.Input.GetRemaps()
                    .Select(remapping => ((int)remapping.Item1).ToString() + ";" + ((int)remapping.Item2).ToString());

				string remappingStr = string.Join(",", remappings);
                GamedevUtility.INIWriter.WriteField(stream, "remapInfo", remappingStr);
            }
            #endregion
        }

		public void TryLoad()
		{
			var configDirPath = Config.GetConfigDirPath();
			var newFilePath = System.IO.Path.Combine(configDirPath, "options.ini");

			// A missing file leaves the constructor's defaults in place.
			if (!FileExt.Exists(newFilePath))
			{
				return;
			}

			try
			{
				using (var stream = FileExt.OpenRead(newFilePath))
				{
					var fields = GetFields();
					var properties = GetProperties();

					var ini = new GamedevUtility.INI(stream);
					ini.ReadFromCategory("options");

					foreach (var field in fields)
					{
						TryReadField(ini, field);
					}
					foreach (var field in properties)
					{
						var value = TryReadProperty(ini, field);

						if (value.HasValue)
						{
							field.SetValue(this, value.Value, null); //this is a fake interface and it doesn't work
						}
					}

					#region input
					{
						var remapInfo = ini.GetMaybeValue("remapInfo");
						if(remapInfo.HasValue && !string.IsNullOrWhiteSpace(remapInfo.Value))
						{
                            // FORMAT: key1;remap1,key2;remap2,...
                            string[] remaps = remapInfo.Value.Split(','); // get each remap
							foreach(var remap in remaps)
							{
                                // An entry without ';' makes keys[1] throw, which sends the whole
                                // load to the catch block and resets the options.
                                string[] keys = remap.Split(';');
                                int key1 = GamedevUtility.Parse.AsInt(keys[0]);
                                int key2 = GamedevUtility.Parse.AsInt(keys[1]);

                                // Pairs whose numbers are not defined Keys members are skipped
                                // without a log.
                                if (System.Enum.IsDefined(typeof(Keys), key1) && System.Enum.IsDefined(typeof(Keys), key2))
                                {
                                    var oldKey = (Keys)key1;
                                    var newKey = (Keys)key2;
                                    GameMovements.Input.RemapKey(oldKey, newKey, false);
                                }
                            }
                        }
                    }
                    #endregion
                }
			}
			catch (System.Exception e)
			{
				//revert to defaults by just nerfing all of them, since it's boolean.
				var fields = GetFields();
				var properties = GetProperties();

				// Bools are cleared through property setters as well, so the EnableVSync and
				// GodMode setters run with false.
				foreach (var field in fields.Where(field => field.FieldType == typeof(bool)))
				{
					field.SetValue(this, false);
				}

				foreach (var field in properties.Where(field => field.PropertyType == typeof(bool)))
				{
					field.SetValue(this, false, null);
				}

				GameInfo.AddLog("Options file was corrupt. Replacing with a default options file. The error was: \r\n\r\n");
				GameInfo.AddLog(e.Message);
				GameInfo.AddLog(e.StackTrace);

				// No need to write here. Will be saved at game close.
				SetCustomDefaults();
			}

			//err, adding and manually removing new fields is not the neatest, but it works.
			EnableCrashDumps = false;
		}

		/// <summary>
		/// Same filter as WriteOptions, so reading and writing cover the same members.
		/// </summary>
		IEnumerable<FieldInfo> GetFields()
		{
			return typeof(Options).GetFields(BindingFlags.Instance | BindingFlags.Public).Where(IsSerializable);
		}
		IEnumerable<PropertyInfo> GetProperties()
		{
			return typeof(Options).GetProperties(BindingFlags.Instance | BindingFlags.Public).Where(IsSerializable);
		}

		Option<object> TryReadField(INI ini, FieldInfo field)
		{
			Option<object> none = default(Option<object>);

			// A missing bool key takes the member's DefaultValue, else false; the parsed value is
			// written straight into the field rather than returned.
			if (field.FieldType == typeof(bool))
			{
				var valueExists = ini.GetMaybeValue(field.Name);
				var parsedValue = valueExists.Map(bool.Parse);
				if (!parsedValue.HasValue)
				{
					var defaultValue = field.GetCustomAttributes(false)
						.Select(a => a as DefaultValue)
						.Where(a => a != null).FirstOrDefault();

					if (defaultValue != null)
					{
						parsedValue = defaultValue.def;
					}
					else
					{
						parsedValue = false;
					}
				}

				field.SetValue(this, parsedValue == true);
			}
			else if (field.FieldType == typeof(int))
			{
				var valueExists = ini.GetMaybeValue(field.Name);
				var parsedValue = valueExists.Map(int.Parse);
				if (parsedValue.HasValue)
				{
					field.SetValue(this, parsedValue.Value);
				}
			}
			else if (field.FieldType == typeof(float))
			{
				var valueExists = ini.GetMaybeValue(field.Name);
				var parsedValue = valueExists.Map(float.Parse);
				if (parsedValue.HasValue)
				{
					field.SetValue(this, parsedValue.Value);
				}
			}
			else if (field.FieldType == typeof(string))
			{
				var valueExists = ini.GetMaybeValue(field.Name);
				if (valueExists.HasValue)
				{
					field.SetValue(this, valueExists.Value);
				}
			}
			else if (field.FieldType.IsEnum)
			{
				var valueExists = ini.GetMaybeValue(field.Name);
				if (valueExists.HasValue)
				{
					var parsedValue = valueExists.Value;
					// Enum.Parse expects the member name written by WriteOptions and throws on an
					// unknown name, which resets all options in TryLoad's catch.
					var enVal = System.Enum.Parse(field.FieldType, parsedValue);
					field.SetValue(this, enVal);
				}
			}

			return none;
		}

		Option<object> TryReadProperty(INI ini, PropertyInfo field)
		{
			Option<object> none = default(Option<object>);

			// Unlike fields, a missing bool property key gives false without looking at
			// DefaultValue; only bool, int and string properties are read.
			if(field.PropertyType == typeof(bool))
			{
				var valueExists = ini.GetMaybeValue(field.Name);
				bool parsedValue = valueExists.Map(bool.Parse) == true;
				field.SetValue(this, parsedValue, null);
			}
			else if (field.PropertyType == typeof(int))
			{
				var valueExists = ini.GetMaybeValue(field.Name);
				var parsedValue = valueExists.Map(int.Parse);
				if (parsedValue.HasValue)
				{
					field.SetValue(this, parsedValue.Value, null);
				}
			}
			else if (field.PropertyType == typeof(string))
			{
				var valueExists = ini.GetMaybeValue(field.Name);
				if (valueExists.HasValue)
				{
					field.SetValue(this, valueExists.Value, null);
				}
			}

			return none;
		}

		bool IsSerializable(MemberInfo member)
		{
			//is not marked: DontSerialize
			var att = member.GetCustomAttributes(typeof(DontSerialize), false);
			return att.FirstOrDefault() == null;
		}

		#endregion
	}
}
