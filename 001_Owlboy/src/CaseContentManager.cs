/*
 * Lowercases every asset name before the base content manager opens it, so mixed-case requests
 * resolve to lowercase files.
 */
using Microsoft.Xna.Framework.Content;
using System;
using System.IO;

namespace Owlboy
{
    public class CaseContentManager : ContentManager
    {
        public CaseContentManager(IServiceProvider services) : base(services)
        {
        }

        protected override Stream OpenStream(string assetName)
        {
            return base.OpenStream(assetName.ToLowerInvariant());
        }
    }
}
