/*
 * Opens the asset library window and restores its last stored window state, when one exists,
 * before it shows.
 */
using Eltador.Gui.WindowManagement;

namespace Eltador.Gui.Assets
{
    public class AssetLibraryWindowFactory : StoredStateWindowFactoryBase<AssetLibraryWindow>, IAssetLibraryWindowFactory
    {
        public InteropWindow Show()
        {
            return CreateAndShow(window =>
            {
                LastWindowState?.ApplyToWindow(window);
            });
        }
    }
}
