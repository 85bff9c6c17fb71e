namespace Eltador.Gui.Assets
{
    /// <summary>
    /// The asset library as a plain list, as opened by an <see cref="IAssetLibraryBrowserFactory"/>.
    /// </summary>
    public partial class AssetLibraryBrowserWindow : InteropWindow
    {
        public AssetLibraryBrowserWindow(AssetLibraryViewModel viewModel)
        {
            InitializeComponent();
            DataContext = viewModel;
        }
    }
}
