// Stand-in for FNA's Microsoft.Xna.Framework.TitleContainer (FNA is served by no registry here):
// opens a file relative to the folder the game was started from.
using System;
using System.IO;

namespace Microsoft.Xna.Framework
{
    public static class TitleContainer
    {
        public static Stream OpenStream(string name)
        {
            return File.OpenRead(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, name));
        }
    }
}
