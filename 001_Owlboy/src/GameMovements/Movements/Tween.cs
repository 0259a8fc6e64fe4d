/*
 * Interpolation helpers. Each ByFunction overload maps a ratio through a TweenFunction curve and
 * blends from a start value toward an end value by the curve's output, component by component. The
 * curves are shared singleton instances, and CheckCurrentTweenName and FromName map between those
 * instances and their names. A curve's output is not limited to 0..1, so results can overshoot the
 * end or fall back toward the start.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using GamedevUtility;

namespace Owlboy.GameMovements.Movements {
	public static class Tween {

		/// <summary>
		/// Tween use Radians! If you use rotation, use Geometry.RadDiff to determine the direction in which to rotate
		/// </summary>
		/// <param name="startPoint"></param>
		/// <param name="endPoint"></param>
		/// <param name="ratio"></param>
		/// <param name="tweener"></param>
		/// <returns></returns>
		public static Rad ByFunction(Rad startPoint, Rad endPoint, float ratio, TweenFunction tweener) {

			// Get's the shortest distnace of the turn
			float turnDistance = Geometry.TurnDistance(startPoint, endPoint);

			return startPoint + turnDistance * tweener.AtPoint(ratio);
		}

		public static float ByFunction(float startPoint, float endPoint, float ratio, TweenFunction tweener) {			
			return startPoint + (endPoint - startPoint) * tweener.AtPoint(ratio);
		}

		public static Point ByFunction(Point startPoint, Point endPoint, float ratio, TweenFunction tweener) {
			// The int cast truncates each component toward zero, so a blend to 2.7 gives 2.
			return new Point((int)(startPoint.X + (endPoint.X - startPoint.X) * tweener.AtPoint(ratio)),
				(int)(startPoint.Y + (endPoint.Y - startPoint.Y) * tweener.AtPoint(ratio)));
		}

		public static Vector2 ByFunction(Vector2 startPoint, Vector2 endPoint, float ratio, TweenFunction tweener) {
			return new Vector2(startPoint.X + (endPoint.X - startPoint.X) * tweener.AtPoint(ratio),
				startPoint.Y + (endPoint.Y - startPoint.Y) * tweener.AtPoint(ratio));
		}

		public static Vector3 ByFunction(Vector3 startPoint, Vector3 endPoint, float ratio, TweenFunction tweener) {
			return new Vector3(startPoint.X + (endPoint.X - startPoint.X) * tweener.AtPoint(ratio),
				startPoint.Y + (endPoint.Y - startPoint.Y) * tweener.AtPoint(ratio),

				startPoint.Z + (endPoint.Z - startPoint.Z) * tweener.AtPoint(ratio));
		}

		public static Color ByFunction(Color start, Color end, float ratio, TweenFunction tweener) {
			// Channels are scaled to 0..1 before blending, and the float Color constructor maps
			// them back, alpha included.
			float r = ByFunction(start.R / 255.0f, end.R / 255.0f, ratio, tweener);
			float g = ByFunction(start.G / 255.0f, end.G / 255.0f, ratio, tweener);
			float b = ByFunction(start.B / 255.0f, end.B / 255.0f, ratio, tweener);
			float a = ByFunction(start.A / 255.0f, end.A / 255.0f, ratio, tweener);

			return new Color(r, g, b, a);
		}
		public static Option<string> CheckCurrentTweenName(TweenFunction tween) {

			// Matching is by reference to the static instances, so SnapOut, LinearBounce or any
			// other instance falls through to a null string.
			if (tween == LinearTween) {

				return "Linear";
			}

			if (tween == EaseInSine) {

				return "EaseInSine";
			}

			if (tween == EaseOutSine) {

				return "EaseOutSine";
			}

			if (tween == EaseInOutSine) {

				return "EaseInOutSine";
			}

			if (tween == Hop) {

				return "Hop";
			}

			if (tween == PopOut) {

				return "PopOut";
			}

			if (tween == WaveyJump) {

				return "WaveyJump";
			}

			if (tween == Dip) {

				return "Dip";
			}

			return (string)null;
		}

		public static TweenFunction FromName(string name) {

			if (name == "Linear") {

				return LinearTween;
			}

			if (name == "EaseInSine") {

				return EaseInSine;
			}

			if (name == "EaseOutSine") {

				return EaseOutSine;
			}

			if (name == "EaseInOutSine") {

				return EaseInOutSine;
			}

			if (name == "Hop") {

				return Hop;
			}

			if (name == "PopOut") {

				return PopOut;
			}

			if (name == "WaveyJump") {

				return WaveyJump;
			}

			if (name == "Dip") {

				return Dip;
			}

			// Names are case-sensitive, and an unknown name throws rather than falling back to a
			// default.
			throw new ArgumentException("You have requested" + name + ", a tween function that doesn't exist.");
		}

		public static TLinearTween LinearTween = new TLinearTween();

		public class TLinearTween : TweenFunction {

			/// <summary>
			/// Returns a value between 0.0-1.0
			/// </summary>
			/// <param name="ratio"></param>
			/// <returns></returns>
			public override float AtPoint(float ratio) {
				return ratio;
			}
		}

		public static TEaseOutSine EaseOutSine = new TEaseOutSine();

		public class TEaseOutSine : TweenFunction {

			public override float AtPoint(float ratio) {
				if (ratio > 1f)
					ratio = 1f;
				// Ratios above 1 are held at 1. A ratio of 0.5 gives sin(π/4) ≈ 0.707, so motion
				// starts fast and slows at the end.
				return (float)System.Math.Sin(ratio * MathHelper.PiOver2);
			}

		}

		public static TEaseInSine EaseInSine = new TEaseInSine();

		public class TEaseInSine : TweenFunction {

			public override float AtPoint(float ratio) {

				// Equal to 1 - cos(ratio·π/2): 0 gives 0, 0.5 gives about 0.293 and 1 gives 1, so
				// motion starts slowly.
				return (float)System.Math.Sin(3 * MathHelper.PiOver2 + ratio * MathHelper.PiOver2)+1;
			}
		}

		public static TEaseInOutSine EaseInOutSine = new TEaseInOutSine();

		public class TEaseInOutSine : TweenFunction {

			public override float AtPoint(float ratio) {
				// Equal to (1 - cos(ratio·π)) / 2, rising from 0 through 0.5 at the midpoint to 1.
				return (float)(System.Math.Sin(3 * System.Math.PI / 2 + ratio * System.Math.PI) + 1) / 2;
			}
		}

		public static TPopOut PopOut = new TPopOut();

		public class TPopOut : TweenFunction {

			private static float EaseOutElasticHelper_(float ratio, float period, float maxRatioValue = 1.0f, float amplitude = 1.0f) {

				if (ratio == 0)
					return 0;
				if (ratio >= 1f)
					return maxRatioValue;
				if (amplitude > maxRatioValue)
					amplitude = maxRatioValue;

				// Elastic ease-out around maxRatioValue: a sine with period `period`, whose size
				// halves every tenth of the ratio through 2^(-10·ratio). With period 0.2 and ratio
				// 0.1 this gives 0.5·sin(π/2) + 1 = 1.5, an overshoot of half the range.
				float shift = period / 4;
				float pow = (float)System.Math.Pow(2, -10 * ratio);
				float circConstant = (float)(2 * System.Math.PI / period);
				float sine = (float)System.Math.Sin((ratio - shift) * circConstant);
				float translation = maxRatioValue;
				return amplitude * pow * sine + translation;
			}

			public override float AtPoint(float ratio) {

				return EaseOutElasticHelper_(ratio, .2f);
			}
		}

		public static THop Hop = new THop();

		public class THop : TweenFunction {

			public override float AtPoint(float ratio) {
				// Rises to 1 at ratio 0.5 and returns to 0 at 1, so the tween ends back at its
				// start.
				float rad = ratio * MathHelper.Pi;
				return (float)System.Math.Sin(rad);
			}
		}

		public static TDip Dip = new TDip();

		public class TDip : TweenFunction {
			public override float AtPoint(float ratio) {
				// Equal to 1 - sin(ratio·π): 1 at both ends and 0 at ratio 0.5, so the value goes
				// from the end point back to the start point and out again.
				float rad = ratio * MathHelper.Pi + MathHelper.Pi;
				float y = (float)System.Math.Sin(rad);

				return y + 1;
			}
		}

		// Named wavey jump but it's an up-down-up jump
		// Exists because the pop-out was too large for small scale movement
		// This is another way of emulating the "sharp-edge" jump that Cobra has
		// in his walk cycle.
		public static TWaveyJump WaveyJump = new TWaveyJump();

		public class TWaveyJump : TweenFunction {

			public override float AtPoint(float ratio) {

				float rad = ratio * MathHelper.Pi;
				float y = (float)System.Math.Sin(rad);

				// The ripple sin(20·ratio) applies only where the hop height exceeds 0.3, roughly
				// ratio 0.1 to 0.9, and is scaled by that excess.
				float rippleScale = System.Math.Max(y - .3f, 0);

				float hi = (float)System.Math.Sin(ratio * 20);

				return y + (hi * rippleScale);
			}
		}

		public class SnapOut : TweenFunction {

			private readonly float excess;
			public SnapOut(float excess)
			{
				this.excess = excess;
			}

			/// <summary>
			/// Overshoots to excess and settles at 1. The sine runs over an angle that stops at π -
			/// asin(1/excess), where the sine equals 1/excess. With excess 1.2 the peak of 1.2
			/// comes near ratio 0.73. An excess below 1 makes 1/excess exceed 1, and Math.Asin then
			/// returns NaN.
			/// </summary>
			public override float AtPoint(float ratio) {
				
				float going = 1 / this.excess;
				float turned = (float)System.Math.Asin(going);
				Rad outA = Rad.Pi - turned;
				float timeA = ratio * (float)outA;
				
				return Geometry.Sin(timeA) * excess;
			}
		}
	}

	public abstract class TweenFunction {

		public virtual float AtPoint(float ratio) {

			// Subclasses that do not override AtPoint get -1 at every ratio.
			return -1;
		}
	}


	/// <summary>
	/// This will work as is from the get go, but it's easy for you to mess it up with your own numbers,
	/// </summary>
	public class LinearBounce : TweenFunction {

		float firstTopPoint;
		float minY;

		public LinearBounce(float firstTopPoint, float minY) {

			this.firstTopPoint = firstTopPoint;
			this.minY = minY;
		}

		/// <summary>
		/// Takes the smaller of a straight rise reaching 1 at firstTopPoint and a parabola that
		/// equals 1 at firstTopPoint and at 1, with its low point minY midway between them, then
		/// clamps to 0..1. With firstTopPoint 0.5 and minY 0.8, ratio 0.25 gives 0.5, 0.75 gives
		/// 0.8 and 1 gives 1.
		/// </summary>
		public override float AtPoint(float ratio) {

			float upwardsInc = 1 / firstTopPoint * ratio;

			float minimaStart = (1f - firstTopPoint) / 2 + firstTopPoint; //The middle of the two cusps
			float minimaRemainder = 1f - minimaStart;
			float yDiff = 1f - minY;
			float totalTime = ratio - minimaStart;

			float minimaDescDesc = yDiff / (minimaRemainder * minimaRemainder) * (totalTime * totalTime) + minY;

			float v = System.Math.Min(upwardsInc, minimaDescDesc);
			v = Utility.Clamp(v, 0, 1);

			return v;
		}

	}

}
