using Microsoft.Xna.Framework;

namespace GamedevUtility
{
	/// <summary>
	/// The receiver forms of Geometry's calls, e.g. length.ToVector(angle) or a.PointDistance(b).
	/// Geometry's own methods stay plain statics, so files with "using static" still call them bare.
	/// </summary>
	public static class GeometryExtensionMethods
	{
		public static Vector2 ToVector(this float length, float angle) => Geometry.ToVector(length, angle);
		public static Vector2 ToVector(this float length, Deg angle) => Geometry.ToVector(length, angle);
		public static Vector2 ToVector(this float length, Rad angle) => Geometry.ToVector(length, angle);
		public static Vector2 ToVectorFast(this float length, float angle) => Geometry.ToVectorFast(length, angle);
		public static float AngleDistance(this float angle1, float angle2) => Geometry.AngleDistance(angle1, angle2);
		public static float PointDistance(this Vector2 p1, Vector2 p2) => Geometry.PointDistance(p1, p2);
		public static float PointDirection(this Vector2 p1, Vector2 p2) => Geometry.PointDirection(p1, p2);
		public static void MoveInDirection(this ref Vector2 pos, float speed, float angle) => Geometry.MoveInDirection(ref pos, speed, angle);
	}
}
