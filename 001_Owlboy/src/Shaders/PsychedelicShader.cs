/*
 * Wraps a sprite layer's drawing in the "psychedelic" effect. LoadEffect creates the render
 * targets and caches the effect parameters, and UpdateEffect copies the public fields into the
 * effect. BeginEffect renders the dream border texture through pass 0 into an offscreen target,
 * tinted by hue. It then makes that target the given sprite's texture, placed at the camera's
 * top-left, restores the previous target and applies pass 1 for the draws that follow. EndEffect
 * restarts the batch in the normal mode and begins the layer's own shader if the layer has one.
 */
using System.Linq;
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using GamedevUtility;
using Owlboy.GameMovements.Movements;
using Owlboy.ScreenManagement;

namespace Owlboy.Shaders
{
    public class PsychedelicShader :
        SpriteShader
    {
        private readonly TextureSprite sprite;
        private readonly CameraMovement cam;
        private RenderTarget2D renderTarget;
        private RenderTarget2D screenTarget;
        /// <summary>
        /// new hides base members of the same names. UpdateEffect sends these values to the shader.
        /// </summary>
        public new int NumSamples = 3;
        public new Vector2 mid1;
        public new Vector2 mid2;
        public new Vector2 mid3;
        public new float Time;
        public new float WaveLengthR;
        public new float WaveLengthG;
        public new float WaveLengthB;
        public new float RippleSize;
        private EffectParameter timeParam;
        private EffectParameter wr;
        private EffectParameter wg;
        private EffectParameter wb;
        private EffectParameter rippleParam;
        private EffectParameter numSampleParam;
        private EffectParameter mid1Param;
        private EffectParameter mid2Param;
        private EffectParameter mid3Param;
        private readonly SpriteHandler spriteHandler;
        /// <summary>
        /// hue drives the border tint in BeginEffect.
        /// </summary>
        public float hue, alpha;

        public PsychedelicShader(SpriteHandler spriteHandler, TextureSprite sprite, CameraMovement cam)
        :
        base(spriteHandler, "psychedelic")
        {
            this.spriteHandler = spriteHandler;
            this.sprite = sprite;
            this.cam = cam;
            sprite.LoadTexture();
        }

        public override void LoadEffect()
        {
            base.LoadEffect();
            // Targets are created only when missing or disposed, so repeated LoadEffect calls keep
            // the existing ones. The screen target adds the screen padding to the game resolution.
            if (renderTarget == null || renderTarget.IsDisposed)
            {
                Point res = GameInfo.GameResolution.AsPoint();
                renderTarget = TextureHandler.GenerateRenderTarget(res.X, res.Y, spriteHandler.LoadHandle);
            }
            if (screenTarget == null || screenTarget.IsDisposed)
            {
                Point res2 =
                (ScreenManager.ScreenPadding.AsVector2() + GameInfo.GameResolution).AsPoint();
                screenTarget = TextureHandler.GenerateRenderTarget(res2.X, res2.Y, spriteHandler.LoadHandle);
            }
            // These names must match the parameters declared in the effect file.
            timeParam = effect.Parameters["time"];
            wr = effect.Parameters["wr"];
            wg = effect.Parameters["wg"];
            wb = effect.Parameters["wb"];
            rippleParam = effect.Parameters["rippleSize"];
            numSampleParam = effect.Parameters["NumSamples"];
            this.mid1Param = effect.Parameters["mid1"];
            this.mid2Param = effect.Parameters["mid2"];
            this.mid3Param = effect.Parameters["mid3"];
        }

        public override void UpdateEffect()
        {
            base.UpdateEffect();
            // Nothing is written once the effect is disposed.
            if (!effect.IsDisposed)
            {
                timeParam.SetValue(Time);
                wr.SetValue(WaveLengthR);
                wg.SetValue(WaveLengthG);
                wb.SetValue(WaveLengthB);
                rippleParam.SetValue(RippleSize);
                numSampleParam.SetValue(NumSamples);
                mid1Param.SetValue(mid1);
                mid2Param.SetValue(mid2);
                mid3Param.SetValue(mid3);
                effect.Parameters["time"].SetValue(Time);
                effect.Parameters["wr"].SetValue(WaveLengthR);
                effect.Parameters["wg"].SetValue(WaveLengthG);
                effect.Parameters["wb"].SetValue(WaveLengthB);
                effect.Parameters["rippleSize"].SetValue(RippleSize);
                effect.Parameters["NumSamples"].SetValue(NumSamples);
                effect.Parameters["mid1"].SetValue(mid1);
                effect.Parameters["mid2"].SetValue(mid2);
                effect.Parameters["mid3"].SetValue(mid3);
            }
        }

        public override void BeginEffect(SpriteBatch spriteBatch, GameTime gameTime)
        {
            if (Active)
            {
                // In Immediate mode each Draw is issued at once, so the pass applied just before a
                // draw takes effect on it.
                spriteBatch.End();

                spriteBatch.Begin(SpriteSortMode.Immediate, BlendState.AlphaBlend,
                SamplerState.PointClamp, DepthStencilState.Default, RasterizerState.CullNone);
                // The first bound target is saved so it can be restored. With no target bound, the
                // default binding yields null, and SetRenderTarget(null) returns drawing to the
                // back buffer.
                var origBinding =
                spriteBatch.GraphicsDevice.GetRenderTargets().FirstOrDefault();
                var origTarget = (RenderTarget2D) origBinding.RenderTarget;
                spriteBatch.GraphicsDevice.SetRenderTarget(renderTarget);
                spriteBatch.GraphicsDevice.Clear(Color.Black);
                effect.CurrentTechnique.Passes[0].Apply();
                Texture2D tex = TextureHandler.GetTexture("Levels\\Dream\\dreamBorder_640x360",
                spriteHandler.LoadHandle);
                // Saturation is sin(hue/12)+1.5, so it swings between 0.5 and 2.5 as hue rises.
                // Red and green are floored at 100.
                Color tint = Utility.ColorFromHSV(hue, Geometry.Sin(hue / 12f) + 1.5f, 1.0f);
                tint.R = Math.Max(tint.R, (byte) 100);
                tint.G = Math.Max(tint.G, (byte) 100);
                // The source is a target-sized region of the texture, and the destination is twice
                // the target's size. The region is therefore scaled 2x, and only its top-left
                // quarter lands in the target.
                spriteBatch.Draw(tex, new Rectangle(0,
                0, renderTarget.Width * 2, renderTarget.Height * 2),
                new Rectangle(0, 0, renderTarget.Width, renderTarget.Height), tint);
                // The offscreen result becomes the sprite's texture, drawn at half the target's
                // size. Its top-left sits 32 pixels up and left of the corner of the camera's
                // view.
                Texture2D texOrigDraw = this.renderTarget;
                sprite.TexRenderer._texture[0] = texOrigDraw;
                sprite.Width = texOrigDraw.Width;
                sprite.Height = texOrigDraw.Height;
                sprite.SetSourceRectBounds(texOrigDraw.Width, texOrigDraw.Height);

                sprite.SetDestinationRectBounds(texOrigDraw.Width / 2,
                texOrigDraw.Height / 2);
                int x = (int) (cam.x - cam.getRealScreenWidth() / 2.0f - 32);
                int y = (int) (cam.y - cam.getRealScreenHeight() / 2.0f - 32);
                sprite.SetPosition(x, y);
                spriteBatch.End();
                spriteBatch.Begin(SpriteSortMode.Immediate, BlendState.NonPremultiplied,
                SamplerState.PointClamp, DepthStencilState.Default, RasterizerState.CullNone);
                // Restoring the saved target and applying pass 1 in Immediate mode makes pass 1
                // the shading for the draws that follow, until EndEffect.
                spriteBatch.GraphicsDevice.SetRenderTarget(origTarget);
                effect.CurrentTechnique.Passes[1].Apply();
            }
        }

        public override void EndEffect(SpriteBatch spriteBatch, SpriteList spriteList = null)
        {
            if (Active)
            {
                // Ends the shaded batch and restarts it in the normal sort mode. If the layer has
                // its own shader, that shader is then begun on the new batch.
                spriteBatch.End();
                spriteBatch.Begin(ScaledSpriteBatch.SpriteSortMode, BlendState.NonPremultiplied,
                SamplerState.PointClamp, DepthStencilState.Default, RasterizerState.CullNone);
                if (spriteList?.LayerShader != null)
                    spriteList.LayerShader.BeginEffect(spriteBatch, null);
            }
        }
    }
}
