/*
 * Draws a menu link that, while highlighted and not hidden, frames its text with a cursor. The
 * base link handles text, hover, fading and clicks. A Cursor built from the same sprite and the
 * screen's controller is advanced after the base each frame. It is drawn around a rectangle
 * measured from the link's text.
 */
using GamedevUtility;
using Microsoft.Xna.Framework;
using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Renderers;
using Owlboy.Screens;

namespace Owlboy.GameMovements.MenuMovements
{
    public class CursorLink : Link
    {
        readonly Cursor cursor;

        public CursorLink(MenuScreen screen, TextureSprite self, Arguments args) :
            base(screen, self, args.Combine(new Arguments("index:-100000,group:unselectable")))
        {
            cursor = new Cursor(screen, self, screen.Controller);
        }

        public override void Update(Sprite parent)
        {
            base.Update(parent);

            // The cursor runs after the base update, so it sees this frame's highlight and alpha.
            cursor.Update(parent);
        }

        protected override void Draw(ScaledSpriteBatch sb, Sprite parent, TextureSpriteRenderer render)
        {
            base.Draw(sb, parent, render);
            if (highlighted && !hide)
            {
                IFont font = BitmapFonts.PaddedFloatFont;
                Font sp = TextureHandler.GetFont("SpriteFont1", CurrentLoadHandle);
                Vector2 textSize = forceSpriteFont ? sp.MeasureString(Text) : font.MeasureString(Text);
                // The text box is centred on the sprite position: 100x20 text at (400,300) gives a
                // top-left of (350,290), before inflating and shifting up.
                Point position = (self.Pos - textSize / 2f).AsPoint();

                Rectangle expandedRect = new Rectangle(position.X, position.Y, (int)textSize.X, (int)textSize.Y)
                    .WithInflate(10, 5)
                    .WithOffset(0, -7);

                // The cursor draws at full opacity even though the link's alpha is still fading.
                // The old alpha is put back so the fade in Update carries on from where it was.
                float oldAlpha = self.Alpha;
                self.Alpha = 1f;
                cursor.Draw(sb, expandedRect);
                self.Alpha = oldAlpha;
            }
        }
    }
}
