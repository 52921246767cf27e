// Plain stand-in for the Unity engine (not Unity): only the members the game calls.
using System;

namespace UnityEngine
{
    public enum TextureFormat
    {
        RGB24 = 3,
        RGBA32 = 4,
        ARGB32 = 5
    }

    public enum FilterMode
    {
        Point = 0,
        Bilinear = 1,
        Trilinear = 2
    }

    public enum TextureWrapMode
    {
        Repeat = 0,
        Clamp = 1
    }

    public enum RenderTextureFormat
    {
        ARGB32 = 0
    }

    public class Texture : Object
    {
        public virtual int width { get; set; }
        public virtual int height { get; set; }
        public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
        public TextureWrapMode wrapMode { get; set; }
    }

    /// <summary>A picture as a pixel array (row 0 is the bottom row, as in Unity). No GPU: Apply does nothing.</summary>
    public class Texture2D : Texture
    {
        internal Color32[] pixels;
        private int w;
        private int h;

        public Texture2D(int width, int height)
        {
            Resize(width, height);
        }

        /// <summary>
        /// The format and mipChain are ignored, and pixels keep full Color32 values. Alpha is
        /// therefore kept even for RGB24, which stores no alpha in Unity.
        /// </summary>
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
        {
            Resize(width, height);
        }

        internal void Resize(int width, int height)
        {
            w = Math.Max(1, width);
            h = Math.Max(1, height);
            pixels = new Color32[w * h];
        }

        public override int width
        {
            get { return w; }
            set { }
        }

        public override int height
        {
            get { return h; }
            set { }
        }

        public void SetPixel(int x, int y, Color color)
        {
            if (x < 0 || y < 0 || x >= w || y >= h) return;
            pixels[y * w + x] = color;
        }

        public Color GetPixel(int x, int y)
        {
            // Coordinates outside the texture are always clamped here, whatever wrapMode is set.
            // Unity repeats them when wrapMode is Repeat.
            x = Mathf.Clamp(x, 0, w - 1);
            y = Mathf.Clamp(y, 0, h - 1);
            return pixels[y * w + x];
        }

        public void SetPixels32(Color32[] colors)
        {
            if (colors == null || colors.Length != pixels.Length) throw new ArgumentException("Array size must match the texture size.");
            Array.Copy(colors, pixels, pixels.Length);
        }

        public Color32[] GetPixels32()
        {
            return (Color32[])pixels.Clone();
        }

        public void Apply()
        {
        }

        public void Apply(bool updateMipmaps, bool makeNoLongerReadable)
        {
        }

        /// <summary>Copies pixels of RenderTexture.active (what the last Camera.Render left there).</summary>
        public void ReadPixels(Rect source, int destX, int destY)
        {
            // With no active RenderTexture, every copied pixel becomes opaque black, where Unity
            // reads from the screen. Pixels outside the active texture also come out opaque black.
            RenderTexture rt = RenderTexture.active;
            for (int y = 0; y < (int)source.height; y++)
            {
                for (int x = 0; x < (int)source.width; x++)
                {
                    int sx = (int)source.x + x;
                    int sy = (int)source.y + y;
                    Color32 c = rt != null && sx >= 0 && sy >= 0 && sx < rt.width && sy < rt.height ? rt.pixels[sy * rt.width + sx] : new Color32(0, 0, 0, 255);
                    SetPixel(destX + x, destY + y, c);
                }
            }
        }

        public bool LoadImage(byte[] data)
        {
            return ImageConversion.LoadImage(this, data);
        }

        public byte[] EncodeToPNG()
        {
            return ImageConversion.EncodeToPNG(this);
        }
    }

    /// <summary>A render target as a pixel array; Camera.Render clears it to the camera's background colour.</summary>
    public class RenderTexture : Texture
    {
        internal Color32[] pixels;

        public RenderTexture(int width, int height, int depth, RenderTextureFormat format)
        {
            this.width = Math.Max(1, width);
            this.height = Math.Max(1, height);
            pixels = new Color32[this.width * this.height];
        }

        public static RenderTexture active { get; set; }

        public int antiAliasing { get; set; } = 1;

        public bool Create()
        {
            // Nothing is allocated, because the pixel array already exists from the constructor,
            // and this always reports success. Release also keeps the pixels, unlike Unity, where
            // a released texture loses its contents.
            return true;
        }

        public void Release()
        {
        }
    }

    /// <summary>A rectangle of a texture drawn as a picture.</summary>
    public class Sprite : Object
    {
        private Texture2D tex;
        private Rect spriteRect;
        private Vector2 pivotPixels;
        private float ppu;
        private Vector4 spriteBorder;

        private Sprite()
        {
        }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit)
        {
            return Create(texture, rect, pivot, pixelsPerUnit, 0, SpriteMeshType.Tight, Vector4.zero);
        }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit, uint extrude, SpriteMeshType meshType, Vector4 border)
        {
            if (texture == null) return null;
            Sprite s = new Sprite();
            s.tex = texture;
            s.spriteRect = rect;
            s.pivotPixels = new Vector2(pivot.x * rect.width, pivot.y * rect.height);
            s.ppu = pixelsPerUnit <= 0f ? 100f : pixelsPerUnit;
            s.spriteBorder = border;
            s.name = texture.name;
            return s;
        }

        public Texture2D texture { get { return tex; } }
        public Rect rect { get { return spriteRect; } }
        public Vector2 pivot { get { return pivotPixels; } }
        public float pixelsPerUnit { get { return ppu; } }
        public Vector4 border { get { return spriteBorder; } }

        /// <summary>Bounds in the sprite's local space (units = pixels / pixelsPerUnit, origin at the pivot).</summary>
        public Bounds bounds
        {
            get
            {
                Vector3 size = new Vector3(spriteRect.width / ppu, spriteRect.height / ppu, 0.2f);
                Vector3 center = new Vector3((spriteRect.width * 0.5f - pivotPixels.x) / ppu, (spriteRect.height * 0.5f - pivotPixels.y) / ppu, 0f);
                return new Bounds(center, size);
            }
        }
    }

    public enum SpriteMeshType
    {
        FullRect = 0,
        Tight = 1
    }
}
