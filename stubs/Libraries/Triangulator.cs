// Stand-in for the community Triangulator script (ear-clipping triangulation of a 2D polygon): written from
// what this game's scripts call, not the script's source.
using System.Collections.Generic;
using UnityEngine;

public class Triangulator {
    readonly Vector2[] points;

    public Triangulator(Vector2[] points) {
        this.points = points;
    }

    // Returns clockwise triangles (front-facing for a camera looking along +z) as indices into the points.
    public int[] Triangulate() {
        List<int> result = new List<int>();
        int n = points.Length;
        if (n < 3) return result.ToArray();
        List<int> poly = new List<int>();
        for (int i = 0; i < n; i++) poly.Add(i);
        if (Area() < 0f) poly.Reverse();
        int misses = 0;
        for (int i = 0; poly.Count > 3; ) {
            int c = poly.Count;
            int a = poly[(i + c - 1) % c], b = poly[i % c], d = poly[(i + 1) % c];
            float cross = Cross(points[a], points[b], points[d]);
            if (IsEar(poly, a, b, d) || (misses > c && cross == 0f) || misses > 2 * c) {
                if (cross != 0f) result.AddRange(new[] { d, b, a });
                poly.RemoveAt(i % c);
                misses = 0;
            } else {
                i++;
                misses++;
            }
            i %= poly.Count;
        }
        if (Cross(points[poly[0]], points[poly[1]], points[poly[2]]) != 0f) result.AddRange(new[] { poly[2], poly[1], poly[0] });
        return result.ToArray();
    }

    float Area() {
        float area = 0f;
        for (int i = 0, j = points.Length - 1; i < points.Length; j = i++) {
            area += points[j].x * points[i].y - points[i].x * points[j].y;
        }
        return area * 0.5f;
    }

    static float Cross(Vector2 a, Vector2 b, Vector2 c) {
        return (b.x - a.x) * (c.y - a.y) - (b.y - a.y) * (c.x - a.x);
    }

    bool IsEar(List<int> poly, int a, int b, int c) {
        Vector2 pa = points[a], pb = points[b], pc = points[c];
        if (Cross(pa, pb, pc) <= 0f) return false;
        foreach (int k in poly) {
            Vector2 p = points[k];
            if (k == a || k == b || k == c || p == pa || p == pb || p == pc) continue;
            if (Cross(pa, pb, p) >= 0f && Cross(pb, pc, p) >= 0f && Cross(pc, pa, p) >= 0f) return false;
        }
        return true;
    }
}
