/*
 * Subscribes to the host's asset-library request event, so each request runs a new
 * OpenAssetLibraryBrowserCommand executor through BaseCommand.
 */
using Eltador.Cad.Assets;
using Eltador.Commands;
using Eltador.Gui.Commands;

namespace Eltador.Proxy.Plugin
{
    public class AssetLibraryCommand : BaseCommand<OpenAssetLibraryBrowserCommand.Executor>
    {
        public AssetLibraryCommand(ICadAssets assets)
        {
            assets.OpenAssetLibraryRequested += OnCommandExecutionRequested;
        }

    }

}
