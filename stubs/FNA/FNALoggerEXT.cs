// Stand-in for FNA's Microsoft.Xna.Framework.FNALoggerEXT (FNA is served by no registry here):
// the hooks through which the framework hands its log lines to the game.
using System;

namespace Microsoft.Xna.Framework
{
    public static class FNALoggerEXT
    {
        public static Action<string> LogInfo;
        public static Action<string> LogWarn;
        public static Action<string> LogError;
    }
}
