// Stand-in for the Unity engine's textures (Texture, Texture2D, ImageConversion) and Sprite: sizes and pixels stored, no GPU.
using System;

namespace UnityEngine
{
    public enum TextureFormat { Alpha8 = 1, RGB24 = 3, RGBA32 = 4, ARGB32 = 5 }
    public enum FilterMode { Point = 0, Bilinear = 1, Trilinear = 2 }
    public enum TextureWrapMode { Repeat = 0, Clamp = 1, Mirror = 2, MirrorOnce = 3 }

    public class Texture : Object
    {
        public virtual int width { get; set; }
        public virtual int height { get; set; }
        public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
        public TextureWrapMode wrapMode { get; set; }
    }

    public sealed class Texture2D : Texture
    {
        internal Color[] pixels;

        public TextureFormat format { get; private set; }

        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
        {
            this.width = width;
            this.height = height;
            format = textureFormat;
            pixels = new Color[width * height];
        }

        /// <summary>
        /// This stub accepts an array of any length and takes it as the new pixels, while Unity
        /// reports an error when the length is not width times height.
        /// </summary>
        public void SetPixels(Color[] colors) => pixels = (Color[])colors.Clone();
        public Color[] GetPixels() => (Color[])pixels.Clone();
        /// <summary>
        /// Does nothing in this stub, while Unity uploads the changed pixels to the GPU here; this
        /// stub reads pixels straight from its array.
        /// </summary>
        public void Apply() { }
    }

    public static class ImageConversion
    {
        // Takes the size from a PNG or JPEG header (pixels are not decoded); false for other bytes.
        public static bool LoadImage(this Texture2D tex, byte[] data)
        {
            if (!ReadSize(data, out int w, out int h)) return false;
            tex.width = w;
            tex.height = h;
            tex.pixels = new Color[w * h];
            return true;
        }

        private static bool ReadSize(byte[] d, out int w, out int h)
        {
            w = h = 0;
            if (d == null) return false;
            byte[] png = { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A };
            if (d.Length >= 24 && d.AsSpan(0, 8).SequenceEqual(png) && d[12] == 'I' && d[13] == 'H' && d[14] == 'D' && d[15] == 'R')
            {
                w = BE32(d, 16);
                h = BE32(d, 20);
                return w > 0 && h > 0;
            }
            if (d.Length < 4 || d[0] != 0xFF || d[1] != 0xD8) return false;
            int i = 2;
            while (i + 3 < d.Length)
            {
                if (d[i] != 0xFF) return false;
                byte m = d[i + 1];
                if (m == 0xFF) { i++; continue; }
                if (m == 0xD8 || m == 0x01 || (m >= 0xD0 && m <= 0xD7)) { i += 2; continue; }
                int len = (d[i + 2] << 8) | d[i + 3];
                if (m >= 0xC0 && m <= 0xCF && m != 0xC4 && m != 0xC8 && m != 0xCC)
                {
                    if (i + 8 >= d.Length) return false;
                    h = (d[i + 5] << 8) | d[i + 6];
                    w = (d[i + 7] << 8) | d[i + 8];
                    return w > 0 && h > 0;
                }
                i += 2 + len;
            }
            return false;
        }

        private static int BE32(byte[] d, int o) => (d[o] << 24) | (d[o + 1] << 16) | (d[o + 2] << 8) | d[o + 3];
    }

    public sealed class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }
        public Vector2 pivot { get; private set; }
        public float pixelsPerUnit { get; private set; }

        private Sprite() { }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) => Create(texture, rect, pivot, 100f);
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit) =>
            new Sprite { texture = texture, rect = rect, pivot = pivot, pixelsPerUnit = pixelsPerUnit };
    }
}
