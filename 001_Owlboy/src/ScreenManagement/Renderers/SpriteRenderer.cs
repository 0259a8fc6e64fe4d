/*
 * Base renderer whose virtual hooks for loading, unloading, resizing, render-target preparation,
 * drawing and tinted drawing all do nothing, so subclasses override only what they need.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Owlboy;

namespace Owlboy.ScreenManagement.Renderers
{
    public class SpriteRenderer
    {
        public SpriteShader shader;
        /// <summary>
        /// Only switches the shader's Active flag; with no shader attached the call is ignored.
        /// </summary>
        public virtual void SetUseEffect(bool useEffect)
        {
            if (shader != null)
            {
                shader.Active = useEffect;
            }
        }

        public virtual void Draw(ScaledSpriteBatch spriteBatch, Sprite parent)
        {
        }

        public virtual void loadTexture()
        {
        }

        public virtual void unloadContent()
        { }

        public virtual void resizeAndReload()
        { }

        public virtual void CreateRenderTargets(ScaledSpriteBatch sb, Sprite parent)
        {
        }

        public virtual void DrawTinted(ScaledSpriteBatch spriteBatch, Sprite parent, Color tint)
        {
        }
    }
}
