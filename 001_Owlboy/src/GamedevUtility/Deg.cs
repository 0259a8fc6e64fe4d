/*
 * Angle value type that stores degrees and supports arithmetic, ordering and equality against both
 * Deg and Rad. Deg-with-Deg operators work directly on the stored degree value. Rad operands are
 * first converted to degrees, through Rad.Deg or Geometry.Deg. Closeness checks and stepping
 * convert to radians and hand the work to Geometry helpers.
 */
using System;
using System.Diagnostics;

namespace GamedevUtility
{
  [DebuggerDisplay("Deg: {AngleAsDeg}, Rad: {Deg.Angle}")]
  public struct Deg : IComparable<Deg>, IComparable<Rad>
  {
    private readonly float angleAsDeg;

    public static Deg Random => new Deg(Utility.Randomize(360));

    public Deg(float angleAsDeg)
    {
      this.angleAsDeg = angleAsDeg;
    }

    public Deg(int angleAsDeg)
    {
      this.angleAsDeg = angleAsDeg;
    }

    public Rad Rad => new Rad(Geometry.Rad(angleAsDeg));

    public float AngleAsDeg => angleAsDeg;

    public float Angle => Geometry.Rad(angleAsDeg);

    /// <summary>
    /// Converts to radians, wraps into the range -π to π with MathHelper.WrapAngle, then converts
    /// back, so 270 becomes about -90.
    /// </summary>
    public float Wrapped => Geometry.Deg(Microsoft.Xna.Framework.MathHelper.WrapAngle(Geometry.Rad(angleAsDeg)));

    public static bool operator ==(Deg left, Rad right) => left.Equals(right);

    public static bool operator !=(Deg left, Rad right) => !left.Equals(right);

    public static Deg operator +(Deg left, Rad right) => left + right.Deg;
    public static Deg operator -(Deg left, Rad right) => left - right.Deg;

    public static Deg operator /(Deg left, float denominator) => new Deg(left.angleAsDeg / denominator);
    public static Deg operator *(Deg left, float multiple) => new Deg(left.angleAsDeg * multiple);
    public static Deg operator %(Deg left, float denominator) => new Deg(left.angleAsDeg % denominator);

    public static Deg operator +(Deg left, Deg right) => new Deg(left.angleAsDeg + right.angleAsDeg);
    public static Deg operator -(Deg left, Deg right) => new Deg(left.angleAsDeg - right.angleAsDeg);
    public static Deg operator /(Deg left, Deg right) => new Deg(left.angleAsDeg / right.angleAsDeg);
    public static Deg operator %(Deg left, Deg right) => new Deg(left.angleAsDeg % right.angleAsDeg);
    public static Deg operator *(Deg left, Deg right) => new Deg(left.angleAsDeg * right.angleAsDeg);

    /// <summary>
    /// Exact float comparison with no wrapping, so Deg(0) and Deg(360) are not equal.
    /// </summary>
    public static bool operator ==(Deg left, Deg right) => left.angleAsDeg == right.angleAsDeg;
    public static bool operator !=(Deg left, Deg right) => !(left.angleAsDeg == right.angleAsDeg);

    public static bool operator <=(Deg left, Deg right) => left.angleAsDeg <= right.angleAsDeg;
    public static bool operator >=(Deg left, Deg right) => left.angleAsDeg >= right.angleAsDeg;
    public static bool operator < (Deg left, Deg right) => left.angleAsDeg <  right.angleAsDeg;
    public static bool operator > (Deg left, Deg right) => left.angleAsDeg >  right.angleAsDeg;

    /// <summary>
    /// The sign of Geometry.TurnDistance from this angle to other decides whether step is added or
    /// subtracted. The result is not wrapped and can overshoot other.
    /// </summary>
    public Deg StepTowards(Deg step, Deg other) => Geometry.TurnDistance((float)this.Rad, (float)other.Rad) > 0 ? new Deg(this.AngleAsDeg) + step : new Deg(this.AngleAsDeg) - step;
    /// <summary>
    /// closeness is in radians, because both angles are compared in radians; the default .1 is
    /// roughly 5.7 degrees.
    /// </summary>
    public bool CloseTo(Rad other, float closeness = .1f) => Geometry.AngleDistance(Angle, other.Angle) < closeness;

    public bool CloseTo(Deg other, float closeness = .1f) => Geometry.AngleDistance(Angle, other.Angle) < closeness;
    /// <summary>
    /// The float argument is read as degrees and converted before the distance check.
    /// </summary>
    public bool CloseTo(float other, float closeness = .1f) => Geometry.AngleDistance(Angle, Geometry.Rad(other)) < closeness;

    public bool Equals(Deg other) => other.angleAsDeg.Equals(angleAsDeg);

    public bool Equals(Rad other)
    {
      var otherDeg = Geometry.Deg(other.Angle);
      // The Rad value is converted to degrees, and anything not below float.Epsilon counts as
      // unequal, so this is nearly an exact match.
      return Utility.Abs(angleAsDeg - otherDeg) < float.Epsilon;
    }

    public override bool Equals(object obj)
    {
      if (ReferenceEquals(null, obj)) return false;
      // Dispatches on the boxed runtime type, so a boxed Rad compares by value; any other type
      // returns false.
      switch (obj.GetType())
      {
        case Type d when d == typeof(Deg):
          var deg = (Deg)obj;
          return Equals(deg);
        case Type r when r == typeof(Rad):
          var rad = (Rad)obj;
          return Equals(rad);
        default:
          return false;
      }
    }

    public override int GetHashCode()
    {
      return angleAsDeg.GetHashCode();
    }

    public int CompareTo(Deg other) => angleAsDeg.CompareTo(other.angleAsDeg);

    /// <summary>
    /// Converts to degrees and returns 0 when the difference is below float.Epsilon; otherwise it
    /// returns 1 when this angle is the larger one.
    /// </summary>
    public int CompareTo(Rad other)
    {
      var otherInDeg = Geometry.Deg(other.Angle);
      if (Utility.Abs(otherInDeg - this.angleAsDeg) < float.Epsilon)
        return 0;
      else
        return otherInDeg < this.angleAsDeg ? 1 : -1;
    }
  }
}
