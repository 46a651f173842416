// Stand-in for the Unity engine's renderers (Renderer, SpriteRenderer, MeshRenderer, MeshFilter, LineRenderer,
// TrailRenderer): written from what this game's scripts call, not the engine's source.
// Nothing is drawn; state is kept, bounds come from the sprite or mesh and the transform.
using System;
using System.Collections.Generic;

namespace UnityEngine {
    public class Renderer : Component {
        static readonly Dictionary<string, Material> defaults = new Dictionary<string, Material>();
        [NonSerialized] readonly PropertySheet block = new PropertySheet();
        [NonSerialized] Material owned;
        Material shared;

        public bool enabled { get; set; } = true;
        public string sortingLayerName { get; set; } = "Default";
        public int sortingOrder { get; set; }

        internal virtual string DefaultMaterialName { get { return "Default-Material"; } }
        public Material sharedMaterial {
            get {
                if (shared == null) {
                    if (!defaults.TryGetValue(DefaultMaterialName, out shared) || shared == null)
                        defaults[DefaultMaterialName] = shared = new Material(Shader.Find("Standard")) { name = DefaultMaterialName };
                }
                return shared;
            }
            set { shared = value; }
        }
        public Material material {
            get {
                if (owned == null || shared != owned) {
                    var source = sharedMaterial;
                    owned = shared = new Material(source) { name = source.name + " (Instance)" };
                }
                return owned;
            }
            set { owned = shared = value; }
        }

        public void GetPropertyBlock(MaterialPropertyBlock properties) { properties.sheet.CopyFrom(block); }
        public void SetPropertyBlock(MaterialPropertyBlock properties) {
            if (properties == null) block.Clear();
            else block.CopyFrom(properties.sheet);
        }

        internal virtual Bounds? LocalBounds() { return null; }
        public Bounds bounds {
            get {
                var local = LocalBounds();
                if (local == null) return new Bounds(transform.position, Vector3.zero);
                Vector3 min = local.Value.min, max = local.Value.max;
                var b = new Bounds(transform.TransformPoint(min), Vector3.zero);
                for (int i = 1; i < 8; i++)
                    b.Encapsulate(transform.TransformPoint(new Vector3((i & 1) == 0 ? min.x : max.x, (i & 2) == 0 ? min.y : max.y, (i & 4) == 0 ? min.z : max.z)));
                return b;
            }
        }
    }

    public sealed class SpriteRenderer : Renderer {
        public Sprite sprite { get; set; }
        public Color color { get; set; } = Color.white;
        public bool flipX { get; set; }
        public bool flipY { get; set; }

        internal override string DefaultMaterialName { get { return "Sprites-Default"; } }
        internal override Bounds? LocalBounds() {
            if (sprite == null) return null;
            var b = sprite.bounds;
            var c = b.center;
            if (flipX) c.x = -c.x;
            if (flipY) c.y = -c.y;
            b.center = c;
            return b;
        }
    }

    public sealed class MeshFilter : Component {
        public Mesh sharedMesh { get; set; }
        public Mesh mesh {
            // This getter returns the shared mesh itself, or a new empty one when none is set;
            // Unity's mesh getter duplicates the shared mesh on first access and gives back that
            // copy.
            get { return sharedMesh ?? (sharedMesh = new Mesh()); }
            set { sharedMesh = value; }
        }
    }

    public sealed class MeshRenderer : Renderer {
        internal override Bounds? LocalBounds() {
            var filter = GetComponent<MeshFilter>();
            return filter != null && filter.sharedMesh != null ? filter.sharedMesh.bounds : (Bounds?)null;
        }
    }

    public sealed class LineRenderer : Renderer {
        Vector3[] positions = { Vector3.zero, new Vector3(0, 0, 1) };

        public int positionCount {
            get { return positions.Length; }
            set { Array.Resize(ref positions, Math.Max(0, value)); }
        }
        public Vector3 GetPosition(int index) { return positions[index]; }
        public void SetPosition(int index, Vector3 position) {
            if (index < 0 || index >= positions.Length) Debug.LogError("LineRenderer.SetPosition index out of bounds!");
            else positions[index] = position;
        }
    }

    public sealed class TrailRenderer : Renderer {
        [NonSerialized] Vector3 lastPosition;
        [NonSerialized] float idle = -1f;

        public float time { get; set; } = 5f;
        public bool autodestruct { get; set; }

        void Update() {
            var p = transform.position;
            idle = idle >= 0f && p == lastPosition ? idle + Time.deltaTime : 0f;
            lastPosition = p;
            if (autodestruct && idle > time) Destroy(gameObject);
        }
    }
}
