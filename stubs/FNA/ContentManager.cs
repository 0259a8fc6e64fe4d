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
            if (loadedAssets.TryGetValue(assetName, out asset))
                return (T)asset;
            throw new ContentLoadException("No reader for " + typeof(T).Name + " asset " + assetName);
        }

        protected virtual Stream OpenStream(string assetName)
        {
            try
            {
                return File.OpenRead(Path.Combine(RootDirectory, assetName));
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
