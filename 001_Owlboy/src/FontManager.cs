/*
 * Loads XNA sprite fonts by name and wraps each one in a SpriteFont that stays cached for the
 * process. When the language changes, it re-points those wrappers at new fonts. Font paths prefer
 * a locale-specific file under Data/Localizations and fall back to Data/Fonts. SetNewLanguage
 * unloads the whole content manager, reloads registered bitmap fonts that are not disposed, and
 * swaps fresh XNA fonts into the existing wrappers, so references callers hold stay usable.
 * SpriteFont1 also takes its line offset and spacing from the active language's config.
 */
namespace Owlboy
{
    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Content;
    using Microsoft.Xna.Framework.Graphics;
    using Owlboy.Localization;
    using Owlboy.ScreenManagement.Renderers;
    using System;
    using System.Collections.Generic;
    using System.IO;

    public class FontManager
    {
        readonly ContentManager content;
        /// <summary>
        /// Keyed by font name; an entry is never replaced after creation, since SetNewLanguage
        /// changes the wrapper's contents instead of the entry.
        /// </summary>
        readonly Dictionary<string, SpriteFont> loadedFonts;
        readonly Dictionary<string, IReloadFont> bitmapFonts;
        private string locale;

        public FontManager(IServiceProvider graphicsService)
        {
            loadedFonts = new Dictionary<string, SpriteFont>();
            bitmapFonts = new Dictionary<string, IReloadFont>();
            content = new CaseContentManager(graphicsService);

            locale = Localizer.Lang.Language;
            // loadedFonts is still empty here, so this call only unloads the content manager and
            // prunes bitmapFonts.
            SetNewLanguage(locale);
        }

        public SpriteFont LoadFont(string fontName)
        {
            if (loadedFonts.ContainsKey(fontName))
            {
                return loadedFonts[fontName];
            }

            var (resultingPath, xnaFont) = InternalLoadFont(fontName);
            var sfont = new SpriteFont(fontName, locale, resultingPath, xnaFont);

            // English keeps the font file's own values; other locales override SpriteFont1's
            // offset and spacing with the language config.
            if (fontName == "SpriteFont1" && locale != "en")
            {
                var langConfig = Localizer.Lang.langConfig;
                sfont.offset = langConfig.OffsetY;
                sfont.LineSpacing = langConfig.LineSpacing;
            }

            loadedFonts[fontName] = sfont;
            return loadedFonts[fontName];
        }

        public void RegisterBitmapFont(string name, IReloadFont bmf)
        {
            // An object already registered under any name is not added again, even under a new
            // name; a new object under a used name replaces the old one.
            if (!bitmapFonts.ContainsValue(bmf))
            {
                bitmapFonts[name] = bmf;
            }
        }

        /// <summary>
        /// Sets up the Locale.
        /// </summary>
        public void SetNewLanguage(string newLocale)
        {
            locale = newLocale;

            bool isPremultiplySafe = !GameInfo.IsInDrawStep;
            // Unloading disposes every asset this content manager loaded, including the XNA fonts
            // inside existing wrappers, so each wrapper must get a reloaded font below before it
            // is drawn again.
            content.Unload();

            // Reload all the currently loaded fonts.
            var validFonts = new List<(string, IReloadFont)>();
            var toRemove = new List<string>();
            // Disposed bitmap fonts are dropped; their keys are gathered first because a
            // Dictionary cannot be changed while it is enumerated.
            foreach (var pair in bitmapFonts)
            {
                if (pair.Value.IsDisposed)
                {
                    toRemove.Add(pair.Key);
                }
                else validFonts.Add((pair.Key, pair.Value));
            }
            foreach (var rem in toRemove)
            {
                bitmapFonts.Remove(rem);
            }
            foreach (var (fontName, bmf) in validFonts)
            {
                bmf.LoadFromFile(fontName);
            }

            foreach (var original in loadedFonts.Values)
            {
                string fontName = original.fontName;

                var (path, origData) = InternalLoadFont(fontName);

                // The new font is swapped in first, so the language values below land on it.
                original.SetNewFont(path, origData);

                if (fontName == "SpriteFont1")
                {
                    var langConfig = Localizer.Lang.langConfig;
                    // Unlike LoadFont, this applies for English too, whenever langConfig is not
                    // null.
                    if (langConfig != null)
                    {
                        original.offset = langConfig.OffsetY;
                        original.LineSpacing = langConfig.LineSpacing;
                    }
                }
            }
        }

        /// <returns>The path and sprite font retrieved.</returns>
        Tuple<string, Microsoft.Xna.Framework.Graphics.SpriteFont> InternalLoadFont(string fontName)
        {
            string Path_ = Path.Combine("Data", "Fonts", fontName);
            // Example: locale "de" and font "SpriteFont1" use Data/Localizations/de/SpriteFont1
            // when that path plus ".xnb" exists; otherwise Data/Fonts/SpriteFont1.
            if (locale != "en")
            {
                string basePath = Path.Combine("Data", "Localizations", locale, fontName);
                string basePathWithExt = basePath + ".xnb";
                if (FileExt.Exists(basePathWithExt))
                {
                    Path_ = basePath;
                }
            }

            try
            {
                return Tuple.Create(Path_, content.Load<Microsoft.Xna.Framework.Graphics.SpriteFont>(Path_));
            }
            catch (Exception e)
            {
                // Only a ContentLoadException falls back to the Data/Fonts path; other errors
                // propagate, as does a failure of the fallback load.
                if (!(e is ContentLoadException)) throw;

                string fontPath = Path.Combine("Data", "Fonts", fontName);
                return Tuple.Create(fontPath, content.Load<Microsoft.Xna.Framework.Graphics.SpriteFont>(fontPath));
            }
        }
    }

    public class SpriteFont
    {
        public readonly string fontName;
        public readonly string locale;
        public string path;

        DynamicFont? font;
        Microsoft.Xna.Framework.Graphics.SpriteFont xnaFont;

        public int offset = 0;

        bool m_dynamic = false;
        public bool isDynamic { get => m_dynamic; set => m_dynamic = value; }

        public SpriteFont(string fontName, string locale, string path, Microsoft.Xna.Framework.Graphics.SpriteFont xnaFont)
        {
            this.path = path;
            this.xnaFont = xnaFont;
            this.fontName = fontName;
            this.locale = locale;
        }

        /// <summary>
        /// The getter reads the dynamic font's Height when isDynamic is set, but the setter always
        /// writes the XNA font.
        /// </summary>
        public int LineSpacing
        {
            get
            {
                if (isDynamic)
                {
                    return font!.Height;
                }
                return xnaFont.LineSpacing;
            }
            set
            {
                xnaFont.LineSpacing = value;
            }
        }

        public Vector2 MeasureString(string text)
        {
            if (isDynamic)
            {
                return font!.MeasureString(text);
            }
            return xnaFont.MeasureString(text); // Fallback on Xna font if is not dynamic
        }

        public void SetNewFont(string path, Microsoft.Xna.Framework.Graphics.SpriteFont replacement)
        {
            // Only path and the XNA font change; fontName, locale, offset and isDynamic keep their
            // values.
            this.path = path;
            this.xnaFont = replacement;
        }

        public DynamicFont DynamicFont => font!;
        public Microsoft.Xna.Framework.Graphics.SpriteFont XnaFont => xnaFont;

        /// <returns>Whether the charset contains characters the font cannot render.</returns>
        bool CheckNeedsDynamic(string charset, Microsoft.Xna.Framework.Graphics.SpriteFont checkFont)
        {
            if (fontName != "SpriteFont1")
            {
                return false;
            }

            bool containsAllChars = true;
            foreach (char c in charset)
            {
                switch (c)
                {
                    case '\n':
                    case '\r':
                    case '<':
                    case '>':
                    case '[':
                    case ']':
                        continue;
                }

                if (c != ' ')
                {
                    bool hasChar = false;
                    foreach (char fontC in checkFont.Characters)
                    {
                        if (c == fontC)
                        {
                            hasChar = true;
                            break;
                        }
                    }

                    if (!hasChar)
                    {
                        containsAllChars = false;
                        break;
                    }
                }
            }

            return !containsAllChars;
        }
    }
}
