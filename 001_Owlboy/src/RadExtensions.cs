using GamedevUtility;
using Microsoft.Xna.Framework;

namespace Owlboy
{
    public static class RadExtensions
    {
        /// <summary>
        /// Angle from one sprite's center to the other's.
        /// </summary>
        public static Rad Direction(this Sprite from, Sprite to)
        {
            Point center = from.Center;
            Point center2 = to.Center;
            return Rad.Direction(center.X, center.Y, center2.X, center2.Y);
        }

        public static Rad RadDirTo(this Sprite from, Sprite to)
        {
            return Direction(from, to);
        }
    }
}
