// Stand-in for the Unity engine's 2D collision geometry: a collider in world space as points/segments
// with a radius (and a filled inside for boxes and polygons). Written for this game, not the engine's source.
using System.Collections.Generic;

namespace UnityEngine {
    /// <summary>
    /// Each non-empty path becomes a chain of segments from point i to i+1. The chain closes back
    /// to its first point only for solid shapes with more than two points, and a single point
    /// becomes a zero-length segment. The box lo..hi is grown by the radius. Inside counts even-odd
    /// crossings over all loops together, so a loop inside another makes a hole. Contains and
    /// Overlap first reject by bounding box, then compare segment distances with the summed radii.
    /// Overlap falls back to testing whether one shape's first point lies inside the other. Cast
    /// tests the ray against circles at segment ends and against both sides of each segment, offset
    /// by the radius.
    /// </summary>
    internal sealed class Shape2D {
        internal readonly List<Vector2[]> loops = new List<Vector2[]>();
        internal readonly List<Vector2> sa = new List<Vector2>(), sb = new List<Vector2>();
        internal readonly bool solid;
        internal readonly float r;
        internal Vector2 lo, hi;

        internal Shape2D(float r, bool solid, params Vector2[][] paths) {
            this.r = r;
            this.solid = solid;
            lo = new Vector2(float.MaxValue, float.MaxValue);
            hi = -lo;
            foreach (var p in paths) {
                int n = p == null ? 0 : p.Length;
                if (n == 0) continue;
                loops.Add(p);
                for (int i = 0; i < n; i++) {
                    lo = Min(lo, p[i]);
                    hi = Max(hi, p[i]);
                    if (n == 1 || i < n - 1 || solid && n > 2) {
                        sa.Add(p[i]);
                        sb.Add(p[(i + 1) % n]);
                    }
                }
            }
            lo -= new Vector2(r, r);
            hi += new Vector2(r, r);
        }

        internal bool Empty => sa.Count == 0;

        static Vector2 Min(Vector2 a, Vector2 b) => new Vector2(Mathf.Min(a.x, b.x), Mathf.Min(a.y, b.y));
        static Vector2 Max(Vector2 a, Vector2 b) => new Vector2(Mathf.Max(a.x, b.x), Mathf.Max(a.y, b.y));
        static float Cross(Vector2 a, Vector2 b) => a.x * b.y - a.y * b.x;

        static Vector2 Closest(Vector2 p, Vector2 a, Vector2 b) {
            Vector2 e = b - a;
            float l = e.sqrMagnitude;
            return l < 1e-12f ? a : a + e * Mathf.Clamp01(Vector2.Dot(p - a, e) / l);
        }

        internal bool Inside(Vector2 p) {
            if (!solid) return false;
            bool inside = false;
            foreach (var l in loops) {
                for (int i = 0, j = l.Length - 1; i < l.Length; j = i++) {
                    if ((l[i].y > p.y) != (l[j].y > p.y) && p.x < (l[j].x - l[i].x) * (p.y - l[i].y) / (l[j].y - l[i].y) + l[i].x) inside = !inside;
                }
            }
            return inside;
        }

        internal bool Contains(Vector2 p, float extra = 0f) {
            if (p.x < lo.x - extra || p.y < lo.y - extra || p.x > hi.x + extra || p.y > hi.y + extra) return false;
            if (Inside(p)) return true;
            float rr = r + extra;
            for (int i = 0; i < sa.Count; i++) {
                if ((Closest(p, sa[i], sb[i]) - p).sqrMagnitude <= rr * rr) return true;
            }
            return false;
        }

        static float SegDist(Vector2 a, Vector2 b, Vector2 c, Vector2 d, out Vector2 p, out Vector2 q) {
            Vector2 e = b - a, f = d - c;
            float den = Cross(e, f);
            if (Mathf.Abs(den) > 1e-12f) {
                float s = Cross(c - a, f) / den, t = Cross(c - a, e) / den;
                if (s >= 0 && s <= 1 && t >= 0 && t <= 1) {
                    p = q = a + e * s;
                    return 0f;
                }
            }
            Vector2 q1 = Closest(a, c, d), q2 = Closest(b, c, d), p3 = Closest(c, a, b), p4 = Closest(d, a, b);
            p = a; q = q1;
            float m = (q1 - a).sqrMagnitude, k;
            if ((k = (q2 - b).sqrMagnitude) < m) { m = k; p = b; q = q2; }
            if ((k = (c - p3).sqrMagnitude) < m) { m = k; p = p3; q = c; }
            if ((k = (d - p4).sqrMagnitude) < m) { m = k; p = p4; q = d; }
            return Mathf.Sqrt(m);
        }

        // point: where the shapes meet; normal: from b towards a.
        internal static bool Overlap(Shape2D a, Shape2D b, out Vector2 point, out Vector2 normal) {
            point = normal = Vector2.zero;
            if (a.lo.x > b.hi.x || b.lo.x > a.hi.x || a.lo.y > b.hi.y || b.lo.y > a.hi.y) return false;
            float rr = a.r + b.r;
            for (int i = 0; i < a.sa.Count; i++) {
                Vector2 amin = Min(a.sa[i], a.sb[i]), amax = Max(a.sa[i], a.sb[i]);
                for (int j = 0; j < b.sa.Count; j++) {
                    Vector2 bmin = Min(b.sa[j], b.sb[j]) - new Vector2(rr, rr), bmax = Max(b.sa[j], b.sb[j]) + new Vector2(rr, rr);
                    if (amin.x > bmax.x || bmin.x > amax.x || amin.y > bmax.y || bmin.y > amax.y) continue;
                    float d = SegDist(a.sa[i], a.sb[i], b.sa[j], b.sb[j], out Vector2 p, out Vector2 q);
                    if (d > rr) continue;
                    point = rr > 0 ? p + (q - p) * (a.r / rr) : p;
                    normal = d > 1e-6f ? (p - q) / d : ((a.lo + a.hi) - (b.lo + b.hi)).normalized;
                    return true;
                }
            }
            Shape2D inner = !b.Empty && a.Inside(b.sa[0]) ? b : !a.Empty && b.Inside(a.sa[0]) ? a : null;
            if (inner == null) return false;
            point = inner.sa[0];
            normal = ((a.lo + a.hi) - (b.lo + b.hi)).normalized;
            return true;
        }

        static void RaySeg(Vector2 o, Vector2 d, Vector2 a, Vector2 b, ref float bt, ref Vector2 bn, ref bool hit) {
            Vector2 e = b - a;
            float den = Cross(d, e);
            if (Mathf.Abs(den) < 1e-12f) return;
            float t = Cross(a - o, e) / den, s = Cross(a - o, d) / den;
            if (t < 0 || t > bt || s < 0 || s > 1) return;
            Vector2 n = new Vector2(-e.y, e.x).normalized;
            bt = t;
            bn = Vector2.Dot(n, d) > 0 ? -n : n;
            hit = true;
        }

        static void RayCircle(Vector2 o, Vector2 d, Vector2 c, float r, ref float bt, ref Vector2 bn, ref bool hit) {
            Vector2 m = o - c;
            float b = Vector2.Dot(m, d), disc = b * b - (m.sqrMagnitude - r * r);
            if (disc < 0) return;
            float t = -b - Mathf.Sqrt(disc);
            if (t < 0 || t > bt) return;
            bt = t;
            bn = (m + d * t) / r;
            hit = true;
        }

        // Sweep a circle of radius extra (0: a ray) from o along unit d up to maxT.
        internal bool Cast(Vector2 o, Vector2 d, float maxT, float extra, out float t, out Vector2 n) {
            t = 0f;
            n = -d;
            if (Contains(o, extra)) return true;
            if (d == Vector2.zero) return false;
            float rr = r + extra, bt = maxT;
            Vector2 bn = n;
            bool hit = false;
            for (int i = 0; i < sa.Count; i++) {
                Vector2 a = sa[i], b = sb[i];
                if (rr > 0) {
                    RayCircle(o, d, a, rr, ref bt, ref bn, ref hit);
                    RayCircle(o, d, b, rr, ref bt, ref bn, ref hit);
                    if (a == b) continue;
                    Vector2 m = new Vector2(a.y - b.y, b.x - a.x).normalized * rr;
                    RaySeg(o, d, a + m, b + m, ref bt, ref bn, ref hit);
                    RaySeg(o, d, a - m, b - m, ref bt, ref bn, ref hit);
                } else if (a != b) {
                    RaySeg(o, d, a, b, ref bt, ref bn, ref hit);
                }
            }
            t = bt;
            n = bn;
            return hit;
        }
    }
}
