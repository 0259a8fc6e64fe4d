/*
 * Replaces the sprite's renderer with a generated one that composes, at the sprite's size, the
 * stored "dreadnoughtBack" texture behind this sprite's own original texture into a single image.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using GamedevUtility;

namespace Owlboy
{
    namespace GameMovements.EnemyMovements
    {
        using Owlboy.ScreenManagement;
        using Owlboy.ScreenManagement.Animators;
        using Owlboy.ScreenManagement.Renderers;

        public class ChargingDreadnought : SpriteAnimator
        {
            readonly Texture2D texture;
            public ChargingDreadnought(Level level, TextureSprite self) : base(level, self)
            {
                // The original texture is captured here, before the renderer is swapped out,
                // because Generate still needs to draw it.
                texture = self.TexRenderer._texture[0];
                var sprite = new GeneratedSpriteRenderer(level.sprites, self, self.Width, self.Height);
                sprite.GenerateFunction = Generate;
                self.SpriteRenderer = sprite;
            }

            void Generate(ScaledSpriteBatch spriteBatch, Sprite parent, TextureSpriteRenderer renderer)
            {
                var back = level.storedSprites["dreadnoughtBack"] as TextureSprite;

                var main = self;

                var backTex = back.TexRenderer._texture[0];
                var mainTex = texture;
                // The offset places the back texture relative to the main sprite's position, which
                // is the origin of the generated image.
                Vector2 diff = back.Pos - main.Pos;

                // Clears to transparent so that content from the previous generation does not
                // remain, and then draws the back texture first so the main texture lands on top.
                spriteBatch.GraphicsDevice.Clear(Color.Transparent);
                spriteBatch.DrawIgnoreScaleAndCamera(backTex, diff, Color.White);
                spriteBatch.DrawIgnoreScaleAndCamera(mainTex, Vector2.Zero, Color.White);
            }
        }
    }
}
