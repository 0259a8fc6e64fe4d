/*
 * Direction between two sprites as a Rad, measured from center to center; RadDirTo is another name
 * for Direction.
 */
using GamedevUtility;
using Microsoft.Xna.Framework;

namespace Owlboy
{
    public static class RadExtensions
    {
        public static Rad Direction(this Sprite from, Sprite to)
        {
            Point fromCenter = from.Center;
            Point toCenter = to.Center;
            return Rad.Direction(fromCenter.X, fromCenter.Y, toCenter.X, toCenter.Y);
        }

        public static Rad RadDirTo(this Sprite from, Sprite to)
        {
            return Direction(from, to);
        }
    }
}
