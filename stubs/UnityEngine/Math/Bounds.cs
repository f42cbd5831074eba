// Part of the stand-in for the Unity engine: Bounds, an axis-aligned box by its center and extents.
using System;

namespace UnityEngine
{
    [Serializable]
    public struct Bounds : IEquatable<Bounds>
    {
        [SerializeField] Vector3 m_Center, m_Extent;

        public Bounds(Vector3 center, Vector3 size) { m_Center = center; m_Extent = size * 0.5f; }

        public Vector3 center { get => m_Center; set => m_Center = value; }
        public Vector3 size { get => m_Extent * 2f; set => m_Extent = value * 0.5f; }
        public Vector3 extents { get => m_Extent; set => m_Extent = value; }
        public Vector3 min { get => m_Center - m_Extent; set => SetMinMax(value, max); }
        public Vector3 max { get => m_Center + m_Extent; set => SetMinMax(min, value); }

        public void SetMinMax(Vector3 min, Vector3 max) { m_Extent = (max - min) * 0.5f; m_Center = min + m_Extent; }

        public bool Contains(Vector3 point)
        {
            Vector3 lo = min, hi = max;
            return point.x >= lo.x && point.x <= hi.x && point.y >= lo.y && point.y <= hi.y && point.z >= lo.z && point.z <= hi.z;
        }
        public bool Intersects(Bounds bounds)
        {
            Vector3 lo = min, hi = max, blo = bounds.min, bhi = bounds.max;
            return lo.x <= bhi.x && hi.x >= blo.x && lo.y <= bhi.y && hi.y >= blo.y && lo.z <= bhi.z && hi.z >= blo.z;
        }
        public Vector3 ClosestPoint(Vector3 point)
        {
            Vector3 lo = min, hi = max;
            return new Vector3(Mathf.Clamp(point.x, lo.x, hi.x), Mathf.Clamp(point.y, lo.y, hi.y), Mathf.Clamp(point.z, lo.z, hi.z));
        }
        // Slab test; distance is where the ray enters the box (negative when its origin lies inside).
        public bool IntersectRay(Ray ray, out float distance)
        {
            float tmin = float.NegativeInfinity, tmax = float.PositiveInfinity;
            Vector3 lo = min, hi = max, o = ray.origin, d = ray.direction;
            for (int i = 0; i < 3; i++)
            {
                if (Math.Abs(d[i]) < 1e-12f)
                {
                    if (o[i] < lo[i] || o[i] > hi[i]) { distance = 0f; return false; }
                    continue;
                }
                float t1 = (lo[i] - o[i]) / d[i], t2 = (hi[i] - o[i]) / d[i];
                if (t1 > t2) { float t = t1; t1 = t2; t2 = t; }
                if (t1 > tmin) tmin = t1;
                if (t2 < tmax) tmax = t2;
                if (tmin > tmax) { distance = 0f; return false; }
            }
            if (tmax < 0f) { distance = 0f; return false; }
            distance = tmin;
            return true;
        }

        public override bool Equals(object other) => other is Bounds b && Equals(b);
        public bool Equals(Bounds other) => m_Center.Equals(other.m_Center) && m_Extent.Equals(other.m_Extent);
        public override int GetHashCode() => HashCode.Combine(m_Center, m_Extent);
        /// <summary>
        /// The text reads "(center …, extents …)". Unity's own Bounds text labels its parts
        /// "Center:" and "Extents:", so output here will not match Unity's.
        /// </summary>
        public override string ToString() => "(center " + m_Center + ", extents " + m_Extent + ")";
    }
}
