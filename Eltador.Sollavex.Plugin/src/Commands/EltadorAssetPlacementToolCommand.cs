/*
 * Toolbar button that asks the asset object to open the asset library and returns that task
 * directly instead of awaiting it.
 */
using Eltador.Cad;
using Eltador.Localization;
using Eltador.Sollavex.Plugin.Toolbar;
using System.Threading.Tasks;

namespace Eltador.Sollavex.Plugin.Commands
{
    public class EltadorAssetPlacementToolCommand : BaseCommand
    {
        private readonly SollavexAssets _assets;

        public EltadorAssetPlacementToolCommand(ICadEnvironment environment, SollavexAssets assets)
            : base(SollavexToolIds.EltadorAssetPlacementCommandsId, "Eltador_AssetPlacementTool", CommandType.Button)
        {
            Title = Localization.Commands.AssetLibrary_Title;
            // The host brand name is formatted into the help text once, at construction.
            HelpText = string.Format(Localization.Commands.AssetLibrary_HelpText, environment.HostBrandName);
            IconName = "asset_library.png";
            // Enabled from the start; nothing here ever disables it.
            IsEnabled = true;
            _assets = assets;
        }

        protected override Task ExecuteAsync()
        {
            return _assets.RaiseOpenAssetLibraryRequestedAsync();
        }
    }
}
