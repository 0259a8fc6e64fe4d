/*
 * Loads a texture pack when constructed and routes texture lookups through it: name to index,
 * index to name, name to byte range and size, and byte range to a Texture2D. Loading is skipped in
 * content processor mode. Any load error is logged and shown in a confirm dialog rather than
 * rethrown, so construction always finishes. Map and event text is read from title storage by
 * appending a fixed extension. Load<T> returns only Texture2D and throws for every other type.
 */
using System;
using System.IO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Media;

namespace Owlboy
{
    public class ContentLoader
    {
        private ContentManager contentManager;
        private GraphicsDevice graphicsDevice;
        private TexturePack packer;

        public ContentLoader(IServiceProvider service, GraphicsDevice graphicsDevice)
        {
            // The pack object is created before any load attempt, so later lookups always have an
            // object to call, even when loading was skipped or failed.
            packer = new TexturePack(graphicsDevice);

            try
            {
                if(!GameInfo.InContentProcessor)
                    packer.Load();
            }
            catch (TextureLoadException loadError)
            {
                // A checksum mismatch is logged and reported but not rethrown, so the game keeps
                // running with whatever the pack holds.
                GameInfo.AddLog(loadError.ToString());
                GameInfo.ScreenManager?.CreateConfirmDialog(
                    "Texture checksum mismatch",
                    "The game files appear to have changed.\nYou may experience bugs.\nRepairing or reinstalling might fix the issue.");
            }
            catch (Exception ex)
            {
                // Any other exception is also logged and swallowed, so the constructor continues.
                GameInfo.AddLog(ex.ToString());
                // Uses ?. because ScreenManager may not exist yet during an early load error. The
                // checksum branch above uses the same guard.
                GameInfo.ScreenManager?.CreateConfirmDialog(
                    "Unknown load error", "Got an unknown error while loading\ntextures.\nThis is a bug.");
            }

            contentManager = new ContentManager(service);
            this.graphicsDevice = graphicsDevice;
        }

        /// <summary>
        /// Returns the pack's tuple unchanged, and its four values match the parameters of
        /// LoadTexture(int, int, int, int).
        /// </summary>
        public (int start, int length, int width, int height) GetTextureByteIndex(string texture) => packer.GetTextureByteIndex(texture);

        public int GetNameIndex(string textureName) => packer.GetTextureNameIndex(textureName);
        public string GetNameByIndex(int index) => packer.GetTextureName(index);

        public string LoadMapFile(string assetPath)
        {
            // For example, "maps/a" is read from "maps/a.ini".
            return ReadAllText(assetPath + ".ini");
        }

        public string ReadEventFile(string assetPath)
        {
            // For example, "maps/a" is read from "maps/a.lvl".
            return ReadAllText(assetPath + ".lvl");
        }

        public Texture2D LoadTexture(int start, int length, int width, int height)
        {
            return packer.LoadTexture(start, length, width, height);
        }

        public T Load<T>(string assetPath) where T : class
        {
            // SpriteFont, Song and Effect are refused up front with the same message as any other
            // unsupported type.
            if (typeof(T) == typeof(SpriteFont) || typeof(T) == typeof(Song) || typeof(T) == typeof(Effect))
            {
                throw new Exception("Couldn't load the asset type " + typeof(T).ToString());
            }

            if (typeof(T) == typeof(Texture2D))
            {
                // Here T is Texture2D, so the `as T` conversion keeps the texture.
                return packer.LoadTexture(assetPath) as T;
            }

            throw new Exception("Couldn't load the asset type " + typeof(T).ToString());
        }

        private string ReadAllText(string path)
        {
            // TitleContainer.OpenStream resolves the path within the title's storage, and the
            // using blocks dispose both the reader and the stream when the text is returned.
            using (Stream stream = TitleContainer.OpenStream(path))
            using (StreamReader sr = new StreamReader(stream))
            {
                return sr.ReadToEnd();
            }
        }
    }
}
