/*
 * Maps case-insensitive string keys to Asset entries, each holding an object with its Type and an
 * anonymous flag. Generated assets get keys built by appending the type's full name to a given
 * name. Unnamed generated assets instead get the type name followed by a counter shared by every
 * cache.
 */
using System;
using System.Collections.Generic;
using GamedevUtility;

namespace Owlboy
{
    public class AssetCache
    {
        readonly Dictionary<string, Asset> assets;

        /// <summary>
        /// Shared by all instances and raised by both CacheGeneratedAsset overloads, so unnamed
        /// keys stay distinct across caches; e.g. the third generated asset overall could be keyed
        /// "Microsoft.Xna.Framework.Graphics.Texture2D2".
        /// </summary>
        static int generatedAssets = 0;

        public AssetCache(int capacity = -1)
        {
            // Any capacity other than -1 is passed to the Dictionary, which throws on a negative
            // value such as -2.
            if (capacity != -1)
            {
                assets = new Dictionary<string, Asset>(capacity, StringComparer.OrdinalIgnoreCase);
            }
            else
            {
                assets = new Dictionary<string, Asset>(StringComparer.OrdinalIgnoreCase);
            }
        }

        /// <summary>
        /// Caches a generated asset using its assetName
        /// </summary>
        public void CacheGeneratedAsset(string assetName, Type type, object asset)
        {
            this[assetName + type] = new Asset(type, asset, false);
            generatedAssets++;
        }

        /// <summary>
        /// Caches a generated asset to be freed when switching screens.
        /// </summary>
        public void CacheGeneratedAsset(Type type, object asset)
        {
            this[type + generatedAssets.ToString()] = new Asset(type, asset, true);
            generatedAssets++;
        }

        public void AddAll(AssetCache other)
        {
            foreach (var pair in other.assets)
            {
                // Entries from other overwrite ones with equal keys; all other entries stay.
                assets[pair.Key] = pair.Value;
            }
        }

        public bool ContainsKey( string assetName )
        {
            return assets.ContainsKey( assetName );
        }

        public void Remove( string key )
        {
            assets.Remove( key );
        }

        public Option<Asset> TryGetAssetByName(string name, Type type)
        {
            if (assets.TryGetValue( name + type, out var found ))
            {
                return found;
            }
            return default(Option<Asset>);
        }

        public Option<Asset> GetMaybe( string index )
        {
            if (assets.TryGetValue( index, out var found ))
            {
                return found;
            }
            return default(Option<Asset>);
        }

        public Asset this[string index]
        {
            get { return assets[index]; }
            set { assets[index] = value; }
        }

        public Dictionary<string, Asset>.Enumerator GetEnumerator( )
        {
            return assets.GetEnumerator();
        }
    }

    public struct Asset
    {
        public Type type;
        public object asset;
        /// <summary>
        /// Set only by the unnamed CacheGeneratedAsset overload; it marks the entries
        /// UnloadAnonymousAssets may dispose.
        /// </summary>
        public bool anonymous;

        public Asset (Type type, object asset, bool anonymous = false)
        {
            this.type = type;
            this.asset = asset;
            this.anonymous = anonymous;
        }
    }
}
