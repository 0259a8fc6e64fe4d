/*
 * Sprite that draws a string through a TextRenderer and sizes its destination rectangle to the
 * measured text width.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

using Owlboy.ScreenManagement.Renderers;

namespace Owlboy
{
    public class TextSprite : Sprite
    {
        public string displayText;
        public string storedText;
        public Color textColor;
        public FontAlign fontAlign;
        public string tabText = "";

        public TextSprite(SpriteHandler spriteHandler)
        {
            SpriteRenderer = new TextRenderer(spriteHandler);
            displayText = "";
            storedText = "";
        }
        public TextSprite(SpriteHandler spriteHandler, string font)
        {
            SpriteRenderer = new TextRenderer(spriteHandler, font);
            displayText = "";
            storedText = "";
        }

        /// <summary>
        /// Returns a zero vector if the renderer is no longer a TextRenderer.
        /// </summary>
        public Vector2 measureText(string text)
        {
            var spriteRenderer = SpriteRenderer as TextRenderer;
            if(spriteRenderer != null) {
                return spriteRenderer._font.MeasureString(text);
            }

            return default(Vector2);
        }

        /// <summary>
        /// Recomputes the width from the current displayText without changing the text.
        /// </summary>
        public void determineTextWidth()
        {
            var spriteRenderer = SpriteRenderer as TextRenderer;
            if(spriteRenderer != null) {
                SetDestinationRectWidth((int)spriteRenderer._font.MeasureString(displayText).X);
            }
        }

        /// <summary>
        /// Stores the text and sets the destination width to the font's measured width, truncated
        /// to int, so 57.8 becomes 57; storedText is not touched.
        /// </summary>
        public void setText(string text)
        {
            displayText = text;

            var spriteRenderer = SpriteRenderer as TextRenderer;
            if(spriteRenderer != null) {
                SetDestinationRectWidth((int)spriteRenderer._font.MeasureString(displayText).X);
            }
        }
    }
}
