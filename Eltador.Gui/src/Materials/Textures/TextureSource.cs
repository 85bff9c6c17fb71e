using System.Windows.Media.Imaging;

namespace Eltador.Materials.Textures
{
    /// <summary>
    /// An image for a texture slot together with the file it came from; content-based sources
    /// were read from the material itself rather than from a file the user picked.
    /// </summary>
    public class TextureSource
    {
        public static TextureSource Empty { get; } = new TextureSource(null, null, false);

        public string FilePath { get; }

        public BitmapSource Image { get; }

        public bool IsContentBased { get; }

        public TextureSource(string filePath, BitmapSource image, bool isContentBased)
        {
            FilePath = filePath;
            Image = image;
            IsContentBased = isContentBased;
        }
    }
}
