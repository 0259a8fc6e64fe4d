/*
 * Draws a speech-bubble tooltip from one texture strip and a font. The strip is used in three
 * slices, so the bubble stretches to fit the text. The texture and font can be given directly or
 * by name. With names, loadTexture looks them up through the shared texture handler before the
 * first draw. Only SpeechBubbleSprite parents are drawn.
 */
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;

namespace Owlboy.ScreenManagement.Renderers
{
    public class TooltipRenderer : SpriteRenderer
    {
        public Texture2D _texture;
        public SpriteFont _font;

        public string textureName;
        public string fontName;

        public TooltipRenderer()
        {
            
        }

        public TooltipRenderer(string texture, string font)
        {
            textureName = texture;
            fontName = font;
        }
        public TooltipRenderer(Texture2D texture, SpriteFont font)
        {
            _texture = texture;
            _font = font;
        }

        /// <summary>
        /// Uses the names given to the string constructor; both setters replace the stored objects
        /// with the shared copies.
        /// </summary>
        public override void loadTexture()
        {
            Texture = textureName;
            Font = fontName;
        }

        public string Texture
        {
            set { _texture = TextureHandler.LoadSharedTexture(value); }
        }
        public string Font
        {
            set { _font = TextureHandler.LoadSharedFont(value); }
        }

        public override void Draw(ScaledSpriteBatch spriteBatch, Sprite parent)
        {
            SpeechBubbleSprite tsprite = parent as SpeechBubbleSprite;
            
            if (tsprite != null)
            {
                // Draw main body
                spriteBatch.Draw(_texture, parent.DestinationRect, new Rectangle(8, 0, 4, 22), parent.DrawingColor, 0f, Vector2.Zero, SpriteEffects.None, 0f);
                // Draw sides
                spriteBatch.Draw(_texture, new Rectangle(parent.DestinationRect.X - 15, parent.DestinationRect.Y, 15, 22), new Rectangle(0, 0, 15, 22), parent.DrawingColor, 0f, Vector2.Zero, SpriteEffects.None, 0f);
                spriteBatch.Draw(_texture, new Rectangle(parent.DestinationRect.X + parent.DestinationRect.Width, parent.DestinationRect.Y, 7, 22), new Rectangle(15, 0, 7, 22), parent.DrawingColor, 0f, Vector2.Zero, SpriteEffects.None, 0f);
                // Draw text
                spriteBatch.DrawString(_font, tsprite.displayText, new Vector2(parent.DestinationRect.X, parent.DestinationRect.Y + 2), new Color(tsprite.textColor.R, tsprite.textColor.G, tsprite.textColor.B, parent.DrawingColor.A), 0f, Vector2.Zero, 1f, SpriteEffects.None, 0f);
            }
        }
    }
}
