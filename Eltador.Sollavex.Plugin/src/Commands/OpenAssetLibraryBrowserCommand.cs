/*
 * Toolbar button that asks the asset object to open the asset library and returns that task
 * directly.
 */
using Eltador.Cad;
using Eltador.Localization;
using Eltador.Sollavex.Plugin.Toolbar;
using System.Threading.Tasks;

namespace Eltador.Sollavex.Plugin.Commands
{
    public class OpenAssetLibraryBrowserCommand : BaseCommand
    {
        private readonly SollavexAssets _assets;

        public OpenAssetLibraryBrowserCommand(ICadEnvironment environment, SollavexAssets assets)
            : base(SollavexToolIds.OpenAssetLibraryBrowserCommandId, "Eltador_AssetLibrary", CommandType.Button)
        {
            Title = Localization.Commands.AssetLibrary_Title;
            // Shares its title, formatted help text and icon with the asset placement command;
            // only the id and universal name differ.
            HelpText = string.Format(Localization.Commands.AssetLibrary_HelpText, environment.HostBrandName);
            IconName = "asset_library.png";
            // Enabled from construction on, and nothing here changes it.
            IsEnabled = true;
            _assets = assets;
        }

        protected override Task ExecuteAsync()
        {
            return _assets.RaiseOpenAssetLibraryRequestedAsync();
        }
    }
}
