// Stand-in for the Unity engine's Mesh: written from what this game's scripts call, not the engine's
// source. Arrays are kept as given; bounds and normals are computed from the vertices.
namespace UnityEngine {
    public sealed class Mesh : Object {
        Vector3[] verts = new Vector3[0];
        int[] tris = new int[0];

        public Vector3[] vertices { get { return (Vector3[])verts.Clone(); } set { verts = (Vector3[])(value ?? new Vector3[0]).Clone(); } }
        public int[] triangles {
            get { return (int[])tris.Clone(); }
            set {
                tris = (int[])(value ?? new int[0]).Clone();
                RecalculateBounds();
            }
        }
        public Vector3[] normals { get; set; } = new Vector3[0];
        public Bounds bounds { get; set; }

        public void RecalculateBounds() {
            if (verts.Length == 0) { bounds = new Bounds(); return; }
            var b = new Bounds(verts[0], Vector3.zero);
            foreach (var v in verts) b.Encapsulate(v);
            bounds = b;
        }

        public void RecalculateNormals() {
            var n = new Vector3[verts.Length];
            for (int i = 0; i + 2 < tris.Length; i += 3) {
                var face = Vector3.Cross(verts[tris[i + 1]] - verts[tris[i]], verts[tris[i + 2]] - verts[tris[i]]);
                n[tris[i]] += face;
                n[tris[i + 1]] += face;
                n[tris[i + 2]] += face;
            }
            for (int i = 0; i < n.Length; i++) n[i] = n[i].normalized;
            normals = n;
        }
    }
}
