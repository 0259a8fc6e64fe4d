using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Storage;

namespace Owlboy.Shaders
{
    #region MotionBlurShader
    /// <summary>
    /// MotionBlurShader - handles the loading and application of a Motion blur shader effect.
    /// </summary>
    public class MotionBlurShader : SpriteShader
    {
        // private data fields
        Texture2D lastFrame;


        /// <summary>
        /// Two screen-sized targets made once, so they never follow a later change of viewport
        /// size.
        /// </summary>
        private RenderTarget2D _r1, _r2;

        #region Constructors
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="effectname">The name as ref'ed in the content list</param>
        /// <param name="graphicsDevice">The XNA graphicsDevice</param>
        public MotionBlurShader(String effectname,
            GraphicsDevice graphicsDevice)
            : base(effectname)
        {
            _r1 = new RenderTarget2D(graphicsDevice,
                graphicsDevice.Viewport.Width,
                graphicsDevice.Viewport.Height);

            _r2 = new RenderTarget2D(graphicsDevice,
                graphicsDevice.Viewport.Width,
                graphicsDevice.Viewport.Height);
            this.graphicsDevice = graphicsDevice;
        }
        #endregion

        #region PerformMotionBlur
        /// <summary>
        /// Method to perform Motion Blur on the source texture.
        /// </summary>
        /// <param name="srcTexture">The source texture</param>
        /// <param name="renderTarget1">First render target</param>
        /// <param name="renderTarget2">Second render target</param>
        /// <param name="spriteBatch">The SpriteBatch</param>
        /// <returns>The blurred 2D texture</returns>
        Texture2D PerformMotionBlur(Texture2D srcTexture,
            RenderTarget2D renderTarget1,
            RenderTarget2D renderTarget2,
            SpriteBatch spriteBatch)
        {
            Texture2D blurMap = null;

                // get the source Texture2D and drawing rectangle
                Rectangle srcRect = new Rectangle(0, 0,
                    srcTexture.Width, srcTexture.Height);
                Rectangle renderRect = new Rectangle(0, 0,
                    renderTarget1.Width, renderTarget1.Height);
                Rectangle renderRect2 = new Rectangle(0, 0,
                    renderTarget2.Width, renderTarget2.Height);

                // Pass 1 - render the source through the effect

                graphicsDevice.SetRenderTarget(renderTarget1);

                // Pass 1 runs the source through the MotionBlur technique into the first target.
                effect.CurrentTechnique = effect.Techniques["MotionBlur"];
                effect.Parameters["colorMapTexture"].SetValue(srcTexture);

                spriteBatch.Begin(SpriteSortMode.Immediate, BlendState.AlphaBlend, null, null, null, effect);
                spriteBatch.Draw(srcTexture, renderRect, Color.White);
                spriteBatch.End();

                // The second target receives the next pass while blurMap still points at the
                // first target.
                graphicsDevice.SetRenderTarget(renderTarget2);

                // Pass 2 - take the first pass result
                blurMap = (Texture2D)renderTarget1;

                // Pass 3 - blend with the previous frame and output.
                graphicsDevice.SetRenderTarget(renderTarget2);

                // The previous frame's result goes in as the colour map for blending; on the first
                // frame it is still null.
                effect.Parameters["colorMapTexture"].SetValue(lastFrame);
                spriteBatch.Begin(SpriteSortMode.Immediate, BlendState.AlphaBlend, null, null, null, effect);
                spriteBatch.Draw(blurMap, renderRect2, Color.White);
                spriteBatch.End();
                graphicsDevice.SetRenderTarget(null);
                blurMap = renderTarget2;

                // re-set the render target back to the backbuffer
                graphicsDevice.SetRenderTarget(null);
                // Keeping the result as the next call's previous frame makes the blur build across
                // frames.
                lastFrame = blurMap;
                return blurMap;
        }
        #endregion

        #region BeginEffect
        /// <summary>
        /// Method to begin rendering with the shader.
        /// </summary>
        /// <param name="spriteBatch">The spriteBatch used for all
        /// render commands</param>
        /// <param name="gameTime">The current gameTime</param>
        public override void BeginEffect(ScaledSpriteBatch spriteBatch, GameTime gameTime)
        {
            // Switches to the back buffer first so CurrentRenderTarget is no longer bound while it
            // is read as a texture.
            graphicsDevice.SetRenderTarget(null);
            Texture2D blurredBackground =
                PerformMotionBlur(CurrentRenderTarget, _r1, _r2, spriteBatch);
            
                spriteBatch.Begin(SpriteSortMode.BackToFront, BlendState.AlphaBlend);
                spriteBatch.Draw(blurredBackground, Vector2.Zero, Color.White);
                spriteBatch.End();

        }
        #endregion
    }
    #endregion
}
