using System;
using System.Windows.Media.Imaging;
using Eltador.Gui.WindowManagement;

namespace Eltador.Gui.Renderer
{
    /// <summary>
    /// Shows an image file of the viewport in the one viewport image window, owned by the renderer window.
    /// </summary>
    public class ViewportImageWindowFactory : WindowFactoryBase<ViewportImageWindow>
    {
        public ViewportImageWindow Show(string title, string imagePath)
        {
            return CreateAndShow(null, window =>
            {
                window.Title = title;
                var image = new BitmapImage();
                image.BeginInit();
                // Loaded at once, so the file is not kept open while it is shown.
                image.CacheOption = BitmapCacheOption.OnLoad;
                image.UriSource = new Uri(imagePath, UriKind.Absolute);
                image.EndInit();
                window.Image = image;
            });
        }
    }
}
