/*
 * Draws a TextSprite's displayText in a font given by name or passed in as a Font object. A name
 * is resolved in loadTexture through the handler's load handle. Alignment is applied through the
 * draw origin.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Owlboy;

namespace Owlboy.ScreenManagement.Renderers
{
    public class TextRenderer : SpriteRenderer
    {
        private readonly SpriteHandler spriteHandler;

        public Font _font;
        public string fontName;

        public TextRenderer(SpriteHandler spriteHandler) : base()
        {
            this.spriteHandler = spriteHandler;
        }

        public TextRenderer(SpriteHandler spriteHandler, string font) : base()
        {
            this.spriteHandler = spriteHandler;
            fontName = font;
        }

        public TextRenderer(SpriteHandler spriteHandler, Font font) : base()
        {
            this.spriteHandler = spriteHandler;
            _font = font;
        }

        /// <summary>
        /// When the renderer was built from a Font object, fontName is null here, and that
        /// font is kept instead of being looked up.
        /// </summary>
        public override void loadTexture()
        {
            if (fontName != null || _font == null)
                this.Font = fontName;
        }

        public string Font
        {
            set
            {
                // Looks the font up through spriteHandler.LoadHandle and replaces any Font object
                // given to the constructor.
                _font = TextureHandler.GetFont(value, spriteHandler.LoadHandle);
            }
        }

        public override void Draw(ScaledSpriteBatch spriteBatch, Sprite parent)
        {
            // Empty text is skipped; every alignment nudges the text down 2 pixels.
            if (parent is TextSprite src && src.displayText != "")
            {
                switch (src.fontAlign)
                {
                    case FontAlign.fa_left:
                        spriteBatch.DrawString(_font, src.displayText, new Vector2(parent.DestinationRect.X, parent.DestinationRect.Y + 2), src.textColor, 0, Vector2.Zero, 1, SpriteEffects.None, 0);
                        break;
                    case FontAlign.fa_center:
                        // An origin at half the destination width makes X the centre of the box;
                        // e.g. X 100 and width 60 span 70 to 130.
                        spriteBatch.DrawString(_font, src.displayText, new Vector2(parent.DestinationRect.X, parent.DestinationRect.Y + 2), src.textColor, 0, new Vector2(src.DestinationRect.Width / 2, 0), 1, SpriteEffects.None, 0);
                        break;
                    case FontAlign.fa_right:
                        // An origin at the full width makes X the right edge; e.g. X 100 and width
                        // 60 span 40 to 100.
                        spriteBatch.DrawString(_font, src.displayText, new Vector2(parent.DestinationRect.X, parent.DestinationRect.Y + 2), src.textColor, 0, new Vector2(src.DestinationRect.Width, 0), 1, SpriteEffects.None, 0);
                        break;
                    // Any other alignment value draws nothing.
                    default:
                        break;
                }
            }
        }
    }
}
