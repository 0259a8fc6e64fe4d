/*
 * Wraps a bitmap font, loaded from an ini file and a texture, together with the "SpriteFont1"
 * sprite font, and sends each IFont call to one of the two. Every call first runs CheckFallback on
 * its text. That sets usingFallback when any character other than a newline is missing from the
 * bitmap font's charmap, so text the bitmap font cannot fully cover is handled by the fallback.
 * FontMaker only forwards to the loaders in Font, which cache fonts by name, so repeated calls
 * with one name share a Font.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Owlboy
{
    public static class FontMaker
    {
        public static BitmapFont GetBitmapFont(string fontName, string fontPath)
        {
            return new BitmapFont(fontName, fontPath);
        }

        public static Font GetFont(string fontName)
        {
            return Font.GetFont(fontName);
        }
    }

    public class BitmapFont : IFont
    {
        private Font font;
        private Font fallback;
        /// <summary>
        /// lastText and usingFallback form a one-entry cache of the last fallback decision; every
        /// method that reads usingFallback must call CheckFallback with its own text first.
        /// </summary>
        private string lastText;
        private bool usingFallback;

        public BitmapFont(string fontName, string fontPath)
        {
            this.font = Font.GetBitmapFont(fontName, fontPath);
            this.fallback = Font.GetFont("SpriteFont1");
        }

        /// <summary>
        /// Always reports not disposed, and Dispose does nothing; both wrapped fonts live in Font's
        /// shared static cache and are not released here.
        /// </summary>
        bool IFont.IsDisposed
        {
            get { return false; }
        }
        void IFont.Dispose()
        {
        }

        bool IFont.IsHighRes(string text)
        {
            this.CheckFallback(text);
            
            if (this.usingFallback == false)
            {
                return this.font.highres;
            }
            else
            {
                return this.fallback.highres;
            }
        }

        private void CheckFallback(string text)
        {
            // The scan runs only when the text differs from the previous one, so repeated
            // measuring and drawing of the same string reuse the earlier answer.
            if (this.lastText != text)
            {
                this.usingFallback = false;
                this.lastText = text;
                foreach (char c in this.lastText)
                {
                    // Newlines are exempt because the drawers treat them as line breaks, not
                    // glyphs; one missing glyph is enough to switch the whole string to the
                    // fallback.
                    if (!this.font.CharmapContains(c) && c != '\n')
                    {
                        this.usingFallback = true;
                    }
                }
            }
        }

        int IFont.GetHeight(string text)
        {
            this.CheckFallback(text);

            if (this.usingFallback == false)
            {
                return this.font.Height;
            }
            else
            {
                return this.fallback.Height;
            }
        }

        void IFont.DrawOnMap(
            ScaledSpriteBatch spriteBatch,
            string text,
            Vector2 pos,
            Color tint,
            float scale,
            int maxWidth,
            int lineHeight,
            bool oldCoordinateSystem,
            bool pad)
        {
            this.CheckFallback(text);

            // The bitmap font draws only when it covers the text and pad was requested, and it is
            // then called with pad false, so it draws no outline; in every other case the fallback
            // draws with the caller's pad value.
            if (this.usingFallback == false && pad)
            {
                this.font.DrawOnMap(spriteBatch, text, pos, tint, scale, maxWidth, lineHeight, oldCoordinateSystem, /*pad*/ false);
            }
            else
            {
                this.fallback.DrawOnMap(spriteBatch, text, pos, tint, scale, maxWidth, lineHeight, oldCoordinateSystem, pad);
            }
        }

        void IFont.DrawOnScreen(
            ScaledSpriteBatch spriteBatch,
            string text,
            Vector2 pos,
            Color tint,
            float scale,
            int lineHeight,
            bool pad)
        {
            this.CheckFallback(text);

            // Same routing as DrawOnMap: covered text with pad true goes to the bitmap font
            // without padding, everything else to the fallback.
            if (this.usingFallback == false && pad)
            {
                this.font.DrawOnScreen(spriteBatch, text, pos, tint, scale, lineHeight, /*pad*/ false);
            }
            else
            {
                this.fallback.DrawOnScreen(spriteBatch, text, pos, tint, scale, lineHeight, pad);
            }
        }

        int IFont.GetTextWidth(string s, int start, int end)
        {
            this.CheckFallback(s);

            if (this.usingFallback == false)
            {
                return this.font.GetTextWidth(s, start, end);
            }
            else
            {
                return this.fallback.GetTextWidth(s, start, end);
            }
        }

        public Vector2 Measure(string text)
        {
            this.CheckFallback(text);

            if (this.usingFallback == false)
            {
                return this.font.Measure(text);
            }
            else
            {
                return this.fallback.Measure(text);
            }
        }

        /// <summary>
        /// Goes through Measure so both names share the same fallback choice.
        /// </summary>
        Vector2 IFont.MeasureString(string text)
        {
            return this.Measure(text);
        }
    }
}
