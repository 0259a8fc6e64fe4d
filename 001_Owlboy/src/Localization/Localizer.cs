/*
 * Owns the active language. It lists the locales found in Data/Localizations/Translations.csv, and
 * each language change saves the choice to the game options and rebuilds the lookup objects. For a
 * non-English locale, SetLanguage parses a CSV into a FullLanguage and wraps it in a
 * LocalizationUnit for short texts and an EventLocalizer for event scripts, along with a
 * SpeechBubbleLocale and the font flags; English clears them instead. GetString, GetOriginal and
 * TranslateEvent read those objects, and GetCharSet gathers every character they use. A failed
 * load is logged, shown on screen and reverted to English.
 */
using GamedevUtility;
using Owlboy.ScreenManagement;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;

namespace Owlboy.Localization
{
    public class Localizer
    {
        public static Localizer Lang;

        //語言 = Language
        private string m_language;
        private readonly String[] availableLanguages;
        private int currentLanguage;
        /// <summary>
        /// Setting this makes the next GetString call reload the current language once and then
        /// reset the flag to false.
        /// </summary>
        public static bool ReloadTranslations = false;
        public static bool ReloadEventTranslations = true;

        public string Language
        {
            get
            {
                return m_language;
            }
            set
            {
                // Assigning reloads every time, even with an unchanged value, because it goes
                // straight to SetLanguage.
                SetLanguage(value);
            }
        }

        public LocalizationUnit defaultUnit
        {
            get;
            private set;
        }

        public EventLocalizer eventLocalizer
        {
            get;
            private set;
        }

        public SpeechBubbleLocale langConfig
        {
            get;
            private set;
        }

        public bool IsHighResFontAvailable { get; private set; }

        public Localizer(string language)
        {
            // A null result becomes an empty array, so Languages and the cycling methods never see
            // null.
            availableLanguages = DetectLanguages() ?? new String[0];

            // IndexOf returns -1 when the requested language is not among the detected ones.
            currentLanguage = availableLanguages.ToList().IndexOf(language);
            currentLanguage = currentLanguage.Min(0); // Default to English by default.

            // Start with mock language until the real one loads.
            langConfig = new SpeechBubbleLocale("en");

            SetLanguage(language);
        }

        public String[] Languages
        {
            get { return availableLanguages; }
        }

        private String[] DetectLanguages()
        {
            var filename = System.IO.Path.Combine("Data", "Localizations", "Translations.csv");
            return CSV.DetectLanguages(filename);
        }

        ///
        ///  Unfortunately, these 2 functions below don't hold up well when localizations only have a subset of languages
        ///  Would be better to hook it up to the Options Menu to iterate through all available languages
        ///
        public void NextLanguage()
        {
            // Wraps around: with 3 languages, index 2 becomes 3 and resets to 0. SetLanguage never
            // updates this index, so setting Language directly leaves the cycling position where
            // it was.
            currentLanguage++;
            if (currentLanguage < 0)
                currentLanguage = availableLanguages.Length - 1;
            if (currentLanguage >= availableLanguages.Length)
                currentLanguage = 0;

            var lang = availableLanguages.GetMaybe(currentLanguage);
            if (lang.HasValue)
            {
                this.Language = lang.Value;
            }
        }

        public void PreviousLanguage()
        {
            // Index 0 becomes -1 and wraps to the last language, for example 2 of 3.
            currentLanguage--;
            if (currentLanguage < 0)
                currentLanguage = availableLanguages.Length - 1;
            if (currentLanguage >= availableLanguages.Length)
                currentLanguage = 0;

            var lang = availableLanguages.GetMaybe(currentLanguage);
            if (lang.HasValue)
            {
                this.Language = lang.Value;
            }
        }

        public void TranslateEvent(string eventName, String[] eventLines)
        {
            if (eventLocalizer != null)
            {
                // The double backslash is replaced first, so "a\\b" becomes "a/b" rather than
                // "a//b". Nothing happens until a non-English load has created an eventLocalizer;
                // after that, English only clears it.
                eventName = eventName.Replace(@"\\", "/");
                eventName = eventName.Replace(@"\", "/");
                eventLocalizer.TranslateDirect(eventName, eventLines);
            }
        }

        public string GetOriginal(string translatedString)
        {
            // No translation has loaded yet, so the text is returned as it is.
            if (defaultUnit == null)
                return translatedString;

            return defaultUnit.GetOriginal(translatedString);
        }

        public string GetString(string englishString)
        {
            if (ReloadTranslations)
            {
                SetLanguage(Language);
                ReloadTranslations = false;
            }

            // English and null pass through unchanged, and so does every text while no
            // translation file has loaded.
            if (englishString == null || Language == "en" || defaultUnit == null)
                return englishString;

            // Only non-empty results are logged, as "text=" through AddUniqueLog, and only when
            // EnableLocalization is on. An empty result comes back as an empty string, not as the
            // English text.
            string result = defaultUnit.GetString(englishString);
            if (result != "")
            {
                if (GameInfo.Options.EnableLocalization)
                {
                    string logString = englishString + "=";
                    GameInfo.AddUniqueLog(logString);
                }

                return result;
            }
            return "";
        }

        public void ReloadLanguage()
        {
            SetLanguage(m_language);
            Font.ReloadFonts();
        }

        public void SetLanguage(string language)
        {
            // m_language changes before anything can fail, so Language reports the requested name
            // while the load runs; the catch below then replaces it with "en".
            m_language = language;

            if (GameInfo.Options.EnableLocalization)
            {
                // This is compared before Options.Locale is overwritten below, so the message only
                // appears on an actual change.
                var changed = GameInfo.Options.Locale != language;
                if (GameInfo.ScreenManager != null && changed)
                {
                    GameInfo.ScreenManager.AddMessage("Setting locale to: " + language);
                }
            }

            // The choice is saved on every call, including the English fallback after a failed
            // load.
            GameInfo.Options.Locale = language;
            GameInfo.Options.Save();


            if (language == "en")
            {
                // English clears the existing units rather than dropping them, so GetString
                // depends on its own "en" check, and TranslateEvent still calls into the emptied
                // eventLocalizer.
                if (defaultUnit != null)
                {
                    defaultUnit.Clear();
                }

                if (eventLocalizer != null)
                {
                    eventLocalizer.Clear();
                }

                if (langConfig != null)
                {
                    langConfig.RevertToDefault();
                }

                IsHighResFontAvailable = false;
                GameInfo.Options.HighResFonts = false;

                if (TextureHandler.fontManager != null)
                {
                    TextureHandler.fontManager.SetNewLanguage(language);
                }
            }
            else
            {
                try
                {
                    var translations = System.IO.Path.Combine("Data", "Localizations", "Translations.csv");
                    var translatedTranslationsPath = System.IO.Path.Combine("Data", "Localizations", language + ".csv");

                    // With EnableLocalization off, Data/Localizations/<language>.csv is used when
                    // it exists; with it on, the shared Translations.csv is always used. If the
                    // chosen file does not exist, nothing is replaced and no message is shown.
                    if (!GameInfo.Options.EnableLocalization && ResExt.Exists(translatedTranslationsPath))
                    {
                        translations = translatedTranslationsPath;
                    }

                    if (ResExt.Exists(translations))
                    {
                        // CSV and FullLanguage run before any field is assigned, so a parse or
                        // verification error leaves the previous units in place until the catch
                        // switches to English.
                        var csv = new CSV(translations);

                        var full = new FullLanguage(language, csv);

                        defaultUnit = new LocalizationUnit(full);

                        eventLocalizer = new EventLocalizer(full);

                        langConfig = new SpeechBubbleLocale(language);
                        // HighResFonts follows whether this locale has a high-res speech bubble
                        // config.
                        IsHighResFontAvailable = HighResFontAvailable(language);
                        GameInfo.Options.HighResFonts = this.IsHighResFontAvailable;

                        if (TextureHandler.fontManager != null)
                        {
                            TextureHandler.fontManager.SetNewLanguage(language);
                        }
                    }
                }
                catch (Exception e)
                {
                    GameInfo.AddLog("Failed to load the locale: " + language);
                    GameInfo.AddLog(e.ToString());
                    if (GameInfo.ScreenManager != null)
                    {
                        GameInfo.ScreenManager.AddMessage("Couldn't load the locale: " + language + ".");
                        GameInfo.ScreenManager.AddMessage("Error was: " + e.Message);
                        // Only a CSVVerificationException carries a line reference; other errors
                        // show just their message.
                        var localizationVerificationException = (e as CSVVerificationException);
                        if (localizationVerificationException != null)
                        {
                            GameInfo.ScreenManager.AddMessage(localizationVerificationException.FaultyLineNumber);
                        }

                        GameInfo.ScreenManager.AddMessage("Reverted to English.");
                    }

                    // revert setting to default - language must be valid here
                    Language = "en";
                    // Both the setter above and this call take the English branch, which reads no
                    // file, so the revert cannot land back in this catch.
                    SetLanguage(Language);
                }
            }
        }

        static bool HighResFontAvailable(string localeId)
        {
            string localeLocation = Path.Combine("Data", "Localizations", localeId);
            string highResLocation = Path.Combine(localeLocation, "speechBubbleConfig-highres.ini");
            // Looks for Data/Localizations/<locale>/speechBubbleConfig-highres.ini through
            // ResExt.RealExists.
            bool exists = ResExt.RealExists(highResLocation);
            if (exists)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Returns the complete charset used in the current translation.
        /// This charset is a string containing all unique characters used in the current translation.
        /// </summary>
        public static string GetCharSet(LocalizationUnit defaultUnit, EventLocalizer eventLocalizer)
        {
            var usedChars = new HashSet<char>();
            // A missing unit adds nothing, so with both units null the result is the base set
            // alone.
            var set1 = defaultUnit != null ? defaultUnit.GetCharSet() : new HashSet<char>();
            var set2 = eventLocalizer != null ? eventLocalizer.GetCharSet() : new HashSet<char>();

            foreach (char c in set1) { usedChars.Add(c); }

            foreach (char c in set2) { usedChars.Add(c); }

            // Add base charset - all required characters, always there.
            string defaultCharSet = @"ABCDEFGHIJKLMNOPQRSTUVWXYZ.,-;:_*\+=()/&%¤#""!|§'abcdefghijklmnopqrstuvwxyz0123456789 ";
            foreach (char c in defaultCharSet)
            {
                usedChars.Add(c);
            }

            var sB = new StringBuilder();
            var list = usedChars.ToList();
            // Sorting orders the characters by code, so the space comes first, and characters from
            // the base set such as § and ¤ come after 'z'.
            list.Sort();
            foreach (char c in list)
            {
                sB.Append(c);
            }

            return sB.ToString();
        }

        public string GetCharSet()
        {
            // Uses whatever units the last load left, including the cleared ones after a switch to
            // English.
            return Localizer.GetCharSet(this.defaultUnit, this.eventLocalizer);
        }

    }
}
