using Microsoft.Xna.Framework;

namespace Owlboy
{
    /// <summary>
    /// Where the player comes back after dying or loading: a map file and a position on it.
    /// </summary>
    public struct Checkpoint
    {
        public Vector2 position;
        public string levelName;
    }
}
