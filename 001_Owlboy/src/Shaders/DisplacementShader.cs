/*
 * Lets a displacement effect sample a copy of what has been drawn so far. BeginEffect ends the
 * open batch, copies the currently bound render target into the screen manager's shader render
 * target, and draws that copy back into the original target. It then reopens a deferred batch with
 * the effect attached. The copy is bound as screenTexture together with its size, the opacity
 * settings and the offset. LoadEffect must run before BeginEffect, because it caches the parameter
 * handles used there.
 */
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Owlboy.ScreenManagement;
namespace Owlboy.Shaders
{
    public class DisplacementShader : SpriteShader
    {
        /// <summary>
        /// Opacity starts at 0; it is pushed to the effect on every BeginEffect, as are
        /// OpacityFromAlpha and Offset.
        /// </summary>
        public float Opacity;
        public bool OpacityFromAlpha;
        public Vector2 Offset;

        /// <summary>
        /// Becomes true once MatrixTransform has been written, so the viewport size is read only on
        /// the first BeginEffect.
        /// </summary>
        bool setMatrix = false;


        EffectParameter texture;
        EffectParameter scrWidth;
        EffectParameter scrHeight;
        EffectParameter opacity;
        EffectParameter opacityFromAlpha;
        EffectParameter offsets;

        public DisplacementShader(SpriteHandler spriteHandler) : base(spriteHandler, "displacement")
        {
            Opacity = 0f;
            this.Active = true;
        }
        public override void LoadEffect()
        {
            base.LoadEffect();
            texture = this.effect.Parameters["screenTexture"];
            scrWidth = this.effect.Parameters["screenWidth"];
            scrHeight = this.effect.Parameters["screenHeight"];
            opacity = this.effect.Parameters["opacity"];
            opacityFromAlpha = this.effect.Parameters["opacityFromAlpha"];
            offsets = this.effect.Parameters["offsets"];
        }
        public override void BeginEffect(SpriteBatch spriteBatch, GameTime gameTime)
        {
            SpriteBatch sb = spriteBatch;
            ScreenManager sm = Owlboy.GameInfo.ScreenManager;
            RenderTarget2D originalRenderTarget = sm.ShaderRenderTarget; //Render Target used for shaders
            // A render target must be bound here; with none bound, the binding's RenderTarget is
            // null and reading its Width throws.
            RenderTargetBinding rtBinding = sb.GraphicsDevice.GetRenderTargets().FirstOrDefault();
            RenderTarget2D currentRenderTarget = ((RenderTarget2D)rtBinding.RenderTarget); //Cached Target
            GraphicsDevice gd = sm.GraphicsDevice;
            Texture2D originalFramebuffer = currentRenderTarget;
            // Covers the whole current target and is reused for both copies; for example, a
            // 640×360 target gives Rectangle(0, 0, 640, 360).
            Rectangle rect = new Rectangle(0, 0, originalFramebuffer.Width, originalFramebuffer.Height);
            //First we draw our OLD FRAMEBUFFER to the new render target
            sb.End();
            sb.Begin(SpriteSortMode.Immediate, BlendState.AlphaBlend, SamplerState.PointClamp, DepthStencilState.Default, RasterizerState.CullNone);
            gd.SetRenderTarget(originalRenderTarget);
            // Clearing to black leaves nothing from an earlier use of the shared target under the
            // alpha-blended copy.
            gd.Clear(Color.Black);
            sb.Draw(originalFramebuffer, rect, Color.White);
            sb.End();

            Texture2D swapbackRenderTarget = originalRenderTarget;

            //Drawing the texture we rendered originally
            gd.SetRenderTarget(currentRenderTarget);
            // Binding a render target can discard its contents, so the current target is cleared
            // and refilled from the copy before drawing continues on it.
            gd.Clear(Color.Black);
            sb.Begin(SpriteSortMode.Immediate, BlendState.AlphaBlend, SamplerState.PointClamp, DepthStencilState.Default, RasterizerState.CullNone);
            sb.Draw(swapbackRenderTarget, rect, Color.White);
            sb.End();

            //Restarting back where we left off since we're done with our mess
            sb.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied, SamplerState.PointClamp, DepthStencilState.Default, RasterizerState.CullNone, this.effect);

            if (!setMatrix)
            {
                int windowWidth = gd.Viewport.Width;
                int windowHeight = gd.Viewport.Height;
                var matrix = Matrix.CreateOrthographicOffCenter(0, windowWidth, windowHeight, 0, 0, 1);
                var halfPixelOffset = Matrix.CreateTranslation(-0.5f, -0.5f, 0);
                // The projection maps pixel coordinates to clip space with y pointing down, and
                // the -0.5 translation applies the usual half-pixel shift so texel centers match
                // pixel centers.
                this.effect.Parameters["MatrixTransform"].SetValue(halfPixelOffset * matrix);
                setMatrix = true;
            }

            this.effect.Parameters["offsets"].SetValue(Offset);

            // The effect samples the copy in the shared target while the batch draws onto the
            // current one, so it never reads the target it is writing.
            this.texture.SetValue(swapbackRenderTarget);
            this.scrWidth.SetValue(swapbackRenderTarget.Width);
            this.scrHeight.SetValue(swapbackRenderTarget.Height);
            this.opacity.SetValue(this.Opacity);
            this.opacityFromAlpha.SetValue(OpacityFromAlpha);
        }
    }
}
