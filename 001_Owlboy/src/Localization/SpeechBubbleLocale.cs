/*
 * Loads per-language speech bubble layout and fallback font settings from an INI file, then
 * applies any global font override set for the current language. It ends by publishing the chosen
 * font name and size as DynamicFont's defaults, so each construction overwrites those defaults.
 */
using GamedevUtility;
using static Owlboy.GameInfo;
using Owlboy.ScreenManagement.Renderers;
using System.IO;

namespace Owlboy.Localization
{
    public class SpeechBubbleLocale
    {
        /// <summary>
        /// These apply process-wide and take effect only when OverrideLanguage is set and equals
        /// the current language.
        /// </summary>
        public static Option<string> OverriddenFontName;
        public static Option<float> OverriddenFontSize;
        public static Option<string> OverrideLanguage;
        public static Option<bool> OverrideForceDebugFont;
        public int LineSpacing;
        public int OffsetY;
        public string DebugFontName;
        public int DebugFontSize;
        public bool ForceDebugFont;
        public int KeyMenuOffset;
        public bool SpaceBeforePercent;

        public SpeechBubbleLocale(string language)
        {
            string locale = language;
            string locPath = Path.Combine("Data", "Localizations", locale);
            string configPath = Path.Combine(locPath, "speechBubbleConfig.ini");

            // With high-resolution fonts on, the -highres config is used when it exists; otherwise
            // the normal one is used.
            if (GameInfo.Options.HighResFonts)
            {
                string newConfigPath = Path.Combine(locPath, "speechBubbleConfig-highres.ini");
                if (ResExt.RealExists(newConfigPath))
                    configPath = newConfigPath;
            }

            if (ResExt.RealExists(configPath))
            {
                using (FileStream iniFS = ResExt.OpenRead(configPath))
                {
                    INI ini = new INI(iniFS, null);

                    ini.ReadFromCategory("Config");
                    // Missing keys fall back to 15, 0, 0, Arial and 7, matching RevertToDefault
                    // for the fields it sets. Boolean keys are compared with the text True rather
                    // than parsed.
                    LineSpacing = ini.GetMaybeIntValue("LineSpacing").OrElse(15);
                    OffsetY = ini.GetMaybeIntValue("OffsetY").OrElse(0);
                    KeyMenuOffset = ini.GetMaybeIntValue("KeyMenuOffset").OrElse(0);

                    DebugFontName = ini.GetMaybeValue("DebugFontName").OrElse("Arial");
                    DebugFontSize = ini.GetMaybeIntValue("DebugFontSize").OrElse(7);
                    ForceDebugFont = ini.GetMaybeValue("ForceDebugFont") == "True";

                    SpaceBeforePercent = ini.GetMaybeValue("SpaceBeforePercent") == "True";
                }
            }
            else
            {
                RevertToDefault();
            }

            if (OverrideLanguage != null)
            {
                string loc = OverrideLanguage.Value;
                if (loc == Localizer.Lang.Language)
                {
                    DebugFontName = OverriddenFontName.OrElse(DebugFontName);
                    // A float size is truncated, so 7.9 becomes 7.
                    DebugFontSize = (int)OverriddenFontSize.OrElse(DebugFontSize);
                    ForceDebugFont = OverrideForceDebugFont == true;
                }
            }

            DynamicFont.DefaultFont = DebugFontName;
            DynamicFont.DefaultFontSize = DebugFontSize;
        }

        /// <summary>
        /// Sets only line spacing, offset and the three font fields; KeyMenuOffset and
        /// SpaceBeforePercent keep their current values.
        /// </summary>
        public void RevertToDefault()
        {
            LineSpacing = 15;
            OffsetY = 0;

            DebugFontName = "Arial";
            DebugFontSize = 7;
            ForceDebugFont = false;
        }
    }
}
