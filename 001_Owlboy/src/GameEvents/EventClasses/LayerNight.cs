/*
 * Drives a timed blur on two sprite layers, fetched from the owning event queue, toward night or
 * back to day. The constructor records the direction and the instant flag. createEvent then
 * resolves the sprite handler and both layers and sets up the "blur" shader on them. Each update
 * moves a shared percent by 0.01 and writes it, capped per layer, into shaderParam[0]. Once
 * percent leaves the 0 to 1 range the event raises onFinish and destroys itself; the day direction
 * first turns the below-shader off and reloads render targets.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using System.IO;

namespace Owlboy.GameEvents.EventClasses
{
    public class LayerNight : GameEvent
    {
        /// <summary>
        /// toNight picks the direction percent moves in. instant makes createEvent jump straight to
        /// the end state instead of starting a fade.
        /// </summary>
        private bool toNight, instant;
        private int layerIndex, skyLayerIndex;
        private SpriteHandler spriteHandler;
        private SpriteList layer, skylayer;
        /// <summary>
        /// Fade position shared by createEvent and update: 0 is no blur and 1 is full night. update
        /// stops once the value passes either end.
        /// </summary>
        private float percent;

        public override event EventFinishedHandler onFinish;

        public LayerNight(EventQueue thisQueue, int layerIndex, int skyLayerIndex, bool toNight, bool instant)
            : base(thisQueue)
        {
            this.toNight = toNight;
            this.layerIndex = layerIndex;
            this.skyLayerIndex = skyLayerIndex;
            if (toNight)
            {
                percent = 0;
            }
            else
            {
                percent = 1;
            }
            this.instant = instant;
        }

        /// <summary>
        /// Must run before update, because update dereferences the layers and their shaderParam
        /// arrays, which are assigned here.
        /// </summary>
        public override void createEvent()
        {
            base.createEvent();
            spriteHandler = thisQueue.GetSpriteHandler();
            layer = thisQueue.GetSpriteLayer(layerIndex);
            skylayer = thisQueue.GetSpriteLayer(skyLayerIndex);

            // Gradual fade: both layers get the blur shader starting at the current percent. The
            // second parameter is 0.5 for the main layer and 0.2 for the sky layer. Render targets
            // are reloaded after the shader flags change.
            if (!instant)
            {
                if (toNight)
                {
                    percent = 0;
                }
                else
                {
                    percent = 1;
                }
                layer.PixelShaderBelow = true;
                layer.shaderName = "blur";
                layer.loadShader();
                layer.shaderParam = new float[2];
                layer.shaderParam[0] = percent;
                layer.shaderParam[1] = 0.5f;

                skylayer.PixelShaderBelow = true;
                skylayer.shaderName = "blur";
                skylayer.loadShader();
                skylayer.shaderParam = new float[2];
                skylayer.shaderParam[0] = percent;
                skylayer.shaderParam[1] = 0.2f;
                spriteHandler.ReloadRenderTargets();
            }
            else
            {
                if (toNight)
                {
                    // Instant night starts percent at 1, so the first update pushes it past 1 and
                    // finishes at once: 1 becomes 1.01, which is greater than 1.
                    percent = 1;

                    layer.PixelShaderBelow = true;
                    layer.shaderName = "blur";
                    layer.loadShader();
                    layer.shaderParam = new float[2];
                    layer.shaderParam[0] = 1f;
                    layer.shaderParam[1] = 0.5f;

                    skylayer.PixelShaderBelow = true;
                    skylayer.shaderName = "blur";
                    skylayer.loadShader();
                    skylayer.shaderParam = new float[2];
                    skylayer.shaderParam[0] = 1f;
                    skylayer.shaderParam[1] = 0.2f;

                    spriteHandler.ReloadRenderTargets();
                }
                else
                {
                    // Instant day only turns the below-shader off on both layers and sets no
                    // shader parameters.
                    layer.PixelShaderBelow = false;
                    skylayer.PixelShaderBelow = false;
                    spriteHandler.ReloadRenderTargets();
                }
            }
        }

        public override void update(GameTime gameTime)
        {
            // The main layer's blur is capped at 0.5 and the sky's at 0.8. For percent 0.9 they
            // receive 0.5 and 0.8 while percent keeps moving toward the finish. The value written
            // is the one from before this update's step.
            layer.shaderParam[0] = Math.Min(percent, 0.5f);
            skylayer.shaderParam[0] = Math.Min(percent, 0.8f);

            if (toNight)
            {
                // At 0.01 per update, a full fade from 0 takes roughly a hundred updates.
                percent += 0.01f;
                if (percent > 1)
                {
                    onFinish(this, new EventFinishedArgs());
                    destroy();
                    return;
                }
            }
            else
            {
                percent -= 0.01f;
                if (percent < 0)
                {
                    // Returning to day removes the shader from both layers and reloads render
                    // targets before notifying listeners. It then drops the references, so the
                    // finished event holds no layers.
                    layer.PixelShaderBelow = false;
                    skylayer.PixelShaderBelow = false;
                    spriteHandler.ReloadRenderTargets();
                    onFinish(this, new EventFinishedArgs());
                    destroy();
                    layer = null;
                    skylayer = null;
                    spriteHandler = null;
                }
            }
        }
    }
}
