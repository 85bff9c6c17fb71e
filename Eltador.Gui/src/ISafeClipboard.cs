using System.Windows;
using System.Windows.Media.Imaging;

namespace Eltador.Gui
{
    /// <summary>
    /// Provides methods for setting the clipboard data to prevent COM exceptions.
    /// </summary>
    public interface ISafeClipboard
    {
        /// <summary>
        /// Places the specified text on the clipboard in Unicode and a text format.
        /// If the call fails, no exception is thrown.
        /// </summary>
        /// <param name="text">The <see cref="string"/> that is placed on the clipboard.</param>
        /// <returns><c>true</c> if the call succeeds, otherwise <c>false</c>.</returns>
        bool TrySetText(string text);

        /// <summary>
        /// Places the specified image on the Clipboard.
        /// If the call fails, no exception is thrown.
        /// </summary>
        /// <param name="image">The image to place on the Clipboard.</param>
        /// <returns><c>true</c> if the call succeeds, otherwise <c>false</c>.</returns>
        bool TrySetImage(BitmapSource image);
    }
}
