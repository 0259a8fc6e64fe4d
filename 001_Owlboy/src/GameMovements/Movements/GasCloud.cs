/*
 * Builds ten smoke sprites in its constructor, each with its texture loaded, tinted purple and
 * centred on its origin; updating is left to the base class.
 */
using Microsoft.Xna.Framework;
using Owlboy.ScreenManagement.Animators;

namespace Owlboy.GameMovements.Movements
{
    public class GasCloud : SpriteAnimator
    {
        TextureSprite[] gasCloudSprites;

        public GasCloud(SpriteHandler spriteHandler) : base(spriteHandler)
        {
            gasCloudSprites = new TextureSprite[10];

            for (int i = 0; i < 10; i++)
            {
                TextureSprite gasCloud = new TextureSprite(_spriteHandler, "sprSmoke_37x25", 37, 25);
                gasCloud.SpriteRenderer.loadTexture();
                gasCloud.Tint = Color.Purple;

                gasCloud.setOriginMiddle();

            }
        }
    }
}
