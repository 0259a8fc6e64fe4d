// Stand-in for FNA's Microsoft.Xna.Framework.Graphics.GraphicsDevice (FNA is served by no registry
// here; there is no renderer to drive). Members come as the game's files that call them join the build.
namespace Microsoft.Xna.Framework.Graphics
{
    public class GraphicsDevice
    {
    }
}
