// Stand-in for FNA's Microsoft.Xna.Framework.Content.ContentManager (FNA is served by no registry
// here). Members come as the game's files that call them join the build.
namespace Microsoft.Xna.Framework.Content
{
    public class ContentManager
    {
    }
}
