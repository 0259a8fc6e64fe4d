using System;
using Microsoft.Xna.Framework;

namespace Owlboy.GameMovements.EnemyMovements
{
    /// <summary>
    /// Walks along a BezierPath by distance rather than by ratio, so a speed in pixels gives an
    /// even pace along the whole curve. It starts at Q1 and stops at Q4.
    /// </summary>
    public class PathWalker
    {
        private readonly BezierPath path;
        private float ratio;
        private Vector2 position;

        public PathWalker(BezierPath path)
        {
            this.path = path;
            position = path.PositionAt(0f);
        }

        /// <summary>
        /// Moves distance pixels along the curve, in steps of at most precision pixels, and returns
        /// the new position.
        /// </summary>
        public Vector2 AdvanceBy(float distance, float precision)
        {
            while (distance > 0f && ratio < 1f)
            {
                // The curve's local pace (pixels per unit of ratio) sizes the next step.
                float probe = Math.Min(1f, ratio + 0.001f);
                float pace = Vector2.Distance(position, path.PositionAt(probe)) / (probe - ratio);
                float step = pace > 0f ? Math.Min(distance, precision) / pace : 1f - ratio;
                ratio = Math.Min(1f, ratio + step);

                Vector2 next = path.PositionAt(ratio);
                distance -= Vector2.Distance(position, next);
                position = next;
            }

            return position;
        }
    }
}
