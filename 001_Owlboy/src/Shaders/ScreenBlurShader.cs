/*
 * Blurs the whole rendered screen with an effect run in two passes. The constructor makes two
 * render targets the size of the viewport. BeginEffect draws the CurrentRenderTarget through the
 * blur into the first target. It then blurs that result again into the second target and draws the
 * result to the back buffer at the origin.
 */
using Owlboy.ScreenManagement;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;

namespace Owlboy.Shaders
{
    public class ScreenBlurShader : SpriteShader
    {
        /// <summary>
        /// Passed to the effect's blurAmount parameter before each blur.
        /// </summary>
        public Vector2 blurAmount;
        RenderTarget2D _r1;
        RenderTarget2D _r2;

        public ScreenBlurShader(string effectname, GraphicsDevice graphicsDevice)
            : base(effectname)
        {
            _r1 = new RenderTarget2D(graphicsDevice, graphicsDevice.Viewport.Width, graphicsDevice.Viewport.Height);
            _r2 = new RenderTarget2D(graphicsDevice, graphicsDevice.Viewport.Width, graphicsDevice.Viewport.Height);
            this.graphicsDevice = graphicsDevice;
        }

        public override void LoadEffect()
        {
            base.LoadEffect();
        }

        /// <summary>
        /// Both passes use the same technique and the same blurAmount, and the second pass reads
        /// the output of the first. The method restores the back buffer before it returns the
        /// second target as the blurred texture.
        /// </summary>
        public Texture2D PerformGaussianBlur(Texture2D srcTexture, RenderTarget2D renderTarget1, RenderTarget2D renderTarget2, SpriteBatch spriteBatch)
        {
            Texture2D outputTexture;

            Rectangle rect = new Rectangle(0, 0, renderTarget1.Width, renderTarget1.Height);
            Rectangle rect2 = new Rectangle(0, 0, renderTarget2.Width, renderTarget2.Height);

            graphicsDevice.SetRenderTarget(renderTarget1);
            effect.CurrentTechnique = effect.Techniques["Technique1"];
            effect.Parameters["blurAmount"].SetValue(blurAmount);
            spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend, null, null, null, effect);
            spriteBatch.Draw(srcTexture, rect, Color.White);
            spriteBatch.End();

            graphicsDevice.SetRenderTarget(renderTarget2);
            // A render target can't be read while it is set as the output, so the second pass
            // writes to renderTarget2 and reads the finished renderTarget1.
            outputTexture = renderTarget1;
            spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend, null, null, null, effect);
            spriteBatch.Draw(outputTexture, rect2, Color.White);
            spriteBatch.End();

            graphicsDevice.SetRenderTarget(null);
            outputTexture = renderTarget2;

            return outputTexture;
        }

        public override void BeginEffect(ScaledSpriteBatch spriteBatch, GameTime gameTime)
        {
            // The back buffer is selected first so the source target is not also set as an output
            // while it is read.
            graphicsDevice.SetRenderTarget(null);
            Texture2D t = PerformGaussianBlur(CurrentRenderTarget, _r1, _r2, spriteBatch);
            spriteBatch.Begin(SpriteSortMode.Immediate, BlendState.AlphaBlend);
            spriteBatch.Draw(t, Vector2.Zero, Color.White);
            spriteBatch.End();
        }

        public override void EndEffect(ScaledSpriteBatch spriteBatch)
        {
            base.EndEffect(spriteBatch);
        }
    }
}
