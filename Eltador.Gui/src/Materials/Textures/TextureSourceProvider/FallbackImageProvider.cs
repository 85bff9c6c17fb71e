using System.Windows.Media.Imaging;
using Eltador.IO;

namespace Eltador.Gui.Materials.Textures.TextureSourceProvider
{
    /// <summary>
    /// Gives the core's empty placeholder image for textures whose file cannot be read.
    /// </summary>
    public class FallbackImageProvider : IFallbackImageProvider
    {
        public BitmapSource LoadFallbackImage()
        {
            return BitmapTools.CreateEmtpy();
        }
    }
}
