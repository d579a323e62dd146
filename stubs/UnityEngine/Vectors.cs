// A plain stand-in for the Unity engine's vector types, which the game's scripts run on here:
// only the members the scripts and the host call, with Unity's rules.
using System;

namespace UnityEngine
{
    public struct Vector2
    {
        public float x;
        public float y;

        public Vector2(float x, float y)
        {
            this.x = x;
            this.y = y;
        }

        public float magnitude { get { return (float)Math.Sqrt(x * x + y * y); } }
        public Vector2 normalized { get { return Vector3.Normalize(this); } }

        public static Vector2 operator +(Vector2 a, Vector2 b) { return new Vector2(a.x + b.x, a.y + b.y); }
        public static Vector2 operator -(Vector2 a, Vector2 b) { return new Vector2(a.x - b.x, a.y - b.y); }
        public static Vector2 operator *(Vector2 a, float d) { return new Vector2(a.x * d, a.y * d); }

        public static Vector2 Lerp(Vector2 a, Vector2 b, float t) { return Vector3.Lerp(a, b, t); }
        public static float Distance(Vector2 a, Vector2 b) { return (a - b).magnitude; }

        public static implicit operator Vector3(Vector2 v) { return new Vector3(v.x, v.y, 0); }
        public static implicit operator Vector2(Vector3 v) { return new Vector2(v.x, v.y); }

        public override string ToString() { return "(" + x.ToString("0.0") + ", " + y.ToString("0.0") + ")"; }
    }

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

        public static Vector3 zero { get { return new Vector3(0, 0, 0); } }
        public float magnitude { get { return Magnitude(this); } }
        public Vector3 normalized { get { return Normalize(this); } }

        public static Vector3 operator +(Vector3 a, Vector3 b) { return new Vector3(a.x + b.x, a.y + b.y, a.z + b.z); }
        public static Vector3 operator -(Vector3 a, Vector3 b) { return new Vector3(a.x - b.x, a.y - b.y, a.z - b.z); }
        public static Vector3 operator *(Vector3 a, float d) { return new Vector3(a.x * d, a.y * d, a.z * d); }
        public static Vector3 operator /(Vector3 a, float d) { return new Vector3(a.x / d, a.y / d, a.z / d); }

        public static float Magnitude(Vector3 v) { return (float)Math.Sqrt(Dot(v, v)); }
        public static float Dot(Vector3 a, Vector3 b) { return a.x * b.x + a.y * b.y + a.z * b.z; }
        public static float Distance(Vector3 a, Vector3 b) { return Magnitude(a - b); }

        public static Vector3 Cross(Vector3 a, Vector3 b)
        {
            return new Vector3(a.y * b.z - a.z * b.y, a.z * b.x - a.x * b.z, a.x * b.y - a.y * b.x);
        }

        // The zero vector normalizes to zero, as in Unity.
        public static Vector3 Normalize(Vector3 v)
        {
            float m = Magnitude(v);
            return m > 1e-5f ? v / m : zero;
        }

        // Degrees between the two, 0 when either is zero.
        public static float Angle(Vector3 from, Vector3 to)
        {
            float d = Magnitude(from) * Magnitude(to);
            if (d < 1e-15f)
            {
                return 0;
            }
            return (float)(Math.Acos(Math.Clamp(Dot(from, to) / d, -1f, 1f)) * 180 / Math.PI);
        }

        // t is kept within 0..1.
        public static Vector3 Lerp(Vector3 a, Vector3 b, float t)
        {
            return a + (b - a) * Math.Clamp(t, 0f, 1f);
        }
    }

    // Turns about z only: angle is the z rotation in degrees.
    public struct Quaternion
    {
        public float angle;

        /// <summary>
        /// x and y are ignored here, unlike Unity, whose Euler builds a full rotation from all
        /// three angles.
        /// </summary>
        public static Quaternion Euler(float x, float y, float z) { return new Quaternion { angle = z }; }
    }
}
