// Stand-in for Unity's Texture2D and Sprite: a texture knows its size; LoadImage decodes PNG/JPEG bytes with
// StbImageSharp and, like Unity, leaves an 8x8 placeholder and returns false on bytes it cannot decode.
using System;
using StbImageSharp;

namespace UnityEngine
{
    public class Texture2D : Texture
    {
        static Texture2D _white;
        int _width, _height;

        public Texture2D(int width, int height) { _width = width; _height = height; }

        public override int width { get => _width; set => _width = value; }
        public override int height { get => _height; set => _height = value; }

        public static Texture2D whiteTexture => _white ??= new Texture2D(4, 4) { name = "UnityWhite" };

        public bool LoadImage(byte[] data)
        {
            try
            {
                bool png = data.Length > 8 && data[0] == 0x89 && data[1] == (byte)'P', jpeg = data.Length > 3 && data[0] == 0xFF && data[1] == 0xD8;
                if (!png && !jpeg) throw new FormatException("neither PNG nor JPEG");
                var image = ImageResult.FromMemory(data, ColorComponents.RedGreenBlueAlpha);
                _width = image.Width; _height = image.Height;
                return true;
            }
            catch (Exception)
            {
                _width = 8; _height = 8;
                return false;
            }
        }
    }

    public class Sprite : Object
    {
        public Texture2D texture { get; private set; }

        internal Sprite(Texture2D texture) { this.texture = texture; name = texture != null ? texture.name : ""; }
    }
}
