// Stand-in for SVG Importer (SVGRenderer, SVGAsset, layers, shapes, SVGModifier): written from what this game's
// scripts call, not the library's source. Nothing is drawn: the renderer keeps the layers it would draw.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace SVGImporter {
    public struct SVGFill {
        public Color color;
    }

    public struct SVGShape {
        public SVGFill fill;
    }

    public struct SVGLayer {
        public string name;
        public SVGShape[] shapes;
    }

    public class SVGAsset : ScriptableObject {
        public SVGLayer[] layers;
    }

    public interface ISVGRenderer { }

    // layers: the asset's layers after the enabled modifiers and the colour substitution, rebuilt in LateUpdate
    // when something changed (or at once by UpdateRenderer).
    public class SVGRenderer : MonoBehaviour, ISVGRenderer {
        public Color color = Color.white;
        [SerializeField] SVGAsset _vectorGraphics;
        [NonSerialized] public SVGLayer[] layers;
        [NonSerialized] internal bool dirty = true;
        Color32[] originalColors, newColors;

        public SVGAsset vectorGraphics {
            get { return _vectorGraphics; }
            set { _vectorGraphics = value; dirty = true; }
        }

        // Fills whose colour is originals[i] are drawn with replacements[i]; null removes the substitution.
        public void SubstituteColors(Color32[] originals, Color32[] replacements) {
            originalColors = originals;
            newColors = replacements;
            dirty = true;
        }

        void LateUpdate() {
            if (dirty) UpdateRenderer();
        }

        public void UpdateRenderer() {
            dirty = false;
            var src = _vectorGraphics != null ? _vectorGraphics.layers : null;
            if (src == null) {
                layers = null;
                return;
            }
            layers = (SVGLayer[])src.Clone();
            for (int i = 0; i < layers.Length; i++)
                if (layers[i].shapes != null) layers[i].shapes = (SVGShape[])layers[i].shapes.Clone();
            foreach (var m in GetComponents<SVGModifier>())
                if (m.enabled) m.PrepareForRendering(layers, _vectorGraphics, true);
            if (originalColors == null || newColors == null) return;
            foreach (var layer in layers) {
                if (layer.shapes == null) continue;
                for (int j = 0; j < layer.shapes.Length; j++) {
                    Color32 c = layer.shapes[j].fill.color;
                    int k = Array.IndexOf(originalColors, c);
                    if (k >= 0 && k < newColors.Length) layer.shapes[j].fill.color = newColors[k];
                }
            }
        }
    }

    public abstract class SVGModifier : MonoBehaviour {
        public bool useSelection;
        public List<int> layerSelection = new List<int>();

        protected internal abstract void PrepareForRendering(SVGLayer[] layers, SVGAsset svgAsset, bool force);

        protected virtual void OnEnable() { SetRendererDirty(); }
        protected virtual void OnDisable() { SetRendererDirty(); }

        void SetRendererDirty() {
            var r = GetComponent<SVGRenderer>();
            if (r != null) r.dirty = true;
        }
    }
}
