/*
 * Draws a sprite whose texture and area come from drawInfo at runtime, not from a loaded texture
 * list. CroppedTexture pairs a texture with a source rectangle. DrawInfoRenderer copies drawInfo
 * into the inherited texture and realSourceRect fields and then uses the shared DrawSprite path.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Owlboy;

namespace Owlboy.ScreenManagement.Renderers
{
    public struct CroppedTexture
    {
        public Texture2D Texture;
        public Rectangle RealSourceRect;
        public CroppedTexture(Texture2D texture, Rectangle sourceRect)
        {
            Texture = texture;
            RealSourceRect = sourceRect;
        }
    }

    public class DrawInfoRenderer : TextureSpriteRenderer
    {
        public Owlboy.GameMovements.ScreenManagement.DrawInfo drawInfo;

        public DrawInfoRenderer(SpriteHandler spriteHandler) : base(spriteHandler) { }

        public override void Draw(ScaledSpriteBatch spriteBatch, Sprite parent)
        {
            // The visibility result is stored even when nothing is drawn, so IsSpriteVisible
            // always reflects the latest call.
            IsSpriteVisible = spriteBatch.IsSpriteVisible(parent, ref spriteBatch.Camera.LayerAdjustedViewRect);
            if (IsSpriteVisible && drawInfo.texture != null)
            {
                // DrawSprite reads these inherited fields, so they must be set before the call; no
                // shader path is taken here.
                texture = drawInfo.texture;
                realSourceRect = drawInfo.area;
                DrawSprite(spriteBatch, parent);
            }
        }
    }
}
