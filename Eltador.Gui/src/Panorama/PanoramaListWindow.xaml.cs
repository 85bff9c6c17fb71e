namespace Eltador.Gui.Panorama
{
    /// <summary>
    /// Lists panoramas (a <see cref="PanoramaListViewModel"/>) and previews the selected one.
    /// </summary>
    public partial class PanoramaListWindow : InteropWindow
    {
        public PanoramaListWindow()
        {
            InitializeComponent();
        }
    }
}
