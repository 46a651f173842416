// Stand-in for the Unity engine's 2D colliders (Collider2D, Box, Circle, Polygon): shapes in world space
// through the transform; written from what this game's scripts call, not the engine's source.
using System;

namespace UnityEngine {
    public class Collider2D : Behaviour {
        public bool isTrigger;
        public Vector2 offset;
        [NonSerialized] internal readonly int id;

        public Collider2D() {
            id = Physics2D.Register(this);
        }

        public Rigidbody2D attachedRigidbody => GetComponentInParent<Rigidbody2D>();

        public Bounds bounds {
            get {
                Shape2D s = WorldShape();
                Vector3 p = transform.position;
                if (s.Empty) return new Bounds(p, Vector3.zero);
                Vector2 c = (s.lo + s.hi) * 0.5f;
                return new Bounds(new Vector3(c.x, c.y, p.z), s.hi - s.lo);
            }
        }

        public bool OverlapPoint(Vector2 point) => WorldShape().Contains(point);

        internal virtual Shape2D WorldShape() => new Shape2D(0f, false);

        internal Vector2 World(Vector2 local) => transform.TransformPoint(local + offset);

        internal float Scale {
            get {
                Vector3 s = transform.lossyScale;
                return Mathf.Max(Mathf.Abs(s.x), Mathf.Abs(s.y));
            }
        }
    }

    public class BoxCollider2D : Collider2D {
        public Vector2 size = Vector2.one;
        public float edgeRadius;

        internal override Shape2D WorldShape() {
            Vector2 h = size * 0.5f;
            return new Shape2D(edgeRadius * Scale, true, new[] {
                World(new Vector2(-h.x, -h.y)), World(new Vector2(h.x, -h.y)), World(new Vector2(h.x, h.y)), World(new Vector2(-h.x, h.y))
            });
        }
    }

    public class CircleCollider2D : Collider2D {
        public float radius = 0.5f;

        internal override Shape2D WorldShape() => new Shape2D(radius * Scale, false, new[] { World(Vector2.zero) });
    }

    public class PolygonCollider2D : Collider2D {
        Vector2[][] shapePaths = { new[] { new Vector2(-0.5f, -0.5f), new Vector2(0.5f, -0.5f), new Vector2(0.5f, 0.5f), new Vector2(-0.5f, 0.5f) } };

        /// <summary>
        /// Unity's SetPath needs an index below pathCount and adds no paths. This stub instead
        /// grows the path array to index + 1, leaving any skipped paths null, and WorldShape treats
        /// those as empty.
        /// </summary>
        public void SetPath(int index, Vector2[] points) {
            var copy = (Vector2[][])shapePaths.Clone();
            if (index >= copy.Length) Array.Resize(ref copy, index + 1);
            copy[index] = (Vector2[])points.Clone();
            shapePaths = copy;
        }

        internal override Shape2D WorldShape() {
            var w = new Vector2[shapePaths.Length][];
            for (int i = 0; i < w.Length; i++) {
                Vector2[] p = shapePaths[i] ?? new Vector2[0];
                w[i] = new Vector2[p.Length];
                for (int j = 0; j < p.Length; j++) w[i][j] = World(p[j]);
            }
            return new Shape2D(0f, true, w);
        }
    }
}
