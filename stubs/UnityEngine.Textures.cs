// Stand-in for UnityEngine's Texture, Texture2D, Sprite and Font: only the members ChestFinder
// uses. A Texture2D keeps its pixels on the CPU; nothing reaches a GPU.
namespace UnityEngine
{
    public enum TextureFormat { RGBA32 }
    public enum FilterMode { Point, Bilinear }
    public enum TextureWrapMode { Clamp }

    public class Texture : Object
    {
        public int width { get; protected set; }
        public int height { get; protected set; }
        public FilterMode filterMode { get; set; }
        public TextureWrapMode wrapMode { get; set; }
    }

    public class Texture2D : Texture
    {
        private static Texture2D _white;
        private readonly Color[] _pixels;

        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
        {
            this.width = width;
            this.height = height;
            _pixels = new Color[width * height];
        }

        public static Texture2D whiteTexture
        {
            get
            {
                if (_white != null) return _white;
                _white = new Texture2D(4, 4, TextureFormat.RGBA32, false) { name = "UnityWhite" };
                for (int i = 0; i < _white._pixels.Length; i++) _white._pixels[i] = Color.white;
                return _white;
            }
        }

        /// <summary>Row 0 is the bottom of the texture.</summary>
        public Color GetPixel(int x, int y) => _pixels[y * width + x];
        public void SetPixel(int x, int y, Color color) => _pixels[y * width + x] = color;
        public void SetPixels(Color[] colors) => colors.CopyTo(_pixels, 0);

        public void SetPixels32(Color32[] colors)
        {
            for (int i = 0; i < colors.Length; i++) _pixels[i] = colors[i];
        }

        /// <summary>There is no GPU copy to upload to, and the pixels stay readable.</summary>
        public void Apply(bool updateMipmaps = true, bool makeNoLongerReadable = false) { }
    }

    public class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public Rect textureRect { get; private set; }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) =>
            new Sprite { texture = texture, textureRect = rect, name = texture.name };
    }

    public class Font : Object { }
}
