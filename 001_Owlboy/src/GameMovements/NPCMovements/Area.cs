using Microsoft.Xna.Framework;

namespace Owlboy.GameMovements.NPCMovements
{
    /// <summary>
    /// A rectangle shared by reference, so that its owner can move it after handing it on.
    /// </summary>
    public class Area
    {
        public int X;
        public int Y;
        public int Width;
        public int Height;

        public Area(Rectangle rect)
        {
            X = rect.X;
            Y = rect.Y;
            Width = rect.Width;
            Height = rect.Height;
        }

        public bool Contains(float x, float y)
        {
            return x >= X && x < X + Width && y >= Y && y < Y + Height;
        }
    }
}
