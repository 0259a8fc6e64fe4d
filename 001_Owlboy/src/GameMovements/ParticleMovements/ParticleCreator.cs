/*
 * Makes texture sprites that share a set of named textures, with an optional spawn point and
 * layer. The name is given as a single string or as several strings, and all the constructors end
 * in the array-taking one. LoadTexture resolves every name into a texture array in the same order.
 * GetSprite then builds a new sprite and gives it a collection over that shared array, so
 * LoadTexture has to run before GetSprite for the sprites to get loaded textures.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

using Owlboy.ScreenManagement;
using Owlboy.ScreenManagement.Renderers;

namespace Owlboy.GameMovements.ParticleMovements
{
    public class ParticleCreator
    {
        private readonly string[] textureName;
        private readonly int width;
        private readonly int height;
        private Point position;
        private Texture2D[] spriteTexture;

        /// <summary>
        /// Wraps the single name in an array and passes on through the params constructor.
        /// </summary>
        public ParticleCreator(Level level, string textureName, int width, int height)
            : this(level, width, height, new[] { textureName })
        {
        }

        /// <summary>
        /// Reorders the arguments to match the array-taking constructor.
        /// </summary>
        public ParticleCreator(Level level, int width, int height, params string[] textureName) 
            : this(level, textureName, width, height)
        {
        }

        public ParticleCreator(Level level, string[] textureName, int width, int height)
        {
            this.level = level;
            this.textureName = textureName;
            this.width = width;
            this.height = height;
        }
        public Level level;
        public Point Size => new Point(width, height);

        public bool HasSpawnPoint { get; set; }

        public SpriteList Layer { get; set; }

        /// <summary>
        /// Setting a spawn point also sets HasSpawnPoint. Clearing the flag takes a direct write to
        /// HasSpawnPoint.
        /// </summary>
        public Point SpawnPoint
        {
            get => position;
            set
            {
                position = value;
                HasSpawnPoint = true;
            }
        }

        public void LoadTexture()
        {
            // Rebuilt on each call, one texture for each name at the same index.
            spriteTexture = new Texture2D[textureName.Length];
            for (var i = 0; i < textureName.Length; i++)
            {
                var texName = textureName[i];
                spriteTexture[i] = TextureHandler.GetTexture(texName, level.sprites.GameScreen.LoadHandle);
            }
        }

        public TextureSprite GetSprite()
        {
            // Every call makes a new sprite. Only the texture array is shared among the sprites
            // made by one creator.
            var tex = new TextureSprite(level.sprites, textureName, width, height);
            if (HasSpawnPoint)
            {
                tex.SetPosition(SpawnPoint);
            }
            if (Layer != null)
            {
                Layer.AddSprite(tex);
            }
            tex.TexRenderer._texture = new TextureSpriteRenderer.TextureCollection(tex.TexRenderer, spriteTexture);
            return tex;
        }
    }
}
