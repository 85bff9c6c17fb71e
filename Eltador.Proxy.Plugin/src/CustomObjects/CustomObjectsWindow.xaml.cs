using Eltador.Gui;
using Eltador.Gui.Licensing;

namespace Eltador.Proxy.Plugin.CustomObjects
{
    /// <summary>
    /// Creates lights, sounds and external documents and edits the selected one; the view model
    /// is set as its DataContext by <see cref="CustomObjectsWindowFactory"/>.
    /// </summary>
    [LicenseRequired]
    public partial class CustomObjectsWindow : InteropWindow
    {
        public CustomObjectsWindow()
        {
            // The overlay orientation is set before InitializeComponent, so it is already in place
            // when the window content is built.
            WindowLicense.SetOverlayOrientation(this, System.Windows.Controls.Orientation.Horizontal);
            InitializeComponent();
        }
    }
}
