/*
 * Holds the state shared by bitmap fonts: the atlas texture, its name, the char map, the
 * horizontal spacing and the load handle passed to TextureHandler. Subclasses supply measuring and
 * drawing. The base Draw draws nothing, and DrawTinted only forwards to Draw, ignoring its tint
 * argument.
 */
namespace Owlboy.ScreenManagement.Renderers
{
    public abstract class BitmapFontRendererBase : SpriteRenderer
    {
        public Microsoft.Xna.Framework.Graphics.Texture2D _texture;
        public string textureName;
        protected int horizontalSpacing;
        protected string charmap;
        protected readonly LoadHandle handle;

        public BitmapFontRendererBase(LoadHandle handle)
        {
            this.handle = handle;
        }

        /// <summary>
        /// Resolves textureName through the Texture setter, which fetches the texture with this
        /// font's load handle.
        /// </summary>
        public override void loadTexture()
        {
            Texture = textureName;
        }

        /// <summary>
        /// A font with no texture counts as disposed.
        /// </summary>
        public bool IsDisposed => _texture == null || _texture.IsDisposed;

        public void Dispose()
        {
            _texture.Dispose();
        }
        public string Texture
        {
            set { _texture = TextureHandler.GetTexture(value, handle); }
        }
        public string Characters
        {
            get { return CharMap; }
        }
        public virtual string CharMap
        {
            get { return charmap; }
            set { charmap = value; }
        }
        public override void Draw(ScaledSpriteBatch spriteBatch, Sprite parent)
        {
        }
        public override void DrawTinted(ScaledSpriteBatch spriteBatch, Sprite parent, Microsoft.Xna.Framework.Color tint)
        {
            Draw(spriteBatch, parent);
        }
        public abstract int getTextWidth(string s);
        public abstract int getTextHeight(string s);
    }
}
