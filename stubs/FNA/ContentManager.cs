// Stand-in for FNA's Microsoft.Xna.Framework.Content (ContentManager, ContentReader,
// ContentTypeReader; FNA is served by no registry here). ContentManager opens the files under its
// RootDirectory as the callers name them.
using System;
using System.Collections.Generic;
using System.IO;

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
                string[] readerNames = new string[reader.Read7BitEncodedInt()];
                for (int i = 0; i < readerNames.Length; i++)
                {
                    readerNames[i] = reader.ReadString();
                    reader.ReadInt32();
                }
                reader.Read7BitEncodedInt();
                int index = reader.Read7BitEncodedInt();
                if (index == 0)
                    return default(T);
                ContentTypeReader<T> typeReader = (ContentTypeReader<T>)Activator.CreateInstance(FindType(readerNames[index - 1]));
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

        // The name is taken as given, else with XNB's extension.
        protected virtual Stream OpenStream(string assetName)
        {
            try
            {
                string path = Path.Combine(RootDirectory, assetName);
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
