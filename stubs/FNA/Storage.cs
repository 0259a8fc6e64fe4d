// Stand-in for FNA's Microsoft.Xna.Framework.Storage (FNA is served by no registry here).
namespace Microsoft.Xna.Framework.Storage
{
    public class StorageDevice
    {
    }
}
