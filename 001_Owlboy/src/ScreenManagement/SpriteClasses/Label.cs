/*
 * Shows one run of text drawn directly to the sprite batch every frame, with no cached render
 * target. Size is taken from the measured text at construction and on every SetText call.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Owlboy.ScreenManagement.SpriteClasses
{
    public class Label : Widget
    {
        private const string DefaultFont = "Gulim";
        private Font font;

        public event EventHandler TextChanged;

        public Label(LoadHandle handle, Widget parent, string text, string fontName = null) : base(handle, parent)
        {
            this.font = TextureHandler.GetFont(string.IsNullOrEmpty(fontName) ?
                DefaultFont : fontName, handle);
            this.Text = text;
            this.Color = Color.White;
            this.SetMargins(4, 0);
            // If measuring the given text throws, the label falls back to empty text rather than
            // failing construction. Size is then not taken from that text.
            try
            {
                RecalculateSize();
            }
            catch (Exception)
            {
                this.Text = "";
            }
        }

        public Color Color { get; set; }

        public string Text { get; protected set; }

        public override void Draw(ScaledSpriteBatch spriteBatch)
        {
            if (!Visible)
            {
                return;
            }
            spriteBatch.DrawStringOffset(font, Text, GamedevUtility.Utility.AsVector2(TotalPosition), Color);
        }

        /// <summary>
        /// TextChanged fires before Size is recalculated, so handlers see the new Text with the old
        /// Size.
        /// </summary>
        public void SetText(string text)
        {
            Text = text;
            if (TextChanged != null)
            {
                TextChanged(this, new EventArgs());
            }
            RecalculateSize();
        }

        private void RecalculateSize()
        {
            Size = GamedevUtility.Utility.AsPoint(font.MeasureString(Text));
        }
    }
}
