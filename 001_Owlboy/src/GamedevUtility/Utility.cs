/*
 * Collects static helpers and extension methods for game code: HSV to color conversion, clamping,
 * easing and stepping numbers, vectors and colors toward targets, wrapping values around a range,
 * random picks, rectangle sampling and list access. Every random result draws from one Random
 * instance held in a static field, so Random, Randomize on ints and floats, Rand, RandomPos,
 * RandomPosition, Shuffle and Choose all advance the same sequence; among the Randomize overloads
 * only the seeded one is deterministic.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace GamedevUtility
{
    public static class Utility
    {
        static Random random = new Random();

        public static Color ColorFromHSV(double hue, double saturation, double value)
        {
            // hue is in degrees and picks one of six 60-degree sectors, with f the position inside
            // it; saturation and value are fractions, scaled to 0..255 below. Example: hue 90,
            // saturation 1 and value 1 give hi 1, f 0.5, v 255, p 0 and q 127, so the color is
            // (127, 255, 0).
            int hi = (int)(Math.Floor(hue / 60)) % 6;
            double f = (hue / 60) - Math.Floor(hue / 60);

            value = value * 255;
            int v = (int)value;
            int p = (int)(value * (1 - saturation));
            int q = (int)(value * (1 - (f * saturation)));
            int t = (int)(value * (1 - ((1 - f) * saturation)));

            if (hi == 0)
                return Color.FromNonPremultiplied(v, t, p, 255);
            else if (hi == 1)
                return Color.FromNonPremultiplied(q, v, p, 255);
            else if (hi == 2)
                return Color.FromNonPremultiplied(p, v, t, 255);
            else if (hi == 3)
                return Color.FromNonPremultiplied(p, q, v, 255);
            else if (hi == 4)
                return Color.FromNonPremultiplied(t, p, v, 255);
            else
                return Color.FromNonPremultiplied(v, p, q, 255);
        }

        /// <returns>returns whether value is less than or equal to 0.</returns>
        public static bool Subtract(ref int value)
        {
            // Counts down by one without dropping below zero when starting positive, and reports
            // whether the counter has run out: 1 becomes 0 and returns true, while 3 becomes 2 and
            // returns false.
            if (value > 0)
                value--;

            return value <= 0;
        }

        public static bool Is<T>(this T val, params T[] vals)
        {
            // Returns true at the first element that val.Equals matches; an empty list gives
            // false.
            foreach (T value in vals)
            {
                if (val.Equals(value))
                    return true;
            }

            return false;
        }

        public static bool Isnt<T>(this T val, params T[] vals)
        {
            foreach (T value in vals)
            {
                if (val.Equals(value))
                    return false;
            }

            return true;
        }

        public static bool IsCloseTo(this float obj, params float[] values)
        {
            bool any = false;

            // All values are checked without stopping early; an empty list gives false.
            foreach (float value in values)
                any |= obj.IsCloseTo(value);

            return any;
        }

        public static bool IsCloseTo(this float obj, float value)
        {
            // Values count as close only when they differ by less than 0.001 in either direction.
            return Abs(obj - value) < 0.001f;
        }

        /// <summary>
        /// Returns a random float which is between 0 (inclusive) and "maxValue" (exclusive).
        /// </summary>
        public static float Random(float maxValue)
        {
            return (float)(random.NextDouble() * maxValue);
        }


        #region Maths
        public static float AbsMoreThan(this float num, float moreThan)
        {
            // For a positive num the result is at least moreThan (0.5 with 2 gives 2), for a
            // negative num it is at most moreThan (-0.5 with -2 gives -2), and zero is returned
            // unchanged.
            if (num > 0)
            {
                if (num < moreThan)
                    num = moreThan;
            }
            else if (num < 0)
                if (moreThan < num)
                    num = moreThan;

            return num;
        }

        /// <summary>
        /// Reduces a number in any direction.
        /// Examples: Abs(-9) = 9, Abs(3) = 3.
        /// </summary>
        /// <param name="num"> Input number to normalise </param>
        /// <returns> An absolute number </returns>
        public static float Abs(this float num)
        {
            return Math.Abs(num);
        }

        /// <summary>
        /// Caps from above by taking the smaller value, so 5.Max(3) is 3; the Min overloads below
        /// likewise set a floor, so 5.Min(7) is 7.
        /// </summary>
        public static int Max(this int num, int max)
        {
            return Math.Min(num, max);
        }
        public static float Max(this float num, float max)
        {
            return Math.Min(num, max);
        }

        public static int Min(this int num, int min)
        {
            return Math.Max(num, min);
        }
        public static float Min(this float num, float min)
        {
            return Math.Max(num, min);
        }

        public static float ToPower(this float num, int power)
        {
            return (float)Math.Pow(num, power);
        }

        public static int Abs(this int num)
        {
            return Math.Abs(num);
        }

        public static int ToPower(this int num, int power)
        {
            return (int)Math.Pow(num, power);
        }
        #endregion

        #region String
        /// <summary>
        /// This function returns true if the string passed to it is or evaluates to null,
        /// otherwise it returns false.
        /// </summary>
        public static bool IsNull(this string str)
        {
            // True for an empty string as well as for null.
            return String.IsNullOrEmpty(str);
        }

        /// <summary>
        /// This function returns false if the string passed to it is or evaluates to null,
        /// otherwise it returns true.
        /// </summary>
        public static bool IsNotNull(this string str)
        {
            return !str.IsNull();
        }
        #endregion

        #region Conversions
        #region IntVector2
        public static Microsoft.Xna.Framework.Point AsPoint(this Vector2 vec)
        {
            // The casts truncate toward zero, so (1.7, -1.7) becomes (1, -1).
            return new Point((int)vec.X, (int)vec.Y);
        }
        public static Vector2 AsVector2(this Point pt)
        {
            return new Vector2(pt.X, pt.Y);
        }
        #endregion

        #region Color
        public static Color AsColor(this Vector3 vector)
        {
            Vector3 vec = vector;
            // Components are taken as 0..255 channel values, not 0..1 fractions, and alpha is
            // fixed at 255.
            return Color.FromNonPremultiplied((int)vec.X, (int)vec.Y, (int)vec.Z, 255);
        }
        #endregion
        #endregion

        #region Vector
        /// <summary>
        /// The vector is passed by reference, so the move reaches the caller's variable.
        /// </summary>
        public static void Move(ref this Vector2 vector, float length, float angle)
        {
            Geometry.MoveInDirection(ref vector, length, angle);
        }
        #endregion

        #region Angle Values
        public static float ToRadians(this float value)
        {
            return MathHelper.ToRadians(value);
        }

        public static float ToRadians(this int value)
        {
            return MathHelper.ToRadians(value);
        }
        #endregion

        #region Maths
        /// <summary>
        /// Returns a random float from 0 to "maxValue". For example:
        /// maxValue.Randomize();
        /// </summary>
        public static float Randomize(this float value)
        {
            return Random(value);
        }
        #endregion

        #region Rectangle
        public static Rectangle Normalize(this Rectangle rect)
        {
            // A negative width moves X to the opposite edge and flips the sign, so X 10 with width
            // -4 becomes X 6 with width 4; height is handled the same way.
            if (rect.Width < 0)
            {
                rect.X += rect.Width;
                rect.Width = -rect.Width;
            }
            if (rect.Height < 0)
            {
                rect.Y += rect.Height;
                rect.Height = -rect.Height;
            }
            return rect;
        }

        public static Vector2 RandomPos(this Rectangle rect)
        {
            // Offsets come from the int Randomize, so they are whole numbers from 0 to Width-1; a
            // zero size gives 0, and a negative size makes Random.Next throw.
            float pos_x = rect.X + rect.Width.Randomize();
            float pos_y = rect.Y + rect.Height.Randomize();
            return new Vector2(pos_x, pos_y);
        }

        /// <summary>
        /// Returns a Point with a random X position within the width of the rectangle, 
        /// and a random Y position within the height of the rectangle.
        /// </summary>
        public static Microsoft.Xna.Framework.Point RandomPosition(this Rectangle rect)
        {
            return new Point(rect.X + rect.Width.Randomize(), rect.Y + rect.Height.Randomize());
        }

        public static Vector2 GetPosFactor(this Rectangle rect, Vector2 pos)
        {
            // Measures from the right and bottom edges, so the right edge gives 0 and the left
            // edge 1: with X 0 and width 100, a pos.X of 25 gives 0.75. The division is done in
            // float, so a zero size gives infinity or NaN rather than an exception.
            float x = (rect.Right - pos.X) / rect.Width;
            float y = (rect.Bottom - pos.Y) / rect.Height;
            return new Vector2(x, y);
        }
        #endregion

        #region Numbers
        public static float Randomize(this float value, float seed)
        {
            // The same value and seed always give the same result. The seed is shifted by its own
            // remainder and only its fractional part scales value: seed 1.25 becomes 2.5, its
            // fraction is 0.5, so value 10 gives 5.
            seed += (seed % 14.15124f);
            return ((seed.Abs() % 1) * value).Abs();
        }

        public static int Randomize(this int value)
        {
            // Returns a number from 0 to value-1, and 0 when value is 0.
            return random.Next(value);
        }

        public static float Rand(this float value)
        {
            return Random(value);
        }

        public static int Round(this float value)
        {
            // Math.Round rounds halves to the even neighbour by default, so 2.5 gives 2 and 3.5
            // gives 4.
            return (int)Math.Round(value);
        }
        public static int Floor(this float value)
        {
            // The cast truncates toward zero, so -1.5 gives -1.
            return (int)value;
        }
        public static int Round(this int value)
        {
            return (int)Math.Round(value + 0f);
        }
        /// <summary>
        /// A time in milliseconds as seconds: 50.ToSeconds() is a frame delay of 0.05.
        /// </summary>
        public static float ToSeconds(this int milliseconds)
        {
            return milliseconds / 1000f;
        }

        public static int Ceil(this float value)
        {
            return (int)Math.Ceiling(value);
        }

        public static float Clamp(this float value, float minValue, float maxValue)
        {
            return MathHelper.Clamp(value, minValue, maxValue);
        }
        public static int Clamp(this int value, int minValue, int maxValue)
        {
            return (int)MathHelper.Clamp(value, minValue, maxValue);
        }
        public static Vector2 Clamp(this Vector2 value, float maxValue)
        {
            // Each component is clamped on its own to -maxValue..maxValue, so the result is
            // bounded by a square, not a circle: (5, -8) with 3 gives (3, -3).
            value.X = value.X.Clamp(-maxValue, maxValue);
            value.Y = value.Y.Clamp(-maxValue, maxValue);
            return value;
        }
        public static bool IsWithinRange(this float value, float minValue, float maxValue)
        {
            // Both bounds are exclusive, so a value equal to minValue or maxValue is outside the
            // range.
            if (minValue < value && value < maxValue)
                return true;
            else
                return false;
        }
        public static bool IsWithinRange(this int value, int minValue, int maxValue)
        {
            if (minValue < value && value < maxValue)
                return true;
            else
                return false;
        }
        public static int Cap(this int value, int capValue)
        {
            int Current = value;
            // The sign of capValue picks the direction: a non-negative cap is an upper limit
            // (10.Cap(5) is 5), and a negative one is a lower limit (-10.Cap(-5) is -5, while
            // 3.Cap(-5) stays 3).
            if (capValue >= 0 && Current > capValue)
                Current = capValue;
            else if (capValue < 0 && Current < capValue)
                Current = capValue;

            return Current;
        }
        public static float EaseTowards(this float value, float ratio, float target)
        {
            // Moves a fraction of the remaining gap toward target without passing it: value 0,
            // target 10 and ratio 0.25 give 2.5. A ratio above 1 stops at target, and the Abs
            // keeps a negative ratio moving toward it.
            float diff = ((target - value) * ratio).Abs();

            if (target > value)
            {
                value += diff;
                value = Math.Min(target, value);
            }
            else if (target < value)
            {
                value -= diff;
                value = Math.Max(target, value);
            }

            return value;
        }
        public static Vector2 EaseTowards(this Vector2 value, float ratio, Vector2 target)
        {
            float distance = Geometry.PointDistance(value, target);
            float direction = Geometry.PointDirection(value, target);
            float easeDistance = distance * ratio;

            return value + Geometry.ToVector(easeDistance, direction);
        }
        public static float StepTowards(this float value, float step = 1f, float target = 0f)
        {
            // Moves by a fixed step and snaps to target instead of overshooting: 5 with step 2 and
            // target 0 gives 3, while 1 gives 0. A value already at target is returned as is.
            if (target < value)
            {
                value -= step;
                if (value < target)
                    value = target;
            }
            else if (target > value)
            {
                value += step;
                if (value > target)
                    value = target;
            }

            return value;
        }
        public static Vector2 StepTowards(this Vector2 value, float stepX, float stepY, Vector2 target)
        {
            value.X = value.X.StepTowards(stepX, target.X);
            value.Y = value.Y.StepTowards(stepY, target.Y);

            return value;
        }
        public static Vector2 StepTowards(this Vector2 value, Vector2 move, Vector2 target)
        {
            // The components of move are used as absolute steps, so the sign of move does not
            // affect which way each axis travels; target alone decides that.
            value.X = value.X.StepTowards(move.X.Abs(), target.X);
            value.Y = value.Y.StepTowards(move.Y.Abs(), target.Y);

            return value;
        }
        /// <summary>
        /// Does the same thing as float.StepTowards, only this returns an integer.
        /// </summary>
        public static int StepTowards(this int value, int step = 1, int target = 0)
        {
            if (target < value)
            {
                value -= step;
                if (value < target)
                    value = target;
            }
            else if (target > value)
            {
                value += step;
                if (value > target)
                    value = target;
            }

            return value;
        }

        public static byte StepTowards(this byte value, byte step, byte target)
        {
            if (target < value)
            {
                // The subtraction and addition happen in int, so these checks catch results past 0
                // or 255 before they are stored back in the byte: 3 with step 10 toward 0 gives 0.
                if (value - step >= 0) value -= step; else value = 0;
                if (value < target)
                    value = target;
            }
            else if (target > value)
            {
                if (value + step <= 255) value += step; else value = 255;
                if (value > target)
                    value = target;
            }

            return value;
        }

        public static Color StepTowards(this Color value, int step, Color target)
        {
            byte R = value.R;
            byte G = value.G;
            byte B = value.B;

            byte TR = target.R;
            byte TG = target.G;
            byte TB = target.B;

            // step is cast to byte, so it must lie in 0..255 to be used as given.
            byte TStep = (byte)step;

            byte RT = R.StepTowards(TStep, TR);
            byte GT = G.StepTowards(TStep, TG);
            byte BT = B.StepTowards(TStep, TB);

            // Only red, green and blue are stepped, and the result is built from those three
            // channels, so the alpha of value and target is not carried over.
            return new Color(RT, GT, BT);
        }

        public static float ExceedsTo(this float value, float minValue, float maxValue)
        {
            // Wraps around rather than clamping: a value above maxValue jumps to minValue and one
            // below minValue jumps to maxValue, so 11 in 0..10 gives 0 and -1 gives 10.
            if (value > maxValue)
                value = minValue;

            if (value < minValue)
                value = maxValue;

            return value;
        }
        public static int ExceedsTo(this int value, int minValue, int maxValue)
        {
            if (value > maxValue)
                value = minValue;

            if (value < minValue)
                value = maxValue;

            return value;
        }
        #endregion

        #region IList
        public static T First<T>(this IList<T> list)
        {
            // An empty list makes the indexer throw; MaybeLast gives None instead.
            return list[0];
        }

        public static T Last<T>(this IList<T> list)
        {
            return list[list.Count - 1];
        }


        /// <summary> 
        /// Shuffles a list passed to it; only works for arrays and lists. 
        /// </summary> 
        public static void Shuffle<T>(this IList<T> list)
        {
            Random rand = random;

            // Fisher-Yates shuffle from the end: each position i-1 is swapped with a random index
            // in 0..i-1, which may be itself, and the settled tail is then left untouched.
            for (int i = list.Count; i > 1; i--)
            {
                int j = rand.Next(i);
                T tmp = list[j];
                list[j] = list[i - 1];
                list[i - 1] = tmp;
            }
        }

        public static void Swap<T>(this IList<T> list, int first, int second)
        {
            T tmp = list[first]; //created a temp holder and is storing the first index value in it
            list[first] = list[second]; //now storing the second value in the first index spot
            list[second] = tmp; //now storing the first value (which is tmp) into the second spot
        }

        public static Option<T> MaybeLast<T>(this IList<T> list)
        {
            // On an empty list the index -1 fails the bounds check in GetMaybe, giving None.
            return list.GetMaybe(list.Count - 1);
        }

        public static bool Any<T>(this IList<T> list, Func<T, bool> condition)
        {
            // Stops at the first match; an empty list gives false.
            foreach (T item in list)
            {
                if (condition(item))
                    return true;
            }

            return false;
        }
        #endregion

        #region Others
        public static float Choose(params float[] valuesToChooseFrom)
        {
            // Each entry is picked with equal chance through Length.Randomize, which yields an
            // index from 0 to Length-1.
            if (valuesToChooseFrom.Length != 0)
                return valuesToChooseFrom[valuesToChooseFrom.Length.Randomize()];
            throw new ArgumentException("No arguments given to Choose function");
        }
        #endregion
    }
}
