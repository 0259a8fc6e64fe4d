using GamedevUtility;
using Microsoft.Xna.Framework;

namespace Owlboy.GameMovements.EnemyMovements
{
    /// <summary>
    /// Cubic Bezier curve through four control points, read as a position at a ratio from 0 (Q1)
    /// to 1 (Q4). A value type, so None and copies can have their points set freely.
    /// </summary>
    public struct BezierPath
    {
        public static readonly BezierPath None = new BezierPath();

        public Vector2 Q1;
        public Vector2 Q2;
        public Vector2 Q3;
        public Vector2 Q4;

        public BezierPath(Vector2 q1, Vector2 q2, Vector2 q3, Vector2 q4)
        {
            Q1 = q1;
            Q2 = q2;
            Q3 = q3;
            Q4 = q4;
        }

        public Vector2 PositionAt(float ratio)
        {
            // De Casteljau: repeated lerps at ratio give the point on the curve.
            Vector2 firstSpan = Geometry.Lerp(Q1, Q2, ratio);
            Vector2 middleSpan = Geometry.Lerp(Q2, Q3, ratio);
            Vector2 lastSpan = Geometry.Lerp(Q3, Q4, ratio);

            return Geometry.Lerp(Geometry.Lerp(firstSpan, middleSpan, ratio), Geometry.Lerp(middleSpan, lastSpan, ratio), ratio);
        }
    }
}
