/*
 * Holds one item's text, its effect number and arguments, and its drawing offsets, origin and
 * index, as plain public fields.
 */
using Microsoft.Xna.Framework;

namespace Owlboy.SavedGames
{
    public class ItemData
    {
        public string label;
        public string name;
        public string description;

        public int itemEffect = 0;
        public string[] effectArgs;

        public int xOffset;
        public int yOffset;
        public Vector2 origin;
        public int itemIndex;
    }
}
