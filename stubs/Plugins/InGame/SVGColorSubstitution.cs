// Stand-in for SVG Importer's colour substitution call on SVGRenderer, which takes the game's own
// SVGColorSubstitution.TwoColors pairs (so it is compiled with the game).
using UnityEngine;

namespace SVGImporter {
    public static class SVGRendererColorSubstitution {
        public static void SetColorSubstitution(this SVGRenderer renderer, SVGColorSubstitution.TwoColors[] pairs) {
            if (pairs == null) {
                renderer.SubstituteColors(null, null);
                return;
            }
            var originals = new Color32[pairs.Length];
            var replacements = new Color32[pairs.Length];
            for (int i = 0; i < pairs.Length; i++) {
                originals[i] = pairs[i].originalColor;
                replacements[i] = pairs[i].newColor;
            }
            renderer.SubstituteColors(originals, replacements);
        }
    }
}
