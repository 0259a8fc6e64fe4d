/*
 * Post-processes the current render target by running the effect's WaveEffect technique over it in
 * two passes through two screen-sized targets, then draws the result to the back buffer.
 * BeginEffect does the whole job on each call. The offset parameter rises slightly on each call,
 * so the shader sees a changing value every frame.
 */
using XNAnimation;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Owlboy.Shaders
{
    /// <summary>
    /// Provides a effect shader for use with SpriteBatch.Begin.
    /// </summary>
    public class DreamShader : SpriteShader
    {
        RenderTarget2D _r1, _r2;
        public DreamShader(string effectname, GraphicsDevice graphicsDevice)
            : base(effectname)
        {
            // Both targets take the viewport size at construction and are not resized later.
            _r1 = new RenderTarget2D(graphicsDevice, graphicsDevice.Viewport.Width, graphicsDevice.Viewport.Height);
            _r2 = new RenderTarget2D(graphicsDevice, graphicsDevice.Viewport.Width, graphicsDevice.Viewport.Height);
            this.graphicsDevice = graphicsDevice;
        }


        public override void LoadEffect()
        {
            base.LoadEffect();
        }

        /// <summary>
        /// Starts at 10 and rises by 0.0005 on each blur call, so it reaches 10.05 after 100 calls.
        /// </summary>
        float offset = 10;

        /// <summary>
        /// Runs the WaveEffect technique twice: first the source into renderTarget1, then
        /// renderTarget1 into renderTarget2. It returns renderTarget2 with the back buffer bound
        /// again. The effect must define that technique and an offset parameter.
        /// </summary>
        public Texture2D PerformGaussianBlur(Texture2D srcTexture, RenderTarget2D renderTarget1, RenderTarget2D renderTarget2, SpriteBatch spriteBatch)
        {
            Texture2D src;

            Rectangle r1 = new Rectangle(0, 0, renderTarget1.Width, renderTarget1.Height);
            Rectangle r2 = new Rectangle(0, 0, renderTarget2.Width, renderTarget2.Height);
            graphicsDevice.SetRenderTarget(renderTarget1);
            offset = offset + 0.0005f;

            effect.CurrentTechnique = effect.Techniques["WaveEffect"];
            effect.Parameters["offset"].SetValue(offset);
            spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend, null, null, null, effect);
            spriteBatch.Draw(srcTexture, r1, Color.White);
            spriteBatch.End();

            graphicsDevice.SetRenderTarget(renderTarget2);
            src = renderTarget1;
            spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend, null, null, null, effect);
            spriteBatch.Draw(src, r2, Color.White);
            spriteBatch.End();

            // Unbinds renderTarget2 before returning so the caller can draw it as a texture.
            graphicsDevice.SetRenderTarget(null);
            src = renderTarget2;
            return src;

        }

        public override void BeginEffect(ScaledSpriteBatch spriteBatch, Microsoft.Xna.Framework.GameTime gameTime)
        {
            // Unbinds the current target first, because CurrentRenderTarget is read as a texture
            // in the passes that follow.
            graphicsDevice.SetRenderTarget(null);
            Texture2D src = PerformGaussianBlur(CurrentRenderTarget, _r1, _r2, spriteBatch);
            // Draws the processed image at the top-left corner.
            spriteBatch.Begin(SpriteSortMode.Immediate, BlendState.AlphaBlend);
            spriteBatch.Draw(src, Vector2.Zero, Color.White);
            spriteBatch.End();

        }

        public override void EndEffect(ScaledSpriteBatch spriteBatch)
        {
            base.EndEffect(spriteBatch);

        }

    }
}
