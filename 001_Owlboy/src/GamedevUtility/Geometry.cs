using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;

namespace GamedevUtility
{
	/// <summary>
	/// These are static and extension helpers. Angles are in radians unless a method or type says
	/// degrees.
	/// </summary>
	public static class Geometry
	{
		#region Convert Angle/Degree
		public static float ToDegrees(this float value) => MathHelper.ToDegrees(value);

		public static float ToDegrees(this int value) => MathHelper.ToDegrees(value);

		public static float Rad(this float value) => MathHelper.ToRadians(value);

		public static float Rad(this int value) => MathHelper.ToRadians(value);

		public static float Deg(this float value) => MathHelper.ToDegrees(value);

		public static float Deg(this int value) => MathHelper.ToDegrees(value);
		#endregion

		#region Angle/Direction
		/// <summary>
		/// The result lies in [0; 2PI) only for inputs at or above -2PI, because C# % keeps the
		/// sign of the dividend. Example: -PI/2 gives 3PI/2, and 2PI gives 0.
		/// </summary>
		public static float PositiveAngle(this float value)
		{
			return (value + MathHelper.TwoPi) % MathHelper.TwoPi;
		}
		#endregion

		#region Sine/Cosine
		/// <summary>
		/// Returns the cosine of an angle.
		/// </summary>
		/// <param name="value">An angle.</param>
		/// <returns>The cosine of that angle.</returns>
		public static float Cos(this float value)
		{
			// This uses System.Math, not the parabola approximation below.
			return InternalCos(value);
		}

		/// <summary>
		/// Returns the sine of an angle.
		/// </summary>
		/// <param name="value">An angle.</param>
		/// <returns>The sine of that angle.</returns>
		public static float Sin(this float value)
		{
			return InternalSin(value);
		}
		#endregion

		#region Distance
		/// <summary>
		/// Calculates the Euclidean distance between two points.
		/// </summary>
		/// <param name="from">The point from which the distance should be calculated.</param>
		/// <param name="to">The point to which the distance should be calculated.</param>
		/// <returns>The distance between <paramref name="from"/> and <paramref name="to"/>.</returns>
		public static float DistanceTo(this Vector2 from, Vector2 to)
		{
			return PointDistance(from, to);
		}

		/// <summary>
		/// Calculates the Euclidean distance between two points.
		/// </summary>
		/// <param name="from">The point from which the distance should be calculated.</param>
		/// <param name="to">The point to which the distance should be calculated.</param>
		/// <returns>The distance between <paramref name="from"/> and <paramref name="to"/>.</returns>
		public static float DistanceTo(this Point from, Point to)
		{
			return PointDistance(from, to);
		}

		/// <summary>
		/// Calculates the Euclidean distance between two points.
		/// </summary>
		/// <param name="from">The point from which the distance should be calculated.</param>
		/// <param name="to">The point to which the distance should be calculated.</param>
		/// <returns>The distance between <paramref name="from"/> and <paramref name="to"/>.</returns>
		public static float DistanceTo(this Point from, Vector2 to)
		{
			return PointDistance(from.AsVector2(), to);
		}

		/// <summary>
		/// Calculates the Euclidean distance between two points.
		/// </summary>
		/// <param name="from">The point from which the distance should be calculated.</param>
		/// <param name="to">The point to which the distance should be calculated.</param>
		/// <returns>The distance between <paramref name="from"/> and <paramref name="to"/>.</returns>
		public static float DistanceTo(this Vector2 from, Point to)
		{
			return PointDistance(from, to.AsVector2());
		}
		#endregion

		#region Trigonometry optimization
		/// <summary>
		/// Calculate the result of <see cref="System.Math.Sin(double)"/> very quickly for the given angle.
		/// Specifically, this limits <paramref name="x"/> to ]PI; PI] and returns the result.
		/// </summary>
		/// <param name="x">The angle in radians for which to calculate the sine value.</param>
		/// <param name="sin">The sine of the given angle.</param>
		public static void FastSin(float x, out float sin)
		{
			// restrict x to ]PI; PI]
			x = MathHelper.WrapAngle(x);

			// calculate sine
			if(x<0) sin =  1.27323954f * x + .405284735f * x * x;
			else   sin =  1.27323954f * x - .405284735f * x * x;
		}

		/// <summary>
		/// Calculate the result of <see cref="System.Math.Sin(double)"/> very quickly for the given angle.
		/// Specifically, this limits <paramref name="x"/> to ]PI; PI] and returns the result.
		/// </summary>
		/// <param name="x">The angle in radians for which to calculate the sine value. Expects x to be in the range ]PI; PI].</param>
		/// <param name="sin">The sine of the given angle.</param>
		public static void FastSinWrapped(float x, out float sin)
		{
			// calculate sine
			if (x < 0) sin = 1.27323954f * x + .405284735f * x * x;
			else sin = 1.27323954f * x - .405284735f * x * x;
		}

		/// <summary>
		/// Calculate the result of <see cref="System.Math.Sin(double)"/> and <see
		/// cref="System.Math.Cos(double)"/> very quickly for the given angle.
		/// Specifically, this limits <paramref name="x"/> to ]PI; PI] and returns the results.
		/// </summary>
		/// <param name="x">The angle in radians for which to calculate the sine &amp; cosine values.</param>
		/// <param name="sin">The sine of the given angle.</param>
		/// <param name="cos">The cosine of the given angle.</param>
		public static void FastSinCos(float x, out float sin, out float cos)
		{
			// restrict x to ]PI; PI]
			x = MathHelper.WrapAngle(x);

			// calculate sine
			if (x < 0) sin = 1.27323954f * x + .405284735f * x * x;
			else		   sin = 1.27323954f * x - .405284735f * x * x;

			// calculate cosine
			x += MathHelper.PiOver2;
			// Adding PiOver2 moves x into ]-PI/2; 3PI/2], past the range the parabola covers, so
			// one subtraction of 2PI brings it back to ]-PI; PI]. Then sin(x + PI/2) gives the
			// cosine. Example: x = PI becomes 3PI/2, then -PI/2, and the parabola yields -1 =
			// cos(PI).
			if (x > MathHelper.Pi) x -= MathHelper.TwoPi;
			// Same parabola as the sine, 4/PI·x ∓ 4/PI²·x², which is exact at 0, ±PI/2 and ±PI and
			// only approximate between them.
			if (x < 0) cos = 1.27323954f * x + 0.405284735f * x * x;
			else		   cos = 1.27323954f * x - 0.405284735f * x * x;
		}

		/// <summary>
		/// Calculate the result of <see cref="System.Math.Sin(double)"/> and <see
		/// cref="System.Math.Cos(double)"/> very quickly for the given angle.
		/// Specifically, this limits <paramref name="x"/> to ]PI; PI] and returns the results.
		/// </summary>
		/// <param name="x">The angle in radians for which to calculate the sine &amp; cosine values. Expects x to be in the range ]PI; PI].</param>
		/// <param name="sin">The sine of the given angle.</param>
		/// <param name="cos">The cosine of the given angle.</param>
		public static void FastSinCosWrapped(float x, out float sin, out float cos)
		{
			// calculate sine
			if (x < 0) sin = 1.27323954f * x + .405284735f * x * x;
			else sin = 1.27323954f * x - .405284735f * x * x;

			// calculate cosine
			x += MathHelper.PiOver2;
			// A single subtraction is only enough because the input already lies in ]-PI; PI]. A
			// wider input yields values that are not a cosine.
			if (x > MathHelper.Pi) x -= MathHelper.TwoPi;
			if (x < 0) cos = 1.27323954f * x + 0.405284735f * x * x;
			else cos = 1.27323954f * x - 0.405284735f * x * x;
		}
		#endregion

		/// <summary>
		///  A function to check whether a point is inside a triangle
		/// </summary>
		/// <param name="p">A Point which is tested to lay in the triangle should be tested</param>
		/// <param name="t1">The first Point of the triangle</param>
		/// <param name="t2">The second Point of the triangle</param>
		/// <param name="t3">The third Point of the triangle</param>
		/// <returns><see langword="true"/> when the <paramref name="p"/> is in the triangle created by the points <paramref name="t1"/>, <paramref name="t2"/> and <paramref name="t3"/>.</returns>
		public static bool PointInTriangle(Point p, Point t1, Point t2, Point t3)
		{
			// a/c and b/c are two barycentric coordinates of p, with c being twice the signed area
			// of the triangle. p is inside when both are positive and they sum to less than one.
			// All products are int, so coordinates must stay small enough for them to fit.
			int a = (t3.Y - t1.Y) * p.X + (t1.X - t3.X) * p.Y + (t1.Y * t3.X - t1.X * t3.Y);
			int b = (t1.Y - t2.Y) * p.X + (t2.X - t1.X) * p.Y + (t1.X * t2.Y - t1.Y * t2.X);
			// If the two weights differ in sign, p is outside whatever the triangle's orientation,
			// so c is not needed.
			if((a < 0) != (b < 0)) return false;
			int c = (-t2.Y) * t3.X + t1.Y * (t3.X - t2.X) + t1.X * (t2.Y - t3.Y) + t2.X * t3.Y;

			// Flipping all three signs makes clockwise and counter-clockwise triangles test alike.
			if (c < 0.0) { a = -a; b = -b; c = -c; }
			// The inequalities are strict, so points on an edge or vertex count as outside. A
			// degenerate triangle (c == 0) always gives false.
			return (a > 0) && (b > 0) && (a + b < c);
		}

		/// <summary>
		///  Checks whether a rectangle lays within the collection of rectangles in <paramref name="rects"/>
		/// </summary>
		/// <param name="contained">The rectangle which is checked to be contained in one of the rectangles in <paramref name="rects"/></param>
		/// <param name="rects">The rectangles which are check for whether they intersect with <paramref name="contained"/></param>
		/// <returns><see langword="true"/> when the <paramref name="contained"/> is intersecting with anyone rectangle in <paramref name="rects"/>.</returns>
		public static bool ContainedInRects(Rectangle contained, IEnumerable<Rectangle> rects)
		{
			// Every rectangle is visited, even after a hit. An empty collection gives false.
			var intersectsWithAnyRect = false;
			foreach (var rect in rects)
			{
				intersectsWithAnyRect |= rect.Intersects(contained);
			}
			return intersectsWithAnyRect;
		}

		/// <summary>
		///  Get the smallest rectangle that contains all given rectangles
		/// </summary>
		/// <param name="rects">the rectangles contained</param>
		/// <returns>the smallest rectangle containing all points in <paramref name="rects"/></returns>
		public static Rectangle BoundingBox(params Rectangle[] rects)
		{
			// An empty argument list gives Rectangle.Empty instead of the inverted sentinel box.
			if (rects.Length == 0)
			{
				return Rectangle.Empty;
			}

			// The sentinels let the first rectangle set all four bounds.
			int minX = int.MaxValue, minY = int.MaxValue, maxX = int.MinValue, maxY = int.MinValue;
			foreach (Rectangle rect in rects)
			{
				minX = Math.Min(minX, rect.X);
				minY = Math.Min(minY, rect.Y);
				// Right and Bottom are exclusive edges (X + Width). Example: (0,0,10,10) and
				// (20,5,5,5) give (0,0,25,10).
				maxX = Math.Max(maxX, rect.Right);
				maxY = Math.Max(maxY, rect.Bottom);
			}

			return new Rectangle(minX, minY, maxX - minX, maxY - minY);
		}

		public static Vector2 ScaleVector(Vector2 source, float scale)
		{
			// Both coordinates are truncated toward zero to whole numbers. Example: (3.7, -2.5) at
			// scale 1 gives (3, -2).
			return new Vector2((int)(source.X * scale), (int)(source.Y * scale));
		}

		/// <summary>
		/// Scale <paramref name="source"/> with factor <paramref name="scale"/> starting at the
		/// left upper corner.
		/// </summary>
		/// <param name="source">The <see cref="Rectangle"/> which should be scaled.</param>
		/// <param name="scale">The factor by which source should be scaled.</param>
		/// <returns>A rectangle that is scaled by <paramref name="scale"/> compared to <paramref name="source"/>.</returns>
		public static Rectangle ScaleRectangle(Rectangle source, float scale)
		{
			// Position is kept and only the size is scaled, truncated. Example: a width of 5 at
			// scale 1.5 gives 7.
			return new Rectangle(source.X, source.Y, (int)(source.Width * scale), (int)(source.Height * scale));
		}

		/// <summary>
		/// Check whether a line specified through <paramref name="p1"/> and <paramref name="p2"/>
		/// intersects with the given <paramref name="r"/>.
		/// </summary>
		public static bool LineIntersectsRect(Point p1, Point p2, Rectangle r)
		{
			// A segment lying wholly inside crosses no edge, so the last term catches it.
			return LineIntersectsLine(p1, p2, new Point(r.X, r.Y), new Point(r.X + r.Width, r.Y)) ||
				   LineIntersectsLine(p1, p2, new Point(r.X + r.Width, r.Y), new Point(r.X + r.Width, r.Y + r.Height)) ||
				   LineIntersectsLine(p1, p2, new Point(r.X + r.Width, r.Y + r.Height), new Point(r.X, r.Y + r.Height)) ||
				   LineIntersectsLine(p1, p2, new Point(r.X, r.Y + r.Height), new Point(r.X, r.Y)) ||
				   (r.Contains(p1) && r.Contains(p2));
		}

		/// <summary>
		/// r is the parameter along a1→a2 and s along b1→b2. The segments meet when both lie in [0;
		/// 1], ends included.
		/// </summary>
		private static bool LineIntersectsLine(Point a1, Point a2, Point b1, Point b2)
		{
			float numerator = (a1.Y - b1.Y) * (b2.X - b1.X) - (a1.X - b1.X) * (b2.Y - b1.Y);
			float denominator = (a2.X - a1.X) * (b2.Y - b1.Y) - (a2.Y - a1.Y) * (b2.X - b1.X);


			// A zero denominator means parallel or collinear segments. These return false, even
			// when they overlap.
			if (denominator == 0) return false;

			float r = numerator / denominator;

			numerator = (a1.Y - b1.Y) * (a2.X - a1.X) - (a1.X - b1.X) * (a2.Y - a1.Y);


			float s = numerator / denominator;


			if (r < 0 || r > 1 || s < 0 || s > 1)
				return false;


			return true;
		}

		/// <summary>
		/// Inflate the rectangle symmetrically around its center.
		/// </summary>
		public static Rectangle Inflated(this Rectangle rectangle, int x, int y)
		{
			// Rectangle is a struct, so only the copy is inflated. Each side grows by x and y.
			// Example: (10,10,20,20) inflated by 5,5 gives (5,5,30,30).
			Rectangle inflated = rectangle;
			inflated.Inflate(x, y);
			return inflated;
		}


		/// <summary>
		/// Mirror the given <see cref="Vector2"/> horizontally around xPos.
		/// </summary>
		/// <param name="v">The vector to mirror.</param>
		/// <param name="x">The horizontal mirror point.</param>
		/// <returns>The mirrored position.</returns>
		public static Vector2 MirrorHorizontallyAround(this Vector2 v, int x)
		{
			// The point is reflected across the vertical line at x. Example: v.X = 3 and x = 10
			// give 17.
			float diffX = x - v.X;
			return new Vector2(v.X + diffX * 2, v.Y);
		}

		/// <summary>
		/// Mirror the given <see cref="Vector2"/> vertically around yPos.
		/// </summary>
		/// <param name="v">The vector to mirror.</param>
		/// <param name="y">The vertical mirror point.</param>
		/// <returns>The mirrored position.</returns>
		public static Vector2 MirrorVerticallyAround(this Vector2 v, int y)
		{
			// The point is reflected across the horizontal line at y. Example: v.Y = 4 and y = 1
			// give -2.
			float diffY = y - v.Y;
			return new Vector2(v.X, v.Y + diffY * 2);
		}

		/// <summary>
		/// Generate a random point with one coordinate on the border of the rectangle.
		/// </summary>
		public static Vector2 RandomPosOnBorder(this Rectangle rect)
		{
			switch (Utility.Randomize(4))
			{
				case 0: // Top border
					return new Vector2(rect.Left + Utility.Randomize(rect.Width), rect.Top);
				case 1: // Right border
					// Right and Bottom are exclusive, so points on those two borders lie just
					// outside Rectangle.Contains.
					return new Vector2(rect.Right, rect.Top + Utility.Randomize(rect.Height));
				case 2: // Bottom border
					return new Vector2(rect.Left + Utility.Randomize(rect.Width), rect.Bottom);
				case 3: // Left border
					return new Vector2(rect.Left, rect.Top + Utility.Randomize(rect.Height));
				default:
					// This should never happen.
					throw new Exception("The RNG in RandomPosOnBorder generated a number outside the wanted range.");
			}
		}

		/// <summary>
		/// This bisects the start vertical speed between 0 and -30 until the simulated rise is
		/// within one unit of -yDist. The loop ends only then, so yDist must be reachable by a
		/// speed in that range.
		/// </summary>
		public static Vector2 NeededJumpHeight(float xDist, float yDist, float grav)
		{
			double maxJumpHeight = -30;
			double minJumpHeight = 0;

			double tryingJumpHeight = minJumpHeight + ((maxJumpHeight - minJumpHeight) / 2);

			float gravityDirection = grav;

			double timeToApex = 0;

			while (true)
			{
				timeToApex = (tryingJumpHeight / (double)gravityDirection);
				// This is the sum of an arithmetic series, n/2·(2·first + (n - 1)·step): the
				// distance covered over timeToApex frames, starting at tryingJumpHeight and
				// changing by gravity each frame.
				double distanceAtApex = timeToApex / 2 * (2 * tryingJumpHeight + (timeToApex - 1) * gravityDirection);
				if (Math.Abs(distanceAtApex + yDist) < 1.0)
					break;
				else if (distanceAtApex < -yDist)
				{
					minJumpHeight = tryingJumpHeight;
				}
				else if (distanceAtApex > -yDist)
				{
					maxJumpHeight = tryingJumpHeight;
				}
				tryingJumpHeight = minJumpHeight + ((maxJumpHeight - minJumpHeight) / 2);
			}

			// The frame count's sign depends on the signs of speed and gravity, so it is made
			// positive before xDist is spread evenly over it.
			Vector2 ret = new Vector2((float)(xDist / Math.Abs(timeToApex)), (float)tryingJumpHeight);
			return ret;
		}

		//Calculate the speed to pass the object over (xdist, ydist) under the influence of gravity (grav)
		//By returning a vector2 of speed in the x direction given the starting speed in the y direction
		public static Vector2 ThrowTowards(float xdist, float ydist, float grav, float ySpeed)
		{
			float sy = ySpeed;
			float ay = grav;
			float half = (ay / 2);
			double a = -((2 * sy - ay) / 4) / (half);
			double q = a * a;
			// t1 is the flight time from a quadratic in t for the vertical motion. The horizontal
			// speed spreads xdist evenly over that time.
			float t1 = (float)(Math.Sqrt((Utility.Abs(ydist) / (half)) + q) + a);
			Vector2 toReturn = new Vector2(xdist / t1, (ySpeed));

			return toReturn;
		}

		/// <summary>
		/// Each segment runs from its start to start + vector and is treated as y = A·x. A vector
		/// with X == 0 has an infinite slope.
		/// </summary>
		public static bool Intersects(this Vector2 vec, Vector2 vecStart, Vector2 other, Vector2 otherStart)
		{
			//y = Ax
			float A = vec.Y / vec.X;
			float B = other.Y / other.X;

			//if parallell
			if (Utility.Abs(A - B) < 0.001f)
			{
				// For parallel segments, the result is true only when both starts are equal or
				// both end points match within 0.001 on each axis. Overlapping parallel segments
				// that share neither count as not intersecting.
				int prlFlag = 0;
				return prlFlag == 1 ||
					(prlFlag |= (vecStart == otherStart) ?
						1 : 0) == 1 ||
						(prlFlag |= (Utility.Abs(vecStart.X + vec.X - (otherStart.X + other.X)) < 0.001f) && (Utility.Abs(vecStart.Y + vec.Y - (otherStart.Y + other.Y)) < 0.001f) ? 1 : 0) == 1;
			}

			//calculate intersection
			float xIntersect = (otherStart.Y - vecStart.Y + (A * vecStart.X) - (B * otherStart.X)) / (A - B);
			float yIntersect = (B * (xIntersect - otherStart.X)) + otherStart.Y;

			int x = 1;

			//check if within bounds
			bool xIsWithinVec = Math.Min(vecStart.X, vecStart.X + vec.X) <= xIntersect && xIntersect <= Math.Max(vecStart.X, vecStart.X + vec.X) ? true : false;
			bool xIsWithinOther = Math.Min(otherStart.X, otherStart.X + other.X) <= xIntersect && xIntersect <= Math.Max(otherStart.X, otherStart.X + other.X) ? true : false;

			bool yIsWithinVec = Math.Min(vecStart.Y, vecStart.Y + vec.Y) <= yIntersect && yIntersect <= Math.Max(vecStart.Y, vecStart.Y + vec.Y) ? true : false;
			bool yIsWithinOther = Math.Min(otherStart.Y, otherStart.Y + other.Y) <= yIntersect && yIntersect <= Math.Max(otherStart.Y, otherStart.Y + other.Y) ? true : false;

			// This is true only when the crossing lies inside both segments' x and y spans, ends
			// included.
			return (x & (xIsWithinVec ? 1 : 0) & (xIsWithinOther ? 1 : 0) & (yIsWithinVec ? 1 : 0) & (yIsWithinOther ? 1 : 0)) != 0;
		}

		/// <summary>
		/// Unlike the Vector2 overload, the bounds here are strict. A crossing exactly at a segment
		/// end, or on a segment with zero width or height, does not count.
		/// </summary>
		public static bool Intersects(this Vector2 vec, Point vecStart, Vector2 other, Point otherStart)
		{
			//y = Ax
			float A = vec.Y / vec.X;
			float B = other.Y / other.X;
			//if parallell
			if (Utility.Abs(A - B) < 0.001f)
			{
				int prlFlag = 0;

				return prlFlag == 1 ||
					(prlFlag |= (vecStart.Equals(otherStart)) ?
						1 : 0) == 1 ||
						(prlFlag |= (Utility.Abs(vecStart.X + vec.X - (otherStart.X + other.X)) < 0.001f) && (Utility.Abs(vecStart.Y + vec.Y - (otherStart.Y + other.Y)) < 0.001f) ? 1 : 0) == 1;

			}

			//calculate intersection
			float xIntersect = (otherStart.Y - vecStart.Y + (A * vecStart.X) - (B * otherStart.X)) / (A - B);
			float yIntersect = (B * (xIntersect - otherStart.X)) + otherStart.Y;

			int x = 1;
			//check if within bounds
			bool xIsWithinVec = Math.Min(vecStart.X, vecStart.X + vec.X) < xIntersect && xIntersect < Math.Max(vecStart.X, vecStart.X + vec.X) ? true : false;
			bool xIsWithinOther = Math.Min(otherStart.X, otherStart.X + other.X) < xIntersect && xIntersect < Math.Max(otherStart.X, otherStart.X + other.X) ? true : false;

			bool yIsWithinVec = Math.Min(vecStart.Y, vecStart.Y + vec.Y) < yIntersect && yIntersect < Math.Max(vecStart.Y, vecStart.Y + vec.Y) ? true : false;
			bool yIsWithinOther = Math.Min(otherStart.Y, otherStart.Y + other.Y) < yIntersect && yIntersect < Math.Max(otherStart.Y, otherStart.Y + other.Y) ? true : false;

			return (x & (xIsWithinVec ? 1 : 0) & (xIsWithinOther ? 1 : 0) & (yIsWithinVec ? 1 : 0) & (yIsWithinOther ? 1 : 0)) != 0;
		}

		/// <summary>
		/// Below means a greater Y than the line through startingPoint with the slope's direction
		/// at point.X.
		/// </summary>
		public static bool IsBelowSlope(Vector2 startingPoint, Vector2 slope, Vector2 point)
		{
			float x1 = startingPoint.X;
			float y1 = startingPoint.Y;

			float y = (slope.Y / slope.X) * (point.X - x1) + y1;

			return point.Y > y;
		}

		public static bool IsBelowSlope(Vector2 startingPoint, Vector2 slope, Point point)
		{
			return Geometry.IsBelowSlope(startingPoint, slope, new Vector2(point.X, point.Y));
		}

		public static bool IsAboveSlope(Vector2 startingPoint, Vector2 slope, Vector2 point)
		{
			float x1 = startingPoint.X;
			float y1 = startingPoint.Y;

			float y = (slope.Y / slope.X) * (point.X - x1) + y1;

			return point.Y < y;
		}

		public static bool IsAboveSlope(Vector2 startingPoint, Vector2 slope, Point point)
		{
			return Geometry.IsAboveSlope(startingPoint, slope, new Vector2(point.X, point.Y));
		}

		public static bool IsRightOfSlope(Vector2 startingPoint, Vector2 slope, Vector2 point)
		{
			float x1 = startingPoint.X;
			float y1 = startingPoint.Y;

			float a = slope.Y / slope.X;

			// This solves the line for x at point.Y, then compares it with point.X.
			float x = (point.Y - y1) / (a) + x1;

			return x < point.X;
		}

		public static bool IsRightOfSlope(Vector2 startingPoint, Vector2 slope, Point point)
		{
			return Geometry.IsRightOfSlope(startingPoint, slope, new Vector2(point.X, point.Y));
		}

		public static bool IsLeftOfSlope(Vector2 startingPoint, Vector2 slope, Vector2 point)
		{
			float x1 = startingPoint.X;
			float y1 = startingPoint.Y;

			float a = slope.Y / slope.X;

			float x = (point.Y - y1) / (a) + x1;

			return x > point.X;
		}

		public static bool IsLeftOfSlope(Vector2 startingPoint, Vector2 slope, Point point)
		{
			return Geometry.IsLeftOfSlope(startingPoint, slope, new Vector2(point.X, point.Y));
		}

		public static float PointDistance(float x1, float y1, float x2, float y2)
		{
			return PointDistance(new Vector2(x1, y1), new Vector2(x2, y2));
		}

		public static float PointDistance(Point p1, Point p2)
		{
			return PointDistance(new Vector2(p1.X, p1.Y), new Vector2(p2.X, p2.Y));
		}

		public static float PointDistance(Vector2 p1, Vector2 p2)
		{
			return Vector2.Distance(p1, p2);
		}

		/// <summary>
		/// This measures the distance to the nearest corner, not the nearest edge, and is positive
		/// even for a point inside. Example: p = (5, -10) and rect (0,0,10,10) give √125 ≈ 11.18,
		/// although the top edge is 10 away.
		/// </summary>
		public static float PointDistance(Vector2 p1, Rectangle rect)
		{
			float topLeft = Vector2.Distance(p1, new Vector2(rect.X, rect.Y));
			float bottomLeft = Vector2.Distance(p1, new Vector2(rect.X, rect.Bottom));
			float topRight = Vector2.Distance(p1, new Vector2(rect.Right, rect.Y));
			float bottomRight = Vector2.Distance(p1, new Vector2(rect.Right, rect.Bottom));
			return Math.Min(Math.Min(topLeft, bottomLeft), Math.Min(topRight, bottomRight));
		}

		public static float DistanceSquared(float x1, float y1, float x2, float y2)
		{
			return DistanceSquared(new Vector2(x1, y1), new Vector2(x2, y2));
		}

		public static float DistanceSquared(Point p1, Point p2)
		{
			return DistanceSquared(new Vector2(p1.X, p1.Y), new Vector2(p2.X, p2.Y));
		}

		public static float DistanceSquared(Vector2 p1, Vector2 p2)
		{
			return Vector2.DistanceSquared(p1, p2);
		}

		public static float DistanceSquared(Vector2 p1, Rectangle rect)
		{
			float topLeft = Vector2.DistanceSquared(p1, new Vector2(rect.X, rect.Y));
			float bottomLeft = Vector2.DistanceSquared(p1, new Vector2(rect.X, rect.Bottom));
			float topRight = Vector2.DistanceSquared(p1, new Vector2(rect.Right, rect.Y));
			float bottomRight = Vector2.DistanceSquared(p1, new Vector2(rect.Right, rect.Bottom));
			return Math.Min(Math.Min(topLeft, bottomLeft), Math.Min(topRight, bottomRight));
		}

		public static float Distance(int value1, int value2)
		{
			return Math.Abs(value1 - value2);
		}

		public static float Distance(float value1, float value2)
		{
			return Math.Abs(value1 - value2);
		}

		/// <summary>
		/// Only the truncated centre and eight boundary samples are tested: the four corners and
		/// the four edge midpoints. The non-short-circuit | evaluates all of them.
		/// </summary>
		public static bool CircleCollision(float x, float y, float radius, Rectangle other)
		{
			bool flag = false;
			return
				flag |
				other.Contains((int)x, (int)y) |
				PointDistance(x, y, other.Left, other.Top) < radius |
				PointDistance(x, y, other.Left, other.Top + other.Height / 2f) < radius |
				PointDistance(x, y, other.Right, other.Top) < radius |
				PointDistance(x, y, other.Right, other.Top + other.Height / 2f) < radius |
				PointDistance(x, y, other.Right, other.Bottom) < radius |
				PointDistance(x, y, other.Left, other.Bottom) < radius |
				PointDistance(x, y, other.Left + other.Width / 2f, other.Top) < radius |
				PointDistance(x, y, other.Left + other.Width / 2f, other.Bottom) < radius;
		}

		public static Rectangle RotateRectangle(Rectangle rect, Vector2 origin, float angle)
		{
			// XNA matrices act on row vectors, so the product applies left to right. It moves
			// origin to zero, rotates, moves back, then shifts.
			Matrix translation =
				Matrix.CreateTranslation(new Vector3(-origin, 0)) *
				Matrix.CreateRotationZ(angle) *
				Matrix.CreateTranslation(new Vector3(origin, 0)) *
				Matrix.CreateTranslation(new Vector3(new Vector2(rect.X, rect.Y), 0));

			Vector2 topLeft = new Vector2(0, 0);
			Vector2 topRight = new Vector2(rect.Width, 0);
			Vector2 bottomLeft = new Vector2(0, rect.Height);
			Vector2 bottomRight = new Vector2(rect.Width, rect.Height);

			Vector2.Transform(ref topLeft, ref translation, out topLeft);
			Vector2.Transform(ref topRight, ref translation, out topRight);
			Vector2.Transform(ref bottomLeft, ref translation, out bottomLeft);
			Vector2.Transform(ref bottomRight, ref translation, out bottomRight);

			// The result is the axis-aligned box around the four transformed corners, with
			// position and size truncated toward zero.
			Vector2 min = Vector2.Min(Vector2.Min(topLeft, topRight), Vector2.Min(bottomLeft, bottomRight));
			Vector2 max = Vector2.Max(Vector2.Max(topLeft, topRight), Vector2.Max(bottomLeft, bottomRight));

			return new Rectangle((int)min.X, (int)min.Y, (int)(max.X - min.X), (int)(max.Y - min.Y));
		}

		/// <summary>
		/// The result lies in [-PI; PI]. Equal points give 0.
		/// </summary>
		public static float PointDirection(float x1, float y1, float x2, float y2)
		{
			float dx = (x2 - x1);
			return (float)Math.Atan2(y2 - y1, dx);
		}

		public static float PointDirectionFast(float x1, float y1, float x2, float y2)
		{
			float dx = (x2 - x1);
			float dy = (y2 - y1);
			float x = dy / dx;
			if (x < -1 || x > 1)
			{
				// For |dy/dx| > 1 this uses atan(x) = PI/2 - atan(1/x), with the same rational
				// approximation applied to 1/x. Example: dx = 1, dy = 2 gives 1.571 - 2/4.28 ≈
				// 1.104, against atan(2) ≈ 1.107.
				var res = MathHelper.PiOver2 - (dx / dy) / (1 + 0.28f * (dx / dy) * (dx / dy));
				// The steep branch yields ]0; PI[, so a negative dy moves the result into the
				// lower half-plane.
				if (dy < 0)
					res -= MathHelper.Pi;

				return res;
			}


			// atan(x) ≈ x / (1 + 0.28·x²), for |x| ≤ 1.
			var r = x / (1 + 0.28f * x * x);

			// A negative dx means the true angle is in the left half-plane, so the result is
			// shifted by PI toward the sign of dy.
			if (dx < 0)
			{
				if (dy < 0)
				{
					return r - MathHelper.Pi;
				}

				return r + MathHelper.Pi;
			}

			return r;
		}

		public static float PointDirection(Point p1, Point p2)
		{
			return PointDirection(p1.X, p1.Y, p2.X, p2.Y);
		}

		public static float PointDirection(Vector2 p1, Vector2 p2)
		{
			return PointDirection(p1.X, p1.Y, p2.X, p2.Y);
		}

		public static float PointDirectionFast(Point p1, Point p2)
		{
			return PointDirectionFast(p1.X, p1.Y, p2.X, p2.Y);
		}

		public static float PointDirectionFast(Vector2 p1, Vector2 p2)
		{
			return PointDirectionFast(p1.X, p1.Y, p2.X, p2.Y);
		}

		public static float ToAngle(float x, float y)
		{
			return (float)Math.Atan2(y, x);
		}

		public static float ToAngle(Vector2 vector)
		{
			return (float)Math.Atan2(vector.Y, vector.X);
		}

		public static float GetAngle(this Vector2 vector)
		{
			return (float)Math.Atan2(vector.Y, vector.X);
		}

		/// <summary>
		/// Gets the angle of the specified <paramref name="vector"/> as a <see cref="Rad"/>.
		/// </summary>
		/// <param name="vector">The vector for which to get the angle in radians.</param>
		/// <returns> The angle of the <paramref name="vector"/> in radians.</returns>
		public static Rad GetRad(this Vector2 vector)
		{
			return new Rad(vector.GetAngle());
		}

		/// <summary>
		/// Gets the angle of the specified <paramref name="vector"/> as a <see cref="Deg"/>.
		/// </summary>
		/// <param name="vector">The vector for which to get the angle in degrees.</param>
		/// <returns> The angle of the <paramref name="vector"/> in degrees.</returns>
		public static Deg GetDeg(this Vector2 vector)
		{
			return vector.GetRad().Deg;
		}

		/// <summary>
		/// Interpolates the value between <paramref name="startX"/> and
		/// <paramref name="endX"/> at position <paramref name="pos"/>.
		/// <paramref name="pos"/> is clamped to be between startX and endX.
		/// </summary>
		/// <param name="startX">The start of our range of values</param>
		/// <param name="endX">The end of our range of values</param>
		/// <param name="pos">The point in the range we should interpolate.</param>
		/// <returns>
		/// A normalized value representing the interpolated value between
		/// <paramref name="startX"/> and <paramref name="endX"/> evaluated at
		/// <paramref name="pos"/>.
		/// </returns>
		public static float GetFactor(float startX, float endX, float pos)
		{
			// Example: startX 10, endX 20, pos 15 gives 0.5.
			float factor = 0;
			if (pos < startX)
			{
				factor = 0;
			}
			else if (pos > endX)
			{
				factor = 1;
			}
			else
			{
				factor = (pos - startX) / (endX - startX);
			}

			// Clamp
			factor = Utility.Clamp(factor, 0, 1);

			return factor;
		}

		/// <summary>
		/// This projects p onto the infinite line through a and b. t is not clamped, so the result
		/// can lie beyond a or b. Example: a = (0,0), b = (10,0), p = (15,3) gives (15,0).
		/// </summary>
		public static Point GetClosestPoint(Point a, Point b, Point p)
		{
			Point ap = new Point(p.X - a.X, p.Y - a.Y);
			Point ab = new Point(b.X - a.X, b.Y - a.Y);

			double ab2 = Math.Pow(ab.X, 2) + Math.Pow(ab.Y, 2);

			double ap_ab = (ap.X * ab.X) + (ap.Y * ab.Y);
			double t = ap_ab / ab2;

			return new Point((int)(a.X + ab.X * t), (int)(a.Y + ab.Y * t));
		}

		/// <summary>
		/// This is the unsigned shortest difference, in [0; PI]. Example: 170° and -170° give 340°
		/// directly and 20° the other way, so the result is 20°.
		/// </summary>
		public static float AngleDistance(float angle1, float angle2)
		{
			angle1 = MathHelper.WrapAngle(angle1);
			angle2 = MathHelper.WrapAngle(angle2);

			float fromRight = Distance(angle2, angle1);

			float lowAngle = Math.Min(angle2, angle1);
			float highAngle = Math.Max(angle2, angle1);


			// Lifting the lower angle by a full turn measures the gap the other way round the
			// circle.
			lowAngle += 2 * MathHelper.Pi;
			float fromLeft = Distance(highAngle, lowAngle);

			return Math.Min(fromRight, fromLeft);
		}

		/// <summary>
		/// This is the signed shortest turn from angle1 to angle2, in [-PI; PI]. Example: 170° to
		/// -170° gives diff0 = -340°, and adding 360° yields +20°. On an exact half turn, -PI wins
		/// because a later candidate must be strictly smaller.
		/// </summary>
		public static float TurnDistance(float angle1, float angle2)
		{
			angle1 = MathHelper.WrapAngle(angle1);
			angle2 = MathHelper.WrapAngle(angle2);

			float diff0 = angle2 - angle1;


			// This starts above every candidate (at most 3PI after wrapping), so the first
			// candidate is always taken.
			float closest = MathHelper.Pi * 4;
			int best = 0;
			for (int i = -1; i < 2; i++)
			{
				float left = Utility.Abs(diff0 + i * 2 * MathHelper.Pi);

				if (left < closest)
				{
					best = i;
					closest = left;
				}
			}

			return diff0 + best * 2 * MathHelper.Pi;

		}

		public static float LongestTurnDistance(float angle1, float angle2)
		{
			return 2 * MathHelper.Pi - Math.Abs(Geometry.TurnDistance(angle1, angle2));
		}

		public static void MoveInDirection(ref Vector2 pos, float speed, float angle)
		{
			pos.X += speed * InternalCos(angle);
			pos.Y += speed * InternalSin(angle);
		}

		public static void MoveInDirectionFast(ref Vector2 pos, float speed, float angle)
		{
			FastSinCos(angle, out float angleSin, out float angleCos);
			pos.X += angleCos * speed;
			pos.Y += angleSin * speed;
		}

		public static void MoveInDirectionFastWrapped(ref Vector2 pos, float speed, float angle)
		{
			FastSinCosWrapped(angle, out float angleSin, out float angleCos);
			pos.X += angleCos * speed;
			pos.Y += angleSin * speed;
		}

		/// <summary>
		/// The float is passed by value, so the caller's variable stays unchanged and only the
		/// result is moved.
		/// </summary>
		public static float MoveTowardsAngle(this float currentAngle, float targetAngle, float delta)
		{
			MoveTowardsAngle(ref currentAngle, targetAngle, delta);
			return currentAngle;
		}

		/// <summary>
		/// currentAngle moves by exactly delta toward the target, the shorter way round. Within
		/// delta/2 of the target it stays put, so it does not jitter around the target. The result
		/// is not wrapped and can leave ]-PI; PI].
		/// </summary>
		public static void MoveTowardsAngle(ref float currentAngle, float targetAngle, float delta)
		{
			float halfDelta = delta / 2;

			float diff1 = currentAngle - targetAngle;
			float diff2;

			// This is the same difference measured the other way round the circle. The smaller of
			// the two picks the turn direction.
			if (diff1 > 0)
			{
				diff2 = diff1 - 2f * MathHelper.Pi;
			}
			else
			{
				diff2 = diff1 + 2f * MathHelper.Pi;
			}

			if (Math.Abs(diff2) < Math.Abs(diff1))
				diff1 = diff2;

			// A positive difference means current is ahead of the target. Example: delta = 0.1 and
			// diff = 0.04 lies inside the ±0.05 dead zone, so nothing changes.
			if (diff1 > halfDelta)
			{
				currentAngle -= delta;
			}
			else if (diff1 < -halfDelta)
			{
				currentAngle += delta;
			}
		}

		[Obsolete()]
		public static float LengthDirX(float length, float angle)
		{
			return InternalSin(angle) * length;
		}

		public static float LengthDirX2(float length, float angle)
		{
			return InternalCos(angle) * length;
		}

		public static float LengthDirY2(float length, float angle)
		{
			return InternalSin(angle) * length;
		}

		/// <summary>
		/// This is De Casteljau's construction for a cubic curve. Ratio 0 gives q1 and ratio 1
		/// gives q4, while q2 and q3 only pull the curve.
		/// </summary>
		public static Vector2 PositionOnBezier(Vector2 q1, Vector2 q2, Vector2 q3, Vector2 q4, float ratio)
		{
			Vector2 xA = Geometry.Lerp(q1, q2, ratio);
			Vector2 xB = Geometry.Lerp(q2, q3, ratio);
			Vector2 xC = Geometry.Lerp(q3, q4, ratio);

			Vector2 xAB = Geometry.Lerp(xA, xB, ratio);
			Vector2 xBC = Geometry.Lerp(xB, xC, ratio);

			return Geometry.Lerp(xAB, xBC, ratio);
		}

		#region Lerp
		/// <summary>
		/// Calculate the lerped value between <paramref name="a"/> and
		/// <paramref name="b"/> for the <paramref name="ratio"/> given.
		/// </summary>
		/// <param name="a">The starting value for the lerp.</param>
		/// <param name="b">The end value for the lerp.</param>
		/// <param name="ratio">
		/// The ratio for our lerp (multiplied with <paramref name="b"/> respectively (1 - <paramref name="ratio"/>) with
		/// <paramref name="a"/> and added together to calculate linearly interpolated vector.
		/// </param>
		/// <returns>
		/// Returns the interpolated value for the given ratio between <paramref name="a"/> and <paramref name="b"/>
		/// </returns>
		public static Point Lerp(Point a, Point b, float ratio)
		{
			// Each coordinate is truncated toward zero after interpolation.
			return new Point((int)Lerp(a.X, b.X, ratio), (int)Lerp(a.Y, b.Y, ratio));
		}

		/// <summary>
		/// Calculate the lerped value between <paramref name="a"/> and
		/// <paramref name="b"/> for the <paramref name="ratio"/> given.
		/// </summary>
		/// <param name="a">The starting value for the lerp.</param>
		/// <param name="b">The end value for the lerp.</param>
		/// <param name="ratio">
		/// The ratio for our lerp (multiplied with <paramref name="b"/> respectively (1 - <paramref name="ratio"/>) with
		/// <paramref name="a"/> and added together to calculate linearly interpolated vector.
		/// </param>
		/// <returns>
		/// The linearly interpolated vector of <paramref name="a"/> and <paramref name="b"/> for the given ratio.
		/// </returns>
		public static Vector2 Lerp(Vector2 a, Vector2 b, float ratio)
		{
			return new Vector2(Geometry.Lerp(a.X, b.X, ratio), Geometry.Lerp(a.Y, b.Y, ratio));
		}

		/// <summary>
		/// Lerp between two values.
		/// </summary>
		/// <param name="a">The first value.</param>
		/// <param name="b">The second value.</param>
		/// <param name="ratio">The lerp ratio between both values.</param>
		public static float Lerp(float a, float b, float ratio)
		{
			// ratio is not clamped, so values outside [0; 1] extrapolate past a or b.
			return a + (b - a) * ratio;
		}
		#endregion

		/// <summary>
		/// This method is meant to mimic the ((x1, y1), (x2, y2)) => (x, y) style
		/// of movement calculations, only with a vector whose length can be predetermined.
		/// </summary>
		/// <param name="from">The position from which the direction of the movement is applied.</param>
		/// <param name="target">The target to which should be moved.</param>
		/// <param name="length">The length of the two-dimensional vector indicating the direction.</param>
		/// <returns>A 2-dimensional vector pointing from <paramref name="from"/> towards <paramref name="target"/>.</returns>
		public static Vector2 VectorTowards(Vector2 from, Vector2 target, float length = 1)
		{
			// Equal points give angle 0, so the result is (length, 0).
			float pointDirection = PointDirection(from, target);
			return ToVector(length, pointDirection);
		}

		/// <summary>
		/// Convert a polar coordinate represented by <paramref name="length"/> and
		/// <paramref name="angle"/> to a vector with x = <paramref name="length"/>* cos(<paramref name="angle"/>)
		/// and y= <paramref name="length"/>* sin(<paramref name="angle"/>)
		/// </summary>
		/// <param name="length">The length for the vector</param>
		/// <param name="angle">The angle</param>
		/// <returns>A vector with x = <paramref name="length"/>* cos(<paramref name="angle"/>)
		/// and y= <paramref name="length"/>* sin(<paramref name="angle"/>)</returns>
		public static Vector2 ToVector(float length, float angle)
		{
			return new Vector2(LengthDirX2(length, angle), LengthDirY2(length, angle));
		}

		/// <summary>
		/// Convert a polar coordinate represented by <paramref name="length"/> and
		/// <paramref name="angle"/> to a vector with x = <paramref name="length"/>* cos(<paramref name="angle"/>)
		/// and y= <paramref name="length"/>* sin(<paramref name="angle"/>)
		/// using the fast FastSinCos function.
		/// </summary>
		/// <param name="length">The length for the vector</param>
		/// <param name="angle">The angle</param>
		/// <returns>A vector with x = <paramref name="length"/>* cos(<paramref name="angle"/>)
		/// and y= <paramref name="length"/>* sin(<paramref name="angle"/>)</returns>
		public static Vector2 ToVectorFast(float length, float angle)
		{
			FastSinCos(angle, out float angleSin, out float angleCos);
			return new Vector2(angleCos * length, angleSin * length);
		}

		/// <summary>
		/// Convert a polar coordinate represented by <paramref name="length"/> and
		/// <paramref name="angle"/> to a vector with x = <paramref name="length"/>* cos(<paramref name="angle"/>)
		/// and y= <paramref name="length"/>* sin(<paramref name="angle"/>)
		/// using the fast FastSinCos function.
		/// </summary>
		/// <param name="length">The length for the vector</param>
		/// <param name="angle">The angle</param>
		/// <returns>A vector with x = <paramref name="length"/>* cos(<paramref name="angle"/>)
		/// and y= <paramref name="length"/>* sin(<paramref name="angle"/>)</returns>
		public static Vector2 ToVectorFastWrapped(float length, float angle)
		{
			FastSinCosWrapped(angle, out float angleSin, out float angleCos);
			return new Vector2(angleCos * length, angleSin * length);
		}

		public static Vector2 ToVector(float length, Deg angle)
		{
			return ToVector(length, angle.Rad);
		}

		public static Vector2 ToVector(float length, Rad angle)
		{
			return ToVector(length, angle.Angle);
		}

		public static Point ToPoint(float length, Rad angle)
		{
			return ToVector(length, angle).AsPoint();
		}



		/// <summary>
		/// PI - angle reflects across the vertical axis: cosine flips sign and sine is kept.
		/// Example: 30° becomes 150°.
		/// </summary>
		public static float FlipAngleHorizontal(float angle)
		{
			return 180.ToRadians() - angle;
		}

		[Obsolete()]
		public static float LengthDirY(float length, float angle)
		{
			return InternalCos(angle) * length;
		}

		public static void SetRectangleCenter(int x, int y, ref Rectangle rect)
		{
			// Half sizes are truncated toward zero. Example: centre x = 10 with width 5 gives X =
			// 7.
			rect = new Rectangle((int)(x - rect.Width / 2f), (int)(y - rect.Height / 2f), rect.Width, rect.Height);
		}

		#region Unsafe Functions
		private static float InternalSin(float angle)
		{
			return (float)Math.Sin(angle);
		}

		private static float InternalCos(float angle)
		{
			return (float)Math.Cos(angle);
		}
		#endregion
	}
}
