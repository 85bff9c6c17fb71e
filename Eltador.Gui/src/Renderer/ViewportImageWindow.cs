using System.Windows.Controls;
using System.Windows.Media;

namespace Eltador.Gui.Renderer
{
    /// <summary>
    /// Shows an image of the renderer's viewport (a screenshot), scaled to the window.
    /// </summary>
    public class ViewportImageWindow : InteropWindow
    {
        private readonly Image _image = new Image { Stretch = Stretch.Uniform };

        public ViewportImageWindow()
        {
            Width = 960;
            Height = 540;
            Content = _image;
        }

        public ImageSource Image
        {
            get => _image.Source;
            set => _image.Source = value;
        }
    }
}
