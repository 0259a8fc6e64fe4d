using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Storage;

namespace Owlboy.Shaders
{
	#region GaussianBlurShader
	/// <summary>
	/// GaussianBlurShader - handles the loading and application of a Gaussian blur shader effect.
	/// </summary>
    public class GaussianBlurShader : SpriteShader
    {
        // private data fields
        int _radius;
        /// <summary>
        /// Set only by ComputeKernel; both compute methods must run before a blur or null arrays
        /// reach the effect.
        /// </summary>
        float _amount;
        float _sigma;
        float[] _kernel;

        Vector2[] _offsetsHoriz;
        Vector2[] _offsetsVert;

        private RenderTarget2D _r1, _r2;

		#region Constructors
		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="effectname">The name as ref'ed in the content list</param>
		/// <param name="graphicsDevice">The XNA graphicsDevice</param>
		public GaussianBlurShader (String effectname,
            GraphicsDevice graphicsDevice) : base(effectname)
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

		#region ComputeKernel
		/// <summary>
		/// Method to compute the 1D blur kernel
		/// </summary>
		/// <param name="blurRadius">The radius of the blur</param>
		/// <param name="blurAmount">The amount of blur</param>
		public void ComputeKernel(int blurRadius, float blurAmount)
		{
			_radius = blurRadius;
			_amount = blurAmount;

			_kernel = null;
			// Kernel holds 2*radius+1 taps, one per pixel from -radius to +radius.
			_kernel = new float[_radius * 2 + 1];

			// Sigma is radius divided by amount, e.g. radius 3 and amount 2 give sigma 1.5; an
			// amount of 0 gives an infinite sigma.
			_sigma = _radius / _amount;

			float twoSigmaSquare = 2.0f * _sigma * _sigma;
			// The Gaussian's usual scale factor; the division by total below evens it out anyway.
			float sigmaRoot = (float)Math.Sqrt(twoSigmaSquare * Math.PI);
			float total = 0.0f;
			float distance = 0.0f;
			int index = 0;

			for (int i = -_radius; i <= _radius; ++i)
			{
				distance = i * i;
				index = i + _radius;
				_kernel[index] = (float)Math.Exp(-distance / twoSigmaSquare) / sigmaRoot;
				total += _kernel[index];
			}

			// Normalising makes the weights add to 1 so the blur keeps overall brightness; radius
			// 0 gives a single weight of 1.
			for (int i = 0; i < _kernel.Length; ++i)
				_kernel[i] /= total;
		}
		#endregion

		#region ComputeOffsets
		/// <summary>
		/// A method to compute the texture offsets for each visible pixel.
		/// </summary>
		/// <param name="textureWidth">The width (in pixels) of the texture</param>
		/// <param name="textureHeight">The height (in pixels) of the texture</param>
		public void ComputeOffsets(float textureWidth, float textureHeight)
		{
			_offsetsHoriz = null;
			_offsetsHoriz = new Vector2[_radius * 2 + 1];

			_offsetsVert  = null;
			_offsetsVert  = new Vector2[_radius * 2 + 1];

			int index = 0;

			// Offsets are in texture coordinates, so one pixel is 1/width; e.g. width 800 gives
			// 0.00125 per step.
			float xOffset = 1.0f / textureWidth;
			float yOffset = 1.0f / textureHeight;

			for (int i = -_radius; i <= _radius; ++i)
			{
				index = i + _radius;
				_offsetsHoriz[index] = new Vector2(i * xOffset, 0.0f);
				_offsetsVert[index]  = new Vector2(0.0f, i * yOffset);
			}
		}
		#endregion

        public override void LoadEffect()
        {
            base.LoadEffect();
        }

		#region PerformGaussianBlur
		/// <summary>
		/// Method to perform Gaussian Blur on the source texture.
		/// </summary>
		/// <param name="srcTexture">The source texture</param>
		/// <param name="renderTarget1">First render target</param>
		/// <param name="renderTarget2">Second render target</param>
		/// <param name="spriteBatch">The SpriteBatch</param>
		/// <returns>The blurred 2D texture</returns>
		public Texture2D PerformGaussianBlur(Texture2D srcTexture,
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

				// Pass 1 - Horizontal Blur

				graphicsDevice.SetRenderTarget(renderTarget1);

				// Blurring is split into a horizontal pass then a vertical one, costing 2*(2r+1)
				// taps per pixel instead of (2r+1) squared.
				effect.CurrentTechnique = effect.Techniques["GaussianBlur"];
				effect.Parameters["weights"].SetValue(_kernel);
				effect.Parameters["colorMapTexture"].SetValue(srcTexture);
				effect.Parameters["offsets"].SetValue(_offsetsHoriz);
                effect.Parameters["centerCoord"].SetValue(new Vector2(0.5f, 0.5f));

				spriteBatch.Begin(SpriteSortMode.Immediate, BlendState.AlphaBlend, null, null, null, effect);
                spriteBatch.Draw(srcTexture, renderRect, Color.White);
                    spriteBatch.End();

				// The second target is bound before drawing from the first, since a target cannot
				// be sampled while it is bound.
				graphicsDevice.SetRenderTarget(renderTarget2);

				// Pass 2 - Vertical Blur
                blurMap = renderTarget1;

                effect.Parameters["colorMapTexture"].SetValue(blurMap);
				effect.Parameters["offsets"].SetValue(_offsetsVert);

                spriteBatch.Begin(SpriteSortMode.Immediate, BlendState.AlphaBlend, null, null, null, effect);
                spriteBatch.Draw(blurMap, renderRect2, Color.White);
                spriteBatch.End();

				// re-set the render target back to the backbuffer
				graphicsDevice.SetRenderTarget(null);

				// return the output texture, stored in renderTarget2
				blurMap = renderTarget2;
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
            // Unbinds CurrentRenderTarget so the blur passes can read it as a texture.
            graphicsDevice.SetRenderTarget(null);

			Texture2D blurredBackground =            
				PerformGaussianBlur(CurrentRenderTarget, _r1, _r2, spriteBatch);

            // The result is drawn at the origin at full size since both targets match the
            // viewport.
            spriteBatch.Begin(SpriteSortMode.BackToFront, BlendState.AlphaBlend);
            spriteBatch.Draw(blurredBackground, Vector2.Zero, Color.White);
            spriteBatch.End();

		}
		#endregion

		#region EndEffect
		public override void EndEffect(ScaledSpriteBatch spriteBatch)
		{
           
            base.EndEffect(spriteBatch);

		}
		#endregion

		#region Properties

		/// <summary>
		/// Read-Only Blur radius
		/// </summary>
		public int Radius { get { return _radius; } }

		/// <summary>
		/// Read-Only Blur amount
		/// </summary>
		public float Amount { get { return _amount; } }

        /// <summary>
        /// Read-Only Sigma
        /// </summary>
        public float Sigma { get { return _sigma; } }
		
		/// <summary>
		/// Read-Only Blur kernel
		/// </summary>
		public float[] Kernel { get { return _kernel; } }

		/// <summary>
		/// Read-Only Texture offsets for X
		/// </summary>
		public Vector2[] TextureOffsetsX { get { return _offsetsHoriz; } }

		/// <summary>
		/// Read-Only Texture offsets for Y
		/// </summary>
		public Vector2[] TextureOffsetsY { get { return _offsetsVert; } }

        #endregion
    }
	#endregion
}
