// Part of the stand-in for the Unity engine: Vector3, a 3D vector (left-handed, y up, z forward).
using System;
using System.Globalization;

namespace UnityEngine
{
    [Serializable]
    public struct Vector3 : IEquatable<Vector3>
    {
        // Below this length a vector counts as zero; two vectors closer than it are ==.
        internal const float Tiny = 1e-5f;
        public float x, y, z;

        public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
        public Vector3(float x, float y) { this.x = x; this.y = y; z = 0f; }

        public float this[int index]
        {
            get
            {
                switch (index)
                {
                    case 0: return x;
                    case 1: return y;
                    case 2: return z;
                    default: throw new IndexOutOfRangeException();
                }
            }
            set
            {
                switch (index)
                {
                    case 0: x = value; break;
                    case 1: y = value; break;
                    case 2: z = value; break;
                    default: throw new IndexOutOfRangeException();
                }
            }
        }

        public static Vector3 zero => new Vector3(0f, 0f, 0f);
        public static Vector3 one => new Vector3(1f, 1f, 1f);
        public static Vector3 up => new Vector3(0f, 1f, 0f);
        public static Vector3 down => new Vector3(0f, -1f, 0f);
        public static Vector3 left => new Vector3(-1f, 0f, 0f);
        public static Vector3 right => new Vector3(1f, 0f, 0f);
        public static Vector3 forward => new Vector3(0f, 0f, 1f);
        public static Vector3 back => new Vector3(0f, 0f, -1f);

        public float magnitude => (float)Math.Sqrt(x * x + y * y + z * z);
        public float sqrMagnitude => x * x + y * y + z * z;
        public Vector3 normalized => Normalize(this);

        public static Vector3 Normalize(Vector3 value)
        {
            float mag = value.magnitude;
            return mag > Tiny ? value / mag : zero;
        }
        public static float Dot(Vector3 lhs, Vector3 rhs) => lhs.x * rhs.x + lhs.y * rhs.y + lhs.z * rhs.z;
        public static Vector3 Cross(Vector3 lhs, Vector3 rhs) =>
            new Vector3(lhs.y * rhs.z - lhs.z * rhs.y, lhs.z * rhs.x - lhs.x * rhs.z, lhs.x * rhs.y - lhs.y * rhs.x);
        public static Vector3 Scale(Vector3 a, Vector3 b) => new Vector3(a.x * b.x, a.y * b.y, a.z * b.z);
        public static float Distance(Vector3 a, Vector3 b) => (a - b).magnitude;
        public static Vector3 Min(Vector3 a, Vector3 b) => new Vector3(Math.Min(a.x, b.x), Math.Min(a.y, b.y), Math.Min(a.z, b.z));
        public static Vector3 Max(Vector3 a, Vector3 b) => new Vector3(Math.Max(a.x, b.x), Math.Max(a.y, b.y), Math.Max(a.z, b.z));
        public static Vector3 ClampMagnitude(Vector3 vector, float maxLength) =>
            vector.sqrMagnitude > maxLength * maxLength ? vector.normalized * maxLength : vector;

        public static float Angle(Vector3 from, Vector3 to)
        {
            float denominator = (float)Math.Sqrt(from.sqrMagnitude * to.sqrMagnitude);
            // Only an exact zero returns 0 here. Unity returns 0 whenever the denominator is below
            // 1e-15, so for vectors that tiny this stub still divides and may give a different
            // angle.
            if (denominator == 0f) return 0f;
            float dot = Mathf.Clamp(Dot(from, to) / denominator, -1f, 1f);
            return (float)Math.Acos(dot) * Mathf.Rad2Deg;
        }
        public static float SignedAngle(Vector3 from, Vector3 to, Vector3 axis) =>
            Angle(from, to) * Mathf.Sign(Dot(axis, Cross(from, to)));
        public static Vector3 ProjectOnPlane(Vector3 vector, Vector3 planeNormal)
        {
            float sqrMag = Dot(planeNormal, planeNormal);
            if (sqrMag < Mathf.Epsilon) return vector;
            return vector - planeNormal * (Dot(vector, planeNormal) / sqrMag);
        }
        public static Vector3 Reflect(Vector3 inDirection, Vector3 inNormal) => -2f * Dot(inNormal, inDirection) * inNormal + inDirection;

        public static Vector3 Lerp(Vector3 a, Vector3 b, float t) => LerpUnclamped(a, b, Mathf.Clamp01(t));
        public static Vector3 LerpUnclamped(Vector3 a, Vector3 b, float t) =>
            new Vector3(a.x + (b.x - a.x) * t, a.y + (b.y - a.y) * t, a.z + (b.z - a.z) * t);
        public static Vector3 MoveTowards(Vector3 current, Vector3 target, float maxDistanceDelta)
        {
            Vector3 to = target - current;
            float sqdist = to.sqrMagnitude;
            if (sqdist == 0f || (maxDistanceDelta >= 0f && sqdist <= maxDistanceDelta * maxDistanceDelta)) return target;
            return current + to / (float)Math.Sqrt(sqdist) * maxDistanceDelta;
        }

        // Some unit vector perpendicular to n.
        internal static Vector3 OrthoNormal(Vector3 n)
        {
            if (Math.Abs(n.z) > 0.70710678f)
            {
                float k = 1f / (float)Math.Sqrt(n.y * n.y + n.z * n.z);
                return new Vector3(0f, -n.z * k, n.y * k);
            }
            else
            {
                float k = 1f / (float)Math.Sqrt(n.x * n.x + n.y * n.y);
                return new Vector3(-n.y * k, n.x * k, 0f);
            }
        }
        // Rotates v about the unit axis by radians (Rodrigues), the same sense as Quaternion.AngleAxis.
        internal static Vector3 RotateAround(Vector3 v, Vector3 axis, float radians)
        {
            float c = (float)Math.Cos(radians), s = (float)Math.Sin(radians);
            return v * c + Cross(axis, v) * s + axis * (Dot(axis, v) * (1f - c));
        }
        static float ClampedMove(float lhs, float rhs, float clampedDelta)
        {
            float delta = rhs - lhs;
            return delta > 0f ? lhs + Math.Min(delta, clampedDelta) : lhs - Math.Min(-delta, clampedDelta);
        }

        public static Vector3 Slerp(Vector3 a, Vector3 b, float t) => SlerpUnclamped(a, b, Mathf.Clamp01(t));
        public static Vector3 SlerpUnclamped(Vector3 a, Vector3 b, float t)
        {
            float aMag = a.magnitude, bMag = b.magnitude;
            if (aMag < Tiny || bMag < Tiny) return LerpUnclamped(a, b, t);
            float lerpedMagnitude = aMag + (bMag - aMag) * t;
            float dot = Dot(a, b) / (aMag * bMag);
            if (dot > 1f - Tiny) return LerpUnclamped(a, b, t);
            Vector3 aNorm = a / aMag;
            if (dot < -1f + Tiny) return RotateAround(aNorm, OrthoNormal(aNorm), Mathf.PI * t) * lerpedMagnitude;
            Vector3 axis = Normalize(Cross(a, b));
            return RotateAround(aNorm, axis, (float)Math.Acos(dot) * t) * lerpedMagnitude;
        }
        public static Vector3 RotateTowards(Vector3 current, Vector3 target, float maxRadiansDelta, float maxMagnitudeDelta)
        {
            float curMag = current.magnitude, tarMag = target.magnitude;
            if (curMag > Tiny && tarMag > Tiny)
            {
                Vector3 curNorm = current / curMag, tarNorm = target / tarMag;
                float dot = Dot(curNorm, tarNorm);
                if (dot > 1f - Tiny) return MoveTowards(current, target, maxMagnitudeDelta);
                Vector3 rotated;
                if (dot < -1f + Tiny) rotated = RotateAround(curNorm, OrthoNormal(curNorm), maxRadiansDelta);
                else rotated = RotateAround(curNorm, Normalize(Cross(curNorm, tarNorm)), Math.Min(maxRadiansDelta, (float)Math.Acos(dot)));
                return rotated * ClampedMove(curMag, tarMag, maxMagnitudeDelta);
            }
            return MoveTowards(current, target, maxMagnitudeDelta);
        }

        public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
        public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
        public static Vector3 operator -(Vector3 a) => new Vector3(-a.x, -a.y, -a.z);
        public static Vector3 operator *(Vector3 a, float d) => new Vector3(a.x * d, a.y * d, a.z * d);
        public static Vector3 operator *(float d, Vector3 a) => new Vector3(a.x * d, a.y * d, a.z * d);
        public static Vector3 operator /(Vector3 a, float d) => new Vector3(a.x / d, a.y / d, a.z / d);
        public static bool operator ==(Vector3 lhs, Vector3 rhs)
        {
            float dx = lhs.x - rhs.x, dy = lhs.y - rhs.y, dz = lhs.z - rhs.z;
            return dx * dx + dy * dy + dz * dz < Tiny * Tiny;
        }
        public static bool operator !=(Vector3 lhs, Vector3 rhs) => !(lhs == rhs);

        public override bool Equals(object other) => other is Vector3 v && Equals(v);
        public bool Equals(Vector3 other) => x == other.x && y == other.y && z == other.z;
        /// <summary>
        /// HashCode.Combine is seeded afresh in each process, so these hashes change from run to
        /// run; Unity's Vector3 hash mixes the components' own hashes and stays the same.
        /// </summary>
        public override int GetHashCode() => HashCode.Combine(x, y, z);
        /// <summary>
        /// Each component prints at full precision here; Unity rounds each one to a fixed number of
        /// decimals by default.
        /// </summary>
        public override string ToString() => string.Format(CultureInfo.InvariantCulture, "({0}, {1}, {2})", x, y, z);
    }
}
