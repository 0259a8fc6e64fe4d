/*
 * Ties one AssetCache to a handle; Unload skips the handle while isGlobal is set or isNeeded holds
 * any screen.
 */
using System.Collections.Generic;
using Owlboy.ScreenManagement;

namespace Owlboy
{
    public class LoadHandle
    {
        public readonly bool isGlobal;
        public AssetCache cache;
        public readonly HashSet<GameScreen> isNeeded = new HashSet<GameScreen>();

        public LoadHandle(AssetCache cache, bool isGlobal)
        {
            this.cache = cache;
            this.isGlobal = isGlobal;
        }
    }
}
