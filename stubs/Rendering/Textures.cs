// Stand-in for the Unity engine's Texture, Texture2D and Sprite: written from what this game's scripts
// call, not the engine's source. Pixels are a plain colour array; LoadImage reads only the image size.
using System;

namespace UnityEngine {
    public enum TextureFormat { Alpha8 = 1, ARGB4444 = 2, RGB24 = 3, RGBA32 = 4, ARGB32 = 5, RGB565 = 7 }

    public class Texture : Object {
        internal int w, h;
        public virtual int width { get { return w; } }
        public virtual int height { get { return h; } }
    }

    public class Texture2D : Texture {
        Color[] pixels;

        Texture2D() : this(100, 100) { }
        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain) {
            w = width;
            h = height;
            format = textureFormat;
        }

        public TextureFormat format { get; private set; }
        Color[] Pixels { get { return pixels ?? (pixels = new Color[w * h]); } }

        public Color[] GetPixels(int x, int y, int blockWidth, int blockHeight) {
            var block = new Color[blockWidth * blockHeight];
            for (int j = 0; j < blockHeight; j++)
                Array.Copy(Pixels, (y + j) * w + x, block, j * blockWidth, blockWidth);
            return block;
        }
        public void SetPixels(Color[] colors) { SetPixels(0, 0, w, h, colors); }
        public void SetPixels(int x, int y, int blockWidth, int blockHeight, Color[] colors) {
            for (int j = 0; j < blockHeight; j++)
                Array.Copy(colors, j * blockWidth, Pixels, (y + j) * w + x, blockWidth);
        }
        public void Apply(bool updateMipmaps = true, bool makeNoLongerReadable = false) { }

        public bool LoadImage(byte[] data) {
            int iw = 0, ih = 0;
            if (data != null && data.Length > 24 && data[0] == 0x89 && data[1] == 'P' && data[2] == 'N' && data[3] == 'G') {
                iw = BigEndian(data, 16, 4);
                ih = BigEndian(data, 20, 4);
            } else if (data != null && data.Length > 4 && data[0] == 0xFF && data[1] == 0xD8) {
                for (int i = 2; i + 9 < data.Length && data[i] == 0xFF;) {
                    int marker = data[i + 1];
                    if (marker >= 0xC0 && marker <= 0xCF && marker != 0xC4 && marker != 0xC8 && marker != 0xCC) {
                        ih = BigEndian(data, i + 5, 2);
                        iw = BigEndian(data, i + 7, 2);
                        break;
                    }
                    i += 2 + BigEndian(data, i + 2, 2);
                }
            }
            if (iw <= 0 || ih <= 0) return false;
            w = iw;
            h = ih;
            // Pixels go back to blank instead of being decoded, and format keeps its old value;
            // Unity decodes the image and sets the format from the file type, RGBA32 for PNG and
            // RGB24 for JPG.
            pixels = null;
            return true;
        }

        static int BigEndian(byte[] d, int at, int count) {
            int v = 0;
            for (int i = 0; i < count; i++) v = (v << 8) | d[at + i];
            return v;
        }
    }

    public sealed class Sprite : Object {
        Sprite() : this(new Texture2D(100, 100), new Rect(0, 0, 100, 100), new Vector2(50, 50), 100f) { }
        Sprite(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit) {
            this.texture = texture;
            this.rect = rect;
            this.pivot = pivot;
            this.pixelsPerUnit = pixelsPerUnit;
        }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit = 100f) {
            return new Sprite(texture, rect, new Vector2(pivot.x * rect.width, pivot.y * rect.height), pixelsPerUnit);
        }

        public Texture2D texture { get; }
        public Rect rect { get; }
        public Rect textureRect { get { return rect; } }
        public Vector2 pivot { get; }
        public float pixelsPerUnit { get; }
        public Bounds bounds {
            get {
                var size = new Vector3(rect.width, rect.height, 0f) / pixelsPerUnit;
                return new Bounds(size * 0.5f - (Vector3)(pivot / pixelsPerUnit), size);
            }
        }
    }
}
