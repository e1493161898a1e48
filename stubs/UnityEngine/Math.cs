/*
 * Stand-in of the host (Unity's vector, quaternion, bounds and time types), for running the mod
 * where the game is not. Angles are in degrees; Euler rotations apply Z, then X, then Y, as Unity
 * does. Time is set by the host that drives the frames.
 */
using System;

namespace UnityEngine
{
    public struct Vector3
    {
        public float x;
        public float y;
        public float z;

        public Vector3(float x, float y, float z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        public static Vector3 zero => new(0f, 0f, 0f);
        public static Vector3 up => new(0f, 1f, 0f);
        public static Vector3 forward => new(0f, 0f, 1f);

        public float sqrMagnitude => x * x + y * y + z * z;
        public float magnitude => Mathf.Sqrt(sqrMagnitude);
        public Vector3 normalized => magnitude > 1e-5f ? this / magnitude : zero;

        public static Vector3 Cross(Vector3 a, Vector3 b) =>
            new(a.y * b.z - a.z * b.y, a.z * b.x - a.x * b.z, a.x * b.y - a.y * b.x);

        public static Vector3 Min(Vector3 a, Vector3 b) => new(Math.Min(a.x, b.x), Math.Min(a.y, b.y), Math.Min(a.z, b.z));
        public static Vector3 Max(Vector3 a, Vector3 b) => new(Math.Max(a.x, b.x), Math.Max(a.y, b.y), Math.Max(a.z, b.z));

        public static Vector3 operator +(Vector3 a, Vector3 b) => new(a.x + b.x, a.y + b.y, a.z + b.z);
        public static Vector3 operator -(Vector3 a, Vector3 b) => new(a.x - b.x, a.y - b.y, a.z - b.z);
        public static Vector3 operator *(Vector3 a, float d) => new(a.x * d, a.y * d, a.z * d);
        public static Vector3 operator *(float d, Vector3 a) => a * d;
        public static Vector3 operator /(Vector3 a, float d) => new(a.x / d, a.y / d, a.z / d);

        public override string ToString() => $"({x:F2}, {y:F2}, {z:F2})";
    }

    public struct Quaternion
    {
        public float x;
        public float y;
        public float z;
        public float w;

        public Quaternion(float x, float y, float z, float w)
        {
            this.x = x;
            this.y = y;
            this.z = z;
            this.w = w;
        }

        public static Quaternion identity => new(0f, 0f, 0f, 1f);

        public static Quaternion Euler(float x, float y, float z)
        {
            Quaternion qx = Axis(x, 1f, 0f, 0f);
            Quaternion qy = Axis(y, 0f, 1f, 0f);
            Quaternion qz = Axis(z, 0f, 0f, 1f);
            return qy * qx * qz;
        }

        private static Quaternion Axis(float degrees, float ax, float ay, float az)
        {
            float half = degrees * Mathf.Deg2Rad * 0.5f;
            float s = MathF.Sin(half);
            return new Quaternion(ax * s, ay * s, az * s, MathF.Cos(half));
        }

        public static Quaternion Inverse(Quaternion q) => new(-q.x, -q.y, -q.z, q.w);

        /// <summary>Each angle in the range 0 to 360, in Unity's Z, X, Y order.</summary>
        public Vector3 eulerAngles
        {
            get
            {
                float pitch = MathF.Asin(Mathf.Clamp(2f * (w * x - y * z), -1f, 1f));
                float yaw = MathF.Atan2(2f * (w * y + x * z), 1f - 2f * (x * x + y * y));
                float roll = MathF.Atan2(2f * (w * z + x * y), 1f - 2f * (x * x + z * z));
                return new Vector3(
                    Mathf.Repeat(pitch * Mathf.Rad2Deg, 360f),
                    Mathf.Repeat(yaw * Mathf.Rad2Deg, 360f),
                    Mathf.Repeat(roll * Mathf.Rad2Deg, 360f));
            }
        }

        public static Quaternion operator *(Quaternion a, Quaternion b) => new(
            a.w * b.x + a.x * b.w + a.y * b.z - a.z * b.y,
            a.w * b.y - a.x * b.z + a.y * b.w + a.z * b.x,
            a.w * b.z + a.x * b.y - a.y * b.x + a.z * b.w,
            a.w * b.w - a.x * b.x - a.y * b.y - a.z * b.z);

        public static Vector3 operator *(Quaternion q, Vector3 v)
        {
            Vector3 axis = new(q.x, q.y, q.z);
            Vector3 t = Vector3.Cross(axis, v) * 2f;
            return v + t * q.w + Vector3.Cross(axis, t);
        }
    }

    public static class Mathf
    {
        public const float Deg2Rad = MathF.PI / 180f;
        public const float Rad2Deg = 180f / MathF.PI;

        public static float Max(float a, float b) => a > b ? a : b;
        public static float Min(float a, float b) => a < b ? a : b;
        public static float Abs(float f) => Math.Abs(f);
        public static float Sqrt(float f) => MathF.Sqrt(f);
        public static float Atan2(float y, float x) => MathF.Atan2(y, x);
        public static float Clamp(float value, float min, float max) => value < min ? min : value > max ? max : value;
        public static float Clamp01(float value) => Clamp(value, 0f, 1f);

        /// <summary>Wraps t into the range 0 up to length, so Repeat(368, 360) is 8.</summary>
        public static float Repeat(float t, float length) => Clamp(t - MathF.Floor(t / length) * length, 0f, length);

        public static float DeltaAngle(float current, float target)
        {
            float delta = Repeat(target - current, 360f);
            return delta > 180f ? delta - 360f : delta;
        }

        public static float MoveTowardsAngle(float current, float target, float maxDelta)
        {
            float delta = DeltaAngle(current, target);
            return Abs(delta) <= maxDelta ? target : current + Math.Sign(delta) * maxDelta;
        }
    }

    public struct Bounds
    {
        public Bounds(Vector3 center, Vector3 size)
        {
            this.center = center;
            this.size = size;
        }

        public Vector3 center { get; set; }
        public Vector3 size { get; set; }
        public Vector3 extents => size * 0.5f;
        public Vector3 min => center - extents;
        public Vector3 max => center + extents;

        public void Encapsulate(Bounds other)
        {
            Vector3 low = Vector3.Min(min, other.min);
            Vector3 high = Vector3.Max(max, other.max);
            center = (low + high) * 0.5f;
            size = high - low;
        }

        public Vector3 ClosestPoint(Vector3 point) => Vector3.Max(min, Vector3.Min(max, point));
    }

    public static class Time
    {
        /// <summary>
        /// In Unity, Time.time is read-only and advanced by the engine. Here it is a plain property
        /// that starts at 0 and changes only when the host adds to it.
        /// </summary>
        public static float time { get; set; }
        /// <summary>
        /// In Unity, deltaTime is read-only and changes every frame. Here it stays 0.02 unless it
        /// is set.
        /// </summary>
        public static float deltaTime { get; set; } = 0.02f;
        public static float fixedDeltaTime { get; set; } = 0.02f;
    }
}
