/*
 * Wraps a sprite whose renderer is a SpeechBubbleRenderer. It holds the bubble's text, stored
 * text, colour and tab text, and passes arrow flags, scale and font measurement through to that
 * renderer. Each constructor creates the renderer, keeps it in tr, assigns it as SpriteRenderer
 * and resets both strings to empty. AddToLayer registers the bubble both in the layer and in that
 * layer's RendertargetModifiedSprites list.
 */
using System;
using Owlboy.ScreenManagement.Renderers;
using Microsoft.Xna.Framework;

namespace Owlboy
{
    public class SpeechBubbleSprite : Sprite
    {
        private string m_displayText;
        public string displayText
        {
            get
            {
                return m_displayText;
            }
            set
            {
                m_displayText = value;
            }
        }

        private string m_storedText;
        public string storedText
        {
            get
            {
                return m_storedText;
            }
            set
            {
                m_storedText = value;
            }
        }

        public Color textColor;
        public String tabText = "";

        public SpeechBubbleSprite(SpriteHandler spriteHandler, String texture, String font)
        {
            tr = new SpeechBubbleRenderer(spriteHandler, texture, font);
            SpriteRenderer = tr;

            displayText = "";
            storedText = "";
        }

        public SpeechBubbleSprite(SpriteHandler spriteHandler, String texture, String font, String tabfont)
        {
            tr = new SpeechBubbleRenderer(spriteHandler, texture, font, tabfont);
            SpriteRenderer = tr;

            displayText = "";
            storedText = "";
        }

        private SpeechBubbleRenderer tr;

        /// <summary>
        /// Refreshes tr from SpriteRenderer before measuring, so the result reflects the currently
        /// assigned renderer. SetScale, by contrast, writes to tr as it was last set.
        /// </summary>
        public Vector2 measureText(String text)
        {
            tr = BubbleRender;
            return tr._font.MeasureString(text);
        }

        public bool ShowArrow
        {
            get
            {
                return BubbleRender.showArrow;
            }
            set
            {
                BubbleRender.showArrow = value;
            }
        }

        public bool ShowContinueArrow
        {
            get
            {
                return BubbleRender.showContinueArrow;
            }
            set
            {
                BubbleRender.showContinueArrow = value;
            }
        }

        public Font Font { get { return BubbleRender._font; } }

        public override void SetScale(float s)
        {
            tr.scale = s;
        }

        public void AddToLayer(SpriteList layer)
        {
            layer.Add(this);
            layer.RendertargetModifiedSprites.Add(this);
        }

        /// <summary>
        /// Casts on every access, so it throws InvalidCastException if SpriteRenderer holds any
        /// other renderer type.
        /// </summary>
        private SpeechBubbleRenderer BubbleRender
        {
            get { return (SpeechBubbleRenderer)SpriteRenderer; }
        }
    }
}
