// Stand-in for Unity's Texture, Texture2D, Shader, Material and AudioClip: plain data holders,
// nothing is decoded, rendered or played (an image's size is read from its PNG or JPEG header).
namespace UnityEngine
{
    public enum FilterMode { Point, Bilinear, Trilinear }

    public class Texture : Object
    {
        public int width { get; internal set; }
        public int height { get; internal set; }
        public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
    }

    public class Texture2D : Texture
    {
        readonly byte[] data;

        public Texture2D(int width, int height) { this.width = width; this.height = height; }

        internal Texture2D(byte[] data, string name)
        {
            this.data = data;
            this.name = name;
            var size = ImageSize(data);
            width = size.x;
            height = size.y;
        }

        /// <summary>
        /// Gives back the loaded bytes unchanged, even JPEG ones, and null for a texture made from
        /// a width and height; Unity's EncodeToPNG encodes the pixels as PNG.
        /// </summary>
        public byte[] EncodeToPNG() => data;

        // Width and height from a PNG's IHDR or a JPEG's SOFn marker; 8 x 8 when neither.
        static (int x, int y) ImageSize(byte[] b)
        {
            if (b.Length >= 24 && b[0] == 0x89 && b[1] == 'P' && b[2] == 'N' && b[3] == 'G')
                return (Int(b, 16), Int(b, 20));
            if (b.Length > 4 && b[0] == 0xFF && b[1] == 0xD8)
            {
                int i = 2;
                while (i + 8 < b.Length)
                {
                    if (b[i] != 0xFF) { i++; continue; }
                    int m = b[i + 1];
                    if (m == 0xFF || m == 0x01 || (m >= 0xD0 && m <= 0xD7)) { i++; continue; }
                    if (m >= 0xC0 && m <= 0xCF && m != 0xC4 && m != 0xC8 && m != 0xCC)
                        return ((b[i + 7] << 8) | b[i + 8], (b[i + 5] << 8) | b[i + 6]);
                    i += 2 + ((b[i + 2] << 8) | b[i + 3]);
                }
            }
            return (8, 8);
        }

        static int Int(byte[] b, int i) => (b[i] << 24) | (b[i + 1] << 16) | (b[i + 2] << 8) | b[i + 3];
    }

    public class Shader : Object
    {
        /// <summary>
        /// Gives a new shader for any name, where Unity's Find gives null for a name it cannot
        /// find.
        /// </summary>
        public static Shader Find(string name) => new Shader { name = name };
    }

    public class Material : Object
    {
        public Material(Shader shader) { }
        public Color color { get; set; } = Color.white;
        public Texture mainTexture { get; set; }
    }

    public class AudioClip : Object
    {
        internal readonly byte[] data;

        internal AudioClip(string name, byte[] data) { this.name = name; this.data = data; }

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream) =>
            new AudioClip(name, null);
    }
}
