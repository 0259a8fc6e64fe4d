/*
 * Extension helpers that measure between two sprites through GamedevUtility.Geometry. Distance and
 * direction use each sprite's Center, and DistanceTo forwards to PointDistance. PointDirectionFast
 * and PlaceAtAngleOffsetPosition are plain static methods; the latter places a sprite at an offset
 * along an angle from (x, y), truncated to int.
 */
using GamedevUtility;
using Microsoft.Xna.Framework;

namespace Owlboy.ScreenManagement
{
	public static class GeometryExtensions
	{
        public static float DistanceTo(this Sprite from, Sprite to)
        {
            return GeometryExtensions.PointDistance(from, to);
        }

        public static float PointDistance(this Sprite from, Sprite to) 
		{
	        return GamedevUtility.Geometry.PointDistance(from.Center, to.Center);
		}

		/// <summary>
		/// Measures between Pos values, not the Center points the other helpers use.
		/// </summary>
		public static float DistanceSquared(this Sprite p1, Sprite p2) 
		{
	        return (float)Vector2.DistanceSquared(p1.Pos, p2.Pos);
		}

		public static float PointDirection(this Sprite s1, Sprite s2) 
		{
	        return GamedevUtility.Geometry.PointDirection(s1.Center, s2.Center);
		}

        public static float PointDirectionFast(Sprite s1, Sprite s2)
        {
	        var p1 = s1.Center;
	        var p2 = s2.Center;
            return Geometry.PointDirectionFast(p1.X, p1.Y, p2.X, p2.Y);
        }

        public static void PlaceAtAngleOffsetPosition(TextureSprite ts, int x, int y, float offset, float angle)
        {
            ts.X = (int)(x + offset * Geometry.Cos(angle));
            ts.Y = (int)(y + offset * Geometry.Sin(angle));
        }
	}
}
