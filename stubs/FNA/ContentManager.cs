// Stand-in for FNA's Microsoft.Xna.Framework.Content (ContentManager, ContentReader,
// ContentTypeReader; FNA is served by no registry here). ContentManager opens the files under its
// RootDirectory as the callers name them.
using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Media;

namespace Microsoft.Xna.Framework.Content
{
    public class ContentLoadException : Exception
    {
        public ContentLoadException(string message) : base(message) { }

        public ContentLoadException(string message, Exception innerException) : base(message, innerException) { }
    }

    public class ContentReader : BinaryReader
    {
        public new int Read7BitEncodedInt() { return base.Read7BitEncodedInt(); }

        public ContentManager ContentManager { get; private set; }
        public string AssetName { get; private set; }
        // The type readers that the file's header names, in its order.
        internal Type[] TypeReaders { get; set; }

        // The device the manager's services hold, which textures and effects are made on.
        internal GraphicsDevice GraphicsDevice
        {
            get { return ((IGraphicsDeviceService)ContentManager.ServiceProvider.GetService(typeof(IGraphicsDeviceService))).GraphicsDevice; }
        }

        public Vector2 ReadVector2() { return new Vector2(ReadSingle(), ReadSingle()); }

        /// <summary>Reads a T without the reader index before it, through the header's reader for T.</summary>
        public T ReadRawObject<T>()
        {
            foreach (Type type in TypeReaders)
                if (typeof(ContentTypeReader<T>).IsAssignableFrom(type))
                    return ((ContentTypeReader<T>)Activator.CreateInstance(type)).Read(this, default(T));
            throw new ContentLoadException(AssetName + " has no type reader for " + typeof(T).Name);
        }

        public ContentReader(ContentManager manager, Stream input, string assetName) : base(input)
        {
            ContentManager = manager;
            AssetName = assetName;
        }
    }

    public abstract class ContentTypeReader<T>
    {
        protected internal abstract T Read(ContentReader input, T existingInstance);
    }

    // Reads a texture as XNB stores it: surface format (Color only), width, height, level count, then
    // each level's size and RGBA bytes; the first level is kept.
    public class Texture2DReader : ContentTypeReader<Texture2D>
    {
        protected internal override Texture2D Read(ContentReader input, Texture2D existingInstance)
        {
            if (input.ReadInt32() != (int)SurfaceFormat.Color)
                throw new ContentLoadException(input.AssetName + ": only Color textures are read");
            int width = input.ReadInt32(), height = input.ReadInt32(), levels = input.ReadInt32();
            Texture2D texture = new Texture2D(input.GraphicsDevice, width, height);
            for (int level = 0; level < levels; level++)
            {
                byte[] data = input.ReadBytes(input.ReadInt32());
                if (level == 0)
                    texture.SetData(data);
            }
            return texture;
        }
    }

    // Reads an effect as XNB stores it: the size of its compiled code, then the code.
    public class EffectReader : ContentTypeReader<Effect>
    {
        protected internal override Effect Read(ContentReader input, Effect existingInstance)
        {
            byte[] code = input.ReadBytes(input.ReadInt32());
            return new Effect(input.GraphicsDevice, code);
        }
    }

    // Reads a video's size and length (milliseconds), which is all that a video here holds.
    public class VideoReader : ContentTypeReader<Video>
    {
        protected internal override Video Read(ContentReader input, Video existingInstance)
        {
            return new Video { Width = input.ReadInt32(), Height = input.ReadInt32(), Duration = TimeSpan.FromMilliseconds(input.ReadSingle()) };
        }
    }

    public class ContentManager : IDisposable
    {
        private readonly Dictionary<string, object> loadedAssets = new Dictionary<string, object>();

        public IServiceProvider ServiceProvider { get; private set; }
        public string RootDirectory { get; set; }

        public ContentManager(IServiceProvider serviceProvider) : this(serviceProvider, "") { }

        public ContentManager(IServiceProvider serviceProvider, string rootDirectory)
        {
            ServiceProvider = serviceProvider;
            RootDirectory = rootDirectory;
        }

        public virtual T Load<T>(string assetName)
        {
            object asset;
            if (!loadedAssets.TryGetValue(assetName, out asset))
                loadedAssets[assetName] = asset = ReadAsset<T>(assetName, null);
            return (T)asset;
        }

        // Reads an XNB file: its header, the names of its type readers, then the asset through the
        // reader its first index names. Compressed files are not read.
        protected T ReadAsset<T>(string assetName, Action<IDisposable> recordDisposableObject)
        {
            using (Stream stream = OpenStream(assetName))
            using (ContentReader reader = new ContentReader(this, stream, assetName))
            {
                if (new string(reader.ReadChars(3)) != "XNB")
                    throw new ContentLoadException(assetName + " is not an XNB file");
                reader.ReadByte();
                reader.ReadByte();
                if ((reader.ReadByte() & 0x80) != 0)
                    throw new ContentLoadException(assetName + " is compressed");
                reader.ReadInt32();
                reader.TypeReaders = new Type[reader.Read7BitEncodedInt()];
                for (int i = 0; i < reader.TypeReaders.Length; i++)
                {
                    reader.TypeReaders[i] = FindType(reader.ReadString());
                    reader.ReadInt32();
                }
                reader.Read7BitEncodedInt();
                int index = reader.Read7BitEncodedInt();
                if (index == 0)
                    return default(T);
                ContentTypeReader<T> typeReader = (ContentTypeReader<T>)Activator.CreateInstance(reader.TypeReaders[index - 1]);
                T asset = typeReader.Read(reader, default(T));
                IDisposable disposable = asset as IDisposable;
                if (disposable != null && recordDisposableObject != null)
                    recordDisposableObject(disposable);
                return asset;
            }
        }

        private static Type FindType(string readerName)
        {
            string typeName = readerName.Split(',')[0].Trim();
            foreach (System.Reflection.Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                Type type = assembly.GetType(typeName);
                if (type != null)
                    return type;
            }
            throw new ContentLoadException("No type reader " + readerName);
        }

        // The name is taken as given, else with XNB's extension; either separator is taken for
        // this system's.
        protected virtual Stream OpenStream(string assetName)
        {
            try
            {
                string path = Path.Combine(RootDirectory, assetName).Replace('\\', Path.DirectorySeparatorChar);
                return File.OpenRead(File.Exists(path) ? path : path + ".xnb");
            }
            catch (IOException e)
            {
                throw new ContentLoadException("Could not open " + assetName, e);
            }
        }

        public virtual void Unload() { loadedAssets.Clear(); }

        public void Dispose() { Unload(); }
    }
}
