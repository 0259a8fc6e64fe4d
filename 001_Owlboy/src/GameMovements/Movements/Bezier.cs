/*
 * Cubic Bezier easing curve: the four control points are blended by repeated linear interpolation,
 * and only the Y of the final point is returned as the eased value.
 */
using GamedevUtility;
using Microsoft.Xna.Framework;

namespace Owlboy.GameMovements.Movements
{
	public class Bezier : TweenFunction
	{
		public Vector2 Q1;
		public Vector2 Q2;
		public Vector2 Q3;
		public Vector2 Q4;

		public Bezier(Vector2 q1, Vector2 q2, Vector2 q3, Vector2 q4)
		{
			Q1 = q1;
			Q2 = q2;
			Q3 = q3;
			Q4 = q4;
		}

		public override float AtPoint(float ratio)
		{
			Vector2 firstSpan = Geometry.Lerp(Q1, Q2, ratio);
			Vector2 middleSpan = Geometry.Lerp(Q2, Q3, ratio);
			Vector2 lastSpan = Geometry.Lerp(Q3, Q4, ratio);

			Vector2 leftPoint = Geometry.Lerp(firstSpan, middleSpan, ratio);
			Vector2 rightPoint = Geometry.Lerp(middleSpan, lastSpan, ratio);

			// The ratio is the curve parameter, not an X coordinate, so the X parts of the control
			// points never affect the result.
			return Geometry.Lerp(leftPoint, rightPoint, ratio).Y;
		}
	}
}
