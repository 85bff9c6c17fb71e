using Eltador.Gui.WindowManagement;

namespace Eltador.Gui.Uploads
{
    /// <summary>
    /// Opens the one uploads window, or brings the open one to the front.
    /// </summary>
    public class UploadsWindowFactory : WindowFactoryBase<UploadsWindow>, IUploadsWindowFactory
    {
        private UploadsWindow _window;

        public UploadsWindow ActiveWindow => IsOpen ? _window : null;

        public UploadsWindow Open()
        {
            return _window = CreateAndShow(window => window.AlignToOwner());
        }
    }
}
