/*
 * Loads a bitmap font, made of an atlas texture and an .ini file of metrics, and uses it to
 * measure and draw strings. LoadFromFile takes each of the two files from
 * Data/Localizations/<language>/ when the language is not "en" and that file exists. Otherwise it
 * takes the default file. It then fills the char map and the width table. Each glyph is found by
 * its position in the char map, and a character missing from it falls back to 'x'. getTextWidth
 * and Draw advance by the same rule, either the fixed cell width or the per-character width, so
 * measured and drawn widths agree.
 */
using System;
using System.IO;
using GamedevUtility;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Owlboy.Shaders;

namespace Owlboy.ScreenManagement.Renderers
{
    public class BitmapFontRenderer : BitmapFontRendererBase, IReloadFont
    {
        bool useFixedWidth;
        int charWidth, charHeight;
        int[] charWidthArray;

        public BitmapFontRenderer(LoadHandle handle)
            : base(handle)
        {


        }

        /// <summary>
        /// The texture is fetched later by name through loadTexture. Glyphs advance by the fixed
        /// cell width unless LoadFromFile switches that off.
        /// </summary>
        public BitmapFontRenderer(LoadHandle handle, string texture)
            : base(handle)
        {
            this.textureName = texture;
            this.useFixedWidth = true;
        }

        public BitmapFontRenderer(LoadHandle handle, Texture2D texture)
            : base(handle)
        {
            this._texture = texture;
        }

        /// <summary>
        /// Setting CharMap allocates a zeroed width array sized to the char map. It must therefore
        /// come before the per-character widths are written and before setDefaultCharSize fills the
        /// gaps.
        /// </summary>
        public void LoadFromFile(string fileName)
        {
            TextureHandler.fontManager.RegisterBitmapFont(fileName, this);

            var Lang = Localization.Localizer.Lang;

            var lang = Lang.Language;
            
            // For "en" the texture named by textureName is used directly; other languages first
            // look for a localized PNG with the same file name.
            if(lang == "en") 
            {
                loadTexture();
            } 
            else 
            {
                var texturePath = System.IO.Path.Combine("Data", "Localizations", Lang.Language, fileName +".png");
                if (!ResExt.Exists(texturePath))
                {
                    loadTexture();
                }
                else
                {
                    _texture = TextureHandler.GetRuntimeTexture(texturePath, handle);
                }
            }

            // Loading metrics always switches to per-character widths, even for a font built with
            // the fixed-width constructor.
            UseFixedWidth = false;
            var path = System.IO.Path.Combine("Data", "Fonts", fileName +".ini");
            string file;

            if(lang == "en") 
            {
                file = path;
            } 
            else 
            {
                file = System.IO.Path.Combine("Data", "Localizations", Lang.Language, fileName +".ini");
                if (!ResExt.Exists(file))
                {
                    file = path;
                }
            }

            using (var fs = ResExt.OpenRead(file))
            {
                var iniFile = new INI(fs, null);
                iniFile.ReadFromCategory("bitmapfont");
                CharMap = iniFile.GetValue("charmap");
                int h_spacing = iniFile.GetIntValue("spacing_x");
                int v_spacing = iniFile.GetIntValue("spacing_y");
                int default_char_width = iniFile.GetIntValue("default_char_size_x");
                int char_height = iniFile.GetIntValue("char_size_y");
                string[] specialCharSize = iniFile.GetValue("char_sizes").Split(' ');

                setSpacing(h_spacing, v_spacing);
                setCharSize(default_char_width, char_height);

                // Each entry in char_sizes maps by position to a charmap character. Entries that
                // are not numbers are skipped, and setDefaultCharSize then fills every width still
                // 0 with the default. More entries than charmap characters would index past
                // the array.
                for(int i = 0; i < specialCharSize.Length; i++)
                {
                    string widthString = specialCharSize[i];
                    if (int.TryParse(widthString, out int width))
                    {
                        setCharSizeAtIndex(i, width);
                    }
                }
                setDefaultCharSize(default_char_width);
            }
        }

        public override string CharMap
        {
            get
            {
                return charmap;
            }
            set
            {
                charmap = value;
                // Replacing the char map discards every width set so far, because the new array
                // starts all zero.
                charWidthArray = new int[charmap.Length];
            }
        }




        public void setCharSize(int w, int h)
        {
            charWidth = w;
            charHeight = h;
        }

        public override int getTextHeight(string s)
        {
            return charHeight;
        }


        /// <summary>
        /// Only entries that are still 0 are filled, so a char_sizes entry written as 0 also ends
        /// up at the default width.
        /// </summary>
        public void setDefaultCharSize(int w)
        {
            for (int i = 0; i < charWidthArray.Length; i++)
            {
                if (charWidthArray[i] == 0)
                    charWidthArray[i] = w;
            }
        }

        public void setCharSizeAtIndex(int index, int w)
        {
            charWidthArray[index] = w;
        }

        public bool UseFixedWidth
        {
            get { return useFixedWidth; }
            set { useFixedWidth = value; }
        }

        public void setSpacing(int horizontal, int vertical)
        {
            horizontalSpacing = horizontal;
        }

        /// <summary>
        /// Sums each character's advance plus horizontalSpacing, including after the last
        /// character. With widths 5 and 6 and spacing 1, "ab" measures 13; an empty string measures
        /// 0.
        /// </summary>
        public override int getTextWidth(string s)
        {
            int l = 0;
            for (int i = 0; i < s.Length; i++)
            {
                char c = s[i];
                int ind = charmap.IndexOf(c);
                if (ind < 0)
                    ind = charmap.IndexOf('x');
                if (useFixedWidth)
                    l += charWidth + horizontalSpacing;
                else
                    l += charWidthArray[ind] + horizontalSpacing;

            }
            return l;
        }

        public override void Draw(ScaledSpriteBatch spriteBatch, Sprite parent)
        {
            var r = parent as BitmapFontSprite;
            if (r != null)
            {
                // Drawing starts at the sprite position minus its origin, so an origin of half the
                // text width centres the string on X.
                int x = (int)(r.X - parent.origin.X), y = (int)(r.Y - parent.origin.Y);
                for (int i = 0; i < r.displayText.Length; i++)
                {
                    char c = r.displayText[i];

                    int index = charmap.IndexOf(c);
                    if (index < 0)
                        index = charmap.IndexOf('x');
                    // A character that has no glyph, when the map also has no 'x', is skipped
                    // without advancing.
                    if (index >= 0)
                    {
                        // Glyph cells sit left to right in rows across the texture, each charWidth
                        // by charHeight, even when advances vary. With charWidth 8 and a texture
                        // 128 wide, index 20 starts at 160, which gives tx 32 and ty one cell
                        // height down.
                        var tx = index * charWidth % _texture.Width;
                        var ty = (index * charWidth / _texture.Width) * charHeight;

                        if (parent.Visible)
                            spriteBatch.Draw(_texture, new Rectangle(x, y, charWidth, charHeight), new Rectangle(tx, ty, charWidth, charHeight), parent.Tint * parent.Alpha);

                        if (useFixedWidth)
                            x += charWidth + horizontalSpacing;
                        else
                            x += charWidthArray[index] + horizontalSpacing;
                    }
                }
            }
        }
    }
}
