// Stand-in for the Unity engine: a texture with a real pixel array (row 0 at the bottom, as Unity's).
namespace UnityEngine
{
    public class Texture2D : Texture
    {
        private Color[] m_pixels;

        internal Texture2D()
        {
        }

        public Texture2D(int width, int height, TextureFormat format, bool mipmap)
        {
            this.width = width;
            this.height = height;
        }

        public Texture2D(int width, int height, TextureFormat format, bool mipmap, bool linear)
            : this(width, height, format, mipmap)
        {
        }

        private Color[] Pixels
        {
            // Allocated on first use, once the size is known (the asset loader sets it after construction).
            get { return m_pixels ?? (m_pixels = new Color[width * height]); }
        }

        public Color GetPixel(int x, int y)
        {
            return Pixels[Index(x, y)];
        }

        public Color[] GetPixels()
        {
            return (Color[])Pixels.Clone();
        }

        public void SetPixel(int x, int y, Color color)
        {
            Pixels[Index(x, y)] = color;
        }

        public void Apply()
        {
            // Uploads to the graphics card in Unity; the pixels here are already in place.
        }

        private int Index(int x, int y)
        {
            // Coordinates outside the texture are clamped or repeated by the wrap mode.
            if (wrapMode == TextureWrapMode.Clamp)
            {
                x = Mathf.Clamp(x, 0, width - 1);
                y = Mathf.Clamp(y, 0, height - 1);
            }
            else
            {
                x = ((x % width) + width) % width;
                y = ((y % height) + height) % height;
            }
            return y * width + x;
        }
    }
}
