/*
 * Shows a menu sprite's ID as a text headline. The constructor takes the text from the sprite ID,
 * sizes the sprite to the measured string plus a two-pixel margin, and installs a generated
 * renderer that calls back into the two methods below. Generate paints the text with a one-pixel
 * black outline and a white face, and Draw blits the result only while the sprite is visible.
 */
using GamedevUtility;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Owlboy.GameMovements.Movements;
using Owlboy.ScreenManagement.Renderers;
using Owlboy.Screens;

namespace Owlboy.GameMovements.MenuMovements
{
    public class Headline : MenuSpriteAnimator
    {
        public string Text { get; set; }

        readonly Font font;

        public Headline(MenuScreen screen, TextureSprite self) : base(screen, self)
        {
            Text = self.spriteID;
            font = TextureHandler.GetFont("SpriteFont1", CurrentLoadHandle);
            // The extra 2 pixels per axis leave one pixel on each side for the outline. For
            // example, 100x20 text becomes 102x22, and drawing at (1,1) with ±1 offsets spans
            // columns 0 to 101.
            var size = font.MeasureString(Text).WithOffset(2, 2).AsPoint();
            var renderer = new GeneratedSpriteRenderer(screen.Sprites, self, size.X, size.Y);
            renderer.GenerateFunction = Generate;
            renderer.DrawFunction = Draw;
            self.SpriteRenderer = renderer;
            self.SetDestinationRectBounds(size.X, size.Y);
            self.Visible = true;
        }

        void Generate(ScaledSpriteBatch spriteBatch, Sprite parent, TextureSpriteRenderer renderer)
        {
            spriteBatch.GraphicsDevice.Clear(Color.Transparent);
            var pos = new Vector2(1, 1);

            // Drawing the text at the four orthogonal one-pixel offsets forms the outline. It is
            // drawn before the face so the face ends up on top.
            void Fill(Color color)
            {
                spriteBatch.DrawStringIgnoreScale(font, Text,
                    pos.WithOffset(-1, 0), color);
                spriteBatch.DrawStringIgnoreScale(font, Text,
                    pos.WithOffset(1, 0), color);
                spriteBatch.DrawStringIgnoreScale(font, Text,
                    pos.WithOffset(0, -1), color);
                spriteBatch.DrawStringIgnoreScale(font, Text,
                    pos.WithOffset(0, 1), color);
            }

            Fill(Color.Black);
            // Alpha scales only the white face, so the black outline stays opaque as the sprite
            // fades.
            spriteBatch.DrawStringIgnoreScale(font, Text, pos, Color.White * self.Alpha);

        }

        void Draw(ScaledSpriteBatch spriteBatch, Sprite parent, TextureSpriteRenderer renderer)
        {
            if (parent.Visible)
                renderer.DrawSprite(spriteBatch, parent, 0, 0);
        }

    }
}
