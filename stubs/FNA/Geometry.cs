// Stand-in for FNA's Vector4, Ray, Plane and BoundingBox (Microsoft.Xna.Framework; FNA is served
// by no registry here): the fields and the ray intersection tests that the game calls.
using System;

namespace Microsoft.Xna.Framework
{
    public struct Vector4
    {
        public float X;
        public float Y;
        public float Z;
        public float W;

        public Vector4(float x, float y, float z, float w) { X = x; Y = y; Z = z; W = w; }
    }

    public struct Plane
    {
        public Vector3 Normal;
        public float D;

        public Plane(Vector3 normal, float d) { Normal = normal; D = d; }
    }

    public struct BoundingBox
    {
        public Vector3 Min;
        public Vector3 Max;

        public BoundingBox(Vector3 min, Vector3 max) { Min = min; Max = max; }
    }

    public struct Ray
    {
        private const float Epsilon = 1e-6f;

        public Vector3 Position;
        public Vector3 Direction;

        public Ray(Vector3 position, Vector3 direction) { Position = position; Direction = direction; }

        private static float Dot(Vector3 a, Vector3 b) { return a.X * b.X + a.Y * b.Y + a.Z * b.Z; }

        // Distance along the ray (in units of Direction) to the plane, or null when the ray runs
        // parallel to it or points away from it.
        public float? Intersects(Plane plane)
        {
            float denominator = Dot(Direction, plane.Normal);
            if (Math.Abs(denominator) < Epsilon)
                return null;
            float distance = -(Dot(plane.Normal, Position) + plane.D) / denominator;
            if (distance < 0f)
                return null;
            return distance;
        }

        // Slab test: distance to where the ray enters the box, 0 when it starts inside, null on a miss.
        public float? Intersects(BoundingBox box)
        {
            float near = float.NegativeInfinity;
            float far = float.PositiveInfinity;
            if (!Slab(Position.X, Direction.X, box.Min.X, box.Max.X, ref near, ref far)
                || !Slab(Position.Y, Direction.Y, box.Min.Y, box.Max.Y, ref near, ref far)
                || !Slab(Position.Z, Direction.Z, box.Min.Z, box.Max.Z, ref near, ref far))
                return null;
            if (far < 0f)
                return null;
            return near < 0f ? 0f : near;
        }

        private static bool Slab(float position, float direction, float min, float max, ref float near, ref float far)
        {
            if (Math.Abs(direction) < Epsilon)
                return position >= min && position <= max;
            float t1 = (min - position) / direction;
            float t2 = (max - position) / direction;
            near = Math.Max(near, Math.Min(t1, t2));
            far = Math.Min(far, Math.Max(t1, t2));
            return near <= far;
        }
    }
}
