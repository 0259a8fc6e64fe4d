/*
 * Lazily loads and caches four bitmap fonts for the screens. Each property keeps its own static
 * field and calls FontMaker.GetBitmapFont the first time it is read, and again whenever the cached
 * font reports IsDisposed. A caller that holds on to a returned font can end up holding a disposed
 * one, whereas reading the property again reloads the font.
 */
using Owlboy.ScreenManagement.Renderers;
using Microsoft.Xna.Framework;

namespace Owlboy.ScreenManagement
{
    public static class BitmapFonts
    {
        private static IFont m_moneyFont;
        public static IFont MoneyFont
        {
            get
            {
                // A disposed font counts as missing, so content released elsewhere is reloaded on
                // the next read. The other three properties repeat the same check on their own
                // fields.
                if (m_moneyFont == null || m_moneyFont.IsDisposed)
                {
                    m_moneyFont = FontMaker.GetBitmapFont("Numbers", "Numbers");
                }
                return m_moneyFont;
            }
        }

        private static IFont m_paddedFloatFont;
        public static IFont PaddedFloatFont
        {
            get
            {
                if (m_paddedFloatFont == null || m_paddedFloatFont.IsDisposed)
                {
                    m_paddedFloatFont = FontMaker.GetBitmapFont("paddedFloat", "Fonts\\paddedFloat");
                }
                return m_paddedFloatFont;
            }
        }

        private static IFont m_shadowFloatFont;
        public static IFont ShadowFloatFont
        {
            get
            {
                if (m_shadowFloatFont == null || m_shadowFloatFont.IsDisposed)
                {
                    m_shadowFloatFont = FontMaker.GetBitmapFont("shadowFloat", "Fonts\\shadowFloat");
                }
                return m_shadowFloatFont;
            }
        }

        private static IFont m_fontSmall;
        public static IFont FontSmall
        {
            get
            {
                if (m_fontSmall == null || m_fontSmall.IsDisposed)
                {
                    m_fontSmall = FontMaker.GetBitmapFont("fontSmall", "Fonts\\fontSmall");
                }
                return m_fontSmall;
            }
        }

        private static BitmapFontPreciseRenderer CreateFontSmall()
        {
            return null;
        }

        private static BitmapFontPreciseRenderer CreatePaddedFloatFont()
        {
            return null;
        }

        private static BitmapFontPreciseRenderer CreateShadowFloatFont()
        {
            return null;
        }

        private static BitmapFontRenderer CreateMoneyFont()
        {
            return null;
        }
    }
}
