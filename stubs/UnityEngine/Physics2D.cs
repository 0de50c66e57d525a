// Stands in for the Unity engine: 2D colliders and Physics2D.Raycast (queries only, no simulation).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public abstract class Collider2D : Behaviour
    {
        [NonSerialized] long cacheStamp = -1;
        [NonSerialized] Vector2[] verts, normals;
        [NonSerialized] Vector2 min, max;
        [NonSerialized] internal long shapeStamp;
        protected void Changed() { shapeStamp = ++Host.stamps; }
        protected abstract Vector2[] LocalPoints();
        internal bool Live => enabled && !dead && go.activeInHierarchy;

        // World polygon, counter-clockwise, with outward edge normals; rebuilt only when a transform on the chain changed.
        internal Vector2[] World()
        {
            long s = Math.Max(transform.WorldStamp(), shapeStamp);
            if (s == cacheStamp && verts != null) return verts;
            cacheStamp = s;
            Vector2[] lp = LocalPoints();
            int n = lp.Length;
            verts = new Vector2[n];
            float area = 0f;
            for (int i = 0; i < n; i++) verts[i] = transform.TransformPoint(lp[i]);
            for (int i = 0; i < n; i++) { Vector2 a = verts[i], b = verts[(i + 1) % n]; area += a.x * b.y - b.x * a.y; }
            if (area < 0f) Array.Reverse(verts);
            normals = new Vector2[n];
            min = max = n > 0 ? verts[0] : Vector2.zero;
            for (int i = 0; i < n; i++)
            {
                Vector2 e = verts[(i + 1) % n] - verts[i];
                normals[i] = new Vector2(e.y, -e.x).normalized;
                min = new Vector2(Math.Min(min.x, verts[i].x), Math.Min(min.y, verts[i].y));
                max = new Vector2(Math.Max(max.x, verts[i].x), Math.Max(max.y, verts[i].y));
            }
            return verts;
        }

        internal bool OverlapPoint(Vector2 p)
        {
            Vector2[] v = World();
            if (v.Length < 3) return false;
            for (int i = 0; i < v.Length; i++) if (Vector2.Dot(normals[i], p - v[i]) > 0f) return false;
            return true;
        }

        // Clipping ray cast of a convex polygon (as Box2D does); a start inside gives distance 0 and normal -dir.
        internal bool Cast(Vector2 o, Vector2 d, float maxDist, out float dist, out Vector2 normal)
        {
            dist = 0f; normal = -d;
            Vector2[] v = World();
            if (v.Length < 3) return false;
            Vector2 end = o + d * maxDist;
            if (Math.Max(o.x, end.x) < min.x || Math.Min(o.x, end.x) > max.x || Math.Max(o.y, end.y) < min.y || Math.Min(o.y, end.y) > max.y) return false;
            // A ray starting inside a collider always reports it here; in Unity that depends on
            // Physics2D.queriesStartInColliders, which can be turned off.
            if (OverlapPoint(o)) return true;
            float lower = 0f, upper = maxDist; int index = -1;
            for (int i = 0; i < v.Length; i++)
            {
                float num = Vector2.Dot(normals[i], v[i] - o), den = Vector2.Dot(normals[i], d);
                if (den == 0f) { if (num < 0f) return false; }
                else if (den < 0f && num < lower * den) { lower = num / den; index = i; }
                else if (den > 0f && num < upper * den) upper = num / den;
                if (upper < lower) return false;
            }
            if (index < 0) return false;
            dist = lower; normal = normals[index];
            return true;
        }
    }

    public class BoxCollider2D : Collider2D
    {
        Vector2 sz = Vector2.one, off;
        public Vector2 size { get => sz; set { sz = value; Changed(); } }
        public Vector2 offset { get => off; set { off = value; Changed(); } }
        protected override Vector2[] LocalPoints()
        {
            float hx = sz.x / 2f, hy = sz.y / 2f;
            return new[] { off + new Vector2(-hx, -hy), off + new Vector2(hx, -hy), off + new Vector2(hx, hy), off + new Vector2(-hx, hy) };
        }
    }

    public class PolygonCollider2D : Collider2D
    {
        Vector2[] pts = { new Vector2(-0.5f, -0.5f), new Vector2(0.5f, -0.5f), new Vector2(0.5f, 0.5f), new Vector2(-0.5f, 0.5f) };
        Vector2 off;
        public Vector2[] points { get => (Vector2[])pts.Clone(); set { pts = (Vector2[])value.Clone(); Changed(); } }
        public Vector2 offset { get => off; set { off = value; Changed(); } }
        /// <summary>
        /// Cast and OverlapPoint treat these points as one convex polygon, so a concave outline
        /// gives wrong hits; Unity splits a concave PolygonCollider2D into convex parts.
        /// </summary>
        protected override Vector2[] LocalPoints() => Array.ConvertAll(pts, p => p + off);
    }

    public struct RaycastHit2D
    {
        public Vector2 point { get; set; }
        public Vector2 normal { get; set; }
        public float distance { get; set; }
        public float fraction { get; set; }
        public Collider2D collider { get; set; }
        /// <summary>
        /// This is always the collider's own transform; Unity returns the attached Rigidbody2D's
        /// transform when there is one.
        /// </summary>
        public Transform transform => collider != null ? collider.transform : null;
        public static implicit operator bool(RaycastHit2D hit) => hit.collider != null;
    }

    public static class Physics2D
    {
        public const int DefaultRaycastLayers = -5;
        internal static readonly List<Collider2D> colliders = new List<Collider2D>();

        public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction, float distance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers)
        {
            RaycastHit2D best = default(RaycastHit2D);
            Vector2 d = direction.normalized;
            if (d == Vector2.zero) return best;
            float maxD = Math.Min(distance, 1e5f), bestD = float.PositiveInfinity;
            foreach (Collider2D c in colliders)
            {
                if (!c.Live || (layerMask & (1 << c.gameObject.layer)) == 0) continue;
                if (c.Cast(origin, d, maxD, out float dist, out Vector2 n) && dist < bestD)
                {
                    bestD = dist;
                    best = new RaycastHit2D { point = origin + d * dist, normal = n, distance = dist, fraction = maxD > 0f ? dist / maxD : 0f, collider = c };
                }
            }
            return best;
        }
    }
}
