// Stand-in for the Unity engine (UnityEngine): vectors, quaternions, matrices and Mathf, computed with System.Numerics
// in Unity's conventions (matrices act on column vectors, Euler angles turn Z, then X, then Y). It is not Unity.
using System;
using SN = System.Numerics;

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

        public static Vector2 zero
        {
            get { return new Vector2(0, 0); }
        }

        public static Vector2 operator +(Vector2 a, Vector2 b) { return new Vector2(a.x + b.x, a.y + b.y); }
        public static Vector2 operator -(Vector2 a, Vector2 b) { return new Vector2(a.x - b.x, a.y - b.y); }
        public static implicit operator Vector3(Vector2 v) { return new Vector3(v.x, v.y, 0); }
        public static implicit operator Vector2(Vector3 v) { return new Vector2(v.x, v.y); }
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

        internal Vector3(SN.Vector3 v) : this(v.X, v.Y, v.Z)
        {
        }

        internal SN.Vector3 Num
        {
            get { return new SN.Vector3(x, y, z); }
        }

        public static Vector3 zero { get { return new Vector3(0, 0, 0); } }
        public static Vector3 one { get { return new Vector3(1, 1, 1); } }
        public static Vector3 up { get { return new Vector3(0, 1, 0); } }
        public static Vector3 right { get { return new Vector3(1, 0, 0); } }
        public static Vector3 forward { get { return new Vector3(0, 0, 1); } }

        public float magnitude
        {
            get { return Num.Length(); }
        }

        public Vector3 normalized
        {
            get { return magnitude > 1e-5f ? this / magnitude : zero; }
        }

        public static Vector3 operator +(Vector3 a, Vector3 b) { return new Vector3(a.x + b.x, a.y + b.y, a.z + b.z); }
        public static Vector3 operator -(Vector3 a, Vector3 b) { return new Vector3(a.x - b.x, a.y - b.y, a.z - b.z); }
        public static Vector3 operator -(Vector3 a) { return new Vector3(-a.x, -a.y, -a.z); }
        public static Vector3 operator *(Vector3 a, float d) { return new Vector3(a.x * d, a.y * d, a.z * d); }
        public static Vector3 operator *(float d, Vector3 a) { return a * d; }
        public static Vector3 operator /(Vector3 a, float d) { return new Vector3(a.x / d, a.y / d, a.z / d); }
        public static bool operator ==(Vector3 a, Vector3 b) { return (a - b).Num.LengthSquared() < 1e-10f; }
        public static bool operator !=(Vector3 a, Vector3 b) { return !(a == b); }

        public static float Distance(Vector3 a, Vector3 b) { return (a - b).magnitude; }
        public static float Dot(Vector3 a, Vector3 b) { return SN.Vector3.Dot(a.Num, b.Num); }
        public static Vector3 Cross(Vector3 a, Vector3 b) { return new Vector3(SN.Vector3.Cross(a.Num, b.Num)); }
        public static Vector3 Scale(Vector3 a, Vector3 b) { return new Vector3(a.x * b.x, a.y * b.y, a.z * b.z); }
        public static Vector3 Min(Vector3 a, Vector3 b) { return new Vector3(SN.Vector3.Min(a.Num, b.Num)); }
        public static Vector3 Max(Vector3 a, Vector3 b) { return new Vector3(SN.Vector3.Max(a.Num, b.Num)); }

        public static Vector3 Lerp(Vector3 a, Vector3 b, float t)
        {
            return new Vector3(SN.Vector3.Lerp(a.Num, b.Num, Mathf.Clamp01(t)));
        }

        public override string ToString()
        {
            return string.Format("({0:F2}, {1:F2}, {2:F2})", x, y, z);
        }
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

        internal Quaternion(SN.Quaternion q) : this(q.X, q.Y, q.Z, q.W)
        {
        }

        internal SN.Quaternion Num
        {
            get { return new SN.Quaternion(x, y, z, w); }
        }

        public static Quaternion identity
        {
            get { return new Quaternion(0, 0, 0, 1); }
        }

        public static Quaternion operator *(Quaternion a, Quaternion b)
        {
            return new Quaternion(a.Num * b.Num);
        }

        public static Vector3 operator *(Quaternion q, Vector3 v)
        {
            return new Vector3(SN.Vector3.Transform(v.Num, q.Num));
        }

        public static Quaternion Euler(Vector3 euler)
        {
            return new Quaternion(SN.Quaternion.CreateFromYawPitchRoll(euler.y * Mathf.Deg2Rad, euler.x * Mathf.Deg2Rad, euler.z * Mathf.Deg2Rad));
        }

        public static Quaternion AngleAxis(float angle, Vector3 axis)
        {
            return new Quaternion(SN.Quaternion.CreateFromAxisAngle(axis.normalized.Num, angle * Mathf.Deg2Rad));
        }

        public static Quaternion Inverse(Quaternion q)
        {
            return new Quaternion(SN.Quaternion.Inverse(q.Num));
        }

        public static float Angle(Quaternion a, Quaternion b)
        {
            float dot = Math.Min(Math.Abs(SN.Quaternion.Dot(a.Num, b.Num)), 1f);
            return dot > 0.999999f ? 0f : (float)(Math.Acos(dot) * 2 * Mathf.Rad2Deg);
        }

        public static Quaternion LookRotation(Vector3 forward)
        {
            return LookRotation(forward, Vector3.up);
        }

        public static Quaternion LookRotation(Vector3 forward, Vector3 upwards)
        {
            if (forward.magnitude < 1e-5f)
            {
                Debug.Log("Look rotation viewing vector is zero");
                return identity;
            }
            Vector3 z = forward.normalized;
            Vector3 x = Vector3.Cross(upwards, z).normalized;
            if (x.magnitude < 1e-5f)
                x = Vector3.Cross(Vector3.forward, z).normalized;
            Vector3 y = Vector3.Cross(z, x);
            SN.Matrix4x4 basis = new SN.Matrix4x4(x.x, x.y, x.z, 0, y.x, y.y, y.z, 0, z.x, z.y, z.z, 0, 0, 0, 0, 1);
            return new Quaternion(SN.Quaternion.Normalize(SN.Quaternion.CreateFromRotationMatrix(basis)));
        }

        public static Quaternion Lerp(Quaternion a, Quaternion b, float t)
        {
            return new Quaternion(SN.Quaternion.Lerp(a.Num, b.Num, Mathf.Clamp01(t)));
        }

        public static Quaternion RotateTowards(Quaternion from, Quaternion to, float maxDegreesDelta)
        {
            float angle = Angle(from, to);
            if (angle == 0f)
                return to;
            return new Quaternion(SN.Quaternion.Slerp(from.Num, to.Num, Math.Min(1f, maxDegreesDelta / angle)));
        }
    }

    /// <summary>
    /// Unity's matrix, which acts on column vectors; it holds the System.Numerics matrix that acts on row vectors (its transpose).
    /// </summary>
    public struct Matrix4x4
    {
        internal SN.Matrix4x4 n;

        internal Matrix4x4(SN.Matrix4x4 n)
        {
            this.n = n;
        }

        public static Matrix4x4 TRS(Vector3 position, Quaternion rotation, Vector3 scale)
        {
            return new Matrix4x4(SN.Matrix4x4.CreateScale(scale.Num) * SN.Matrix4x4.CreateFromQuaternion(rotation.Num) * SN.Matrix4x4.CreateTranslation(position.Num));
        }

        public static Matrix4x4 Scale(Vector3 scale)
        {
            return new Matrix4x4(SN.Matrix4x4.CreateScale(scale.Num));
        }

        public static Matrix4x4 Perspective(float fov, float aspect, float zNear, float zFar)
        {
            // System.Numerics maps clip depth from near to 0 and from far to 1, while Unity's
            // Perspective uses the OpenGL range of -1 to 1; x, y and w come out the same.
            return new Matrix4x4(SN.Matrix4x4.CreatePerspectiveFieldOfView(fov * Mathf.Deg2Rad, aspect, zNear, zFar));
        }

        public static Matrix4x4 operator *(Matrix4x4 a, Matrix4x4 b)
        {
            return new Matrix4x4(b.n * a.n);
        }

        public Matrix4x4 inverse
        {
            get
            {
                SN.Matrix4x4 result;
                SN.Matrix4x4.Invert(n, out result);
                return new Matrix4x4(result);
            }
        }

        /// <summary>
        /// Row, column of Unity's matrix.
        /// </summary>
        public float this[int row, int column]
        {
            get { return n[column, row]; }
        }

        public Vector3 MultiplyPoint(Vector3 point)
        {
            SN.Vector4 v = SN.Vector4.Transform(new SN.Vector4(point.Num, 1), n);
            return new Vector3(v.X / v.W, v.Y / v.W, v.Z / v.W);
        }
    }

    public static class Mathf
    {
        public const float Deg2Rad = (float)(Math.PI / 180);
        public const float Rad2Deg = (float)(180 / Math.PI);

        public static float Clamp01(float value)
        {
            return value < 0 ? 0 : value > 1 ? 1 : value;
        }

        public static float Lerp(float a, float b, float t)
        {
            return a + (b - a) * Clamp01(t);
        }
    }

    public struct Bounds
    {
        public Vector3 center;
        public Vector3 size;

        public Bounds(Vector3 center, Vector3 size)
        {
            this.center = center;
            this.size = size;
        }

        public void Encapsulate(Bounds other)
        {
            Vector3 min = Vector3.Min(center - size / 2, other.center - other.size / 2);
            Vector3 max = Vector3.Max(center + size / 2, other.center + other.size / 2);
            center = (min + max) / 2;
            size = max - min;
        }
    }

    public struct Color
    {
        public float r;
        public float g;
        public float b;
        public float a;

        public Color(float r, float g, float b, float a)
        {
            this.r = r;
            this.g = g;
            this.b = b;
            this.a = a;
        }
    }

    public static class Random
    {
        /// <summary>
        /// Seeded from the clock once; unlike Unity's Random, there is no InitState to set the
        /// seed.
        /// </summary>
        private static readonly System.Random random = new System.Random();

        public static int Range(int min, int max)
        {
            return max <= min ? min : random.Next(min, max);
        }
    }
}
