/*
 * Declares direct and Try-style loading of a WPF BitmapSource from a file path.
 */
using System.Windows.Media.Imaging;

namespace Eltador.IO
{
    public interface IImageLoader
    {
        BitmapSource LoadImage(string filepath);

        bool TryLoadImage(string filepath, out BitmapSource image);
    }
}
