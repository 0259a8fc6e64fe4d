// Stand-in for FNA's Microsoft.Xna.Framework.MathHelper (FNA is served by no registry here):
// the constants and conversions that the game calls.
using System;

namespace Microsoft.Xna.Framework
{
    public static class MathHelper
    {
        public const float Pi = (float)Math.PI;
        public const float TwoPi = (float)(Math.PI * 2);
        public const float PiOver2 = (float)(Math.PI / 2);
        public const float PiOver4 = (float)(Math.PI / 4);

        public static float ToRadians(float degrees) { return (float)(degrees * Math.PI / 180.0); }

        public static float ToDegrees(float radians) { return (float)(radians * 180.0 / Math.PI); }

        public static float Max(float value1, float value2) { return Math.Max(value1, value2); }

        public static float Min(float value1, float value2) { return Math.Min(value1, value2); }

        public static float Lerp(float value1, float value2, float amount) { return value1 + (value2 - value1) * amount; }

        public static float Clamp(float value, float min, float max) { value = value > max ? max : value; return value < min ? min : value; }

        /// <summary>Brings an angle into -Pi..Pi.</summary>
        public static float WrapAngle(float angle)
        {
            double a = Math.IEEERemainder(angle, Math.PI * 2);
            if (a <= -Math.PI) a += Math.PI * 2;
            return (float)a;
        }
    }
}
