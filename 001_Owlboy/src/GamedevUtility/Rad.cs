/*
 * Wraps one float angle in radians as an immutable value that can be added, compared, clamped,
 * randomized and turned toward another angle, with conversions to and from Deg. Arithmetic works
 * on the raw unwrapped value. The relational operators and the turning helpers go through
 * Geometry.TurnDistance, so their ordering follows turn direction rather than numeric size.
 */
using Microsoft.Xna.Framework;

namespace GamedevUtility {

	[System.Diagnostics.DebuggerDisplay("Rad: {Wrapped}, Deg: {Deg.AngleAsDeg}")]
	public struct Rad : System.IComparable<Rad>, System.IComparable<Deg> {

		public static readonly Rad Zero = new Rad(0f);
		public static readonly Rad Pi = new Rad(MathHelper.Pi);
		public static readonly Rad TwoPi = new Rad(MathHelper.Pi * 2);
		public static readonly Rad PiOverTwo = new Rad(MathHelper.Pi / 2);
		public static readonly Rad PiOverFour = new Rad(MathHelper.Pi / 4);

		/// <summary>
		/// Positive angles turn from Right toward Down, so these names assume a y axis that grows
		/// downward. UpRight ends at seven quarters of pi, not at a negative angle.
		/// </summary>
		public static readonly Rad Right = new Rad(0f);
		public static readonly Rad DownRight = PiOverFour;
		public static readonly Rad Down = PiOverTwo;
		public static readonly Rad DownLeft = (PiOverTwo + PiOverFour);
		public static readonly Rad Left = Pi;
		public static readonly Rad UpLeft = (Pi + PiOverFour);
		public static readonly Rad Up = (Pi + PiOverTwo);
		public static readonly Rad UpRight = (Up + PiOverFour);

		public static Rad Between(Deg lower, Deg higher)
			{ return FromDeg(Utility.Randomize(higher.AngleAsDeg - lower.AngleAsDeg) + lower.AngleAsDeg); }
		public static Rad Between(float lower, float higher)
			{ return new Rad(Utility.Randomize(higher - lower) + lower); }
		/// <summary>
		/// The span from lower to higher is randomized and then shifted by lower, so the result is
		/// offset from lower rather than from zero.
		/// </summary>
		public static Rad Between(Rad lower, Rad higher)
			{ return new Rad((float)((higher - lower).Randomize() + lower)); }
		public static Rad FromDeg(float deg)
			{ return new Deg(deg).Rad; }
		public static Rad FromDeg(Deg deg)
			{ return deg.Rad; }

		public Rad(float angle) {
			this.angle = angle;
		}

		readonly float angle;

		public Deg Deg
			{ get { return new Deg(Geometry.Deg(angle)); } }
		public float Angle
			{ get { return angle; } }
		public float AngleAsDeg
			{ get { return Deg.AngleAsDeg; } }
		/// <summary>
		/// MathHelper.WrapAngle folds the value into the range -pi to pi, so three halves of pi
		/// reads as minus one half. The stored angle stays unwrapped.
		/// </summary>
		public float Wrapped
			{ get { return MathHelper.WrapAngle(angle); } }

		public Rad Abs()
			{ return new Rad(Utility.Abs(angle)); }

		public static Rad Random
			{ get { return new Rad(Utility.Randomize(MathHelper.Pi * 2)); } }
		public static float WrappedRandom
			{ get { return Utility.Randomize(MathHelper.Pi * 2) - MathHelper.Pi; } }

		#region comparison
		/// <summary>
		/// Orders by the raw float, unlike the &lt; and &gt; operators, which use TurnDistance.
		/// </summary>
		public int CompareTo(Rad other) {
			return this.angle.CompareTo(other.angle);
		}
		/// <summary>
		/// The Deg is converted to radians first, and values within float.Epsilon of each other
		/// count as equal.
		/// </summary>
		public int CompareTo(Deg other) {
			var otherAngle = Geometry.Rad(other.AngleAsDeg);
			if(Utility.Abs(otherAngle - angle) < float.Epsilon)
				return 0;
			if(otherAngle < angle)
				return 1;
			return -1;
		}
		#endregion

		#region operators
		public static implicit operator float(Rad obj)
			{ return obj.angle; }

		public static Rad operator +(Rad left, Deg right)
			{ return left + right.Rad; }
		public static Rad operator -(Rad left, Deg right)
			{ return left - right.Rad; }

		public static Rad operator +(Rad left, Rad right)
			{ return new Rad(left.angle + right.angle); }
		public static Rad operator -(Rad left, Rad right)
			{ return new Rad(left.angle - right.angle); }

		public static Rad operator +(Rad left, float right)
			{ return new Rad(left.angle + right); }
		public static Rad operator -(Rad left, float right)
			{ return new Rad(left.angle - right); }

		public static Rad operator /(Rad left, Rad right)
			{ return new Rad(left.angle / right.angle); }
		public static Rad operator %(Rad left, Rad right)
			{ return new Rad(left.angle % right.angle); }
		public static Rad operator *(Rad left, Rad right)
			{ return new Rad(left.angle * right.angle); }
		public static Rad operator /(Rad left, float denominator)
			{ return new Rad(left.angle / denominator); }
		public static Rad operator *(Rad left, float multiple)
			{ return new Rad(left.angle * multiple); }
		public static Rad operator %(Rad left, float denominator)
			{ return new Rad(left.angle % denominator); }

		public static bool operator ==(Rad left, Deg right)
			{ return left.Equals(right); }
		public static bool operator !=(Rad left, Deg right)
			{ return !left.Equals(right); }

		public static bool operator ==(Rad left, Rad right)
			{ return left.angle == right.angle; }
		public static bool operator !=(Rad left, Rad right)
			{ return left.angle != right.angle; }

		/// <summary>
		/// These operators compare by the sign of the turn from left to right, not by the raw
		/// values.
		/// </summary>
		public static bool operator <=(Rad left, Rad right)
			{ return (Geometry.TurnDistance(left.angle, right.angle) >= 0); }
		public static bool operator >=(Rad left, Rad right)
			{ return (Geometry.TurnDistance(left.angle, right.angle) <= 0); }
		public static bool operator <(Rad left, Rad right)
			{ return (Geometry.TurnDistance(left.angle, right.angle) > 0); }
		public static bool operator >(Rad left, Rad right)
			{ return (Geometry.TurnDistance(left.angle, right.angle) < 0); }
		#endregion

		#region direction
		public static Rad Direction(Vector2 from, Vector2 to)
			{ return Direction(from.X, from.Y, to.X, to.Y); }
		public static Rad Direction(Point from, Point to)
			{ return Direction(from.X, from.Y, to.X, to.Y); }
		public static Rad Direction(float x, float y, float x2, float y2)
			{ return new Rad(Geometry.PointDirection(x, y, x2, y2)); }
		#endregion

		public Rad Randomize()
			{ return new Rad(Utility.Randomize(angle)); }

		/// <summary>
		/// If TurnDistance is positive, other lies in the increasing direction, so the step is
		/// added; otherwise it is subtracted. The step is cut to the remaining distance so the
		/// angle lands on other instead of overshooting. For example, with a distance of 0.2 and a
		/// step of 0.5, the angle moves by 0.2.
		/// </summary>
		public Rad StepTowards(Rad step, Rad other) {
			var distance = Geometry.TurnDistance(this.angle, other.Angle);
			var cur = step.Angle;
			if(distance > 0) {
				if(distance < cur)
					cur = distance;
				return new Rad(Angle + cur);
			}

			if(-distance < cur)
				cur = -distance;

			return new Rad(Angle - cur);
		}

		/// <summary>
		/// Moves by the fraction step of the signed turn distance, so 0.4 with a step of 0.25 adds
		/// 0.1 and -0.4 gives -0.1. A step above 1 is clamped back to the full difference on either
		/// side.
		/// </summary>
		public Rad EaseTowards(float step, Rad other) {
			var diff = Geometry.TurnDistance(angle, other.angle);
			var cur = diff * step;
			if(diff > 0) {
				if(diff < cur)
					cur = diff;
				return new Rad(Angle + cur);
			}

			if(diff > cur)
				cur = diff;

			return new Rad(Angle + cur);
		}

		/// <summary>
		/// Bounds are checked with the turn-based operators, so they are compared around the
		/// circle.
		/// </summary>
		public Rad Clamp(Rad min, Rad max) {
			if(this < min)
				return min;
			if(max < this)
				return max;
			return this;
		}
		/// <summary>
		/// The window is built with raw arithmetic as middleValue plus or minus maxVariance, then
		/// checked the same way as Clamp.
		/// </summary>
		public Rad ClampWithinDistance(Rad middleValue, Rad maxVariance) {
			var min = middleValue - maxVariance;
			var max = middleValue + maxVariance;

			if(this < min)
				return min;
			if(this > max)
				return max;
			return this;
		}

		#region equality
		public bool Equals(Rad other)
			{ return other.angle.Equals(angle); }

		/// <summary>
		/// Closeness is measured in radians, so the default of 0.1 is roughly 5.7 degrees.
		/// </summary>
		public bool CloseTo(Rad other, float closeness = 0.1f)
			{ return (Geometry.AngleDistance(Angle, other) < closeness); }
		public bool CloseTo(Deg other, float closeness = 0.1f)
			{ return (Geometry.AngleDistance(Angle, other.Angle) < closeness); }

		public bool Equals(Deg other) {
			var otherAngle = Geometry.Rad(other.AngleAsDeg);

			return (Utility.Abs(angle - otherAngle) < float.Epsilon);
		}

		/// <summary>
		/// Matches on the exact runtime type, so a boxed float is never equal.
		/// </summary>
		public override bool Equals(object obj) {
			if(obj == null)
				return false;
			var my_t = obj.GetType();
			if(my_t == typeof(Rad))
				return Equals((Rad)obj);
			if(my_t == typeof(Deg))
				return Equals((Deg)obj);

			return false;
		}
		#endregion
		/// <summary>
		/// Hashes the raw float, the same value that Equals(Rad) compares.
		/// </summary>
		public override int GetHashCode()
			{ return angle.GetHashCode(); }
	}
}
