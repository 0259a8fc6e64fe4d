/*
 * Serves textures, shaders, fonts, songs and videos to the game through static methods that
 * forward to one ContentCacheManager. That manager keeps a shared AssetCache plus one AssetCache
 * per LoadHandle. Initialize must run first, since the methods read _content, _graphics or
 * fontManager. A screen calls CreateAssetCache to get a handle, loads through it so each asset
 * lands in that handle's cache under its path joined with its type's full name, and later passes
 * the handle to UnloadTextures. Shared assets are copied into every per-screen cache, and
 * unloading disposes only instances that no shared or other screen cache still holds.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Media;
using Microsoft.Xna.Framework.Audio;
using Owlboy.ScreenManagement;
using GamedevUtility;
using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using System.Collections.Concurrent;
using System.Runtime.InteropServices;
using System.Text;

namespace Owlboy
{
    public class TextureHandler
    {
        private static readonly Dictionary<string, SpriteFont> fonts = new Dictionary<string, SpriteFont>();

        /// <summary>
        /// Stays null when Initialize runs before the localizer exists; LoadSharedFont and
        /// GetXnaFont dereference it.
        /// </summary>
        public static FontManager fontManager;

        // The XNA content management pipeline used to load any needed assets.
        static ContentCacheManager _content;

        public static GraphicsDevice _graphics;
        /// <summary>
        /// When set, the next UnloadTextures call frees only the anonymous generated assets of its
        /// handle and then clears this flag.
        /// </summary>
        public static bool Reloading;
        public static Level _level;

        private TextureHandler() { }

        #region Public Methods
        /// <summary>
        /// Initialize TextureHandler with the game's GraphicsDevice
        /// </summary>
        public static void Initialize(IServiceProvider graphicsService, GraphicsDevice gfx)
        {
            // The null-forgiving operator only silences nullable warnings; graphicsService is
            // passed on as it is.
            _content = new ContentCacheManager(graphicsService!, gfx);
            _graphics = gfx;
            // Leave this null if we havent loaded our localizer yet
            if (Localization.Localizer.Lang != null)
                fontManager = new FontManager(graphicsService!);
        }

        /// <summary>
        /// Reused by GetRecoloredTexture to build names; it is cleared before each use.
        /// </summary>
        static StringBuilder builder = new StringBuilder();

        static readonly object spriteLock = new object();

        /// <summary>
        /// The texture is cached in the handle's cache under start alone, so a later call with the
        /// same start but another length or size returns the first texture.
        /// </summary>
        public static Texture2D LoadTextureByIndex(int start, int length, int width, int height, LoadHandle handle)
            => _content.LoadTexture(handle, start, length, width, height);

        public static string GetTextureNameByIndex(int index)
            => _content.GetTextureNameByIndex(index);

        public static TextureSprite GetSprite(Level level, string spriteName, LoadHandle handle)
        {
            // The lock is taken on one fixed object, then the field points to the new level.
            lock (spriteLock)
            {
                _level = level;
                // With a handle the sprite is cached in that screen's cache; without one it goes
                // through the base ContentManager cache, which Unload(LoadHandle) never touches.
                if (handle != null)
                {
                    return _content.Load<TextureSprite>(handle, @"Data\Textures\" + spriteName);
                }
                return _content.Load<TextureSprite>(@"Data\Textures\" + spriteName);
            }
        }

        public static Option<Texture2D> GetMaybeTexture(string textureName, LoadHandle handle)
        {
            // The name is used as given, with no Data\Textures prefix, and the Texture2D is
            // converted implicitly to Option<Texture2D>.
            return _content.Load<Texture2D>(handle, textureName);
        }

        public static LoadHandle CreateAssetCache(string cacheName, bool global = false)
            => _content.CreateAssetCache(cacheName, global);

        /// <summary>
        /// Retrieves a texture with the given name.
        /// Type will always be loaded from the shared collection.
        /// </summary>
        public static Texture2D LoadSharedTexture(string textureName)
            => _content.Preload<Texture2D>(@"Data\Textures\" + textureName);

        public static bool HasTextureByID(string assetName, LoadHandle handle)
        {
            // Looks up assetName plus the full type name, e.g. "glow" becomes
            // "glowMicrosoft.Xna.Framework.Graphics.Texture2D", which is where the named
            // GenerateTexture stores its result.
            return _content.TryGetGeneratedAssetByName<Texture2D>(assetName, handle).HasValue;
        }

        public static Texture2D GenerateTexture(string assetName, int width, int height, LoadHandle handle)
        {
            var cachedAsset = _content.TryGetGeneratedAssetByName<Texture2D>(assetName, handle);
            // A cached texture is returned whatever width and height this call asks for.
            if (cachedAsset.HasValue) return cachedAsset.Value;


            Texture2D texture = new Texture2D(_graphics, width, height);
            texture.Tag = "Generated";
            _content.CacheGeneratedAsset(assetName, typeof(Texture2D), texture, handle);
            return texture;
        }

        public static Texture2D GenerateTexture(int width, int height, LoadHandle handle)
        {
            Texture2D texture = new Texture2D(_graphics, width, height);
            texture.Tag = "Generated";
            // Each call makes a new texture under a fresh counter key, marked anonymous so the
            // reload branch of UnloadTextures can dispose it.
            _content.CacheGeneratedAsset(typeof(Texture2D), texture, handle);
            return texture;
        }

        public static RenderTarget2D GenerateRenderTarget(int width, int height, LoadHandle handle)
        {
            // Like the unnamed texture overload, every call creates a new render target held
            // anonymously by the handle's cache.
            RenderTarget2D renderTexture = new RenderTarget2D(_graphics, width, height);
            renderTexture.Tag = "Tag";
            _content.CacheGeneratedAsset(typeof(RenderTarget2D), renderTexture, handle);
            return renderTexture;
        }

        public static SpriteFont LoadSharedFont(string fontName)
        {
            return fontManager.LoadFont(fontName);
        }

        public static Effect LoadSharedShader(string shader)
        {
            return _content.Load<Effect>(@"Data\Effects\" + shader);
        }

        public static Texture2D GetRuntimeTexture(string path, LoadHandle handle)
        {
            // Runtime textures are looked up under path plus type; CacheTexture stores them under
            // that same key, so the file is read only on the first call per handle.
            var cachedAsset = _content.TryGetGeneratedAssetByName<Texture2D>(path, handle);
            if (cachedAsset.HasValue)
                return cachedAsset.Value;

            // The stream is closed once the texture is decoded; the texture itself stays cached in
            // the handle.
            using (var stream = FileExt.OpenRead(path))
            {
                var texture = Texture2D.FromStream(_graphics, stream);
                _content.CacheTexture(texture, path, handle);
                return texture;
            }
        }

        /// <summary>
        /// Retrieves a texture with the given name
        /// </summary>
        /// <param name="textureName">Name of the texture (ex: Guide/preface.png)</param>
        /// <returns></returns>
        public static Texture2D GetTexture(string textureName, LoadHandle handle)
        {
            string trueName = textureName;

            // Get the texture from the texture handler here IF it exists already
            Texture2D texture = _content.Load<Texture2D>(handle, @"Data\Textures\" + trueName);

            return texture;
        }

        public static Video GetVideo(string videoName, LoadHandle handle)
        {
            // Path.Combine keeps the first part's trailing slash, so "intro" gives
            // "Data/DemoVideo/intro".
            var Vid_name = System.IO.Path.Combine("Data/DemoVideo/", videoName);
            Video vid;
            // Without a handle the video is cached by the base ContentManager and outlives screen
            // unloads.
            if (handle == null)
            {
                vid = _content.Load<Video>(Vid_name);
            }
            else
            {
                vid = _content.Load<Video>(handle, Vid_name);
            }
            return vid;
        }

        public static Song GetSong(string songName, LoadHandle handle)
        {
            var song_name = System.IO.Path.Combine("Data/SoundFNA/Music/", songName);
            // The handle must not be null here, as Load reads handle.cache.
            var song = _content.Load<Song>(handle, song_name);
            return song;
        }

        /// <summary>
        /// Returns the color array of pixel data from the texture
        /// </summary>
        /// <param name="tex">Texture to pull pixel data from</param>
        /// <returns></returns>
        public static Color[] GetData(Texture2D tex)
        {
            // One Color per pixel, row after row, so a 4x3 texture gives 12 entries.
            Color[] tData = new Color[tex.Width * tex.Height];
            tex.GetData<Color>(tData);

            return tData;
        }

        /// <summary>
        /// Returns the color array of pixel data from the texture
        /// </summary>
        /// <param name="textureName">Texture name (same name used to load the texture with "GetTexture"</param>
        /// <returns></returns>
        public static Color[] LoadTextureAndGetData(string textureName, LoadHandle handle)
        {
            // Loads through the handle's cache, so repeated calls reuse the texture but still copy
            // its pixels anew.
            Texture2D tex = GetTexture(textureName, handle);
            Color[] tData = GetData(tex);

            return tData;
        }

        /// <summary>
        /// Loads the recolored variant of a texture for the current level and palette.
        /// </summary>
        /// <param name="parent">TextureSprite that owns the color array</param>
        /// <param name="recoloredTextureName">Name of the recolored texture</param>
        /// <returns></returns>
        public static Texture2D GetRecoloredTexture(TextureSprite? parent, out string recoloredTextureName, string textureName, ColorSwap palette, LoadHandle handle)
        {
            string levelName = GameInfo.levelName;
            var newColor = palette.Id;

            // Everything from the first dot on is dropped: "Tree.png" and "Tree.old.png" both
            // become "Tree".
            if (textureName.Contains("."))
            {
                textureName = textureName.Substring(0, textureName.IndexOf('.'));
            }

            builder.Clear();
            builder.Append(textureName);
            builder.Append("-");
            builder.Append(levelName);
            builder.Append("-");
            builder.Append(newColor);

            // With level "Forest" and palette Id 3, "Tree.png" becomes "Tree-Forest-3", loaded
            // from Data\Textures\Tree-Forest-3.
            string newTextureName = builder.ToString();

            Texture2D texture2D = GetTexture(newTextureName, handle);

            // The name is written onto the returned texture, and the same string goes out through
            // recoloredTextureName.
            texture2D.Name = newTextureName;
            recoloredTextureName = newTextureName;
            return texture2D;


        }
        public static Texture2D GetRecoloredTexture(string textureName, ColorSwap palette, LoadHandle handle)
        {
            // Passes no parent and discards the built name.
            return GetRecoloredTexture(null!, out _, textureName, palette, handle);
        }

        public static void UnloadTextures(LoadHandle handle)
        {
            // A normal unload hands the whole handle to Unload, which may keep it; a reload frees
            // only anonymous disposables and resets Reloading, so the next call unloads normally.
            if (!Reloading) _content.Unload(handle);
            else { _content.UnloadAnonymousAssets(handle); Reloading = false; }
        }

        /// <summary>
        /// Returns a Texture2D FromStream
        /// </summary>
        /// <param name="stream">Stream to load in</param>
        /// <returns></returns>
        public static Texture2D FromStream(Stream stream)
        {
            return Texture2D.FromStream(_graphics, stream);
        }

        public static SpriteFont GetXnaFont(string fontName, LoadHandle handle)
        {
            // The handle is not used; the font comes from the FontManager's own cache and is not
            // freed with any screen.
            return fontManager.LoadFont(fontName);
        }

        public static Microsoft.Xna.Framework.Graphics.SpriteFont LoadSpriteFont(string fontName)
        {
            // Goes through ContentCacheManager.Load, which for a non-texture type defers to the
            // base ContentManager cache.
            var font = _content.Load<Microsoft.Xna.Framework.Graphics.SpriteFont>(fontName);
            return font;
        }

        /// <summary>
        /// Returns a Font, which allows us to draw bitmap strings and cache texts
        /// </summary>
        /// <param name="fontName"></param>
        /// <param name="handle"></param>
        /// <returns></returns>
        public static Font GetFont(string fontName, LoadHandle handle)
        {
            // fontName is passed on and handle is not used.
            return Font.GetFont(fontName);
        }

        public static Effect GetShader(string shaderName, LoadHandle handle)
        {
            Effect fx;
            if (shaderName.StartsWith("__"))
            {
                // Compiled shaders prefixed with "__" are read directly from disk instead of through the content pipeline.
                byte[] shdr = File.ReadAllBytes(@"Data\Effects\" + shaderName + ".fxc");
                // The effect is built from the file's bytes on each call and cached nowhere, so
                // every call yields a new Effect.
                fx = new Microsoft.Xna.Framework.Graphics.Effect(_graphics, shdr);
                return fx;
            }
            // Without a handle the effect sits in the base ContentManager cache and survives
            // screen unloads.
            if (handle == null)
            {
                fx = _content.Load<Effect>(@"Data\Effects\" + shaderName);
            }
            else
            {
                fx = _content.Load<Effect>(handle, @"Data\Effects\" + shaderName);
            }
            return fx;
        }

        public static void AddExternalTexture(string textureName, Texture2D texture)
        {
            throw new InvalidOperationException("The texture " + textureName +
                " already exists in the texture handler, and cannot be added again.");
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Replaces the FromColors with ToColors from a Color array (1D, since it is what we get from Texture2D.GetData)
        /// </summary>
        /// <param name="tData">Color data to replace from</param>
        /// <param name="fromColors">List of colors to replace from</param>
        /// <param name="toColors">List of colors to replace to</param>
        /// <returns></returns>
        public static Color[] ReplaceColorData(Color[] tData, List<Color> fromColors, List<Color> toColors)
        {
            // Copy the array first, so we don't have to reread the texture (which loads the XNB file)
            // We can then set the data from this copy.
            Color[] cData = new Color[tData.Length];
            // cData starts as a full copy, so pixels matching no fromColors entry keep their
            // color.
            Array.Copy(tData, cData, tData.Length);
            for (int i = 0; i < tData.Length; i++)
            {
                Color t = tData[i];
                // fromColors and toColors are paired by index; the first match wins, and toColors
                // needs an entry at that index. Example: from [Red, Blue] to [Green, Magenta]
                // turns red pixels green and blue ones transparent.
                for (int j = 0; j < fromColors.Count; j++)
                {
                    Color c = fromColors[j];

                    if (t == c)
                    {
                        if (toColors[j] == Color.Magenta)
                        {
                            cData[i] = Color.Transparent;
                            break; // If it's transparent, we don't need to replace it ever
                        }
                        cData[i] = toColors[j];
                        break;
                    }
                }
            }

            return cData;
        }

        public static ContentLoader GetLoader() => _content.loader;

        #endregion

        /// <summary>
        /// Extends ContentManager so non-texture assets can be read with ReadAsset or the base Load
        /// cache, while textures go through ContentLoader. sharedAssets and perScreenCaches are
        /// kept in step: each shared asset is copied into each per-screen cache, and
        /// activeLoadHandles, perScreenCaches and namedHandles hold one entry per live handle.
        /// </summary>
        class ContentCacheManager : ContentManager
        {
            public ContentLoader loader;
            readonly AssetCache sharedAssets;

            readonly List<AssetCache> perScreenCaches;
            readonly List<LoadHandle> activeLoadHandles;
            readonly Dictionary<string, LoadHandle> namedHandles;

            public ContentCacheManager(IServiceProvider service, GraphicsDevice graphicsDevice) : base(service)
            {
                this.loader = new ContentLoader(service, graphicsDevice);
                this.sharedAssets = new AssetCache();
                this.perScreenCaches = new List<AssetCache>(5);
                this.activeLoadHandles = new List<LoadHandle>(5);
                this.namedHandles = new Dictionary<string, LoadHandle>();
            }

            public string GetTextureNameByIndex(int index)
                => loader.GetNameByIndex(index);

            /// <summary>
            /// Loads an asset as a shared asset.
            /// Always use this for ambient assets, and assets that are intended to be cached indefinitely.
            /// </summary>
            public T Preload<T>(string assetName)
                where T : class
            {
                // Each call loads anew and overwrites the shared entry; it does not look in
                // sharedAssets first.
                string typedName = GetTypedName<T>(assetName);
                return InternalLoadShared<T>(assetName, typedName);
            }

            public LoadHandle CreateAssetCache(string cacheName, bool global = false, int capacity = -1)
            {
                var existing = Option.GetMaybe(namedHandles, cacheName);
                // A name already in use returns its existing handle; the global and capacity
                // arguments of this later call are then ignored.
                if (existing.HasValue) return existing.Value;
                var handle = InternalCreateAssetCache(global, capacity);
                namedHandles[cacheName] = handle;
                return handle;
            }

            LoadHandle InternalCreateAssetCache(bool global, int capacity = -1)
            {
                var cache = new AssetCache(capacity);
                var handle = new LoadHandle(cache, global);
                // Seeding the new cache with every shared asset lets Load(handle, ...) find shared
                // assets in one lookup; shared loads made later are pushed in by
                // InternalLoadShared.
                cache.AddAll(sharedAssets);
                perScreenCaches.Add(cache);
                activeLoadHandles.Add(handle);
                return handle;
            }

            public Texture2D LoadTexture(LoadHandle handle, int start, int length, int width, int height)
            {
                // Key example: start 2048 gives "2048Texture2D", using the short literal rather
                // than the full type name.
                string typedName = start.ToString() + "Texture2D";
                var cache = handle.cache;
                var texture = cache.GetMaybe(typedName);
                if (texture.HasValue) { return (Texture2D)texture.Value.asset; }

                var tex = loader.LoadTexture(start, length, width, height);
                cache[typedName] = new Asset(typeof(Texture2D), tex);
                return tex;
            }

            public new T Load<T>(string assetName)
                where T : class
            {
                // Textures are handed to ContentLoader; other types use base.Load, which caches by
                // assetName.
                if (typeof(T) == typeof(Texture2D))
                {
                    return loader.Load<T>(assetName);
                }
                return base.Load<T>(assetName);
            }

            public T Load<T>(LoadHandle handle, string assetName)
                where T : class
            {
                // Key example: Data\Textures\Bird gives
                // "Data\Textures\BirdMicrosoft.Xna.Framework.Graphics.Texture2D"; the dictionary
                // ignores case.
                string typedName = GetTypedName<T>(assetName);
                var cache = handle.cache;
                var asset = cache.GetMaybe(typedName);
                if (asset.HasValue) { return (T)asset.Value.asset; }

                var gen = TryGetGeneratedAssetByName<T>(assetName, handle);
                if (gen.HasValue) return gen.Value;

                // A miss loads the asset and stores it only in this handle's cache, so it is
                // disposed when this handle unloads unless another cache holds the same instance.
                return InternalLoad<T>(assetName, typedName, cache);
            }

            public void CacheTexture(Texture2D tex, string textureName, LoadHandle handle)
            {
                // Uses the same key form as TryGetGeneratedAssetByName, which is how
                // GetRuntimeTexture finds it again.
                string typedName = GetTypedName<Texture2D>(textureName);
                var cache = handle.cache;
                cache[typedName] = new Asset(typeof(Texture2D), tex);
            }

            T InternalLoadShared<T>(string assetName, string typedName)
                where T : class
            {
                T asset;
                if (typeof(T) == typeof(Texture2D))
                {
                    asset = loader.Load<T>(assetName);
                }
                else
                {
                    asset = ReadAsset<T>(assetName, OnLoadedDisposable);
                }
                var loadedAsset = new Asset(typeof(T), asset);
                sharedAssets[typedName] = loadedAsset;
                // Updates all of the caches with the new shared asset.
                foreach (var cache in perScreenCaches)
                {
                    cache[typedName] = loadedAsset;
                }

                return asset;
            }

            T InternalLoad<T>(string assetName, string typedName, AssetCache cache)
                where T : class
            {
                T asset;
                if (typeof(T) == typeof(Texture2D))
                {
                    asset = loader.Load<T>(assetName);
                }
                else
                {
                    asset = ReadAsset<T>(assetName, OnLoadedDisposable);
                }
                var loadedAsset = new Asset(typeof(T), asset);
                cache[typedName] = loadedAsset;
                return asset;
            }

            public Option<T> TryGetGeneratedAssetByName<T>(string assetName, LoadHandle handle)
            {
                var cache = handle.cache;
                var maybeAsset = cache.TryGetAssetByName(assetName, typeof(T));
                if (maybeAsset.HasValue)
                {
                    return (T)maybeAsset.Value.asset;
                }
                return default(Option<T>);
            }

            public void CacheGeneratedAsset(string assetName, Type type, object obj, LoadHandle handle)
            {
                var cache = handle.cache;
                // The asset goes under two non-anonymous keys: assetName plus type, and the same
                // with a Data\Textures\ prefix, which is the key Load computes for
                // GetTexture(assetName).
                string tname = GetTypedName(type, assetName);
                cache.CacheGeneratedAsset(assetName, type, obj);
                // Manually cache it in case anybody tries to load it with a name within the game
                cache[@"Data\Textures\" + tname] = new Asset(type, obj);
            }

            public void CacheGeneratedAsset(Type type, object obj, LoadHandle handle)
            {
                var cache = handle.cache;
                // Stored anonymous under a counter key, so only UnloadAnonymousAssets or a full
                // unload reaches it.
                cache.CacheGeneratedAsset(type, obj);
            }

            public void UnloadAnonymousAssets(LoadHandle handle)
            {
                // Frees all of the anonymous assets of the screen.
                var toRemove = new List<string>();
                // Keys are gathered and removed after the loop, because removing from a Dictionary
                // while enumerating it throws.
                foreach (var pair in handle.cache)
                {
                    var asset = pair.Value;
                    // Anonymous entries that are not IDisposable stay in the cache.
                    if (asset.anonymous)
                    {
                        var disposable = asset.asset as IDisposable;
                        if (disposable != null)
                        {
                            toRemove.Add(pair.Key);
                            disposable.Dispose();
                        }
                    }
                }

                foreach (string rem in toRemove)
                {
                    handle.cache.Remove(rem);
                }
            }

            public void Unload(LoadHandle handle)
            {
                // A kept handle stays fully registered; nothing is removed or disposed.
                if (handle.isGlobal || handle.isNeeded.Count > 0) return; // If its global events, don't free these resources yet

                var perScreenCache = perScreenCaches.Where(c => c == handle.cache).FirstOrDefault();
                activeLoadHandles.Remove(handle);
                // The cache leaves perScreenCaches before FreeCache runs; otherwise FreeCache
                // would find the same instance there and dispose nothing.
                perScreenCaches.Remove(handle.cache);
                string name = null!;
                // Scans all named entries; with no match, name stays null and nothing is removed.
                foreach (var pair in namedHandles) if (pair.Value == handle) name = pair.Key;
                if (name != null) namedHandles.Remove(name);
                FreeCache(perScreenCache);
            }

            void FreeCache(AssetCache cache)
            {
                if (cache != null)
                {
                    foreach (var pair in cache)
                    {
                        var key = pair.Key;
                        var value = pair.Value;
                        var disposable = value.asset as IDisposable;
                        if (disposable != null)
                        {
                            // Disposes only what no shared or other screen cache holds as the
                            // same instance; shared assets therefore survive any screen unload.
                            var sharedAsset = sharedAssets.GetMaybe(key);
                            // Sharing is judged by reference under the same key; the same object
                            // held elsewhere under a different key does not count.
                            bool otherCacheUsingAsset = sharedAsset.HasValue && sharedAsset.Value.asset == value.asset;
                            if (!otherCacheUsingAsset)
                            {
                                foreach (var otherCache in perScreenCaches)
                                {
                                    var otherAsset = otherCache.GetMaybe(key);
                                    if (otherAsset.HasValue && otherAsset.Value.asset == value.asset)
                                    {
                                        otherCacheUsingAsset = true;
                                        break;
                                    }
                                }
                            }

                            if (!otherCacheUsingAsset)
                            {
                                disposable.Dispose();
                            }
                        }
                    }
                }
            }

            void OnLoadedDisposable(IDisposable disposable)
            {
            }

            void ThrowInvalidLoadHandle()
            {
                throw new InvalidOperationException("Tried to load without a load handle. "
                    + "Load handles are needed to know which screen the asset belongs to so it can be freed. "
                    + "First, CreateAssetCache, then remember the LoadHandle. "
                    + "Then, either LockToHandle before reading assets, or Load with an explicity handle if you want more fine-grained control.");
            }

            /// <summary>
            /// Appends the type's full name: GetTypedName&lt;Effect&gt;("Data\Effects\Glow") ends
            /// in "Microsoft.Xna.Framework.Graphics.Effect".
            /// </summary>
            private string GetTypedName<T>(string origName)
            {
                return origName + typeof(T);
            }
            string GetTypedName(Type type, string origName)
            {
                return origName + type;
            }
        }
    }


}
