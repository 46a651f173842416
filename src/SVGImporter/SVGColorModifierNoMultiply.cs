/*
 * Modifier that sets the fill color of shapes to one fixed color before rendering, replacing
 * whatever color each shape had. With useSelection off it applies to all layers; with it on, only
 * to layers whose index is in layerSelection. ExecuteInEditMode lets it act in the editor as well.
 */
namespace SVGImporter
{
    using UnityEngine;

    [
     ExecuteInEditMode,
     RequireComponent(typeof(ISVGRenderer)),
     AddComponentMenu("Rendering/SVG Modifiers/Color Modifier", 22)
    ]
    public class SVGColorModifierNoMultiply : SVGModifier
    {
        public Color color = Color.white;

        protected override void PrepareForRendering(SVGLayer[] layers, SVGAsset svgAsset, bool force)
        {
            if (layers == null) return;

            var len = layers.Length;

            if (!useSelection)
            {
                for (int i = 0; i < len; i++)
                {
                    // Layers without a shape array are skipped rather than indexed.
                    if (layers[i].shapes == null) continue;

                    var n = layers[i].shapes.Length;
                    for (int j = 0; j < n; ++j)
                    {
                        layers[i].shapes[j].fill.color = color;
                    }
                }
            }
            else
            {
                for (int i = 0; i < len; i++)
                {
                    if (layers[i].shapes == null) continue;
                    // layerSelection is matched against the layer's position in the array.
                    if (!layerSelection.Contains(i)) continue;

                    var n = layers[i].shapes.Length;
                    for (int j = 0; j < n; ++j)
                    {
                        layers[i].shapes[j].fill.color = color;
                    }
                }
            }
        }
    }

}
