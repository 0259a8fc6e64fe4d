/*
 * Loads, caches, measures and draws fonts made of a texture plus a charmap, where the glyph for
 * charmap index i is sourceRects[i] in the texture. Two loaders fill the shared static fonts
 * dictionary: LoadFont reads a localized png, info.txt and charmap.txt through LoadFontParameters,
 * while LoadBitmapFont reads a png and an ini whose entries become glyph rectangles through
 * SetChar and kerning pairs through SetKerningOffset, in that order. ReloadFonts re-reads
 * non-bitmap fonts in place, so code that holds a Font sees the new texture. GetTextWidth, Measure
 * and InternalDraw all walk the text one char at a time, skip chars that are not in the charmap,
 * restart a line at '\n', and scale high-res sizes by one half.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using GamedevUtility;
using Microsoft.Xna.Framework.Graphics;
using System.IO;
using Owlboy.Localization;
using System.Linq;
using System;
using System.Text;

namespace Owlboy
{
    public class Font : IFont
    {
        public Texture2D texture;
        /// <summary>
        /// Added to every glyph advance; a fractional value also switches map drawing to the
        /// exact-position path in InternalDraw.
        /// </summary>
        private float horizontalSpacing;
        /// <summary>
        /// Includes twice offsetY when offsetY is positive; see the constructor.
        /// </summary>
        private int charHeight;
        private int offsetY;
        private string charmap;
        /// <summary>
        /// One slot per charmap index, so each char holds at most one kerning pair, and a later
        /// pair for the same char replaces the earlier one.
        /// </summary>
        private KerningInfo[] kerningInfos;
        /// <summary>
        /// Filled by SetChar, one slot per charmap index.
        /// </summary>
        private int[] charStartArray, charEndArray;

        public Rectangle[] sourceRects;
        /// <summary>
        /// Maps each char to its charmap index. GetCharIndex and CharmapContains use it instead of
        /// scanning the charmap string.
        /// </summary>
        private Dictionary<char, int> characterPositions = new Dictionary<char, int>(); //performance improvement
        public bool isBitmapFont;
        public bool highres;
        public int verticalOffset = 0;

        /// <summary>
        /// Set by SetKerningOffset; SetChar throws once it is true, which forces all glyphs to be
        /// defined before kerning.
        /// </summary>
        private bool anyKerningSet = false;

        /// <summary>
        /// Shared by GetFont, GetBitmapFont and LoadFont, keyed by font id or bitmap font name;
        /// whichever loader runs first for a key decides what later lookups of that key return.
        /// </summary>
        private static Dictionary<string, Font> fonts = new Dictionary<string, Font>();

        public class Info
        {
            public Color[] colors;
            public Rectangle[] sourceRects;
            public int[] charStarts, charEnds;
            public int charHeight, totalHeight;
        }

        /// <summary>
        /// Only the Font objects are changed, not the dictionary, so enumerating it while reloading
        /// is fine; ReloadFont skips bitmap fonts.
        /// </summary>
        public static void ReloadFonts()
        {
            foreach(var kvp in fonts)
            {
                string key = kvp.Key;
                Font.ReloadFont(key);
            }
        }
        /// <summary>
        /// LoadFont returns null on failure and that null is stored, so later calls for the same id
        /// return null without trying to load again.
        /// </summary>
        public static Font GetFont(string fontId)
        {
            if (fonts.ContainsKey(fontId))
            {
                return fonts[fontId];
            }
            else
            {
                Font f = Font.LoadFont(fontId);
                fonts[fontId] = f;
                return f;
            }
        }

        public static Font GetBitmapFont(string fontName, string fontPath)
        {
            if(fonts.ContainsKey(fontName))
            {
                return fonts[fontName];
            }
            else
            {
                Font f = Font.LoadBitmapFont(fontName, fontPath);
                fonts[fontName] = f;
                return f;                
            }
        }
        /// <summary>
        /// Reads Data/Textures/&lt;fontPath&gt;.png and the "bitmapfont" category of
        /// Data/Fonts/&lt;fontName&gt;.ini, using the keys charmap, spacing_x and char_size_y; the
        /// font is built as non-high-res with offsetY 0.
        /// </summary>
        private static Font LoadBitmapFont(string fontName, string fontPath)
        {
            string tex = Path.Combine("Data", "Textures", fontPath + ".png");

            Texture2D texture;
            using (Stream stream = FileExt.OpenRead(tex))
            {
                texture = TextureHandler.FromStream(stream);
            }

            string fontDotPath = Path.Combine("Data", "Fonts", fontName + ".ini");

            using (Stream stream = FileExt.OpenRead(fontDotPath))
            {
                var ini = new INI(stream, Encoding.UTF8);
                ini.ReadFromCategory("bitmapfont");
                string charmap = ini.GetValue("charmap");
                int horizontalSpacing = ini.GetIntValue("spacing_x");
                int charHeight = ini.GetIntValue("char_size_y");

                var entries = ini.GetEntries("bitmapfont");
                var charWidthEntries = entries.Where(e => e.name.StartsWith("char_width_")).ToArray();
                var kerningEntries = entries.Where(e => e.name.StartsWith("kerning_")).ToArray();

                Font f = new Font(texture, charmap, charHeight, horizontalSpacing, false, 0, true);

                // When char_width_ entries exist, glyphs are packed left to right from x = 1 with
                // a 2-pixel gap. Example: default width 5, char_width_3 = "il", charmap "ail": a
                // gets 1..6, then i starts at 8 and gets 8..11, then l starts at 13 and gets
                // 13..16.
                if (charWidthEntries.Length > 0)
                {
                    int default_char_width = ini.GetIntValue("default_char_size_x");
                    Dictionary<char, int> charCustomWidths = new Dictionary<char, int>();

                    foreach (var e in charWidthEntries)
                    {
                        // The digits after "char_width_" give the width and the value lists the
                        // chars that have it; a char listed under two widths keeps the width from
                        // the later entry.
                        int customWidth = Parse.AsInt(e.name.Substring("char_width_".Length));
                        string toBeWidths = e.value;
                        foreach (var widthChar in toBeWidths)
                        {
                            charCustomWidths[widthChar] = customWidth;
                        }
                    }
                    int start = 1;
                    for (int i = 0; i < charmap.Length; i++)
                    {
                        var c = charmap[i];
                        var width = charCustomWidths.GetMaybe(c).OrElse(default_char_width);
                        f.SetChar(i, start, start + width);
                        start += width + 2;
                    }
                }
                else
                {
                    // Without width entries, glyph spans come from two space-separated lists of
                    // start and end x, paired by position, and position i is charmap index i.
                    string charStarts = ini.GetValue("char_start_xs");
                    string charEnds = ini.GetValue("char_end_xs");

                    string[] startSplit = charStarts.Trim().Split(' ');
                    string[] endSplit = charEnds.Trim().Split(' ');

                    if (startSplit.Length != endSplit.Length)
                    {
                        throw new Exception("The number of character starts and character ends \nin " + fontDotPath + "\nshould be equal.");
                    }

                    for (int i = 0; i < startSplit.Length; i++)
                    {
                        string start = startSplit[i];
                        string end = endSplit[i];

                        int startInt, endInt;
                        // A pair that does not parse is skipped, leaving that glyph's source
                        // rectangle at its default empty value, so it draws and measures with zero
                        // width.
                        if (int.TryParse(start, out startInt) && int.TryParse(end, out endInt))
                        {
                            f.SetChar(i, startInt, endInt);
                        }
                    }
                }

                // Each key kerning_XY means that when char Y follows char X, the value is added to
                // X's advance. This must come after every SetChar call, because SetChar throws
                // once any kerning is set.
                if (kerningEntries.Length > 0)
                {
                    foreach (var ke in kerningEntries)
                    {
                        string key = ke.name.Substring("kerning_".Length);
                        if (key.Length != 2)
                        {
                            throw new Exception("A kerning offset should be between two characters, like kerning_ti=2");
                        }
                        char fromto1 = key[0];
                        char fromto2 = key[1];
                        f.SetKerningOffset(fromto1, fromto2, Parse.AsInt(ke.value));
                    }
                }
                return f;
            }
        }

        /// <summary>
        /// Carries LoadFontParameters' result; a default value with loadFailure set is how LoadFont
        /// and ReloadFont learn that loading failed.
        /// </summary>
        struct FontParameters
        {
            public bool loadFailure;
            public Texture2D texture;
            public string charmap;
            public int charHeight;
            public float horizontalSpacing;
            public bool isHighRes;
            public Rectangle[] rects;
            public int offsetY;

            public FontParameters(Texture2D texture, string charmap, int charHeight, float horizontalSpacing, bool highres, int offsetY, Rectangle[] rects)
            {
                this.loadFailure = false;
                this.texture = texture;
                this.charmap = charmap;
                this.charHeight = charHeight;
                this.horizontalSpacing = horizontalSpacing;
                this.isHighRes = highres;
                this.rects = rects;
                this.offsetY = offsetY;
            }
        }

        /// <summary>
        /// Only "SpriteFont1" follows the game's locale; every other font id is read from the "en"
        /// localization folder. The high-res folder &lt;lang&gt;/SpriteFont1/highres is used only
        /// when the HighResFonts option is on and that language has a
        /// speechBubbleConfig-highres.ini.
        /// </summary>
        private static FontParameters LoadFontParameters(string fontId)
        {
            string lang = GameInfo.Options.Locale;
            if (fontId != "SpriteFont1")
            {
                lang = "en";
            }
            bool highres = GameInfo.Options.HighResFonts;
            string resPath_generic = Path.Combine("Data", "Localizations", lang);
            string resPath = Path.Combine(resPath_generic, fontId);
            if ((fontId == "SpriteFont1") & highres)
            {
                var highresPath = Path.Combine(resPath, "highres");
                var speechBubbleConfigPath = Path.Combine(resPath_generic, "speechBubbleConfig-highres.ini");
                if (ResExt.RealExists(speechBubbleConfigPath))
                {
                    resPath = highresPath;
                }
            }

            string fileSpriteFont = Path.Combine(resPath, fontId + ".png");
            string fileInfoFont = Path.Combine(resPath, "info.txt");
            string fileFontCharmap = Path.Combine(resPath, "charmap.txt");
            string charmap = Encoding.UTF8.GetString(ResExt.ReadAllBytes(fileFontCharmap)).Replace("\r\n", "\n");

            if (ResDirExt.Exists(resPath))
            {
                Texture2D spriteFont;
                using (var fs = ResExt.OpenRead(fileSpriteFont))
                    spriteFont = TextureHandler.FromStream(fs);

                if (spriteFont != null)
                {
                    // info.txt holds an optional "OffsetY=n" line, then the horizontal spacing as
                    // a float, a high-res flag where 1 means true, the char height, and one line
                    // of comma-separated "x y w h" rectangles. For example "0 0 6 12,6 0 5 12"
                    // gives two rectangles, for charmap indexes 0 and 1.
                    using (var lineReader = ResExt.OpenRead(fileInfoFont))
                    using (var lineStreamReader = new StreamReader(lineReader))
                    {
                        try
                        {
                            int offsetY = 0;
                            string firstLine = lineStreamReader.ReadLine();
                            if (firstLine.StartsWith("OffsetY="))
                            {
                                offsetY = Parse.AsInt(firstLine.Split('=')[1]);
                                firstLine = lineStreamReader.ReadLine();
                            }

                            float horizontalSpacing = Parse.AsFloat(firstLine);
                            bool isHighRes = (Parse.AsInt(lineStreamReader.ReadLine())) == 1;
                            int charHeight = Parse.AsInt(lineStreamReader.ReadLine());
                            string[] rectStrings = lineStreamReader.ReadLine().Split(',');
                            var rects = new Rectangle[rectStrings.Length];

                            for (int i = 0; i < rectStrings.Length; i++)
                            {
                                var rectString = rectStrings[i];
                                var rectSplit = rectString.Split(' ');
                                int rectX = Parse.AsInt(rectSplit[0]);
                                int rectY = Parse.AsInt(rectSplit[1]);
                                int rectWidth = Parse.AsInt(rectSplit[2]);
                                int rectHeight = Parse.AsInt(rectSplit[3]);
                                rects[i] = new Rectangle(rectX, rectY, rectWidth, rectHeight);
                            }
                            return new FontParameters(spriteFont, charmap, charHeight, horizontalSpacing, isHighRes, offsetY, rects);
                        }
                        catch (Exception e)
                        {
                            GameInfo.AddLog("Failed to load font: " + fileInfoFont);
                            GameInfo.AddLog("The error was: \n" + e.ToString());
                        }
                    }
                }
            }

            return new FontParameters() { loadFailure = true };
        }
        /// <summary>
        /// Does nothing for ids that are not cached, for null entries, for bitmap fonts and for
        /// failed loads; in those cases the existing font keeps its old data.
        /// </summary>
        public static void ReloadFont(string fontId)
        {
            Font font;
            if (fonts.TryGetValue(fontId, out font) && font != null)
            {
                if (!font.isBitmapFont)
                {
                    var parameters = LoadFontParameters(fontId);
                    if (!parameters.loadFailure)
                    {
                        font.Reload(parameters.texture, parameters.charmap, parameters.charHeight, parameters.horizontalSpacing, parameters.isHighRes, parameters.offsetY, parameters.rects);
                    }
                }
            }
        }
        /// <summary>
        /// The constructor allocates empty rectangles, which are then replaced by the parsed ones;
        /// this path never calls SetChar, so charStartArray and charEndArray stay zero.
        /// </summary>
        public static Font LoadFont(string fontId)
        {
            if (fonts.ContainsKey(fontId))
            {
                return fonts[fontId];
            }
            var parameters = LoadFontParameters(fontId);
            if (!parameters.loadFailure)
            {
                var font = new Font(parameters.texture, parameters.charmap, parameters.charHeight, parameters.horizontalSpacing, parameters.isHighRes, parameters.offsetY, false);
                font.sourceRects = parameters.rects;
                fonts[fontId] = font;
                return font;
            }
            return null;
        }
        public Font(Texture2D texture, string charmap, int charHeight, float horizontalSpacing, bool highres, int offsetY, bool isBitmapFont)
        {
            this.highres = highres;
            this.horizontalSpacing = horizontalSpacing;
            this.charmap = charmap;
            // Example: char height 12 with offsetY 2 gives 16. InternalDraw starts the text
            // offsetY pixels lower, and the taller height is used for line spacing and Measure.
            this.charHeight = charHeight + (offsetY > 0 ? (offsetY * 2) : 0);
            this.isBitmapFont = isBitmapFont;
            this.offsetY = offsetY;

            foreach (char c in charmap)
            {
                // IndexOf finds the first occurrence, so a char repeated in the charmap maps to
                // its first slot.
                this.characterPositions[c] = charmap.IndexOf(c);
            }
            this.texture = texture;
            this.kerningInfos = new KerningInfo[charmap.Length];
            this.charStartArray = new int[charmap.Length];
            this.charEndArray = new int[charmap.Length];
            this.sourceRects = new Rectangle[charmap.Length];
        }

        /// <summary>
        /// Mirrors the constructor, but disposes the current texture first, clears kerning and
        /// SetChar data, and takes rects as the new sourceRects. isBitmapFont is left unchanged.
        /// </summary>
        public void Reload(Texture2D texture, string charmap, int charHeight, float horizontalSpacing, bool highres, int offsetY, Rectangle[] rects)
        {
            if (!this.texture.IsDisposed)
            {
                this.texture.Dispose();
            }

            this.highres = highres;
            this.horizontalSpacing = horizontalSpacing;
            this.charmap = charmap;
            this.charHeight = charHeight + (offsetY > 0 ? (offsetY * 2) : 0);
            this.offsetY = offsetY;

            characterPositions.Clear();
            foreach (char c in charmap)
            {
                this.characterPositions[c] = charmap.IndexOf(c);
            }
            this.texture = texture;
            this.kerningInfos = new KerningInfo[charmap.Length];
            this.charStartArray = new int[charmap.Length];
            this.charEndArray = new int[charmap.Length];
            this.sourceRects = rects;
        }

        public bool IsHighRes(string text)
        {
            return this.highres;
        }
        public int GetHeight(string text)
        {
            return this.Height;
        }
        public int Height => this.charHeight;

        public bool CharmapContains(char c)
        {
            return this.characterPositions.ContainsKey(c);
        }
        public int GetCharIndex(char c)
        {
            int charPosition;
            if (this.characterPositions.TryGetValue(c, out charPosition))
            {
                return charPosition;
            }
            return -1;
        }
        /// <summary>
        /// The source rectangle runs from startX for endX - startX pixels at y = 0 with the full
        /// char height, so a bitmap font's glyphs must sit in one row at the top of the texture.
        /// </summary>
        public void SetChar(int index, int startX, int endX)
        {
            if (this.anyKerningSet)
            {
                throw new Exception("Please set all chars before supplying any kerning info.");
            }
            this.charStartArray[index] = startX;
            //I don't know why +1 works here but it does.
            this.charEndArray[index] = endX + 1;
            this.sourceRects[index] = new Rectangle(startX, 0, endX - startX, this.charHeight);
        }
        public void SetKerningOffset(char currentChar, char afterChar, int kerningOffset)
        {
            anyKerningSet = kerningOffset != 0;

            // The kerning pair is stored in the slot of the first char; the second char is only
            // compared against later.
            int charPos = this.GetCharIndex(currentChar);
            kerningInfos[charPos] = new KerningInfo(afterChar, kerningOffset);
        }
        /// <summary>
        /// Returns the width of the widest line: each glyph adds its rectangle width, the spacing
        /// and any kerning, chars not in the charmap add nothing, and '\n' starts a new line.
        /// Example: a and b are 5 wide, c is 3 wide, spacing is 1: "ab\nc" gives 6+6 = 12 and 4, so
        /// the result is 12, or 6 for a high-res font. The result is truncated to int, and end is
        /// clamped to the text length.
        /// </summary>
        public int GetTextWidth(string s, int start = 0, int end = -1)
        {
            float width = 0, maxWidth = 0;
            if (end < 0)
            {
                end = s.Length;
            }

            for (int i = 0; i < end && i < s.Length; i++)
            {
                char c = s[i];
                if (c != '\n')
                {
                    int charPos = this.GetCharIndex(c);
                    if(charPos >= 0)
                    {
                        float charWidth = (this.sourceRects[charPos].Width + this.horizontalSpacing + this.GetKerningOffset(charPos, i, s));
                        width += charWidth;
                    }
                    maxWidth = Math.Max(width, maxWidth);
                }
                else
                {
                    width = 0;
                }
            }
            return (int)(maxWidth * (this.highres ? 0.5f : 1.0f));
        }

        public Vector2 MeasureString(string text)
        {
            return this.Measure(text);
        }
        /// <summary>
        /// Height is charHeight times the number of lines, which is one more than the count of
        /// '\n'. Example: charHeight 16, "a\nb", high-res gives 16 * 2 * 0.5 = 16. Empty text gives
        /// width 0 and one line of height.
        /// </summary>
        public Vector2 Measure(string text)
        {
            int newlineCount = 1;
            foreach (char c in text)
            {
                if (c == '\n')
                {
                    newlineCount++;
                }
            }
            return new Vector2(GetTextWidth(text), this.charHeight * newlineCount * (this.highres ? 0.5f : 1.0f));
        }

        public void DrawOnScreen(ScaledSpriteBatch spriteBatch, string text, Vector2 pos, Color tint, float scale = 1.0f, int lineHeight = -1, bool pad = false)
        {
            InternalDraw(spriteBatch, text, pos, tint, scale, true, 0, Int32.MaxValue, lineHeight, false, pad);
        }

        public void DrawOnMap(ScaledSpriteBatch spriteBatch, string text, Vector2 pos, Color tint, float scale = 1.0f, int maxWidth = Int32.MaxValue, int lineHeight = -1, bool oldCoordinateSystem = false, bool pad = false)
        {           
            InternalDraw(spriteBatch, text, pos, tint, scale, false, 0, maxWidth, lineHeight, oldCoordinateSystem, pad);
        }

        /// <summary>
        /// x starts half a spacing to the right of pos and y starts offsetY lower. width sums the
        /// drawn glyph widths and is not reset at '\n', so maxWidth caps the sum over all lines.
        /// When a glyph pushes the sum past maxWidth it is cut by the overflow and drawing stops.
        /// Example: maxWidth 10 and two glyphs 6 wide give a sum of 12, so the second glyph is
        /// drawn 4 wide and nothing follows.
        /// </summary>
        protected virtual void InternalDraw(ScaledSpriteBatch spriteBatch, string text, Vector2 pos, Color tint, float scale, bool onScreen, int offset = 0, int maxWidth = Int32.MaxValue, int lineHeight = -1, bool oldCoordinateSystem = false, bool pad = false)
        {
            float x = pos.X + (this.horizontalSpacing / 2);
            int y = (int)pos.Y + this.offsetY;
            int height = 0;

            float width = 0;
            bool maxWidthHit = false;
            // A fractional spacing leaves x fractional, so map drawing then passes the exact float
            // position instead of the int-truncated rectangle.
            bool charIndexIsDecimal = (this.horizontalSpacing % 1 != 0);
            Color outlineColor = Color.Black;
            if (pad)
            {
                // The outline is black scaled by alpha cubed, so it fades faster than the tint:
                // tint alpha 128 gives a factor of about 0.126.
                float alpha = tint.A / 255.0f;
                outlineColor = Color.Black * alpha * alpha * alpha;
            }
            int index = 0;
            // With no line height given, high-res fonts step by their own char height and other
            // fonts by the current language's LineSpacing.
            if (lineHeight < 0)
            {
                lineHeight = this.charHeight;
                if (!this.highres)
                {
                    lineHeight = Localizer.Lang.langConfig.LineSpacing;
                }
            }
            for (int i = index; i < text.Length && !maxWidthHit; i++)
            {
                char c = text[i];
                if (c == '\n')
                {
                    //Line break reached: Increase height, reset horiz offset
                    height += lineHeight;
                    x = (int)pos.X + this.horizontalSpacing / 2;
                    // Each new line is placed from pos.Y plus the accumulated height, scaled and
                    // halved for high-res, so offsetY is added only to the first line.
                    y = (int)pos.Y + (int)(height * scale * (this.highres ? 0.5f : 1.0f));
                }
                else
                {
                    int charPos = this.GetCharIndex(c);
                    if (charPos >= 0)
                    {
                        Rectangle srcRect = this.sourceRects[charPos];
                        // The screen path draws each glyph into a pixel rectangle; its outline is
                        // the glyph copied 1 pixel up, down, left and right in the outline color,
                        // plus the two diagonals (+1,+1) and (-1,-1) for high-res fonts, all drawn
                        // before the glyph itself so the glyph sits on top.
                        if (onScreen)
                        {
                            Rectangle clampedDestRect = new Rectangle((int)x, y, (int)(srcRect.Width * scale), (int)(srcRect.Height * scale));
                            width += clampedDestRect.Width;
                            if (width > maxWidth)
                            {
                                int remainder = (int)(width - maxWidth);
                                clampedDestRect.Width -= remainder;
                                width -= remainder;
                                maxWidthHit = true;
                            }
                            if (pad)
                            {
                                float pad_offset = (this.highres) ? 1f : 1f;
                                if (this.highres)
                                {
                                    spriteBatch.DrawIgnoreScaleAndCamera(this.texture, new Rectangle(clampedDestRect.X + (int)pad_offset, clampedDestRect.Y + (int)pad_offset, clampedDestRect.Width, clampedDestRect.Height), srcRect, outlineColor);
                                    spriteBatch.DrawIgnoreScaleAndCamera(this.texture, new Rectangle(clampedDestRect.X - (int)pad_offset, clampedDestRect.Y - (int)pad_offset, clampedDestRect.Width, clampedDestRect.Height), srcRect, outlineColor);
                                }
                                spriteBatch.DrawIgnoreScaleAndCamera(this.texture, new Rectangle(clampedDestRect.X + (int)pad_offset, clampedDestRect.Y, clampedDestRect.Width, clampedDestRect.Height), srcRect, outlineColor);
                                spriteBatch.DrawIgnoreScaleAndCamera(this.texture, new Rectangle(clampedDestRect.X, clampedDestRect.Y + (int)pad_offset, clampedDestRect.Width, clampedDestRect.Height), srcRect, outlineColor);
                                spriteBatch.DrawIgnoreScaleAndCamera(this.texture, new Rectangle(clampedDestRect.X - (int)pad_offset, clampedDestRect.Y, clampedDestRect.Width, clampedDestRect.Height), srcRect, outlineColor);
                                spriteBatch.DrawIgnoreScaleAndCamera(this.texture, new Rectangle(clampedDestRect.X, clampedDestRect.Y - (int)pad_offset, clampedDestRect.Width, clampedDestRect.Height), srcRect, outlineColor);
                            }
                            spriteBatch.DrawIgnoreScaleAndCamera(this.texture, clampedDestRect, srcRect, tint);
                        }
                        else
                        {
                            Rectangle clampedDestRect = new Rectangle((int)x, y, (int)(srcRect.Width * scale), (int)(srcRect.Height * scale));
                            // The map path counts high-res widths at half, to match its halved
                            // advance, before the clip check.
                            width += (clampedDestRect.Width) * (this.highres ? 0.5f : 1.0f);
                            if (width > maxWidth)
                            {
                                int remainder = (int)(width - maxWidth);
                                clampedDestRect.Width -= remainder;
                                width -= remainder;
                                maxWidthHit = true;
                            }
                            Vector2 drawPos = Vector2.Zero;
                            Vector2 scaleVec = Vector2.One;
                            if (!oldCoordinateSystem)
                            {
                                if (charIndexIsDecimal)
                                {
                                    Vector2 exactPos = new Vector2(x, y);
                                    Vector2 drawSize = new Vector2(clampedDestRect.Width, clampedDestRect.Height);
                                    // The last argument is 1 for high-res fonts and 2 otherwise,
                                    // the same factor that doubles scaleVec on the old coordinate
                                    // path.
                                    spriteBatch.GetDrawPosition(ref drawPos, ref scaleVec, exactPos, drawSize, srcRect, this.highres ? 1 : 2);
                                }
                                else
                                {
                                    spriteBatch.GetDrawPosition(ref drawPos, ref scaleVec, clampedDestRect, srcRect, this.highres ? 1 : 2);                                    
                                }
                            }
                            else
                            {
                                spriteBatch.ScaleVector(ref drawPos, new Vector2(x, y));
                                if (!this.highres)
                                    scaleVec = scaleVec * 2;
                            }
                            // Snaps X to the nearest half unit and then nudges it by 0.05: 10.3
                            // becomes 20.6, then 21, then 10.5, then 10.55.
                            drawPos.X *= 2;
                            drawPos.X = drawPos.X.Round();
                            drawPos.X /= 2;                            
                            drawPos.X += 0.05f;

                            if (pad)
                            {
                                // Map outlines are offset by 1 for high-res fonts and by 2
                                // otherwise, in the same four directions plus two diagonals for
                                // high-res as the screen path.
                                float pad_offset = (this.highres) ? 1f : 2f;
                                if (this.highres)
                                {
                                    spriteBatch.DrawIgnoreScaleAndCamera(this.texture, drawPos + (Vector2.One * pad_offset), scaleVec, srcRect, outlineColor);
                                    spriteBatch.DrawIgnoreScaleAndCamera(this.texture, drawPos - (Vector2.One * pad_offset), scaleVec, srcRect, outlineColor);
                                }
                                spriteBatch.DrawIgnoreScaleAndCamera(this.texture, drawPos + (new Vector2(pad_offset, 0)), scaleVec, srcRect, outlineColor);
                                spriteBatch.DrawIgnoreScaleAndCamera(this.texture, drawPos + (new Vector2(0, pad_offset)), scaleVec, srcRect, outlineColor);
                                spriteBatch.DrawIgnoreScaleAndCamera(this.texture, drawPos + (new Vector2(-pad_offset, 0)), scaleVec, srcRect, outlineColor);
                                spriteBatch.DrawIgnoreScaleAndCamera(this.texture, drawPos + (new Vector2(0, -pad_offset)), scaleVec, srcRect, outlineColor);
                            }
                            spriteBatch.DrawIgnoreScaleAndCamera(this.texture, drawPos, scaleVec, srcRect, tint);
                        }

                        // Kerning is scaled and truncated to int, while the advance is (rect width
                        // + spacing) * scale, halved only for high-res map drawing. Example: width
                        // 6, spacing 1, scale 2 on a high-res map gives an advance of 7.
                        int kerningOffset = (int)(this.GetKerningOffset(charPos, i, text) * scale * (this.highres && !onScreen ? 0.5f : 1.0f));
                        float adv = ((srcRect.Width + this.horizontalSpacing) * scale) * (this.highres && !onScreen ? 0.5f : 1.0f);

                        x += kerningOffset;
                        x += adv;
                    }
                }
            }
        }

        /// <summary>
        /// Both overloads return the stored offset only when the char right after charPosition is
        /// the recorded follower, so the last char of a string is never kerned.
        /// </summary>
        private int GetKerningOffset(int charIndex, int charPosition, char[] str)
        {
            KerningInfo kerningInfo = this.kerningInfos[charIndex];
            if (kerningInfo != null && charPosition < str.Length - 1)
            {
                char nextChar = str[charPosition + 1];
                if (nextChar == kerningInfo.characterAfter)
                {
                    return kerningInfo.kerningOffset;
                }
            }
            return 0;
        }
        private int GetKerningOffset(int charIndex, int charPosition, string str)
        {
            KerningInfo kerningInfo = this.kerningInfos[charIndex];
            if (kerningInfo != null && charPosition < str.Length - 1)
            {
                char nextChar = str[charPosition + 1];
                if (nextChar == kerningInfo.characterAfter)
                {
                    return kerningInfo.kerningOffset;
                }
            }
            return 0;
        }
        private class KerningInfo
        {
            /// <summary>
            /// characterAfter is stored as an int, and comparing it with the next char works
            /// through char's implicit conversion.
            /// </summary>
            public readonly int characterAfter, kerningOffset;
            public KerningInfo(char characterAfter, int kerningOffset)
            {
                this.characterAfter = characterAfter;
                this.kerningOffset = kerningOffset;
            }
        }

        public bool IsDisposed { get; private set; }

        /// <summary>
        /// Repeated calls do nothing; the font stays in the static fonts cache after disposal.
        /// </summary>
        public void Dispose()
        {
            if (!this.IsDisposed)
            {
                if (!this.texture.IsDisposed)
                {
                    this.texture.Dispose();
                }
                this.IsDisposed = true;
            }
        }
    }
}
