// Stand-in for the Unity engine's Color, Color32 and ColorUtility: written from what this game's scripts call, not the engine's source.
using System;
using System.Globalization;

namespace UnityEngine {
    /// <summary>
    /// Conversion to Color32 clamps each channel to 0..1 and rounds it times 255, and the way back
    /// divides by 255. TryParseHtmlString reads '#' plus 3, 4, 6 or 8 hex digits, or the code of a
    /// listed name. A one-digit channel is multiplied by 17 and a missing alpha stays 255, so
    /// "#f80" gives 255, 136, 0, 255. On failure the colour is opaque black.
    /// </summary>
    [Serializable]
    public struct Color : IEquatable<Color> {
        public float r, g, b, a;

        public Color(float r, float g, float b, float a) { this.r = r; this.g = g; this.b = b; this.a = a; }
        public Color(float r, float g, float b) : this(r, g, b, 1f) { }

        public static Color red => new Color(1, 0, 0);
        public static Color green => new Color(0, 1, 0);
        public static Color blue => new Color(0, 0, 1);
        public static Color white => new Color(1, 1, 1);
        public static Color black => new Color(0, 0, 0);
        public static Color yellow => new Color(1, 0.92156863f, 0.015686275f);
        public static Color cyan => new Color(0, 1, 1);
        public static Color gray => new Color(0.5f, 0.5f, 0.5f);
        public static Color clear => new Color(0, 0, 0, 0);

        public static Color Lerp(Color x, Color y, float t) {
            t = Mathf.Clamp01(t);
            return new Color(x.r + (y.r - x.r) * t, x.g + (y.g - x.g) * t, x.b + (y.b - x.b) * t, x.a + (y.a - x.a) * t);
        }

        public static implicit operator Vector4(Color c) => new Vector4(c.r, c.g, c.b, c.a);

        public bool Equals(Color o) => r.Equals(o.r) && g.Equals(o.g) && b.Equals(o.b) && a.Equals(o.a);
        public override bool Equals(object o) => o is Color c && Equals(c);
        public override int GetHashCode() => ((Vector4)this).GetHashCode();
        public override string ToString() => string.Format(CultureInfo.InvariantCulture, "RGBA({0:F3}, {1:F3}, {2:F3}, {3:F3})", r, g, b, a);
    }

    [Serializable]
    public struct Color32 : IEquatable<Color32> {
        public byte r, g, b, a;

        public Color32(byte r, byte g, byte b, byte a) { this.r = r; this.g = g; this.b = b; this.a = a; }

        static byte ToByte(float f) => (byte)Math.Round(Mathf.Clamp01(f) * 255f);
        public static implicit operator Color32(Color c) => new Color32(ToByte(c.r), ToByte(c.g), ToByte(c.b), ToByte(c.a));
        public static implicit operator Color(Color32 c) => new Color(c.r / 255f, c.g / 255f, c.b / 255f, c.a / 255f);

        public bool Equals(Color32 o) => r == o.r && g == o.g && b == o.b && a == o.a;
        public override bool Equals(object o) => o is Color32 c && Equals(c);
        public override int GetHashCode() => r | g << 8 | b << 16 | a << 24;
        public override string ToString() => string.Format("RGBA({0}, {1}, {2}, {3})", r, g, b, a);
    }

    public static class ColorUtility {
        const string Names = "red:f00,cyan:0ff,blue:00f,darkblue:0000a0,lightblue:add8e6,purple:800080,yellow:ff0,lime:0f0,fuchsia:f0f,white:fff,silver:c0c0c0,grey:808080,black:000,orange:ffa500,brown:a52a2a,maroon:800000,green:008000,olive:808000,navy:000080,teal:008080,aqua:0ff,magenta:f0f";

        public static bool TryParseHtmlString(string s, out Color color) {
            color = new Color(0, 0, 0, 1);
            if (string.IsNullOrEmpty(s)) return false;
            string hex = null;
            if (s[0] == '#') {
                hex = s.Substring(1);
            } else {
                foreach (string n in Names.Split(',')) {
                    if (n.StartsWith(s.ToLowerInvariant() + ":")) hex = n.Substring(s.Length + 1);
                }
            }
            if (hex == null || (hex.Length != 3 && hex.Length != 4 && hex.Length != 6 && hex.Length != 8)) return false;
            if (!uint.TryParse(hex, NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture, out _)) return false;
            int w = hex.Length > 4 ? 2 : 1;
            byte[] c = { 0, 0, 0, 255 };
            for (int i = 0; i < hex.Length / w; i++) {
                int v = Convert.ToInt32(hex.Substring(i * w, w), 16);
                c[i] = (byte)(w == 1 ? v * 17 : v);
            }
            color = new Color32(c[0], c[1], c[2], c[3]);
            return true;
        }
    }
}
