/*
 * Maps English menu strings to translated ones and back, returning the input when a string has no
 * entry. One constructor fills the maps from a loaded language's menu text lists. The other reads
 * a per-language INI file and also copies its values into the runtime type's public string fields
 * by reflection.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using GamedevUtility;
using System.IO;

namespace Owlboy.Localization
{
    public class LocalizationUnit
    {
        readonly string baseName;
        readonly Dictionary<string, string> lookup = new Dictionary<string, string>();
        /// <summary>
        /// Maps translated text back to English; when two originals share a translation, the later
        /// one wins.
        /// </summary>
        readonly Dictionary<string, string> reverse = new Dictionary<string, string>();

        public LocalizationUnit(FullLanguage language)
        {
            var originalTexts = language.originalMenuTexts;
            var translatedTexts = language.translatedMenuTexts;

            for (int i = 0; i < originalTexts.Count; i++)
            {
                // The <nl> marker in either text becomes a real newline, so lookups must use
                // strings that contain newlines.
                string original = originalTexts[i].Replace("<nl>", "\n");
                string translated = translatedTexts[i].Replace("<nl>", "\n");

                // An empty translation of a non-blank original is skipped, so GetString returns
                // the English text, but a whitespace-only translation such as a single space is
                // still stored. All other rows are stored as they are, including those with blank
                // originals.
                if (string.IsNullOrWhiteSpace(translated) && !string.IsNullOrWhiteSpace(original))
                {
                    if (!string.IsNullOrWhiteSpace(original) && !string.IsNullOrEmpty(translated))
                    {
                        lookup[original] = translated;
                        reverse[translated] = original;
                    }
                }
                else
                {
                    lookup[original] = translated;
                    reverse[translated] = original;
                }
            }
        }

        public LocalizationUnit(Localizer localizer, string baseName)
        {
            // Used for ultra-legacy localization
            this.baseName = baseName;

            var names = GetStringIdentifiers();
            INI ini = GetIni(localizer.Language);

            if (ini != null)
            {
                ini.ReadFromCategory("locale");
                foreach (var p in names)
                {
                    // Each public string field is filled from the key equal to its name in lower
                    // case.
                    string nameLower = p.Name;
                    string data = ini.GetValue(nameLower.ToLowerInvariant());
                    p.SetValue(this, data);
                }

                // Every entry of the locale category also goes into both maps, with its key as the
                // English side.
                var entries = ini.GetEntries("locale");
                foreach (Entry e in entries)
                {
                    string key = e.name;
                    string value = e.value;
                    lookup[key] = value;
                    reverse[value] = key;
                }
            }
        }

        public void Clear()
        {
            lookup.Clear();
            reverse.Clear();
        }

        public HashSet<char> GetCharSet()
        {
            HashSet<char> charSet = new HashSet<char>();
            if (Localizer.Lang != null && Localizer.Lang.Language == "en")
                return charSet;

            foreach (string str in lookup.Values)
            {
                for (int c = 0; c < str.Length; c++)
                {
                    char cc = str[c];
                    charSet.Add(cc);
                }
            }

            return charSet;
        }

        // Gets the original english string from a translated one
        public string GetOriginal(string translatedString)
        {
            // Unknown strings come back unchanged, as in GetString.
            return reverse.GetMaybe(translatedString).OrElse(translatedString);
        }

        // Gets the translated string from an english one
        public string GetString(string englishString)
        {
            return lookup.GetMaybe(englishString).OrElse(englishString);
        }

        INI GetIni(string language)
        {
            string fileName = GetFileName(language);
            // A missing file yields null, which leaves the legacy unit with empty maps.
            if (ResExt.Exists(fileName))
            {
                using (FileStream fs = ResExt.OpenRead(fileName))
                {
                    return new INI(fs, null);
                }
            }
            else
            {
                return null;
            }
        }

        protected List<FieldInfo> GetStringIdentifiers()
        {
            var type = GetType();
            var fields = type.GetFields(BindingFlags.Public | BindingFlags.Instance);

            var list = new List<FieldInfo>();
            foreach (var f in fields)
            {
                // Only public instance fields of type string on the runtime type are collected, so
                // a subclass's fields count too.
                if (f.FieldType == typeof(string))
                {
                    list.Add(f);
                }
            }

            return list.ToList();
        }

        protected string GetFileName(string language)
        {
            // Example: language de with baseName menu gives Data/Localizations/de/menu.ini, joined
            // with the platform's path separator.
            string lang = language.ToString().Replace("Owlboy.Localization", "");
            return Path.Combine("Data", "Localizations", lang, baseName + ".ini");
        }
    }
}
