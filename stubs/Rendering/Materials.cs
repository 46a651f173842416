// Stand-in for the Unity engine's Shader, Material and MaterialPropertyBlock: written from what this
// game's scripts call, not the engine's source. Nothing is drawn; property values are kept and read back.
using System.Collections.Generic;

namespace UnityEngine {
    internal class PropertySheet {
        readonly Dictionary<int, object> values = new Dictionary<int, object>();

        public void Set(int id, object value) { values[id] = value; }
        public void Clear() { values.Clear(); }
        public void CopyFrom(PropertySheet other) {
            values.Clear();
            foreach (var kv in other.values) values[kv.Key] = kv.Value;
        }

        public float Float(int id) { return values.TryGetValue(id, out var v) && v is float f ? f : 0f; }
        public Texture Tex(int id) { return values.TryGetValue(id, out var v) ? v as Texture : null; }
        public Vector4 Vec(int id, Vector4 fallback) {
            if (!values.TryGetValue(id, out var v)) return fallback;
            return v is Color c ? (Vector4)c : v is Vector4 w ? w : fallback;
        }
        public Color Col(int id, Color fallback) {
            if (!values.TryGetValue(id, out var v)) return fallback;
            return v is Vector4 w ? new Color(w.x, w.y, w.z, w.w) : v is Color c ? c : fallback;
        }
    }

    public sealed class Shader : Object {
        static readonly Dictionary<string, int> ids = new Dictionary<string, int>();
        static readonly Dictionary<string, Shader> found = new Dictionary<string, Shader>();

        Shader() { }

        public static int PropertyToID(string name) {
            lock (ids) {
                if (!ids.TryGetValue(name, out int id)) ids[name] = id = ids.Count + 1;
                return id;
            }
        }

        /// <summary>
        /// Any name gets a shader here, made on first request and reused after that; Unity returns
        /// null for a shader it cannot find.
        /// </summary>
        public static Shader Find(string name) {
            if (!found.TryGetValue(name, out var s) || s == null) found[name] = s = new Shader { name = name };
            return s;
        }
    }

    public class Material : Object {
        internal readonly PropertySheet sheet = new PropertySheet();
        static readonly int colorId = Shader.PropertyToID("_Color");

        Material() : this(Shader.Find("Standard")) { }
        public Material(Shader shader) {
            this.shader = shader;
            name = shader != null ? shader.name : "";
        }
        public Material(Material source) {
            shader = source.shader;
            name = source.name;
            renderQueue = source.renderQueue;
            sheet.CopyFrom(source.sheet);
        }

        public Shader shader { get; set; }
        public int renderQueue { get; set; } = -1;

        public Color color { get { return GetColor(colorId); } set { SetColor(colorId, value); } }

        public void SetFloat(string name, float value) { SetFloat(Shader.PropertyToID(name), value); }
        public void SetFloat(int id, float value) { sheet.Set(id, value); }
        public float GetFloat(string name) { return GetFloat(Shader.PropertyToID(name)); }
        public float GetFloat(int id) { return sheet.Float(id); }

        public void SetColor(string name, Color value) { SetColor(Shader.PropertyToID(name), value); }
        public void SetColor(int id, Color value) { sheet.Set(id, value); }
        public Color GetColor(string name) { return GetColor(Shader.PropertyToID(name)); }
        /// <summary>
        /// An unset colour reads as white for _Color and as clear for any other name, because there
        /// is no shader here to give the property defaults that a Unity material starts with.
        /// </summary>
        public Color GetColor(int id) { return sheet.Col(id, id == colorId ? Color.white : Color.clear); }

        public void SetVector(string name, Vector4 value) { SetVector(Shader.PropertyToID(name), value); }
        public void SetVector(int id, Vector4 value) { sheet.Set(id, value); }

        Vector4 ST(string name) { return sheet.Vec(Shader.PropertyToID(name + "_ST"), new Vector4(1, 1, 0, 0)); }
        public Vector2 GetTextureOffset(string name) { var st = ST(name); return new Vector2(st.z, st.w); }
        public void SetTextureOffset(string name, Vector2 value) {
            var st = ST(name);
            SetVector(name + "_ST", new Vector4(st.x, st.y, value.x, value.y));
        }
    }

    public sealed class MaterialPropertyBlock {
        internal readonly PropertySheet sheet = new PropertySheet();

        public void SetFloat(string name, float value) { sheet.Set(Shader.PropertyToID(name), value); }
        public float GetFloat(string name) { return sheet.Float(Shader.PropertyToID(name)); }
        public void SetColor(string name, Color value) { sheet.Set(Shader.PropertyToID(name), value); }
        public Color GetColor(string name) { return sheet.Col(Shader.PropertyToID(name), Color.clear); }
        public void SetVector(string name, Vector4 value) { sheet.Set(Shader.PropertyToID(name), value); }
        public Vector4 GetVector(string name) { return sheet.Vec(Shader.PropertyToID(name), Vector4.zero); }
        public void SetTexture(string name, Texture value) { sheet.Set(Shader.PropertyToID(name), value); }
        public Texture GetTexture(string name) { return sheet.Tex(Shader.PropertyToID(name)); }
    }
}
