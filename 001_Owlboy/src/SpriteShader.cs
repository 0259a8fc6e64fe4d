/*
 * Wraps an effect that is switched into a sprite batch by restarting the batch. LoadEffect fetches
 * the effect by name once and caches its current technique's passes. BeginEffect restarts the
 * batch in Immediate mode with the effect, and EndEffect restarts it without one, so the two calls
 * pair around the draws. When Active is false, both calls leave the batch untouched.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Owlboy {
    public class SpriteShader {

        private string effectName;
        public Effect effect;
        private EffectPassCollection _passes;
        public EffectPassCollection Passes {
            get { return _passes; }
            private set { _passes = value; }
        }
        private bool active = false;
        protected GraphicsDevice graphicsDevice;

        public bool Active {
            get { return active; }
            set { active = value; }
        }

        public string EffectName {
            get { return effectName; }
            set { effectName = value; }
        }

        private readonly SpriteHandler spriteHandler;

        public SpriteShader(SpriteHandler spriteHandler, string effectName) {
            this.spriteHandler = spriteHandler;
            this.effectName = effectName;
        }

        public virtual void Initialize() {

        }

        /// <summary>
        /// Loads only while effect is null; with no name, effect stays null and Passes is left
        /// unset.
        /// </summary>
        public virtual void LoadEffect() {
            if(effect == null)
            {
                if(!string.IsNullOrEmpty(effectName))
                    effect = TextureHandler.GetShader(effectName, spriteHandler.LoadHandle);
                if(effect != null) {
                    Passes = effect.CurrentTechnique.Passes;
                }
            }
        }

        /// <summary>
        /// The color is ignored here; the base just begins the plain effect.
        /// </summary>
        public virtual void BeginEffectTinted(SpriteBatch spriteBatch, GameTime gameTime, Color color)
        {
            BeginEffect(spriteBatch, gameTime);
        }

        public virtual void BeginEffect(SpriteBatch spriteBatch, GameTime gameTime) {
            if(active) {
                spriteBatch.End();
                spriteBatch.Begin(SpriteSortMode.Immediate, BlendState.NonPremultiplied, SamplerState.PointClamp, DepthStencilState.Default, RasterizerState.CullNone, effect);
            }
        }

        /// <summary>
        /// Passing a list re-begins that list's layer shader afterwards, so a sprite shader ending
        /// inside a shaded layer hands the batch back to the layer effect.
        /// </summary>
        public virtual void EndEffect(SpriteBatch spriteBatch, SpriteList spriteList = null) {
            if(active) {
                spriteBatch.End();
                spriteBatch.Begin(ScaledSpriteBatch.SpriteSortMode, BlendState.NonPremultiplied, SamplerState.PointClamp, DepthStencilState.Default, RasterizerState.CullNone);

                if(spriteList != null && spriteList.LayerShader != null) //restore after disable outside
                    spriteList.LayerShader.BeginEffect(spriteBatch, null);
            }
        }

        public virtual void UpdateEffect() {

        }
    }

}
