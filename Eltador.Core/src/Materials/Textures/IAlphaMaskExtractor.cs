/*
 * Declares alpha-channel checks by filename or bitmap, a can-have-mask check by filename, and
 * extraction of the alpha channel into a BitmapSource.
 */
using System.Windows.Media.Imaging;

namespace Eltador.Materials.Textures
{
    public interface IAlphaMaskExtractor
    {
        bool CanHaveAlphaMask(string filename);

        BitmapSource ExtractAlphaChannelImage(BitmapSource source);

        bool HasAlphaChannel(BitmapSource source);

        bool HasAlphaChannel(string filename);
    }
}
