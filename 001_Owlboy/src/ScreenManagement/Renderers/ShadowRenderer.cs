/*
 * Collects rectangular shadow areas and draws each one as a half-transparent black box stretched
 * from a white texture. Shadows pile up through AddShadow and are drawn on every Draw call until
 * ResetShadows empties the list, so a fresh set needs a reset before it is added.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Owlboy.ScreenManagement.SpriteClasses;

namespace Owlboy.ScreenManagement.Renderers
{
    public struct RectangleF
    {
        public Vector2 xy;
        public int width, height;

        public RectangleF (float x, float y, int w, int h)
        {
            xy = new Vector2(x, y);
            width = w;
            height = h;
        }
    }

    public class ShadowRenderer : SpriteRenderer
    {
        readonly Texture2D shadow;
        readonly FastClearList<RectangleF> rects;

        public ShadowRenderer(SpriteHandler spriteHandler)
        {
            shadow = TextureHandler.GetTexture("white", spriteHandler.GameScreen.LoadHandle);
            rects = new FastClearList<RectangleF>(20);
        }

        public void InitializeShadowArray(int capacity)
        {
        }

        public void ResetShadows()
        {
            rects.Clear();
        }

        public void AddShadow(RectangleF rect)
        {
            rects.Add(rect);
        }

        public override void Draw(ScaledSpriteBatch spriteBatch, Sprite parent)
        {
            foreach (var rect in rects)
            {
                // Multiplying opaque black by 0.5 gives zero colour with alpha about 127, a
                // half-strength darkening, and the 16 by 2 patch of the white texture is stretched
                // to each rectangle's width and height.
                spriteBatch.PreciseDraw(shadow, rect.xy, rect.width, rect.height, 
                    new Rectangle(0, 0, 16, 2), new Color(0, 0, 0, 255) * .5f, 0, Vector2.Zero, SpriteEffects.None);
            }
        }

        public override void DrawTinted(ScaledSpriteBatch spriteBatch, Sprite parent, Color tint)
        {
            // The tint is ignored, so shadows look the same whether drawn tinted or not.
            Draw(spriteBatch, parent);
        }
    }
}
