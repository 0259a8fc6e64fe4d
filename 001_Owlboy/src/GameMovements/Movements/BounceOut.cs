/*
 * Easing curve with one bounce. It rises as a parabola from 0 to reach 1 at firstTopPoint. A
 * second, upward-opening parabola dips to minY halfway between firstTopPoint and 1 and is back at
 * 1 when the ratio is 1.
 */
using GamedevUtility;
using System;

namespace Owlboy.GameMovements.Movements
{
	public class BounceOut : TweenFunction
	{
		readonly float firstTopPoint;
		readonly float minY;

		public BounceOut(float firstTopPoint, float minY)
		{
			this.firstTopPoint = firstTopPoint;
			this.minY = minY;
		}

		public override float AtPoint(float ratio)
		{
			float rising = 1f / (firstTopPoint * firstTopPoint) * (ratio * ratio);
			float bounceCenter = (1f - firstTopPoint) / 2f + firstTopPoint;
			float halfBounceWidth = 1f - bounceCenter;
			float bounceHeight = 1f - minY;
			float fromCenter = ratio - bounceCenter;
			float bouncing = bounceHeight / (halfBounceWidth * halfBounceWidth) * (fromCenter * fromCenter) + minY;

			// The lower of the two curves is used, then clamped to 0..1. Example: firstTopPoint
			// 0.5 and minY 0.8 give a bounce centre of 0.75, so ratio 0.75 yields 0.8.
			float value = Math.Min(rising, bouncing);
			value = Utility.Clamp(value, 0f, 1f);
			return value;
		}
	}
}
