/*
 * Renders the reflection layer of a darkness-controlled level in three offscreen passes each
 * frame, then draws the result over the view. Reflection sprites are drawn into one target and
 * light sources into another, and the reflectLight shader combines the two into a third, which
 * Draw places at the camera's top-left corner. Draw shows nothing until CreateRenderTargets has
 * produced that texture. Sources come from the ReflectionController's list, and those that report
 * ShouldDelete are removed from it during drawing.
 */
using System.Linq;
using GamedevUtility;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Owlboy.ScreenManagement.Renderers;

namespace Owlboy.LightMovements
{
    public class LightRender : DarknessRender
    {
        private readonly ReflectionController controller;
        private RenderTarget2D lightRendertarget;

        private RenderTarget2D darknessRenderTarget;
        private RenderTarget2D reflectionRenderTarget;
        private Texture2D darknessMap;
        private Texture2D reflectionMap;
        private Texture2D processedLightTexture;
        private Effect effect;
        private Level level;

        public LightRender (Level level, ReflectionController controller) : base(level, controller) {
            this.level = level;
            this.controller = controller;
            effect = TextureHandler.GetShader("reflectLight", level.sprites.GameScreen.LoadHandle);
        }
        public override void CreateRenderTargets(ScaledSpriteBatch sb, Sprite parent) { 
            // The three 1285 by 725 targets are made once and reused every frame. Only two are
            // checked, but all three are always created together.
            if (lightRendertarget == null || darknessRenderTarget == null) {
                lightRendertarget = TextureHandler.GenerateRenderTarget(1285, 725, level.sprites.GameScreen.LoadHandle);
                darknessRenderTarget = TextureHandler.GenerateRenderTarget(1285, 725, level.sprites.GameScreen.LoadHandle);
                reflectionRenderTarget = TextureHandler.GenerateRenderTarget(1285, 725, level.sprites.GameScreen.LoadHandle);
            }
            // The bound target is saved and restored at the end, so the caller's drawing continues
            // on it.
            tempRenderTarget = (RenderTarget2D)sb.GraphicsDevice.GetRenderTargets().FirstOrDefault().RenderTarget;
            var gop = sb.GraphicsDevice;

            // Render reflections.
            gop.SetRenderTarget(lightRendertarget);
            gop.Clear(Color.Transparent);
            DrawReflections(sb);

            // The white part of the light map shows visible reflections.
            reflectionMap = lightRendertarget;

            // Render where the light is shining.
            gop.SetRenderTarget(darknessRenderTarget);
            gop.BlendState = lightBlend;
            gop.Clear(Color.White);
            DrawLightSources(sb);
            // darknessMap and reflectionMap are the render targets themselves, not copies, so the
            // shader samples exactly what the passes above just drew.
            darknessMap = darknessRenderTarget;
            gop.BlendState = BlendState.NonPremultiplied;
            // Cut off all reflections that are not visible by the fraglightness parameter map.
            // basically, subtract darkness from reflection and get only the light.
            gop.SetRenderTarget(reflectionRenderTarget);
            gop.Clear(Color.Transparent);
            effect.Parameters["darkness"].SetValue(darknessMap);
            effect.Parameters["reflection"].SetValue(reflectionMap);

            // An effect only applies from the start of a batch, so the batch is ended and
            // restarted with the effect for this one draw. It is then restarted without the
            // effect, so the caller gets back an open batch with no shader.
            sb.End();
            sb.Begin(ScaledSpriteBatch.SpriteSortMode, BlendState.NonPremultiplied, SamplerState.PointClamp, DepthStencilState.Default, RasterizerState.CullNone, effect);
            sb.DrawIgnoreScaleAndCamera(reflectionMap, Vector2.Zero, Color.White); //this draw call execute the shader effect.
            sb.End();
            sb.Begin(ScaledSpriteBatch.SpriteSortMode, BlendState.NonPremultiplied, SamplerState.PointClamp, DepthStencilState.Default,RasterizerState.CullNone);
            processedLightTexture = reflectionRenderTarget;

            gop.SetRenderTarget(tempRenderTarget);
        }
        public override void Draw(ScaledSpriteBatch spriteBatch, Sprite parent) {
            // The texture is screen-sized, so it is drawn at the camera's top-left world position
            // to line up with the view.
            if (processedLightTexture != null)
                spriteBatch.ObsoleteDraw(processedLightTexture, new Vector2(level.cam.getLeftScreenX(), level.cam.getTopScreenY()),
                new Rectangle(0, 0, processedLightTexture.Width, processedLightTexture.Height), Color.White, 0, Vector2.Zero, 1,SpriteEffects.None, 0);
        }

        private void DrawReflections(ScaledSpriteBatch spriteBatch) {
            var cam = level.cam;

            var toRemove = new System.Collections.Generic.List<ReflectionSource>();

            var viewRect = cam.GetViewRect();
            // Inflate widens each side by 128, so a 1280 by 720 view at 0,0 becomes a rectangle at
            // -128,-128 sized 1536 by 976, and sprites just off screen still draw.
            viewRect.Inflate(128, 128);

            foreach (var ref_ in controller.Reflections)
            {
                // Removal is only recorded here, because changing Reflections inside the foreach
                // would throw. A source flagged this frame is still drawn one last time.
                if (ref_.self.ShouldDelete())
                    toRemove.Add(ref_);

                var destination = ref_.self.DestinationRect;
                if (destination.Intersects(viewRect))
                {
                    var renderer = ref_.self.TexRenderer;
                    // Converts world coordinates into target space, because this draw ignores the
                    // camera.
                    destination.X -= cam.getLeftScreenX();
                    destination.Y -= cam.getTopScreenY();

                    spriteBatch.DrawIgnoreScaleAndCamera(renderer._texture[0], destination, renderer.SourceRect, ref_.self.Tint,
                        ref_.self.angle, ref_.self.origin, ref_.self.flipped, 0);
                }
            }

            while (toRemove.Count > 0)
            {
                controller.RemoveReflection(toRemove[0]);
                toRemove.RemoveAt(0);
            }
        }
    }
}
