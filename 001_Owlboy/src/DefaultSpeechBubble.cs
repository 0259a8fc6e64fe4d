/*
 * Builds a speech bubble sprite that always uses the "speechBubble" texture and "SpriteFont1"
 * font. Create places it at the given point, bounds it to 200 by 60, sets a dark text colour and
 * configures its renderer. It then adds the bubble to the layer.
 */
using Microsoft.Xna.Framework;

using Owlboy.ScreenManagement.Renderers;

namespace Owlboy
{
    public class DefaultSpeechBubble : SpeechBubbleSprite
    {
        public DefaultSpeechBubble(SpriteHandler spriteHandler) : base(spriteHandler, "speechBubble", "SpriteFont1")
        {
        }

        public DefaultSpeechBubble(SpriteHandler spriteHandler, string text) : this(spriteHandler)
        {
            // Replaces the empty string that the base constructor assigned.
            this.displayText = text;
        }

        public string DisplayText
        {
            get { return this.displayText; }
            set { this.displayText = value; }
        }

        public static DefaultSpeechBubble Create(SpriteHandler spriteHandler, string text, int x, int y, SpriteList layer)
        {
            DefaultSpeechBubble bubble = new DefaultSpeechBubble(spriteHandler, text);

            bubble.X = x;
            bubble.Y = y;
            bubble.SetDestinationRectBounds(200, 60);

            bubble.textColor = new Color(69, 41, 43);
            bubble.UpdateOffscreen = true;

            // Tile sizes and the text flag are set between loadTexture and resizeAndReload, after
            // the texture is loaded and before the resize.
            SpeechBubbleRenderer r = (SpeechBubbleRenderer)bubble.SpriteRenderer;
            r.loadTexture();
            r.RenderTextSeparately = true;
            r.SpeechBubbleTileHeight = 13;
            r.SpeechBubbleTileWidth = 6;
            r.resizeAndReload();

            bubble.AddToLayer(layer);

            return bubble;
        }
    }
}
